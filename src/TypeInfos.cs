/*
 * Describes collection shapes as records: immutable collections, plus collection, dictionary and
 * enumerable interfaces. Each record holds its element type, or its key and value types, as
 * EquatableTypeSymbol. Its Accept passes the record to the matching Visit method of an
 * ITypeInfoVisitor, so a visitor handles each shape without type tests and returns a TResult.
 * Because these are records, two instances of one type with equal component symbols compare equal.
 */
namespace Galveto.MessagePack.SourceGenerators;

public sealed record ImmutableArrayTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    /// <summary>
    /// The visitor is a generic type parameter, so a struct visitor is called without boxing.
    /// TResult appears only in the constraint, so it cannot be inferred and callers must give both
    /// type arguments.
    /// </summary>
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitImmutableArray(this);
}

/// <summary>
/// Key and Value are positional, so deconstruction yields them in that order.
/// </summary>
public sealed record ImmutableDictionaryTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitImmutableDictionary(this);
}

public sealed record ImmutableHashSetTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitImmutableHashSet(this);
}

public sealed record ImmutableListTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitImmutableList(this);
}

public sealed record ImmutableQueueTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitImmutableQueue(this);
}

/// <summary>
/// This is a distinct record type, so visitors reach VisitImmutableSortedDictionary. It never
/// compares equal to an ImmutableDictionaryTypeInfo with the same Key and Value, because record
/// equality also checks the runtime type.
/// </summary>
public sealed record ImmutableSortedDictionaryTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitImmutableSortedDictionary(this);
}

public sealed record ImmutableSortedSetTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitImmutableSortedSet(this);
}

public sealed record ImmutableStackTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitImmutableStack(this);
}

public sealed record InterfaceCollectionTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitInterfaceCollection(this);
}

public sealed record InterfaceDictionaryTypeInfo(EquatableTypeSymbol Key, EquatableTypeSymbol Value) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitInterfaceDictionary(this);
}

public sealed record InterfaceEnumerableTypeInfo(EquatableTypeSymbol Element) : ITypeInfo
{
    public TResult Accept<TVisitor, TResult>(TVisitor visitor) where TVisitor : ITypeInfoVisitor<TResult> =>
        visitor.VisitInterfaceEnumerable(this);
}
