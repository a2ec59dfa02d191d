/*
 * Holds one element type symbol and dispatches itself to the visitor's VisitHashSet.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record HashSetTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitHashSet(this);
}
