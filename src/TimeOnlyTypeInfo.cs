/*
 * Has no fields, so every instance compares equal, and Accept calls VisitTimeOnly.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record TimeOnlyTypeInfo : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitTimeOnly(this);
}
