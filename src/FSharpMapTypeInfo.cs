/*
 * Pairs a key and a value type symbol, and Accept dispatches to VisitFSharpMap.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record FSharpMapTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitFSharpMap(this);
}
