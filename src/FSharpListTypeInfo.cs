/*
 * Holds one element type symbol and routes any visitor to its VisitFSharpList method.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record FSharpListTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitFSharpList(this);
}
