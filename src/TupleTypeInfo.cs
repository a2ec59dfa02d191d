/*
 * Describes a tuple type by the symbols of its items and whether it is a value tuple, and Accept
 * routes it to VisitTuple.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record TupleTypeInfo(
    EquatableArray<EquatableTypeSymbol> Items,
    bool IsValueTuple)
    : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitTuple(this);
}
