/*
 * Describes a union type as a list of cases, and Accept hands the whole description to
 * VisitFSharpUnion.
 */
using System.Collections.Generic;

namespace Galveto.MessagePack.SourceGenerators;

public sealed record FSharpUnionTypeInfo(EquatableArray<FSharpUnionTypeInfo.Case> Cases) : ITypeInfo
{
    /// <summary>
    /// Each case pairs its Tag and Name with its named fields, and each field's type is a
    /// NestedTypeInfo.
    /// </summary>
    public readonly record struct Case(
        int Tag,
        string Name,
        EquatableArray<KeyValuePair<string, NestedTypeInfo>> Fields)
        : System.IEquatable<Case>;

    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitFSharpUnion(this);
}
