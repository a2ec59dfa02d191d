/*
 * Has no fields, so every instance compares equal, and Accept calls VisitString.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record StringTypeInfo : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitString(this);
}
