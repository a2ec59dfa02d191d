/*
 * Routes UShort type descriptions to the visitor's VisitUShort method through double dispatch.
 */
namespace Galveto.MessagePack.SourceGenerators;
public sealed record UShortTypeInfo : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitUShort(this);
}
