/*
 * Holds one element type symbol and dispatches itself to the visitor's VisitFSharpSet.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record FSharpSetTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitFSharpSet(this);
}
