/*
 * Computes a set of name strings for a type. Only F# unions can yield a non-empty set. The record
 * struct is a visitor: a caller dispatches a type-info node to the matching Visit method, and that
 * method returns the set. Every kind other than a union returns the empty set without looking at
 * its contents, so element, key or member types are never visited from here. For a reference-type
 * union with more than one case, the result holds a dotted name for each case that carries fields,
 * built from the symbol the visitor was created with rather than from the visited node.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Galveto.MessagePack.SourceGenerators.Generators
{
    /// <summary>
    /// The positional parameter supplies the symbol that VisitFSharpUnion consults, while the node
    /// passed to each Visit method supplies only the union's cases. Nothing here checks that the
    /// two describe the same type, so a caller must construct the visitor with the symbol of the
    /// type whose info it visits.
    /// </summary>
    public readonly record struct AdditionalWriteTypes(EquatableTypeSymbol TypeSymbol) : ITypeInfoVisitor<ImmutableHashSet<string>>
    {
        /// <summary>
        /// Declaring a private field with the parameter's name stops the compiler from synthesizing
        /// a public TypeSymbol property, so the symbol is reachable only inside the struct;
        /// record-struct equality still compares this field.
        /// </summary>
        private readonly EquatableTypeSymbol TypeSymbol = TypeSymbol;

        /// <summary>
        /// Scalar and leaf kinds return the shared empty instance, which costs no allocation per
        /// call.
        /// </summary>
        public ImmutableHashSet<string> VisitUnknown(UnknownTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitBool(BoolTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitByte(ByteTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitChar(CharTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitDouble(DoubleTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFloat(FloatTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInt(IntTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitLong(LongTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitSByte(SByteTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitShort(ShortTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitUInt(UIntTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitULong(ULongTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitUShort(UShortTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitDateOnly(DateOnlyTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitDateTime(DateTimeTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitDateTimeOffset(DateTimeOffsetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFSharpOption(FSharpOptionTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFSharpResult(FSharpResultTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFSharpUnit(FSharpUnitTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitGuid(GuidTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitNullable(NullableTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitString(StringTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitTimeOnly(TimeOnlyTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitTimeSpan(TimeSpanTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitUri(UriTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        /// <summary>
        /// Collection kinds also return empty and do not recurse into their element or key types,
        /// so a union nested inside a list or dictionary adds nothing to the result of this visit;
        /// that nesting has to be reached by whatever code walks those types itself.
        /// </summary>
        public ImmutableHashSet<string> VisitArray(ArrayTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitDictionary(DictionaryTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFrozenDictionary(FrozenDictionaryTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFrozenSet(FrozenSetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFSharpList(FSharpListTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFSharpMap(FSharpMapTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFSharpSet(FSharpSetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitHashSet(HashSetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitImmutableArray(ImmutableArrayTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitImmutableDictionary(ImmutableDictionaryTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitImmutableHashSet(ImmutableHashSetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitImmutableList(ImmutableListTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitImmutableQueue(ImmutableQueueTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitImmutableSortedDictionary(ImmutableSortedDictionaryTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitImmutableSortedSet(ImmutableSortedSetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitImmutableStack(ImmutableStackTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceCollection(InterfaceCollectionTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceDictionary(InterfaceDictionaryTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceEnumerable(InterfaceEnumerableTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceImmutableDictionary(InterfaceImmutableDictionaryTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceImmutableList(InterfaceImmutableListTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceImmutableQueue(InterfaceImmutableQueueTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceImmutableSet(InterfaceImmutableSetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceImmutableStack(InterfaceImmutableStackTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceList(InterfaceListTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceReadOnlyCollection(InterfaceReadOnlyCollectionTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceReadOnlyDictionary(InterfaceReadOnlyDictionaryTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceReadOnlyList(InterfaceReadOnlyListTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceReadOnlySet(InterfaceReadOnlySetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitInterfaceSet(InterfaceSetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitKeyValuePair(KeyValuePairTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitLinkedList(LinkedListTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitList(ListTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitQueue(QueueTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitSortedDictionary(SortedDictionaryTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitSortedSet(SortedSetTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitSortedList(SortedListTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitStack(StackTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        /// <summary>
        /// Classes, structs, records, F# records, enums and tuples likewise contribute nothing, and
        /// their members are not inspected.
        /// </summary>
        public ImmutableHashSet<string> VisitClassStruct(ClassStructTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitRecord(RecordTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitFSharpRecord(FSharpRecordTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitEnum(EnumTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;
        public ImmutableHashSet<string> VisitTuple(TupleTypeInfo typeInfo) => ImmutableHashSet<string>.Empty;

        /// <summary>
        /// Returns names only for a reference-type union with at least two cases, one name per case
        /// that has fields. Example: with FullyQualifiedName "N.Shape" and cases Circle (one
        /// field), Square (two fields) and Empty (no fields), the result is {"N.Shape.Circle",
        /// "N.Shape.Square"}.
        /// </summary>
        public ImmutableHashSet<string> VisitFSharpUnion(FSharpUnionTypeInfo typeInfo)
        {
            // This tests the symbol held by the visitor, not the visited node, so a union compiled
            // as a value type returns empty no matter how many cases or fields it has.
            if (TypeSymbol.TypeSymbol.IsValueType)
            {
                return ImmutableHashSet<string>.Empty;
            }

            // Cases and each case's Fields are read through their Array property, so both are
            // assumed to be non-null arrays here.
            var cases = typeInfo.Cases;

            // Zero or one case returns empty before any filtering. Two cases that are both
            // fieldless pass this check but are then removed by the filter below, so a non-empty
            // result needs at least two cases and at least one of them with fields.
            if (cases.Array.Length <= 1)
            {
                return ImmutableHashSet<string>.Empty;
            }

            // Read once outside the lambda so every case name gets the same prefix; the prefix is
            // joined to the case name with a single dot and neither part is altered.
            var fullyQualifiedName = TypeSymbol.FullyQualifiedName;
            // The result is a set, so two cases with the same name would collapse into one entry
            // and the order of cases is not kept. Callers must not rely on order or on the count
            // matching the number of cases.
            return cases.Array
                .Where(@case => @case.Fields.Array.Length > 0)
                .Select(@case => fullyQualifiedName + "." + @case.Name)
                .ToImmutableHashSet();
        }
    }
}
