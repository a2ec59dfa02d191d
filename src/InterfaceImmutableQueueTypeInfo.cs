/*
 * Holds one element symbol, with record equality comparing it by value.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceImmutableQueueTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: returns what VisitInterfaceImmutableQueue yields for this record.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceImmutableQueue(this);
    }
}
