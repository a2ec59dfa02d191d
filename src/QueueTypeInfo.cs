/*
 * Carries one element type; Accept hands this record to the visitor's VisitQueue.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record QueueTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitQueue(this);
}
