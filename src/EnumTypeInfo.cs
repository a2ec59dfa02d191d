/*
 * Carries an enum's underlying type; Accept routes it to the visitor's VisitEnum.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record EnumTypeInfo(EquatableTypeSymbol UnderlyingType) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitEnum(this);
}
