/*
 * Routes ULong type descriptions to the visitor's VisitULong method through double dispatch.
 */
namespace Galveto.MessagePack.SourceGenerators;
public sealed record ULongTypeInfo : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitULong(this);
}
