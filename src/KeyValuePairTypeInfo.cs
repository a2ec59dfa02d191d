/*
 * Carries key and value types, both compared by record equality; Accept calls VisitKeyValuePair.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record KeyValuePairTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitKeyValuePair(this);
}
