/*
 * Holds key and value type symbols and dispatches itself to the visitor's VisitDictionary.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record DictionaryTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitDictionary(this);
}
