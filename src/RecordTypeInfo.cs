/*
 * Describes a record type as named properties, each typed by a NestedTypeInfo, and Accept routes
 * it to VisitRecord.
 */
using System.Collections.Generic;

namespace Galveto.MessagePack.SourceGenerators;

public sealed record RecordTypeInfo(
    EquatableArray<KeyValuePair<string, NestedTypeInfo>> Properties)
    : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitRecord(this);
}
