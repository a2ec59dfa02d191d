/*
 * Holds the element symbol of one type description, compared by value through record equality.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceReadOnlyCollectionTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: passes this record to VisitInterfaceReadOnlyCollection.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceReadOnlyCollection(this);
    }
}
