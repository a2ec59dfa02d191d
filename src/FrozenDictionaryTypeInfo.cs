/*
 * Holds key and value type symbols and dispatches itself to the visitor's VisitFrozenDictionary.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record FrozenDictionaryTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
	/// <summary>
	/// Because TVisitor is a type parameter, struct visitors are called without boxing.
	/// </summary>
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitFrozenDictionary(this);
}
