/*
 * Pairs a type symbol with a nullable-reference flag for rendering names.
 */
namespace Galveto.MessagePack.SourceGenerators;

public readonly record struct NestedTypeInfo(
    EquatableTypeSymbol TypeSymbol,
    bool IsNullableReferenceType)
{
    /// <summary>
    /// Adds "?" only when the flag is set, so name N becomes N?.
    /// </summary>
    public string FullyQualifiedName =>
        TypeSymbol.FullyQualifiedName + (IsNullableReferenceType ? "?" : string.Empty);
}
