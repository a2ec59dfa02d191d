/*
 * Implementers route a visitor to its matching method through the generic Accept.
 */
namespace Galveto.MessagePack.SourceGenerators;

public interface ITypeInfo
{
    TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult>;
}
