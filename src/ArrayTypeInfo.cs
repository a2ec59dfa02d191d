/*
 * Holds an array's element type symbol, with record value equality, and dispatches itself to the
 * visitor's VisitArray.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record ArrayTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitArray(this);
}
