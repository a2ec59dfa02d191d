/*
 * Declares the visitor contract over type-info classes: one Visit method per class, each taking
 * that class and returning a TResult. Adding a type-info class and its Visit method here forces
 * every implementer to add that method before it compiles again. TResult is covariant, so a
 * visitor that produces a derived result can be used where a base result is expected. Because
 * ITypeInfo.Accept takes the visitor as a constrained type parameter, a struct visitor can be
 * passed without boxing.
 */
namespace Galveto.MessagePack.SourceGenerators;

public interface ITypeInfoVisitor<out TResult>
{
    /// <summary>
    /// Visits for single-value types such as dates, times, Guid, Uri, string, Nullable, and F#
    /// option, result and unit.
    /// </summary>
    TResult VisitDateOnly(DateOnlyTypeInfo typeInfo);
    TResult VisitDateTimeOffset(DateTimeOffsetTypeInfo typeInfo);
    TResult VisitDateTime(DateTimeTypeInfo typeInfo);
    TResult VisitFSharpOption(FSharpOptionTypeInfo typeInfo);
    TResult VisitFSharpResult(FSharpResultTypeInfo typeInfo);
    TResult VisitFSharpUnit(FSharpUnitTypeInfo typeInfo);
    TResult VisitGuid(GuidTypeInfo typeInfo);
    TResult VisitNullable(NullableTypeInfo typeInfo);
    TResult VisitString(StringTypeInfo typeInfo);
    TResult VisitTimeOnly(TimeOnlyTypeInfo typeInfo);
    TResult VisitTimeSpan(TimeSpanTypeInfo typeInfo);
    TResult VisitUri(UriTypeInfo typeInfo);

    /// <summary>
    /// Visits for collection and dictionary shapes, whether concrete, immutable, frozen, F# or
    /// interface-typed, plus KeyValuePair.
    /// </summary>
    TResult VisitArray(ArrayTypeInfo typeInfo);
    TResult VisitDictionary(DictionaryTypeInfo typeInfo);
    TResult VisitFrozenDictionary(FrozenDictionaryTypeInfo typeInfo);
    TResult VisitFrozenSet(FrozenSetTypeInfo typeInfo);
    TResult VisitFSharpList(FSharpListTypeInfo typeInfo);
    TResult VisitFSharpMap(FSharpMapTypeInfo typeInfo);
    TResult VisitFSharpSet(FSharpSetTypeInfo typeInfo);
    TResult VisitHashSet(HashSetTypeInfo typeInfo);
    TResult VisitImmutableArray(ImmutableArrayTypeInfo typeInfo);
    TResult VisitImmutableDictionary(ImmutableDictionaryTypeInfo typeInfo);
    TResult VisitImmutableHashSet(ImmutableHashSetTypeInfo typeInfo);
    TResult VisitImmutableList(ImmutableListTypeInfo typeInfo);
    TResult VisitImmutableQueue(ImmutableQueueTypeInfo typeInfo);
    TResult VisitImmutableSortedDictionary(ImmutableSortedDictionaryTypeInfo typeInfo);
    TResult VisitImmutableSortedSet(ImmutableSortedSetTypeInfo typeInfo);
    TResult VisitImmutableStack(ImmutableStackTypeInfo typeInfo);
    TResult VisitInterfaceCollection(InterfaceCollectionTypeInfo typeInfo);
    TResult VisitInterfaceDictionary(InterfaceDictionaryTypeInfo typeInfo);
    TResult VisitInterfaceEnumerable(InterfaceEnumerableTypeInfo typeInfo);
    TResult VisitInterfaceImmutableDictionary(InterfaceImmutableDictionaryTypeInfo typeInfo);
    TResult VisitInterfaceImmutableList(InterfaceImmutableListTypeInfo typeInfo);
    TResult VisitInterfaceImmutableQueue(InterfaceImmutableQueueTypeInfo typeInfo);
    TResult VisitInterfaceImmutableSet(InterfaceImmutableSetTypeInfo typeInfo);
    TResult VisitInterfaceImmutableStack(InterfaceImmutableStackTypeInfo typeInfo);
    TResult VisitInterfaceList(InterfaceListTypeInfo typeInfo);
    TResult VisitInterfaceReadOnlyCollection(InterfaceReadOnlyCollectionTypeInfo typeInfo);
    TResult VisitInterfaceReadOnlyDictionary(InterfaceReadOnlyDictionaryTypeInfo typeInfo);
    TResult VisitInterfaceReadOnlyList(InterfaceReadOnlyListTypeInfo typeInfo);
    TResult VisitInterfaceReadOnlySet(InterfaceReadOnlySetTypeInfo typeInfo);
    TResult VisitInterfaceSet(InterfaceSetTypeInfo typeInfo);
    TResult VisitKeyValuePair(KeyValuePairTypeInfo typeInfo);
    TResult VisitLinkedList(LinkedListTypeInfo typeInfo);
    TResult VisitList(ListTypeInfo typeInfo);
    TResult VisitQueue(QueueTypeInfo typeInfo);
    TResult VisitSortedDictionary(SortedDictionaryTypeInfo typeInfo);
    TResult VisitSortedList(SortedListTypeInfo typeInfo);
    TResult VisitSortedSet(SortedSetTypeInfo typeInfo);
    TResult VisitStack(StackTypeInfo typeInfo);

    /// <summary>
    /// Visits for composite and user-defined shapes: classes or structs, enums, records, F# records
    /// and unions, tuples, and UnknownTypeInfo.
    /// </summary>
    TResult VisitClassStruct(ClassStructTypeInfo typeInfo);
    TResult VisitEnum(EnumTypeInfo typeInfo);
    TResult VisitFSharpRecord(FSharpRecordTypeInfo typeInfo);
    TResult VisitFSharpUnion(FSharpUnionTypeInfo typeInfo);
    TResult VisitRecord(RecordTypeInfo typeInfo);
    TResult VisitTuple(TupleTypeInfo typeInfo);
    TResult VisitUnknown(UnknownTypeInfo typeInfo);

    /// <summary>
    /// Visits for built-in numeric types, bool and char.
    /// </summary>
    TResult VisitBool(BoolTypeInfo typeInfo);
    TResult VisitByte(ByteTypeInfo typeInfo);
    TResult VisitChar(CharTypeInfo typeInfo);
    TResult VisitDouble(DoubleTypeInfo typeInfo);
    TResult VisitFloat(FloatTypeInfo typeInfo);
    TResult VisitInt(IntTypeInfo typeInfo);
    TResult VisitLong(LongTypeInfo typeInfo);
    TResult VisitSByte(SByteTypeInfo typeInfo);
    TResult VisitShort(ShortTypeInfo typeInfo);
    TResult VisitUInt(UIntTypeInfo typeInfo);
    TResult VisitULong(ULongTypeInfo typeInfo);
    TResult VisitUShort(UShortTypeInfo typeInfo);
}
