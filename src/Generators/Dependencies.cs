/*
 * Maps each kind of type description to the set of other types it relies on, each wrapped in a
 * Unit that carries the UnitType this struct was created with. Leaf kinds such as the numeric
 * types, bool, char, string, Guid, DateTime, the F# unit and unknown types yield an empty set.
 * DateOnly, DateTimeOffset, TimeOnly, TimeSpan and Uri yield fixed system types looked up by
 * metadata name. Containers yield their element, key or value types. For many collection kinds the
 * answer depends on UnitType: Read gets a concrete type built through the SemanticModel's
 * Compilation, while Write gets the element types themselves, and several visit methods forward to
 * VisitInterfaceEnumerable or VisitFrozenDictionary to share that split.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Galveto.MessagePack.SourceGenerators.Generators;

/// <summary>
/// Holds the SemanticModel used to find and construct type symbols and the UnitType put on every
/// Unit that is not built with an explicit Read or Write. As a readonly record struct, two
/// instances with the same model and UnitType compare equal.
/// </summary>
public readonly record struct Dependencies(SemanticModel SemanticModel, UnitType UnitType) : ITypeInfoVisitor<ImmutableHashSet<Unit>>
{
    /// <summary>
    /// DateOnly depends on System.Int32 alone, found in the compilation by its metadata name and
    /// tagged with the current UnitType.
    /// </summary>
    public ImmutableHashSet<Unit> VisitDateOnly(DateOnlyTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(
            // System.Int32
            new Unit(
                new EquatableTypeSymbol(SemanticModel.Compilation.GetTypeByMetadataName("System.Int32")),
                UnitType));
    }

    /// <summary>
    /// DateTime is a leaf here, so no further types are collected.
    /// </summary>
    public ImmutableHashSet<Unit> VisitDateTime(DateTimeTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// DateTimeOffset relies on two system types, System.DateTime and System.Int32, both looked up
    /// by metadata name and tagged with the current UnitType.
    /// </summary>
    public ImmutableHashSet<Unit> VisitDateTimeOffset(DateTimeOffsetTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(
            // System.DateTime
            new Unit(
                new EquatableTypeSymbol(SemanticModel.Compilation.GetTypeByMetadataName("System.DateTime")),
                UnitType),
            // System.Int32
            new Unit(
                new EquatableTypeSymbol(SemanticModel.Compilation.GetTypeByMetadataName("System.Int32")),
                UnitType));
    }

    /// <summary>
    /// An F# option depends only on its item type; typeInfo.Item goes into the Unit as it is, with
    /// no new symbol built.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFSharpOption(FSharpOptionTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Item, UnitType));
    }

    /// <summary>
    /// Both the Ok and the Error type of an F# result become Units under the current UnitType.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFSharpResult(FSharpResultTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Ok, UnitType), new Unit(typeInfo.Error, UnitType));
    }

    /// <summary>
    /// The F# unit type has nothing inside it to collect.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFSharpUnit(FSharpUnitTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// Guid is treated as a leaf with no dependencies.
    /// </summary>
    public ImmutableHashSet<Unit> VisitGuid(GuidTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// A nullable value depends on the TypeSymbol member of its description, handed to the Unit
    /// unchanged.
    /// </summary>
    public ImmutableHashSet<Unit> VisitNullable(NullableTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.TypeSymbol, UnitType));
    }

    /// <summary>
    /// Strings are leaves, so the set is empty.
    /// </summary>
    public ImmutableHashSet<Unit> VisitString(StringTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// TimeOnly depends on System.Int64 only.
    /// </summary>
    public ImmutableHashSet<Unit> VisitTimeOnly(TimeOnlyTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(
            // System.Int64
            new Unit(
                new EquatableTypeSymbol(SemanticModel.Compilation.GetTypeByMetadataName("System.Int64")),
                UnitType));
    }

    /// <summary>
    /// TimeSpan also depends on System.Int64 only, giving the same kind of set as TimeOnly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitTimeSpan(TimeSpanTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(
            // System.Int64
            new Unit(
                new EquatableTypeSymbol(SemanticModel.Compilation.GetTypeByMetadataName("System.Int64")),
                UnitType));
    }

    /// <summary>
    /// A Uri depends on System.String, looked up by metadata name.
    /// </summary>
    public ImmutableHashSet<Unit> VisitUri(UriTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(
            // System.String
            new Unit(
                new EquatableTypeSymbol(SemanticModel.Compilation.GetTypeByMetadataName("System.String")),
                UnitType));
    }

    /// <summary>
    /// An array depends on its element type under the same UnitType, whether reading or writing.
    /// </summary>
    public ImmutableHashSet<Unit> VisitArray(ArrayTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// Unlike VisitFrozenDictionary, this returns the key and value types for both Read and Write
    /// and builds no Dictionary symbol.
    /// </summary>
    public ImmutableHashSet<Unit> VisitDictionary(DictionaryTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(
            new Unit(typeInfo.Key, UnitType),
            new Unit(typeInfo.Value, UnitType));
    }

    /// <summary>
    /// Read and Write differ here. Read needs a single Dictionary&lt;Key, Value&gt; built from the
    /// two symbols, while Write needs the key and value types themselves. For example, with key int
    /// and value string, Read yields one Unit for Dictionary&lt;int, string&gt; and Write yields
    /// Units for int and string. The sorted, interface and read-only dictionary kinds forward here,
    /// so a change affects all of them. Any UnitType other than Read or Write throws.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFrozenDictionary(FrozenDictionaryTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(CreateDictionaryTypeSymbol(SemanticModel,
                    typeInfo.Key.TypeSymbol,
                    typeInfo.Value.TypeSymbol)), UnitType.Read)),
            UnitType.Write =>
                ImmutableHashSet.Create(new Unit(typeInfo.Key, UnitType.Write),
                    new Unit(typeInfo.Value, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// Looks up the open generic Dictionary`2, where `2 is the arity in metadata-name form, and
    /// closes it over the key and value types. It throws if the compilation cannot find the type.
    /// </summary>
    private static ITypeSymbol CreateDictionaryTypeSymbol(SemanticModel semanticModel, ITypeSymbol keyType,
        ITypeSymbol valueType)
    {
        var dictionaryTypeSymbol =
            semanticModel.Compilation.GetTypeByMetadataName("System.Collections.Generic.Dictionary`2")
            ?? throw new System.Exception(
                "Could not find System.Collections.Generic.Dictionary<TKey, TValue> type symbol");
        return dictionaryTypeSymbol.Construct(keyType, valueType);
    }

    /// <summary>
    /// With Read, a frozen set is represented by HashSet&lt;Element&gt;. With Write, it depends on
    /// the element type directly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFrozenSet(FrozenSetTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(CreateHashSetTypeSymbol(SemanticModel,
                    typeInfo.Element.TypeSymbol)), UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// Builds HashSet&lt;T&gt; from the open HashSet`1 symbol, throwing if it cannot be found.
    /// VisitFrozenSet, VisitInterfaceReadOnlySet and VisitInterfaceSet share it.
    /// </summary>
    private static ITypeSymbol CreateHashSetTypeSymbol(SemanticModel semanticModel, ITypeSymbol elementType)
    {
        var hashSetTypeSymbol = semanticModel.Compilation.GetTypeByMetadataName("System.Collections.Generic.HashSet`1")
                                ?? throw new System.Exception(
                                    "Could not find System.Collections.Generic.HashSet<T> type symbol");
        return hashSetTypeSymbol.Construct(elementType);
    }

    /// <summary>
    /// An F# list depends on its element type under the current UnitType.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFSharpList(FSharpListTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// An F# map depends on its key and value types under the current UnitType, with no concrete
    /// dictionary built.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFSharpMap(FSharpMapTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(
            new Unit(typeInfo.Key, UnitType),
            new Unit(typeInfo.Value, UnitType));
    }

    /// <summary>
    /// An F# set depends on its element type alone.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFSharpSet(FSharpSetTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// A HashSet depends on its element type for both Read and Write, unlike FrozenSet.
    /// </summary>
    public ImmutableHashSet<Unit> VisitHashSet(HashSetTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// ImmutableArray ignores the Read/Write split. In both cases the dependency is a
    /// one-dimensional array of the element type made by CreateArrayTypeSymbol, tagged with the
    /// current UnitType.
    /// </summary>
    public ImmutableHashSet<Unit> VisitImmutableArray(ImmutableArrayTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(
            new Unit(
                new EquatableTypeSymbol(
                    SemanticModel.Compilation.CreateArrayTypeSymbol(typeInfo.Element.TypeSymbol)),
                UnitType));
    }

    /// <summary>
    /// Key and value are taken directly, unlike the interface form of an immutable dictionary,
    /// which goes through VisitFrozenDictionary.
    /// </summary>
    public ImmutableHashSet<Unit> VisitImmutableDictionary(ImmutableDictionaryTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Key, UnitType), new Unit(typeInfo.Value, UnitType));
    }

    /// <summary>
    /// An immutable hash set depends on its element type directly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitImmutableHashSet(ImmutableHashSetTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// An immutable list depends on its element type directly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitImmutableList(ImmutableListTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// A target-typed new wraps the element in an InterfaceEnumerableTypeInfo. With Read, the queue
    /// therefore depends on an array of the element; with Write, on the element itself.
    /// </summary>
    public ImmutableHashSet<Unit> VisitImmutableQueue(ImmutableQueueTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    /// <summary>
    /// Takes the frozen-dictionary path, so Read yields Dictionary&lt;Key, Value&gt; and Write
    /// yields the key and value types.
    /// </summary>
    public ImmutableHashSet<Unit> VisitImmutableSortedDictionary(ImmutableSortedDictionaryTypeInfo typeInfo) =>
        VisitFrozenDictionary(new(typeInfo.Key, typeInfo.Value));

    /// <summary>
    /// A sorted immutable set is treated as an enumerable, which yields an element array on Read.
    /// </summary>
    public ImmutableHashSet<Unit> VisitImmutableSortedSet(ImmutableSortedSetTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    /// <summary>
    /// An immutable stack is treated as an enumerable as well.
    /// </summary>
    public ImmutableHashSet<Unit> VisitImmutableStack(ImmutableStackTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    /// <summary>
    /// With Read, the collection interface is represented by List&lt;Element&gt;. With Write, it
    /// depends on the element type directly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceCollection(InterfaceCollectionTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(CreateListTypeSymbol(SemanticModel, typeInfo.Element.TypeSymbol)),
                UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// Closes the open List`1 over the element type, throwing if it is absent. Used by
    /// VisitInterfaceCollection and VisitInterfaceList.
    /// </summary>
    private static ITypeSymbol CreateListTypeSymbol(SemanticModel semanticModel, ITypeSymbol elementType)
    {
        var listTypeSymbol = semanticModel.Compilation.GetTypeByMetadataName("System.Collections.Generic.List`1")
                             ?? throw new System.Exception(
                                 "Could not find System.Collections.Generic.List<T> type symbol");
        return listTypeSymbol.Construct(elementType);
    }

    /// <summary>
    /// The dictionary interface shares the frozen-dictionary rules for Read and Write.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceDictionary(InterfaceDictionaryTypeInfo typeInfo) =>
        VisitFrozenDictionary(new(typeInfo.Key, typeInfo.Value));

    /// <summary>
    /// Many kinds forward here, including queues, stacks, immutable sorted sets and the immutable
    /// queue and stack interfaces. For example, with element string, Read yields string[] and Write
    /// yields string. Other UnitType values throw.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceEnumerable(InterfaceEnumerableTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(
                    SemanticModel.Compilation.CreateArrayTypeSymbol(typeInfo.Element.TypeSymbol)), UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// The immutable dictionary interface shares the frozen-dictionary rules.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceImmutableDictionary(InterfaceImmutableDictionaryTypeInfo typeInfo) =>
        VisitFrozenDictionary(new(typeInfo.Key, typeInfo.Value));

    /// <summary>
    /// With Read, the immutable list interface is represented by ImmutableList&lt;Element&gt;. With
    /// Write, it depends on the element type directly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceImmutableList(InterfaceImmutableListTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(CreateImmutableListTypeSymbol(SemanticModel, typeInfo.Element.TypeSymbol)),
                UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// Constructs ImmutableList&lt;T&gt; from its open metadata name, throwing if the compilation
    /// lacks it.
    /// </summary>
    private static ITypeSymbol CreateImmutableListTypeSymbol(SemanticModel semanticModel, ITypeSymbol elementType)
    {
        var listTypeSymbol =
            semanticModel.Compilation.GetTypeByMetadataName("System.Collections.Immutable.ImmutableList`1")
            ?? throw new System.Exception(
                "Could not find System.Collections.Immutable.ImmutableList<T> type symbol");
        return listTypeSymbol.Construct(elementType);
    }

    /// <summary>
    /// The immutable queue interface follows the enumerable rules.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceImmutableQueue(InterfaceImmutableQueueTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    /// <summary>
    /// With Read, the immutable set interface is represented by ImmutableHashSet&lt;Element&gt;.
    /// With Write, it depends on the element type directly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceImmutableSet(InterfaceImmutableSetTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(
                    CreateImmutableHashSetTypeSymbol(SemanticModel, typeInfo.Element.TypeSymbol)),
                UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// Constructs ImmutableHashSet&lt;T&gt; from the open ImmutableHashSet`1 symbol, throwing if
    /// the compilation lacks it.
    /// </summary>
    private static ITypeSymbol CreateImmutableHashSetTypeSymbol(SemanticModel semanticModel, ITypeSymbol elementType)
    {
        var hashSetTypeSymbol =
            semanticModel.Compilation.GetTypeByMetadataName("System.Collections.Immutable.ImmutableHashSet`1")
            ?? throw new System.Exception(
                "Could not find System.Collections.Immutable.ImmutableHashSet<T> type symbol");
        return hashSetTypeSymbol.Construct(elementType);
    }

    /// <summary>
    /// The immutable stack interface follows the enumerable rules.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceImmutableStack(InterfaceImmutableStackTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    /// <summary>
    /// Follows the same Read and Write rules as VisitInterfaceCollection: List&lt;Element&gt; on
    /// Read, the element type on Write.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceList(InterfaceListTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(
                    CreateListTypeSymbol(SemanticModel, typeInfo.Element.TypeSymbol)),
                UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// Gives the same result as VisitInterfaceEnumerable, an element array on Read and the element
    /// type on Write, but builds it inline instead of forwarding.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceReadOnlyCollection(InterfaceReadOnlyCollectionTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(
                    SemanticModel.Compilation.CreateArrayTypeSymbol(typeInfo.Element.TypeSymbol)), UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// The read-only dictionary interface shares the frozen-dictionary rules.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceReadOnlyDictionary(InterfaceReadOnlyDictionaryTypeInfo typeInfo) =>
        VisitFrozenDictionary(new(typeInfo.Key, typeInfo.Value));

    /// <summary>
    /// A read-only list is also represented by an element array on Read.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceReadOnlyList(InterfaceReadOnlyListTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(
                    SemanticModel.Compilation.CreateArrayTypeSymbol(typeInfo.Element.TypeSymbol)), UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// With Read, a read-only set is represented by HashSet&lt;Element&gt;, the same as FrozenSet.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceReadOnlySet(InterfaceReadOnlySetTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(
                    CreateHashSetTypeSymbol(SemanticModel, typeInfo.Element.TypeSymbol)),
                UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// With Read, a set interface is also represented by HashSet&lt;Element&gt;. With Write, it
    /// depends on the element type directly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInterfaceSet(InterfaceSetTypeInfo typeInfo)
    {
        return UnitType switch
        {
            UnitType.Read => ImmutableHashSet.Create(new Unit(
                new EquatableTypeSymbol(
                    CreateHashSetTypeSymbol(SemanticModel, typeInfo.Element.TypeSymbol)),
                UnitType.Read)),
            UnitType.Write => ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType.Write)),
            _ => throw new System.Exception("Should be unreachable")
        };
    }

    /// <summary>
    /// A key-value pair depends on both of its component types under the current UnitType.
    /// </summary>
    public ImmutableHashSet<Unit> VisitKeyValuePair(KeyValuePairTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Key, UnitType), new Unit(typeInfo.Value, UnitType));
    }

    /// <summary>
    /// A linked list depends on its element type directly.
    /// </summary>
    public ImmutableHashSet<Unit> VisitLinkedList(LinkedListTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// A List depends on its element type directly, whatever the UnitType.
    /// </summary>
    public ImmutableHashSet<Unit> VisitList(ListTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// A Queue takes the enumerable path, so Read yields an element array.
    /// </summary>
    public ImmutableHashSet<Unit> VisitQueue(QueueTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    /// <summary>
    /// A SortedDictionary yields Dictionary&lt;Key, Value&gt; on Read through the frozen-dictionary
    /// path.
    /// </summary>
    public ImmutableHashSet<Unit> VisitSortedDictionary(SortedDictionaryTypeInfo typeInfo) =>
        VisitFrozenDictionary(new(typeInfo.Key, typeInfo.Value));

    /// <summary>
    /// A SortedList also goes through the frozen-dictionary path.
    /// </summary>
    public ImmutableHashSet<Unit> VisitSortedList(SortedListTypeInfo typeInfo) =>
        VisitFrozenDictionary(new(typeInfo.Key, typeInfo.Value));

    /// <summary>
    /// Unlike ImmutableSortedSet, which yields an array on Read, a SortedSet depends on its element
    /// type for both Read and Write.
    /// </summary>
    public ImmutableHashSet<Unit> VisitSortedSet(SortedSetTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.Element, UnitType));
    }

    /// <summary>
    /// A Stack takes the enumerable path.
    /// </summary>
    public ImmutableHashSet<Unit> VisitStack(StackTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    /// <summary>
    /// Nothing further is collected for a type the generator could not classify.
    /// </summary>
    public ImmutableHashSet<Unit> VisitUnknown(UnknownTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    public ImmutableHashSet<Unit> VisitClassStruct(ClassStructTypeInfo typeInfo)
    {
        // UnitType is copied to a local because a lambda inside a struct may not capture this, so
        // reading the property inside Select would not compile.
        var unitType = UnitType;
        // Each property's type becomes one Unit. A type with no properties gives an empty set.
        return typeInfo.Properties.Array.Select(pair => new Unit(pair.Value.TypeSymbol, unitType)).ToImmutableHashSet();
    }

    /// <summary>
    /// An enum depends only on its underlying integral type.
    /// </summary>
    public ImmutableHashSet<Unit> VisitEnum(EnumTypeInfo typeInfo)
    {
        return ImmutableHashSet.Create(new Unit(typeInfo.UnderlyingType, UnitType));
    }

    public ImmutableHashSet<Unit> VisitFSharpRecord(FSharpRecordTypeInfo typeInfo)
    {
        // Copied for the same struct lambda-capture reason as in VisitClassStruct.
        var unitType = UnitType;
        // Each record property's type becomes one Unit under the current UnitType.
        return typeInfo.Properties.Array.Select(pair => new Unit(pair.Value.TypeSymbol, unitType))
            .ToImmutableHashSet();
    }

    public ImmutableHashSet<Unit> VisitFSharpUnion(FSharpUnionTypeInfo typeInfo)
    {
        // Copied because the lambdas below cannot capture this inside a struct.
        var unitType = UnitType;
        // Fields of every case are flattened into one sequence, so a case with no fields adds
        // nothing.
        return typeInfo.Cases.Array
            .SelectMany(pair => pair.Fields.Array)
            .Select(field => new Unit(field.Value.TypeSymbol, unitType))
            .ToImmutableHashSet();
    }

    public ImmutableHashSet<Unit> VisitRecord(RecordTypeInfo typeInfo)
    {
        // Copied for the struct lambda-capture reason.
        var unitType = UnitType;
        // Each property's type becomes one Unit under the current UnitType.
        return typeInfo.Properties.Array.Select(pair => new Unit(pair.Value.TypeSymbol, unitType))
            .ToImmutableHashSet();
    }

    public ImmutableHashSet<Unit> VisitTuple(TupleTypeInfo typeInfo)
    {
        // Copied for the struct lambda-capture reason.
        var unitType = UnitType;
        // Unlike the property-based methods, each item's TypeSymbol is wrapped in a new
        // EquatableTypeSymbol before going into its Unit.
        return typeInfo.Items.Array.Select(symbol => new Unit(new EquatableTypeSymbol(symbol.TypeSymbol), unitType))
            .ToImmutableHashSet();
    }

    /// <summary>
    /// bool is a leaf, so there is nothing to collect.
    /// </summary>
    public ImmutableHashSet<Unit> VisitBool(BoolTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// byte is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitByte(ByteTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// char is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitChar(CharTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// double is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitDouble(DoubleTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// float is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitFloat(FloatTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// int is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitInt(IntTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// long is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitLong(LongTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// sbyte is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitSByte(SByteTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// short is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitShort(ShortTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// uint is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitUInt(UIntTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// ulong is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitULong(ULongTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }

    /// <summary>
    /// ushort is a leaf.
    /// </summary>
    public ImmutableHashSet<Unit> VisitUShort(UShortTypeInfo typeInfo)
    {
        return ImmutableHashSet<Unit>.Empty;
    }
}
