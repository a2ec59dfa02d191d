/*
 * Marks the F# unit type; Accept hands this record to VisitFSharpUnit.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record FSharpUnitTypeInfo : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor)
        where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitFSharpUnit(this);
}
