/*
 * Holds the element symbol of one type description, with record value equality.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceImmutableListTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: returns the visitor's VisitInterfaceImmutableList result.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceImmutableList(this);
    }
}
