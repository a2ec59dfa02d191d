/*
 * Marks a DateTimeOffset type; Accept hands this record to the visitor's VisitDateTimeOffset.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record DateTimeOffsetTypeInfo : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor)
        where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitDateTimeOffset(this);
}
