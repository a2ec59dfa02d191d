/*
 * Holds one element symbol, compared by value through record equality.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceReadOnlyListTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: returns the visitor's VisitInterfaceReadOnlyList result.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceReadOnlyList(this);
    }
}
