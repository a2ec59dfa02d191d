/*
 * Holds one element symbol, with record value equality.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceSetTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: calls VisitInterfaceSet and returns its result.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceSet(this);
    }
}
