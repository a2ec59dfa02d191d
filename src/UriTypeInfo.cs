/*
 * Has no fields, so all instances are equal, and Accept calls VisitUri.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record UriTypeInfo : ITypeInfo
{
	public TResult Accept<TVisitor, TResult>(TVisitor visitor)
		where TVisitor : ITypeInfoVisitor<TResult>
		=> visitor.VisitUri(this);
}
