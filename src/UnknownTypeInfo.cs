/*
 * Keeps the raw type symbol, so visitors reaching VisitUnknown can still name the type.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record UnknownTypeInfo(EquatableTypeSymbol TypeSymbol) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitUnknown(this);
}
