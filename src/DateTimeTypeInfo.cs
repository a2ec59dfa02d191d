/*
 * Marks a DateTime type; Accept hands this record to the visitor's VisitDateTime method.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record DateTimeTypeInfo : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor)
        where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitDateTime(this);
}
