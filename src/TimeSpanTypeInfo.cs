/*
 * Has no fields, so every instance compares equal, and Accept calls VisitTimeSpan.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record TimeSpanTypeInfo : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitTimeSpan(this);
}
