/*
 * Holds one element symbol as a record with value equality.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceReadOnlySetTypeInfo(EquatableTypeSymbol Element) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: returns what VisitInterfaceReadOnlySet yields for this record.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceReadOnlySet(this);
    }
}
