/*
 * Describes an F# Result type by its Ok and Error types, dispatching to VisitFSharpResult.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record FSharpResultTypeInfo(
    EquatableTypeSymbol Ok,
    EquatableTypeSymbol Error) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor)
        where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitFSharpResult(this);
}
