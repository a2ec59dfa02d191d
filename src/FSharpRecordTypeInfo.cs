/*
 * Carries pairs of property name and NestedTypeInfo but no constructor count, unlike
 * ClassStructTypeInfo; Accept calls VisitFSharpRecord.
 */
using System.Collections.Generic;

namespace Galveto.MessagePack.SourceGenerators;

public sealed record FSharpRecordTypeInfo(EquatableArray<KeyValuePair<string, NestedTypeInfo>> Properties) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> => visitor.VisitFSharpRecord(this);
}
