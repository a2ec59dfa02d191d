/*
 * Carries one element type; Accept hands this record to the visitor's VisitList.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record ListTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitList(this);
}
