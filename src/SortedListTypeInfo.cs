namespace Galveto.MessagePack.SourceGenerators;

/// <summary>
/// Only Element takes part in equality, so same-element sorted lists match.
/// </summary>
public sealed record SortedListTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitSortedList(this);
}
