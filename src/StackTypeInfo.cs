/*
 * Carries one element type; Accept hands this record to the visitor's VisitStack.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record StackTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitStack(this);
}
