/*
 * Wraps a single type symbol, compared by value, and dispatches itself to VisitNullable.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record NullableTypeInfo(EquatableTypeSymbol TypeSymbol) : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitNullable(this);
}
