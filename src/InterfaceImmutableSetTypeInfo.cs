/*
 * Holds one element symbol; two instances are equal when their Element values are equal.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceImmutableSetTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Routes the visitor to VisitInterfaceImmutableSet.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceImmutableSet(this);
    }
}
