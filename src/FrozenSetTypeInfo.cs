/*
 * Holds one element type symbol and dispatches itself to the visitor's VisitFrozenSet.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record FrozenSetTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitFrozenSet(this);
}
