namespace Galveto.MessagePack.SourceGenerators;

/// <summary>
/// Key and Value both take part in equality, so same-pair sorted lists match.
/// </summary>
public sealed record SortedListTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitSortedList(this);
}
