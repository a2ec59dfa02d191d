/*
 * A data-free type description that Accept routes to the visitor's VisitBool.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record BoolTypeInfo() : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitBool(this);
}
