/*
 * Describes an F# option or value option by its item type, dispatching to VisitFSharpOption.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record FSharpOptionTypeInfo(
    EquatableTypeSymbol Item,
    bool IsValueOption) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor)
        where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitFSharpOption(this);
}
