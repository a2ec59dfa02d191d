/*
 * Holds the key and value symbols as a record, so equality compares both.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceReadOnlyDictionaryTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: returns what VisitInterfaceReadOnlyDictionary produces for this record.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceReadOnlyDictionary(this);
    }
}
