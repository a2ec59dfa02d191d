/*
 * Sorts a Roslyn type symbol into one of many ITypeInfo descriptions: keyword primitives; date,
 * time, Guid, string and Uri types; Nullable<T>; F# option, result, unit, list, map, set, record
 * and union types; concrete, frozen and immutable collections and collection interfaces; records,
 * enums, tuples; and plain classes or structs. From is the entry point. It rejects annotated
 * nullable reference types, normalizes other reference types to NotAnnotated, wraps the symbol,
 * and tries four groups in a fixed order: primitive, built-in, collection, general. It falls back
 * to UnknownTypeInfo. Each TryGet method matches one shape by special type, by the fully qualified
 * name of the generic definition, or by F# CompilationMappingAttribute data. It records element or
 * member types for the code that consumes the result.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Galveto.MessagePack.SourceGenerators.Generators;

#pragma warning disable RSEXPERIMENTAL002

/// <summary>
/// Pairs a semantic model with the type symbol being classified. Each public TryGet method tests
/// the stored symbol for exactly one shape. On a match it builds that shape's info and returns
/// true; otherwise it sets the out value to null and returns false.
/// </summary>
public readonly struct CalculateTypeInfo
{
    readonly SemanticModel SemanticModel;
    /// <summary>
    /// The symbol every test reads. When From builds the instance, a reference type here is never
    /// Annotated, because From throws for that case and rewrites None to NotAnnotated beforehand.
    /// </summary>
    readonly ITypeSymbol TypeSymbol;

    public bool TryGetDateOnly(out DateOnlyTypeInfo typeInfo)
    {
        // DateOnly has no SpecialType value, so it is compared by its fully qualified name, like
        // TimeOnly, TimeSpan, Guid, DateTimeOffset and Uri below.
        if (TypeSymbol.FullyQualifiedName == "global::System.DateOnly")
        {
            typeInfo = new DateOnlyTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetDateTime(out DateTimeTypeInfo typeInfo)
    {
        // DateTime does have a SpecialType value, so no name comparison is needed.
        if (TypeSymbol.SpecialType == SpecialType.System_DateTime)
        {
            typeInfo = new DateTimeTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetDateTimeOffset(out DateTimeOffsetTypeInfo typeInfo)
    {
        if (TypeSymbol.FullyQualifiedName == "global::System.DateTimeOffset")
        {
            typeInfo = new DateTimeOffsetTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetFSharpOption(out FSharpOptionTypeInfo typeInfo)
    {
        // Requires a generic named type with exactly one type argument. The definition's name then
        // decides between FSharpValueOption<T> and FSharpOption<T>. Example: for
        // FSharpValueOption<int>, isValueOption is true and the element type is int; any other
        // one-argument generic falls through to false.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition })
        {
            string qualifiedName = originalDefinition.FullyQualifiedName;
            bool isValueOption = qualifiedName == "global::Microsoft.FSharp.Core.FSharpValueOption<T>";

            if (isValueOption || qualifiedName == "global::Microsoft.FSharp.Core.FSharpOption<T>")
            {
                typeInfo = new FSharpOptionTypeInfo(new EquatableTypeSymbol(typeArgument), isValueOption);
                return true;
            }
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetFSharpResult(out FSharpResultTypeInfo typeInfo)
    {
        // IsConstructedFrom compares a definition name that lists two type parameters, so a match
        // guarantees two type arguments. Index 0 is the success type T and index 1 the error type
        // TError, and each is wrapped through the target-typed new.
        typeInfo = IsConstructedFrom("global::Microsoft.FSharp.Core.FSharpResult<T, TError>", out var typeArguments)
            ? new FSharpResultTypeInfo(new(typeArguments[0]), new(typeArguments[1]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetFSharpUnit(out FSharpUnitTypeInfo typeInfo)
    {
        // F# unit is matched by name only; it carries no type arguments, so the info has no
        // payload.
        if (TypeSymbol.FullyQualifiedName == "global::Microsoft.FSharp.Core.Unit")
        {
            typeInfo = new FSharpUnitTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetGuid(out GuidTypeInfo typeInfo)
    {
        if (TypeSymbol.FullyQualifiedName == "global::System.Guid")
        {
            typeInfo = new GuidTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetNullable(out NullableTypeInfo typeInfo)
    {
        // Matches any constructed Nullable<T> through the special type of its generic definition.
        // The single type argument is the underlying value type, e.g. int for int?. This check
        // sits in the built-in group, which From runs before the general group, so int? never
        // reaches the struct analysis.
        if (TypeSymbol is INamedTypeSymbol { OriginalDefinition.SpecialType: SpecialType.System_Nullable_T, TypeArguments: [{ } typeArgument] })
        {
            typeInfo = new NullableTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetString(out StringTypeInfo typeInfo)
    {
        // A string symbol reaching this point carries NotAnnotated, because From throws for
        // string? and rewrites oblivious string before the checks run.
        if (TypeSymbol.SpecialType == SpecialType.System_String)
        {
            typeInfo = new StringTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetTimeOnly(out TimeOnlyTypeInfo typeInfo)
    {
        if (TypeSymbol.FullyQualifiedName == "global::System.TimeOnly")
        {
            typeInfo = new TimeOnlyTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetTimeSpan(out TimeSpanTypeInfo typeInfo)
    {
        if (TypeSymbol.FullyQualifiedName == "global::System.TimeSpan")
        {
            typeInfo = new TimeSpanTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetUri(out UriTypeInfo typeInfo)
    {
        if (TypeSymbol.FullyQualifiedName == "global::System.Uri")
        {
            typeInfo = new UriTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    /// <summary>
    /// Private, so From is the way in, and From normalizes the symbol before any TryGet method sees
    /// it.
    /// </summary>
    CalculateTypeInfo(SemanticModel semanticModel, ITypeSymbol typeSymbol)
    {
        SemanticModel = semanticModel;
        TypeSymbol = typeSymbol;
    }

    /// <exception cref="ArgumentException"></exception>
    public static ITypeInfo From(SemanticModel semanticModel, ITypeSymbol typeSymbol)
    {
        // Check for nullable reference types
        if (typeSymbol is { IsReferenceType: true, NullableAnnotation: NullableAnnotation.Annotated })
        {
            // An annotated reference type such as string? is rejected outright, so callers must
            // handle ArgumentException. A nullable value type such as int? is not a reference type
            // and goes on to the Nullable<T> check.
            throw new ArgumentException("Nullable reference types are not supported", nameof(typeSymbol));
        }

        // Mark reference types without annotation as not annotated
        if (typeSymbol is { IsReferenceType: true, NullableAnnotation: not NullableAnnotation.NotAnnotated })
        {
            // Symbols from a nullable-oblivious context carry NullableAnnotation.None. After this
            // rewrite, every reference type the TryGet methods see is NotAnnotated, whichever
            // context it came from. Value types keep their annotation untouched.
            typeSymbol = typeSymbol.WithNullableAnnotation(NullableAnnotation.NotAnnotated);
        }

        // The normalized symbol, not the one the caller passed, is what every later check
        // inspects.
        var calculateTypeInfo = new CalculateTypeInfo(semanticModel, typeSymbol);

        // Try to get each specific type.
        if (calculateTypeInfo.TryGetPrimitive(out var primitiveTypeInfo))
        {
            return primitiveTypeInfo;
        }

        // Built-ins are tried before collections and the general group. Nullable<T> and the F#
        // option and result types are structs or classes, so they receive their dedicated info
        // instead of being analysed member by member.
        if (calculateTypeInfo.TryGetBuiltIn(out var builtInTypeInfo))
        {
            return builtInTypeInfo;
        }

        // Collections come before the general group. Otherwise a List<T> or a KeyValuePair<TKey,
        // TValue> would be treated as an ordinary class or struct and described by its public
        // members.
        if (calculateTypeInfo.TryGetCollection(out var collectionTypeInfo))
        {
            return collectionTypeInfo;
        }

        // The general group covers F# records and unions, C# records, enums, tuples and, last,
        // plain classes and structs.
        if (calculateTypeInfo.TryGetGeneral(out var generalTypeInfo))
        {
            return generalTypeInfo;
        }

        // Anything left over is reported as unknown rather than throwing. Examples are an
        // interface outside the collection list, an abstract class, a delegate, or a class without
        // a public constructor whose parameters all map to members.
        return new UnknownTypeInfo(new EquatableTypeSymbol(typeSymbol));
    }

    bool TryGetPrimitive(out ITypeInfo typeInfo)
    {
        // Each branch calls one TryGet method. Only when that method matched does Found copy the
        // concrete info into the ITypeInfo out parameter and yield true, so every branch body
        // stays empty. The first match wins. The && short-circuit keeps typeInfo unassigned until
        // a branch succeeds.
        if (TryGetBool(out var boolTypeInfo) && Found<ITypeInfo>(boolTypeInfo, out typeInfo)) { }
        else if (TryGetChar(out var charTypeInfo) && Found<ITypeInfo>(charTypeInfo, out typeInfo)) { }
        else if (TryGetByte(out var byteTypeInfo) && Found<ITypeInfo>(byteTypeInfo, out typeInfo)) { }
        else if (TryGetSByte(out var sbyteTypeInfo) && Found<ITypeInfo>(sbyteTypeInfo, out typeInfo)) { }
        else if (TryGetUShort(out var ushortTypeInfo) && Found<ITypeInfo>(ushortTypeInfo, out typeInfo)) { }
        else if (TryGetShort(out var shortTypeInfo) && Found<ITypeInfo>(shortTypeInfo, out typeInfo)) { }
        else if (TryGetUInt(out var uintTypeInfo) && Found<ITypeInfo>(uintTypeInfo, out typeInfo)) { }
        else if (TryGetInt(out var intTypeInfo) && Found<ITypeInfo>(intTypeInfo, out typeInfo)) { }
        else if (TryGetULong(out var ulongTypeInfo) && Found<ITypeInfo>(ulongTypeInfo, out typeInfo)) { }
        else if (TryGetLong(out var longTypeInfo) && Found<ITypeInfo>(longTypeInfo, out typeInfo)) { }
        else if (TryGetFloat(out var floatTypeInfo) && Found<ITypeInfo>(floatTypeInfo, out typeInfo)) { }
        else if (TryGetDouble(out var doubleTypeInfo) && Found<ITypeInfo>(doubleTypeInfo, out typeInfo)) { }
        else
        {
            // No primitive matched. NotFound sets typeInfo to null and returns false, so From
            // moves on to the next group.
            return NotFound(out typeInfo);
        }

        // Reached only through a branch whose TryGet method and Found both returned true.
        return true;
    }

    bool TryGetBuiltIn(out ITypeInfo typeInfo)
    {
        // Each test here identifies one distinct type by its name or special type, so at most one
        // branch can match a given symbol.
        if (TryGetDateOnly(out var dateOnlyTypeInfo) && Found<ITypeInfo>(dateOnlyTypeInfo, out typeInfo)) { }
        else if (TryGetDateTime(out var dateTimeTypeInfo) && Found<ITypeInfo>(dateTimeTypeInfo, out typeInfo)) { }
        else if (TryGetDateTimeOffset(out var dateTimeOffsetTypeInfo) && Found<ITypeInfo>(dateTimeOffsetTypeInfo, out typeInfo)) { }
        else if (TryGetFSharpOption(out var fSharpOptionTypeInfo) && Found<ITypeInfo>(fSharpOptionTypeInfo, out typeInfo)) { }
        else if (TryGetFSharpResult(out var fSharpResultTypeInfo) && Found<ITypeInfo>(fSharpResultTypeInfo, out typeInfo)) { }
        else if (TryGetFSharpUnit(out var fSharpUnitTypeInfo) && Found<ITypeInfo>(fSharpUnitTypeInfo, out typeInfo)) { }
        else if (TryGetGuid(out var guidTypeInfo) && Found<ITypeInfo>(guidTypeInfo, out typeInfo)) { }
        else if (TryGetNullable(out var nullableTypeInfo) && Found<ITypeInfo>(nullableTypeInfo, out typeInfo)) { }
        else if (TryGetString(out var stringTypeInfo) && Found<ITypeInfo>(stringTypeInfo, out typeInfo)) { }
        else if (TryGetTimeOnly(out var timeOnlyTypeInfo) && Found<ITypeInfo>(timeOnlyTypeInfo, out typeInfo)) { }
        else if (TryGetTimeSpan(out var timeSpanTypeInfo) && Found<ITypeInfo>(timeSpanTypeInfo, out typeInfo)) { }
        else if (TryGetUri(out var uriTypeInfo) && Found<ITypeInfo>(uriTypeInfo, out typeInfo)) { }
        else
        {
            return NotFound(out typeInfo);
        }

        return true;
    }

    bool TryGetGeneral(out ITypeInfo typeInfo)
    {
        // Order matters here. F# records and unions are compiled as ordinary classes, so they are
        // tried before TryGetRecord and TryGetClassStruct. Tuples come before TryGetClassStruct
        // because System.Tuple is a class and ValueTuple a struct, and either would otherwise be
        // described by its members.
        if (TryGetFSharpRecord(out var fSharpRecordTypeInfo) && Found<ITypeInfo>(fSharpRecordTypeInfo, out typeInfo)) { }
        else if (TryGetFSharpUnion(out var fSharpUnionTypeInfo) && Found<ITypeInfo>(fSharpUnionTypeInfo, out typeInfo)) { }
        else if (TryGetRecord(out var recordTypeInfo) && Found<ITypeInfo>(recordTypeInfo, out typeInfo)) { }
        else if (TryGetEnum(out var enumTypeInfo) && Found<ITypeInfo>(enumTypeInfo, out typeInfo)) { }
        else if (TryGetTuple(out var tupleTypeInfo) && Found<ITypeInfo>(tupleTypeInfo, out typeInfo)) { }
        else if (TryGetClassStruct(out var classStructTypeInfo) && Found<ITypeInfo>(classStructTypeInfo, out typeInfo)) { }
        else
        {
            return NotFound(out typeInfo);
        }

        return true;
    }

    bool TryGetCollection(out ITypeInfo typeInfo)
    {
        // Every collection test matches the declared type itself, by its generic definition, not
        // by the interfaces it implements. A field declared IList<int> hits TryGetInterfaceList,
        // but a custom class implementing IList<int> matches no branch here. Where Found has no
        // explicit type argument, inference fixes T to ITypeInfo from the out argument, so both
        // call forms behave alike.
        if (TryGetArray(out var arrayTypeInfo) && Found<ITypeInfo>(arrayTypeInfo, out typeInfo)) { }
        else if (TryGetDictionary(out var dictionaryTypeInfo) && Found<ITypeInfo>(dictionaryTypeInfo, out typeInfo)) { }
        else if (TryGetFrozenDictionary(out var frozenDictionaryTypeInfo) && Found<ITypeInfo>(frozenDictionaryTypeInfo, out typeInfo)) { }
        else if (TryGetFrozenSet(out var frozenSetTypeInfo) && Found<ITypeInfo>(frozenSetTypeInfo, out typeInfo)) { }
        else if (TryGetFSharpList(out var fSharpListTypeInfo) && Found(fSharpListTypeInfo, out typeInfo)) { }
        else if (TryGetFSharpMap(out var fSharpMapTypeInfo) && Found(fSharpMapTypeInfo, out typeInfo)) { }
        else if (TryGetFSharpSet(out var fSharpSetTypeInfo) && Found(fSharpSetTypeInfo, out typeInfo)) { }
        else if (TryGetHashSet(out var hashSetTypeInfo) && Found<ITypeInfo>(hashSetTypeInfo, out typeInfo)) { }
        else if (TryGetImmutableArray(out var immutableArrayTypeInfo) && Found<ITypeInfo>(immutableArrayTypeInfo, out typeInfo)) { }
        else if (TryGetImmutableDictionary(out var immutableDictionaryTypeInfo) && Found<ITypeInfo>(immutableDictionaryTypeInfo, out typeInfo)) { }
        else if (TryGetImmutableHashSet(out var immutableHashSetTypeInfo) && Found<ITypeInfo>(immutableHashSetTypeInfo, out typeInfo)) { }
        else if (TryGetImmutableList(out var immutableListTypeInfo) && Found<ITypeInfo>(immutableListTypeInfo, out typeInfo)) { }
        else if (TryGetImmutableQueue(out var immutableQueueTypeInfo) && Found<ITypeInfo>(immutableQueueTypeInfo, out typeInfo)) { }
        else if (TryGetImmutableSortedDictionary(out var immutableSortedDictionaryTypeInfo) && Found(immutableSortedDictionaryTypeInfo, out typeInfo)) { }
        else if (TryGetImmutableSortedSet(out var immutableSortedSetTypeInfo) && Found(immutableSortedSetTypeInfo, out typeInfo)) { }
        else if (TryGetImmutableStack(out var immutableStackTypeInfo) && Found(immutableStackTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceCollection(out var interfaceCollectionInfo) && Found<ITypeInfo>(interfaceCollectionInfo, out typeInfo)) { }
        else if (TryGetInterfaceDictionary(out var interfaceDictionaryTypeInfo) && Found<ITypeInfo>(interfaceDictionaryTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceEnumerable(out var interfaceEnumerableTypeInfo) && Found<ITypeInfo>(interfaceEnumerableTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceImmutableDictionary(out var interfaceImmutableDictionaryTypeInfo) && Found<ITypeInfo>(interfaceImmutableDictionaryTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceImmutableList(out var interfaceImmutableListTypeInfo) && Found<ITypeInfo>(interfaceImmutableListTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceImmutableQueue(out var interfaceImmutableQueueTypeInfo) && Found(interfaceImmutableQueueTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceImmutableSet(out var interfaceImmutableSetTypeInfo) && Found<ITypeInfo>(interfaceImmutableSetTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceImmutableStack(out var interfaceImmutableStackTypeInfo) && Found<ITypeInfo>(interfaceImmutableStackTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceList(out var interfaceListTypeInfo) && Found<ITypeInfo>(interfaceListTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceReadOnlyCollection(out var interfaceReadOnlyCollectionTypeInfo) && Found(interfaceReadOnlyCollectionTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceReadOnlyDictionary(out var interfaceReadOnlyDictionaryTypeInfo) && Found(interfaceReadOnlyDictionaryTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceReadOnlyList(out var interfaceReadOnlyListTypeInfo) && Found<ITypeInfo>(interfaceReadOnlyListTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceReadOnlySet(out var interfaceReadOnlySetTypeInfo) && Found<ITypeInfo>(interfaceReadOnlySetTypeInfo, out typeInfo)) { }
        else if (TryGetInterfaceSet(out var interfaceSetTypeInfo) && Found<ITypeInfo>(interfaceSetTypeInfo, out typeInfo)) { }
        else if (TryGetKeyValuePair(out var keyValuePairTypeInfo) && Found<ITypeInfo>(keyValuePairTypeInfo, out typeInfo)) { }
        else if (TryGetLinkedList(out var linkedListTypeInfo) && Found<ITypeInfo>(linkedListTypeInfo, out typeInfo)) { }
        else if (TryGetList(out var listTypeInfo) && Found<ITypeInfo>(listTypeInfo, out typeInfo)) { }
        else if (TryGetQueue(out var queueTypeInfo) && Found<ITypeInfo>(queueTypeInfo, out typeInfo)) { }
        else if (TryGetSortedDictionary(out var sortedDictionaryTypeInfo) && Found<ITypeInfo>(sortedDictionaryTypeInfo, out typeInfo)) { }
        else if (TryGetSortedList(out var sortedListTypeInfo) && Found<ITypeInfo>(sortedListTypeInfo, out typeInfo)) { }
        else if (TryGetSortedSet(out var sortedSetTypeInfo) && Found<ITypeInfo>(sortedSetTypeInfo, out typeInfo)) { }
        else if (TryGetStack(out var stackTypeInfo) && Found<ITypeInfo>(stackTypeInfo, out typeInfo)) { }
        else
        {
            // No collection matched; typeInfo becomes null and From tries the general group.
            return NotFound(out typeInfo);
        }

        return true;
    }

    /// <summary>
    /// Copies value into outValue and returns true, so it can end an &amp;&amp; chain purely for
    /// its assignment.
    /// </summary>
    static bool Found<T>(T value, out T outValue)
    {
        outValue = value;
        return true;
    }

    /// <summary>
    /// Sets outValue to default, which is null for the reference-typed infos used here, and returns
    /// false. The TryGet methods return its result directly.
    /// </summary>
    static bool NotFound<T>(out T outValue)
    {
        outValue = default;
        return false;
    }

    /// <summary>
    /// Describes a member, parameter or case-field type for later use. It strips reference-type
    /// annotations so the stored symbol is NotAnnotated, and records separately whether null is
    /// allowed. Unlike From, it accepts an annotated reference type such as string? and reports
    /// canBeNull as true.
    /// </summary>
    [SuppressMessage("ReSharper", "InvertIf")]
    static NestedTypeInfo GetNestedType(ITypeSymbol typeSymbol)
    {
        ITypeSymbol typeSymbolWithNullableAnnotation;
        bool canBeNull;
        switch (typeSymbol.IsReferenceType, typeSymbol.NullableAnnotation)
        {
            // An oblivious reference type is treated as non-nullable. Example: string from a file
            // with nullable checks off gives (string, false).
            case (true, NullableAnnotation.None):
                typeSymbolWithNullableAnnotation = typeSymbol.WithNullableAnnotation(NullableAnnotation.NotAnnotated);
                canBeNull = false;
                break;
            case (true, NullableAnnotation.NotAnnotated):
                typeSymbolWithNullableAnnotation = typeSymbol;
                canBeNull = false;
                break;
            // string? becomes string with canBeNull true. The stripped symbol is still a reference
            // type, so the flag is true in every case that reaches this branch.
            case (true, NullableAnnotation.Annotated):
                typeSymbolWithNullableAnnotation = typeSymbol.WithNullableAnnotation(NullableAnnotation.NotAnnotated);
                canBeNull = typeSymbolWithNullableAnnotation.IsReferenceType;
                break;
            // Value types keep their symbol as it is, including Nullable<T>. int? stays int? with
            // canBeNull false, so a value type's nullability travels inside the type itself.
            case (false, _):
                typeSymbolWithNullableAnnotation = typeSymbol;
                canBeNull = false;
                break;
            default:
                // Reachable only with a NullableAnnotation value outside the three named ones.
                throw new InvalidOperationException($"Invalid NullableAnnotation value {(typeSymbol.IsReferenceType, typeSymbol.NullableAnnotation)}");
        }

        return new NestedTypeInfo(new EquatableTypeSymbol(typeSymbolWithNullableAnnotation), canBeNull);
    }

    public bool TryGetArray(out ArrayTypeInfo arrayTypeInfo)
    {
        // Any array symbol matches, and only its element type is kept, e.g. int for int[].
        if (TypeSymbol is IArrayTypeSymbol typeSymbol)
        {
            arrayTypeInfo = new ArrayTypeInfo(new EquatableTypeSymbol(typeSymbol.ElementType));
            return true;
        }

        arrayTypeInfo = null;
        return false;
    }

    public bool TryGetDictionary(out DictionaryTypeInfo dictionaryTypeInfo)
    {
        // The pattern demands a generic named type with exactly two type arguments and then
        // compares the definition's fully qualified name. Dictionary<string, int> yields key
        // string and value int. A class deriving from Dictionary does not match, because its own
        // definition has a different name.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument1, { } typeArgument2], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Generic.Dictionary<TKey, TValue>")
        {
            dictionaryTypeInfo = new DictionaryTypeInfo(new EquatableTypeSymbol(typeArgument1), new EquatableTypeSymbol(typeArgument2));
            return true;
        }

        dictionaryTypeInfo = null;
        return false;
    }

    public bool TryGetFrozenDictionary(out FrozenDictionaryTypeInfo frozenDictionaryTypeInfo)
    {
        // Same two-argument shape as Dictionary, matched against the FrozenDictionary definition;
        // key and value keep their type-argument order.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument1, { } typeArgument2], OriginalDefinition: { } typeSymbol }
            && typeSymbol.FullyQualifiedName == "global::System.Collections.Frozen.FrozenDictionary<TKey, TValue>")
        {
            frozenDictionaryTypeInfo = new FrozenDictionaryTypeInfo(new EquatableTypeSymbol(typeArgument1), new EquatableTypeSymbol(typeArgument2));
            return true;
        }

        frozenDictionaryTypeInfo = null;
        return false;
    }

    public bool TryGetFrozenSet(out FrozenSetTypeInfo frozenSetTypeInfo)
    {
        // One-argument definition match; the element type of the FrozenSet becomes the info's only
        // payload.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Frozen.FrozenSet<T>")
        {
            frozenSetTypeInfo = new FrozenSetTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        frozenSetTypeInfo = null;
        return false;
    }

    /// <summary>
    /// Declared with an ITypeInfo out parameter, unlike most neighbours, which is why
    /// TryGetCollection can pass its result to Found without a type argument.
    /// </summary>
    public bool TryGetFSharpList(out ITypeInfo typeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::Microsoft.FSharp.Collections.FSharpList<T>")
        {
            typeInfo = new FSharpListTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetFSharpMap(out ITypeInfo typeInfo)
    {
        // The F# map keeps key and value in type-argument order, exactly like the BCL
        // dictionaries.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument1, { } typeArgument2], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::Microsoft.FSharp.Collections.FSharpMap<TKey, TValue>")
        {
            typeInfo = new FSharpMapTypeInfo(new EquatableTypeSymbol(typeArgument1), new EquatableTypeSymbol(typeArgument2));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetFSharpSet(out ITypeInfo typeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::Microsoft.FSharp.Collections.FSharpSet<T>")
        {
            typeInfo = new FSharpSetTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetHashSet(out HashSetTypeInfo hashSetTypeInfo)
    {
        // HashSet<T> is matched by its definition name with exactly one type argument;
        // SortedSet<T> and ImmutableHashSet<T> below have their own branches and infos.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Generic.HashSet<T>")
        {
            hashSetTypeInfo = new HashSetTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        hashSetTypeInfo = null;
        return false;
    }

    public bool TryGetImmutableArray(out ImmutableArrayTypeInfo immutableArrayTypeInfo)
    {
        // ImmutableArray<T> is a struct, but it is matched here among collections, so it never
        // reaches the struct member analysis.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Immutable.ImmutableArray<T>")
        {
            immutableArrayTypeInfo = new ImmutableArrayTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        immutableArrayTypeInfo = null;
        return false;
    }

    public bool TryGetImmutableDictionary(out ImmutableDictionaryTypeInfo immutableDictionaryTypeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument1, { } typeArgument2], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Immutable.ImmutableDictionary<TKey, TValue>")
        {
            immutableDictionaryTypeInfo = new ImmutableDictionaryTypeInfo(new EquatableTypeSymbol(typeArgument1), new EquatableTypeSymbol(typeArgument2));
            return true;
        }

        immutableDictionaryTypeInfo = null;
        return false;
    }

    public bool TryGetImmutableHashSet(out ImmutableHashSetTypeInfo immutableHashSetTypeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Immutable.ImmutableHashSet<T>")
        {
            immutableHashSetTypeInfo = new ImmutableHashSetTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        immutableHashSetTypeInfo = null;
        return false;
    }

    public bool TryGetImmutableList(out ImmutableListTypeInfo listTypeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Immutable.ImmutableList<T>")
        {
            listTypeInfo = new ImmutableListTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        listTypeInfo = null;
        return false;
    }

    public bool TryGetImmutableQueue(out ImmutableQueueTypeInfo typeInfo)
    {
        // IsConstructedFrom matches the one-parameter definition name, so typeArguments[0] is the
        // element type. new(...) is target-typed to the EquatableTypeSymbol constructor parameter.
        typeInfo = IsConstructedFrom("global::System.Collections.Immutable.ImmutableQueue<T>", out var typeArguments)
            ? new ImmutableQueueTypeInfo(new(typeArguments[0]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetImmutableSortedDictionary(out ImmutableSortedDictionaryTypeInfo typeInfo)
    {
        // Two-parameter definition, so index 0 is the key type and index 1 the value type.
        typeInfo = IsConstructedFrom("global::System.Collections.Immutable.ImmutableSortedDictionary<TKey, TValue>", out var typeArguments)
            ? new ImmutableSortedDictionaryTypeInfo(new(typeArguments[0]), new(typeArguments[1]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetImmutableSortedSet(out ImmutableSortedSetTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Immutable.ImmutableSortedSet<T>", out var typeArguments)
            ? new ImmutableSortedSetTypeInfo(new(typeArguments[0]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetImmutableStack(out ImmutableStackTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Immutable.ImmutableStack<T>", out var typeArguments)
            ? new ImmutableStackTypeInfo(new(typeArguments[0]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetInterfaceCollection(out InterfaceCollectionTypeInfo typeInfo)
    {
        // ICollection<T> is recognized by the definition's SpecialType rather than by name. Only a
        // symbol declared as the interface itself matches, not a class implementing it.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition.SpecialType: SpecialType.System_Collections_Generic_ICollection_T })
        {
            typeInfo = new InterfaceCollectionTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInterfaceDictionary(out InterfaceDictionaryTypeInfo typeInfo)
    {
        // IDictionary<TKey, TValue> has no SpecialType value, so it goes through the name-based
        // IsConstructedFrom.
        typeInfo = IsConstructedFrom("global::System.Collections.Generic.IDictionary<TKey, TValue>", out var typeArguments)
            ? new InterfaceDictionaryTypeInfo(new(typeArguments[0]), new(typeArguments[1]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetInterfaceEnumerable(out InterfaceEnumerableTypeInfo typeInfo)
    {
        // IEnumerable<T> is recognized by SpecialType. It is tried after the more specific
        // interfaces earlier in the chain, but since each test matches only the exact declared
        // interface, no other branch would also claim it.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition.SpecialType: SpecialType.System_Collections_Generic_IEnumerable_T })
        {
            typeInfo = new InterfaceEnumerableTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInterfaceImmutableDictionary(out InterfaceImmutableDictionaryTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Immutable.IImmutableDictionary<TKey, TValue>", out var typeArguments)
            ? new InterfaceImmutableDictionaryTypeInfo(new(typeArguments[0]), new(typeArguments[1]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetInterfaceImmutableList(out InterfaceImmutableListTypeInfo typeInfo)
    {
        // The immutable interfaces have no SpecialType entries and are compared by definition
        // name.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Immutable.IImmutableList<T>")
        {
            typeInfo = new InterfaceImmutableListTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInterfaceImmutableQueue(out InterfaceImmutableQueueTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Immutable.IImmutableQueue<T>", out var typeArguments)
            ? new InterfaceImmutableQueueTypeInfo(new(typeArguments[0]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetInterfaceImmutableSet(out InterfaceImmutableSetTypeInfo typeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Immutable.IImmutableSet<T>")
        {
            typeInfo = new InterfaceImmutableSetTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInterfaceImmutableStack(out InterfaceImmutableStackTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Immutable.IImmutableStack<T>", out var typeArguments)
            ? new InterfaceImmutableStackTypeInfo(new(typeArguments[0]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetInterfaceList(out InterfaceListTypeInfo typeInfo)
    {
        // IList<T>, IReadOnlyCollection<T> and IReadOnlyList<T> are special types in Roslyn, so
        // they are matched that way rather than by name.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition.SpecialType: SpecialType.System_Collections_Generic_IList_T })
        {
            typeInfo = new InterfaceListTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInterfaceReadOnlyCollection(out InterfaceReadOnlyCollectionTypeInfo typeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition.SpecialType: SpecialType.System_Collections_Generic_IReadOnlyCollection_T })
        {
            typeInfo = new InterfaceReadOnlyCollectionTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInterfaceReadOnlyDictionary(out InterfaceReadOnlyDictionaryTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Generic.IReadOnlyDictionary<TKey, TValue>", out var typeArguments)
            ? new InterfaceReadOnlyDictionaryTypeInfo(new(typeArguments[0]), new(typeArguments[1]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetInterfaceReadOnlyList(out InterfaceReadOnlyListTypeInfo typeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition.SpecialType: SpecialType.System_Collections_Generic_IReadOnlyList_T })
        {
            typeInfo = new InterfaceReadOnlyListTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInterfaceReadOnlySet(out InterfaceReadOnlySetTypeInfo typeInfo)
    {
        // IReadOnlySet<T> is not among the special types and is compared by definition name.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Generic.IReadOnlySet<T>")
        {
            typeInfo = new InterfaceReadOnlySetTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInterfaceSet(out InterfaceSetTypeInfo typeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Generic.ISet<T>")
        {
            typeInfo = new InterfaceSetTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetKeyValuePair(out KeyValuePairTypeInfo typeInfo)
    {
        // KeyValuePair is a struct, but it is handled here among collections, so From never sends
        // it to TryGetClassStruct.
        typeInfo = IsConstructedFrom("global::System.Collections.Generic.KeyValuePair<TKey, TValue>", out var typeArguments)
            ? new KeyValuePairTypeInfo(new(typeArguments[0]), new(typeArguments[1]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetLinkedList(out LinkedListTypeInfo typeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Generic.LinkedList<T>")
        {
            typeInfo = new LinkedListTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetList(out ListTypeInfo listTypeInfo)
    {
        // List<T> is matched by definition name; a type deriving from List<T> is not a List<T>
        // definition and falls to the general group.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Generic.List<T>")
        {
            listTypeInfo = new ListTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        listTypeInfo = null;
        return false;
    }

    public bool TryGetQueue(out QueueTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Generic.Queue<T>", out var typeArguments)
            ? new QueueTypeInfo(new(typeArguments[0]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetSortedDictionary(out SortedDictionaryTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Generic.SortedDictionary<TKey, TValue>", out var typeArguments)
            ? new SortedDictionaryTypeInfo(new(typeArguments[0]), new(typeArguments[1]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetSortedList(out SortedListTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Generic.SortedList<TKey, TValue>", out var typeArguments)
            ? new SortedListTypeInfo(new(typeArguments[0]), new(typeArguments[1]))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetSortedSet(out SortedSetTypeInfo typeInfo)
    {
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, TypeArguments: [{ } typeArgument], OriginalDefinition: { } originalDefinition }
            && originalDefinition.FullyQualifiedName == "global::System.Collections.Generic.SortedSet<T>")
        {
            typeInfo = new SortedSetTypeInfo(new EquatableTypeSymbol(typeArgument));
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetStack(out StackTypeInfo typeInfo)
    {
        typeInfo = IsConstructedFrom("global::System.Collections.Generic.Stack<T>", out var typeArguments)
            ? new StackTypeInfo(new(typeArguments[0]))
            : null;
        return typeInfo is not null;
    }

    /// <summary>
    /// Builds the member layout of a concrete class or struct. It picks a public constructor whose
    /// parameters can all be fed from public data members, then appends the remaining settable
    /// members. It refuses the type if a required member would be left out of that layout.
    /// </summary>
    public bool TryGetClassStruct(out ClassStructTypeInfo typeInfo)
    {
        // Interfaces, delegates, enums and abstract classes stop here. Enums were already claimed
        // earlier in the general group.
        if (TypeSymbol is not INamedTypeSymbol typeSymbol
            || typeSymbol.TypeKind is not (TypeKind.Class or TypeKind.Struct)
            || typeSymbol.IsAbstract)
        {
            typeInfo = null;
            return false;
        }

        // Base-most declarations come first. treeDepth counts steps up from this type, so sorting
        // it descending puts the deepest base class first, and depth keeps declaration order
        // within each class. Example: for class B : A, where A declares X and B declares Y, the
        // yields are (0,0,Y) and (1,0,X), sorted to X then Y.
        var sortedMembers = IndexedPublicMembers(typeSymbol)
            .OrderByDescending(static tuple => tuple.treeDepth)
            .ThenBy(static tuple => tuple.depth)
            .Select(static tuple => tuple.propertyTypeInfo)
            .ToImmutableArray();

        // Only public constructors are candidates: the primary constructor first, then those with
        // more parameters. The selection below replaces a candidate only on a strictly longer
        // member set, so this order breaks ties.
        var instanceConstructors = typeSymbol.InstanceConstructors
            .Where(static methodSymbol => methodSymbol is { DeclaredAccessibility: Accessibility.Public })
            .OrderByDescending(static methodSymbol => IsPrimaryConstructor(methodSymbol) ? 1 : 0)
            .ThenByDescending(static methodSymbol => methodSymbol.Parameters.Length)
            .ToImmutableArray();

        // Maps each member name to the member and its position in sortedMembers. Names are unique
        // because IndexedPublicMembers skips repeats, so ToImmutableDictionary meets no duplicate
        // key. The index later restores base-first order for leftover members.
        var membersDictionary = sortedMembers.Select(static (member, index) => new KeyValuePair<string, (DataMember member, int index)>(member.Name, (member, index))).ToImmutableDictionary();

        // For each constructor, yields one (used, unused) pair if every parameter maps to a
        // member, or nothing if any parameter does not. An empty result from SelectMany simply
        // drops that constructor.
        var matchingMemberSets = instanceConstructors.SelectMany<IMethodSymbol, (ImmutableArray<DataMember> UsedMembers, ImmutableArray<DataMember> UnUsedMembers)>(methodSymbol =>
        {
            // Each constructor starts from the same immutable dictionary, and Remove returns a new
            // one. Members claimed while testing one constructor therefore stay available when the
            // next constructor is tested.
            var membersLeftToAssign = membersDictionary;
            var membersAssigned = new List<DataMember>();
            foreach (var parameterSymbol in methodSymbol.Parameters)
            {
                // A member with the parameter's exact name counts only if its type equals the
                // parameter type. A name match with a different type leaves foundDataMember false.
                var foundDataMember =
                    membersLeftToAssign.TryGetValue(parameterSymbol.Name, out var member)
                    && SymbolEqualityComparer.Default.Equals(member.member.Type, parameterSymbol.Type);

                // Try find a member with a name in a Pascal case if the parameter name is not in Pascal case.
                // Both a found property and a found field matches the parameter, but a property needs to override a field if both match.
                // if a parameter is defined in the property having the same name in Pascal case with different type, property or field, the parameter cannot be assigned at this class.
                if (parameterSymbol.Name.Length > 0 && char.IsLower(parameterSymbol.Name[0]))
                {
                    // Only the first character changes: parameter count looks for Count, and
                    // userId looks for UserId.
                    string pascalCaseName = char.ToUpperInvariant(parameterSymbol.Name[0]) + parameterSymbol.Name.Substring(1);
                    if (membersLeftToAssign.TryGetValue(pascalCaseName, out var otherMember)
                        && SymbolEqualityComparer.Default.Equals(otherMember.member.Type, parameterSymbol.Type))
                    {
                        if (foundDataMember)
                        {
                            // If both properties and fields matched, the property takes precedence.
                            (DataMember DataMember, int _) = member;
                            (DataMember otherDataMember, int _) = otherMember;

                            // Here the exact match is a field and the Pascal-case match a
                            // property, e.g. field name and property Name, both string, for
                            // parameter name. The property is used and both names are removed, so
                            // the field is neither a constructor argument nor a leftover.
                            if (DataMember.IsField && !otherDataMember.IsField)
                            {
                                membersAssigned.Add(otherDataMember);
                                membersLeftToAssign = membersLeftToAssign.Remove(pascalCaseName);
                                membersLeftToAssign = membersLeftToAssign.Remove(parameterSymbol.Name);
                            }
                            else
                            {
                                // In every other combination, the exact-name member is used and
                                // only it is removed. The Pascal-case member stays available and,
                                // if settable, ends up among the unused members.
                                membersAssigned.Add(DataMember);
                                membersLeftToAssign = membersLeftToAssign.Remove(parameterSymbol.Name);
                            }
                        }
                        else
                        {
                            (DataMember otherMemberDataMember, int _) = otherMember;
                            // Only the Pascal-case name matched: the usual case of parameter x for
                            // property X.
                            membersAssigned.Add(otherMemberDataMember);
                            membersLeftToAssign = membersLeftToAssign.Remove(pascalCaseName);
                        }
                        // Skips the exact-name handling below, which this branch has already
                        // covered.
                        continue;
                    }
                }

                // Reached when the parameter name does not start with a lower-case letter, or when
                // no Pascal-case member of the same type exists.
                if (foundDataMember)
                {
                    (DataMember DataMember, int _) = member;
                    membersAssigned.Add(DataMember);
                    membersLeftToAssign = membersLeftToAssign.Remove(parameterSymbol.Name);
                }
                else
                {
                    // One unmatched parameter rules out the whole constructor. Example: parameters
                    // x and X both want member X; x takes it first, so the lookup for X then
                    // fails.
                    return [];
                }
            }

            // Members no parameter claimed are kept only if settable, meaning a public setter or a
            // non-readonly field. They are put back in base-first order via the stored index.
            // Get-only leftovers drop out of the layout entirely.
            ImmutableArray<DataMember> unusedMembers = membersLeftToAssign.Where(static pair =>
            {
                (DataMember member, int _) = pair.Value;
                return member.IsSettable;
            }).OrderBy(static pair =>
            {
                (DataMember _, int index) = pair.Value;
                return index;
            }).Select(static pair =>
            {
                (DataMember member, int _) = pair.Value;
                return member;
            }).ToImmutableArray();

            return
            [
                (membersAssigned.ToImmutableArray(), unusedMembers)
            ];
        });

        using IEnumerator<(ImmutableArray<DataMember> UsedMembers, ImmutableArray<DataMember> UnUsedMembers)> foundMatchingMemberSetsEnumerator = matchingMemberSets.GetEnumerator();

        (ImmutableArray<DataMember> UsedMembers, ImmutableArray<DataMember> UnUsedMembers) foundMatchingMemberSet;
        // Keeps the first candidate and swaps only for a strictly larger used-plus-unused total.
        // Example: settable X, get-only Y, constructors A() and B(int y). A gives ([], [X]), total
        // 1. B gives ([Y], [X]), total 2, so B wins, because it also covers the get-only member.
        if (foundMatchingMemberSetsEnumerator.MoveNext())
        {
            foundMatchingMemberSet = foundMatchingMemberSetsEnumerator.Current;

            int longestLength = foundMatchingMemberSet.UsedMembers.Length + foundMatchingMemberSet.UnUsedMembers.Length;

            while (foundMatchingMemberSetsEnumerator.MoveNext())
            {
                var memberSet = foundMatchingMemberSetsEnumerator.Current;

                var length = memberSet.UsedMembers.Length + memberSet.UnUsedMembers.Length;
                if (length > longestLength)
                {
                    foundMatchingMemberSet = memberSet;
                    longestLength = length;
                }
            }
        }
        else
        {
            // Reached when no public constructor matched. A struct can still be built without
            // arguments, so the layout takes every settable member, filtered and ordered the same
            // way as a constructor's leftovers.
            if (typeSymbol.TypeKind == TypeKind.Struct)
            {
                // For a Struct, allow a default constructor to be used when the type has no constructor.
                foundMatchingMemberSet = (ImmutableArray<DataMember>.Empty, membersDictionary.Where(static pair =>
                {
                    (DataMember member, int _) = pair.Value;
                    return member.IsSettable;
                }).OrderBy(static pair =>
                {
                    (DataMember _, int index) = pair.Value;
                    return index;
                }).Select(static pair =>
                {
                    (DataMember member, int _) = pair.Value;
                    return member;
                }).ToImmutableArray());
            }
            else
            {
                // A class with no public constructor whose parameters all map to members cannot be
                // described, and From will report it as unknown.
                typeInfo = null;
                return false;
            }
        }

        // Constructor arguments come first, in parameter order, followed by the settable
        // leftovers. The count passed at the end marks where the first part stops.
        var results = foundMatchingMemberSet.UsedMembers.Concat(foundMatchingMemberSet.UnUsedMembers);
        var typeInfoMembers = results
            .Select(static member => new KeyValuePair<string, NestedTypeInfo>(member.Name, GetNestedType(member.Type))).ToImmutableArray();

        // Names of every member in the layout, used by the required-member check below.
        var memberNameSet = new HashSet<string>(typeInfoMembers.Select(static p => p.Key));

        var current = typeSymbol;
        // ReSharper disable once PossibleUnintendedReferenceComparison
        while (current != null && current.SpecialType != SpecialType.System_Object)
        {
            // Scans the members declared on this type and each base class up to, but not
            // including, System.Object, regardless of their accessibility.
            ImmutableArray<ISymbol>.Enumerator enumerator = current.GetMembers().GetEnumerator();
            while (enumerator.MoveNext())
            {
                var member = enumerator.Current;

                bool memberIsRequired = member switch
                {
                    IPropertySymbol { IsRequired: var isRequired } => isRequired,
                    IFieldSymbol { IsRequired: var isRequired } => isRequired,
                    _ => false
                };

                // A required property or field absent from the layout fails the whole type, since
                // nothing built from this layout would ever assign it.
                if (memberIsRequired && !memberNameSet.Contains(member.Name))
                {
                    typeInfo = null;
                    return false;
                }
            }

            // BaseType is null for types without a base, which also ends the loop.
            current = current.BaseType;
        }

        // The second argument is the number of leading entries that are constructor arguments.
        typeInfo = new ClassStructTypeInfo(new EquatableArray<KeyValuePair<string, NestedTypeInfo>>(typeInfoMembers), foundMatchingMemberSet.UsedMembers.Length);
        return true;
    }

    /// <summary>
    /// True when one of the constructor's declaring syntax nodes is the type declaration itself, as
    /// for record Point(int X, int Y) or class C(int x). Constructors loaded from metadata have no
    /// syntax references and never count.
    /// </summary>
    static bool IsPrimaryConstructor(IMethodSymbol constructor) => constructor.DeclaringSyntaxReferences.Any(static r => r.GetSyntax() is TypeDeclarationSyntax);

    /// <summary>
    /// Lazily yields the public data members of the type and then of each base class, stopping
    /// before System.Object. treeDepth is the number of steps up from the starting type; depth is
    /// the running position among members accepted in that class. The do-while scans the starting
    /// type unconditionally.
    /// </summary>
    static IEnumerable<(int treeDepth, int depth, DataMember propertyTypeInfo)> IndexedPublicMembers(INamedTypeSymbol namedTypeSymbol)
    {
        var seenMemberNames = new HashSet<string>();
        var treeDepth = 0;
        var current = namedTypeSymbol;
        do
        {
            var depth = 0;
            foreach (ISymbol member in current.GetMembers())
            {
                if (member switch
                {
                    IPropertySymbol property => DataMember.TryFromProperty(property),
                    IFieldSymbol field => DataMember.TryFromField(field),
                    _ => null
                } is not { } dataMember)
                {
                    continue;
                }

                // A name already yielded from a more derived class hides the base member, so each
                // name appears once and only its most derived declaration is kept.
                if (!seenMemberNames.Add(dataMember.Name))
                {
                    continue;
                }
                
                yield return (treeDepth, depth, dataMember);
                // depth advances only for yielded members, so skipped members leave no gaps in the
                // numbering.
                ++depth;
            }
            ++treeDepth;
            current = current.BaseType;
        }
        while (current != null && current.SpecialType != SpecialType.System_Object);
    }

    /// <summary>
    /// One candidate member: its name, its declared type, whether it can be assigned after
    /// construction, and whether it is a field. IsField lets a property win over a same-named field
    /// during constructor matching.
    /// </summary>
    readonly record struct DataMember(string Name, ITypeSymbol Type, bool IsSettable, bool IsField)
    {
        public string Name { get; init; } = Name;
        public ITypeSymbol Type { get; init; } = Type;
        public bool IsSettable { get; init; } = IsSettable;
        public bool IsField { get; init; } = IsField;

        public static DataMember? TryFromProperty(IPropertySymbol? propertySymbol)
        {
            // Public instance properties that are neither indexers nor abstract qualify when their
            // getter is public; a property without a getter fails the GetMethod pattern.
            // IsSettable needs a public SetMethod, and Roslyn reports an init accessor as a
            // SetMethod too.
            return propertySymbol is
                {
                    DeclaredAccessibility: Accessibility.Public,
                    IsStatic: false,
                    IsIndexer: false,
                    IsAbstract: false,
                    GetMethod.DeclaredAccessibility: Accessibility.Public
                } property
                    ? new DataMember(property.Name, property.Type, property.SetMethod?.DeclaredAccessibility == Accessibility.Public, false)
                    : null;
        }

        public static DataMember? TryFromField(IFieldSymbol? fieldSymbol)
        {
            // Public instance fields qualify when they are not const and are declared in source
            // rather than generated by the compiler. A readonly field counts as not settable.
            return fieldSymbol is
                {
                    DeclaredAccessibility: Accessibility.Public,
                    IsStatic: false,
                    IsConst: false,
                    IsImplicitlyDeclared: false
                } field
                ? new DataMember(field.Name, field.Type, !field.IsReadOnly, true)
                : null;
        }
    }

    /// <summary>
    /// Yields the int second argument of each CompilationMappingAttribute on the method that has
    /// exactly two arguments, the first being 8. TryGetFSharpUnion reads these values as case tags.
    /// </summary>
    static IEnumerable<int> MethodTags(IMethodSymbol methodSymbol)
    {
        foreach (AttributeData attributeData in methodSymbol.GetAttributes())
        {
            // AttributeClass is nullable in Roslyn's API; the ?. turns such an attribute into a
            // non-match instead of an exception.
            if (attributeData.AttributeClass?.FullyQualifiedName is not "global::Microsoft.FSharp.Core.CompilationMappingAttribute")
            {
                continue;
            }

            if (attributeData.ConstructorArguments is not [{ Value: 8 }, { Value: int value }]) // ([Core.< CompilationMappingAttribute > (enum<Core.SourceConstructFlags>(8), 0)]
            {
                continue;
            }

            yield return value;
        }
    }

    /// <summary>
    /// Collects the properties of symbol that carry CompilationMappingAttribute(4, caseTag, i) with
    /// caseTag equal to tag, ordered by i. Example: X with (4, 1, 0) and Y with (4, 1, 1) give [X,
    /// Y] for tag 1 and nothing for tag 0. Each entry keeps the property name and a NestedTypeInfo
    /// of its type.
    /// </summary>
    static ImmutableArray<KeyValuePair<string, NestedTypeInfo>> FieldsOfType(ITypeSymbol symbol, int tag)
    {
        return symbol.GetMembers().OfType<IPropertySymbol>()
            .SelectMany((propertySymbol) => propertySymbol.GetAttributes().Select(
                (attributeData) =>
                {
                    if (attributeData.AttributeClass?.FullyQualifiedName is "global::Microsoft.FSharp.Core.CompilationMappingAttribute"
                         && attributeData.ConstructorArguments is [{ Value: 4 }, { Value: int caseTag }, { Value: int i }]
                         && caseTag == tag)
                    {
                        // The third value is the field's position within the case and drives the
                        // ordering; the flag marks the tuple as a real match.
                        return (new KeyValuePair<string, NestedTypeInfo>(propertySymbol.Name, GetNestedType(propertySymbol.Type)), i, true);
                    }
                    // Non-matching attributes become placeholder tuples flagged false, which the
                    // Where below discards.
                    return (default, 0, false);
                }))
            .Where(static tuple => tuple.Item3)
            .OrderBy(static tuple => tuple.Item2)
            .Select(static tuple => tuple.Item1)
            .ToImmutableArray();
    }

    /// <summary>
    /// Matches a constructed generic type by the fully qualified name of its definition, such as
    /// "global::System.Collections.Generic.Queue&lt;T&gt;", and gives its type arguments.
    /// </summary>
    bool IsConstructedFrom(string originalDefinition, out ImmutableArray<ITypeSymbol> typeArguments)
    {
        // The arity is part of the compared name, e.g. <TKey, TValue>, so callers may index
        // typeArguments by position without checking its length.
        if (TypeSymbol is INamedTypeSymbol { IsGenericType: true, OriginalDefinition: { } definition } namedTypeSymbol
            && definition.FullyQualifiedName == originalDefinition)
        {
            typeArguments = namedTypeSymbol.TypeArguments;
            return true;
        }

        // default leaves an uninitialized ImmutableArray; callers read it only after a true
        // return.
        typeArguments = default;
        return false;
    }

    /// <summary>
    /// A positional record: its primary constructor takes every public data member, in order.
    /// </summary>
    public bool TryGetRecord(out RecordTypeInfo typeInfo)
    {
        // Needs IsRecord, a primary constructor, and as many public data members across the
        // hierarchy as that constructor has parameters. Only the counts are compared; the entries
        // are built from parameter names and types, in parameter order. Example: record P(int X,
        // int Y) gives X and Y. Adding public int Z { get; set; } makes three members, so P falls
        // through to TryGetClassStruct.
        typeInfo = TypeSymbol is INamedTypeSymbol { IsRecord: true } namedTypeSymbol
            && namedTypeSymbol.InstanceConstructors.FirstOrDefault(IsPrimaryConstructor) is { } constructor
            && IndexedPublicMembers(namedTypeSymbol).Count() == constructor.Parameters.Length
            ? new RecordTypeInfo(new(ImmutableCollectionsMarshal.AsImmutableArray(constructor.Parameters
                .Select(static parameter => new KeyValuePair<string, NestedTypeInfo>(parameter.Name, GetNestedType(parameter.Type)))
                .ToArray())))
            : null;
        return typeInfo is not null;
    }

    public bool TryGetTuple(out TupleTypeInfo typeInfo)
    {
        bool isValueTuple;
        // isValueTuple is assigned inside the condition. It is true for C# value tuples, which
        // Roslyn flags with IsTupleType. Otherwise the type must have a name starting with
        // System.Tuple<, and anything else is rejected.
        if (TypeSymbol is not INamedTypeSymbol namedTypeSymbol
            || (!(isValueTuple = TypeSymbol.IsTupleType) && !namedTypeSymbol.FullyQualifiedName.StartsWith("global::System.Tuple<"))
            )
        {
            typeInfo = null;
            return false;
        }

        // Only the type arguments are kept: (int, string) gives [int, string] with isValueTuple
        // true.
        typeInfo = new TupleTypeInfo(new EquatableArray<EquatableTypeSymbol>(ImmutableCollectionsMarshal.AsImmutableArray(namedTypeSymbol.TypeArguments.Select(EquatableTypeSymbol.Create).ToArray())), isValueTuple);
        return true;
    }

    public bool TryGetBool(out BoolTypeInfo typeInfo)
    {
        // Keyword types are identified by SpecialType, so bool and System.Boolean are the same
        // symbol and match alike.
        if (TypeSymbol.SpecialType == SpecialType.System_Boolean)
        {
            typeInfo = new BoolTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetByte(out ByteTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_Byte)
        {
            typeInfo = new ByteTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetChar(out CharTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_Char)
        {
            typeInfo = new CharTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetDouble(out DoubleTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_Double)
        {
            typeInfo = new DoubleTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetFloat(out FloatTypeInfo typeInfo)
    {
        // In SpecialType terms, float is System_Single.
        if (TypeSymbol.SpecialType == SpecialType.System_Single)
        {
            typeInfo = new FloatTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetInt(out IntTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_Int32)
        {
            typeInfo = new IntTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetLong(out LongTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_Int64)
        {
            typeInfo = new LongTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetSByte(out SByteTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_SByte)
        {
            typeInfo = new SByteTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetShort(out ShortTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_Int16)
        {
            typeInfo = new ShortTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetUInt(out UIntTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_UInt32)
        {
            typeInfo = new UIntTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetULong(out ULongTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_UInt64)
        {
            typeInfo = new ULongTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetUShort(out UShortTypeInfo typeInfo)
    {
        if (TypeSymbol.SpecialType == SpecialType.System_UInt16)
        {
            typeInfo = new UShortTypeInfo();
            return true;
        }

        typeInfo = null;
        return false;
    }

    public bool TryGetEnum(out EnumTypeInfo typeInfo)
    {
        // Enums are recognized by TypeKind rather than by name.
        if (TypeSymbol is not INamedTypeSymbol symbol || TypeSymbol.TypeKind != TypeKind.Enum)
        {
            typeInfo = null;
            return false;
        }

        // Only the underlying integer type is kept, e.g. int for a plain enum or byte for enum E :
        // byte.
        typeInfo = new EnumTypeInfo(new EquatableTypeSymbol(symbol.EnumUnderlyingType));
        return true;
    }

    public bool TryGetFSharpRecord(out FSharpRecordTypeInfo typeInfo)
    {
        ITypeSymbol symbol = TypeSymbol;

        // The type must carry CompilationMappingAttribute with a single int argument equal to 2.
        // Without it, the method returns false at once.
        if (!symbol.GetAttributes().Any((attributeData) => attributeData is { AttributeClass.FullyQualifiedName: "global::Microsoft.FSharp.Core.CompilationMappingAttribute", ConstructorArguments: [{ Value: int tag }] } && tag == 2 /* case tag for record */)) // ([<CompilationMapping(SourceConstructFlags.RecordType)>])
        {
            return NotFound(out typeInfo);
        }

        // Candidate fields are public properties with a getter and no setter that carry
        // CompilationMappingAttribute(4, order) with exactly two arguments. The three-argument
        // form used for union case fields does not match. Each matching attribute contributes one
        // (order, property) pair, and the pairs are sorted by order.
        var properties = symbol.GetMembers().OfType<IPropertySymbol>()
            .Where(static propertySymbol => propertySymbol is { DeclaredAccessibility: Accessibility.Public, GetMethod: not null, SetMethod: null })
            .SelectMany(static (propertySymbol) => propertySymbol.GetAttributes().SelectMany(
                    (attributeData) => attributeData is
                    {
                        AttributeClass.FullyQualifiedName: "global::Microsoft.FSharp.Core.CompilationMappingAttribute", ConstructorArguments:
                        [
                            { Value: 4 /* SourceConstructFlags.Property */ },
                            { Value: int order }
                        ]
                        // [<CompilationMapping(SourceConstructFlags.Property, 0)>] = ([Core.< CompilationMappingAttribute > (enum<Core.SourceConstructFlags>(4), 0)]
                    }
                            ? new[] { (order, propertySymbol) }
                            : Array.Empty<(int, IPropertySymbol)>()))
            .OrderBy(static (tuple) => tuple.Item1)
            .ToImmutableArray();
        // Orders must run 0, 1, 2 and onward with no gap or repeat. [0, 1, 2] passes; [0, 2] and
        // [0, 0] both fail at index 1.
        ReadOnlySpan<(int, IPropertySymbol)> span = properties.AsSpan();
        for (var index = 0; index < span.Length; ++index)
        {
            if (span[index].Item1 != index)
            {
                return NotFound(out typeInfo);
            }
        }

        // Keys here come from the property's FullyQualifiedName, whereas the other builders in
        // this file use the plain Name. A record with no qualifying properties passes the loop and
        // yields an empty member list.
        typeInfo = new FSharpRecordTypeInfo(
            new EquatableArray<KeyValuePair<string, NestedTypeInfo>>(
                properties
                    .Select(
                        tuple => new KeyValuePair<string, NestedTypeInfo>(tuple.Item2.FullyQualifiedName, GetNestedType(tuple.Item2.Type)))
                    .ToImmutableArray
                        ()));

        return true;
    }

    public bool TryGetFSharpUnion(out FSharpUnionTypeInfo typeInfo)
    {
        // Only types carrying the CompilationMappingAttribute value 1 are treated as unions.
        if (!HasSumTypeCompilationMappingAttribute(TypeSymbol))
        {
            return NotFound(out typeInfo);
        }

        var typeSymbol = TypeSymbol;

        // Gathers (tag, case name) pairs from public static members that produce the union type
        // itself. Methods named New… give the name after that prefix; properties give their own
        // name. Tags come from MethodTags. Example: NewCircle tagged 0 and Empty tagged 1 yield
        // (0, Circle) and (1, Empty).
        var names = typeSymbol.GetMembers()
            .SelectMany(memberSymbol =>
            {
                switch (memberSymbol)
                {
                    case IMethodSymbol methodSymbol: // Static method
                        if (memberSymbol is not { DeclaredAccessibility: Accessibility.Public, IsStatic: true })
                        {
                            // break leaves the switch and reaches the empty result below, so this
                            // member contributes no case.
                            break;
                        }

                        if (!SymbolEqualityComparer.Default.Equals(methodSymbol.ReturnType, typeSymbol) || !methodSymbol.Name.StartsWith("New"))
                        {
                            break;
                        }

                        return MethodTags(methodSymbol).Select(tag => (tag, methodSymbol.Name.Substring(3))); // Case name has "New" prefix trimmed off.
                    case IPropertySymbol propertySymbol:
                        if (!SymbolEqualityComparer.Default.Equals(propertySymbol.Type, typeSymbol) || memberSymbol.DeclaredAccessibility != Accessibility.Public)
                        {
                            break;
                        }

                        // Only static properties with a getter count, and the tags come from the
                        // getter method, not from the property.
                        if (propertySymbol.GetMethod is { } getMethod && memberSymbol.IsStatic)
                        {
                            return MethodTags(getMethod).Select(tag => (tag, propertySymbol.Name));
                        }
                        break;
                }

                return Array.Empty<(int, string)>();
            })
            .OrderBy(static tuple => tuple.Item1)
            .ToImmutableList();

        // A union whose members carry no readable case tags is not handled.
        if (names.IsEmpty)
        {
            return NotFound(out typeInfo);
        }

        // Sorted tags must be exactly 0, 1, 2 and onward, none missing or repeated. [0, 1] passes,
        // [1, 2] fails at the first case, and [0, 0, 1] fails at the second.
        var i = -1;
        foreach ((int tag, string _) in names)
        {
            if (++i != tag)
            {
                return NotFound(out typeInfo);
            }
        }

        // For value-type unions and single-case unions, case fields are read from the union type
        // itself, selected by tag. Other unions look for one nested type named after each case. A
        // case with no such type, or with several, gets no fields.
        var cases = typeSymbol.IsValueType || names.Count == 1
            ? names.Select(
                taggedName =>
                {
                    return new FSharpUnionTypeInfo.Case(taggedName.Item1, taggedName.Item2, new EquatableArray<KeyValuePair<string, NestedTypeInfo>>(FieldsOfType(typeSymbol, taggedName.Item1)));
                })
            : names.Select(
                taggedName =>
            {
                (int tag, string caseName) = taggedName;
                // GetTypeMembers(name) returns every nested type with that exact name; the check
                // below requires exactly one.
                var caseTypes = typeSymbol.GetTypeMembers(caseName);
                ImmutableArray<KeyValuePair<string, NestedTypeInfo>> caseFields = caseTypes.Length == 1 && caseTypes[0] is { } nestedType
                    ? FieldsOfType(nestedType, tag)
                    : ImmutableArray<KeyValuePair<string, NestedTypeInfo>>.Empty;
                return new FSharpUnionTypeInfo.Case(tag, caseName, new EquatableArray<KeyValuePair<string, NestedTypeInfo>>(caseFields));
            });

        // cases is a deferred Select; ToArray runs it once here, in tag order.
        typeInfo = new FSharpUnionTypeInfo(new EquatableArray<FSharpUnionTypeInfo.Case>(ImmutableCollectionsMarshal.AsImmutableArray(cases.ToArray())));
        return true;
    }

    /// <summary>
    /// True when the symbol carries a CompilationMappingAttribute with a single int argument equal
    /// to 1.
    /// </summary>
    static bool HasSumTypeCompilationMappingAttribute(ISymbol symbol) => symbol.GetAttributes().Any((attributeData) => attributeData is { AttributeClass.FullyQualifiedName: "global::Microsoft.FSharp.Core.CompilationMappingAttribute", ConstructorArguments: [{ Value: int value }] } && value == 1 /* sum type */); // Core.CompilationMapping(Core.SourceConstructFlags.SumType);
}

#pragma warning restore RSEXPERIMENTAL002
