/*
 * Holds the key and value symbols of one type description, with record value equality over both.
 */
namespace Galveto.MessagePack.SourceGenerators
{
    public sealed record InterfaceImmutableDictionaryTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) :
        ITypeInfo
    {
        /// <summary>
        /// Double dispatch: calls VisitInterfaceImmutableDictionary on the visitor.
        /// </summary>
        public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>
            => visitor.VisitInterfaceImmutableDictionary(this);
    }
}
