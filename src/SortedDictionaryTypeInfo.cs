/*
 * Carries key and value types; Accept dispatches to VisitSortedDictionary, and the visitor fixes
 * the result type.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record SortedDictionaryTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitSortedDictionary(this);
}
