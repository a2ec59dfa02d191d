/*
 * Carries pairs of property name and NestedTypeInfo plus a constructor parameter count; record
 * equality compares both.
 */
using System.Collections.Generic;

namespace Galveto.MessagePack.SourceGenerators;

public sealed record ClassStructTypeInfo(EquatableArray<KeyValuePair<string, NestedTypeInfo>> Properties, int ConstructorParameterCount) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitClassStruct(this);
}
