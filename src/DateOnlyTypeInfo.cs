/*
 * Marks a DateOnly type and dispatches to the visitor's VisitDateOnly method.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record DateOnlyTypeInfo : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor)
        where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitDateOnly(this);
}
