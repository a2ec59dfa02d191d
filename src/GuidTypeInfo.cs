/*
 * Marks a Guid type and dispatches to the visitor's VisitGuid.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record GuidTypeInfo : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor)
        where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitGuid(this);
}
