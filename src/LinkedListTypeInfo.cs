/*
 * Carries one element type; Accept hands this record to the visitor's VisitLinkedList.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record LinkedListTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitLinkedList(this);
}
