/*
 * Carries one element type; Accept hands this record to the visitor's VisitSortedSet.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record SortedSetTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitSortedSet(this);
}
