/*
 * Holds one element symbol as a record, so equality compares Element.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceImmutableStackTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: returns the visitor's VisitInterfaceImmutableStack result.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceImmutableStack(this);
    }
}
