/*
 * Routes UInt type descriptions to the visitor's VisitUInt method through double dispatch.
 */
namespace Galveto.MessagePack.SourceGenerators;
public sealed record UIntTypeInfo : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitUInt(this);
}
