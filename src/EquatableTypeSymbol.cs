/*
 * Wraps a Roslyn type symbol so it can be compared by symbol identity and sorted. Equality and
 * hashing both go through SymbolEqualityComparer.Default, which keeps them consistent with each
 * other. CompareTo orders symbols ordinally by fully qualified name, giving a culture-independent
 * sort order.
 */
using System;
using Microsoft.CodeAnalysis;

namespace Galveto.MessagePack.SourceGenerators;

public readonly struct EquatableTypeSymbol :
    IEquatable<EquatableTypeSymbol>,
    IComparable<EquatableTypeSymbol>
{
    private readonly ITypeSymbol typeSymbol;

    public EquatableTypeSymbol(ITypeSymbol typeSymbol)
    {
        this.typeSymbol = typeSymbol;
    }

    public ITypeSymbol TypeSymbol => typeSymbol;

    public string FullyQualifiedName => typeSymbol.FullyQualifiedName;

    public bool Equals(EquatableTypeSymbol other) =>
        SymbolEqualityComparer.Default.Equals(typeSymbol, other.typeSymbol);

    public override bool Equals(object? obj)
    {
        if (obj is EquatableTypeSymbol other)
        {
            return Equals(other);
        }

        return false;
    }

    public override int GetHashCode() =>
        SymbolEqualityComparer.Default.GetHashCode(typeSymbol);

    public int CompareTo(EquatableTypeSymbol other) =>
        StringComparer.Ordinal.Compare(FullyQualifiedName, other.FullyQualifiedName);

    /// <summary>
    /// Factory form of the constructor, usable as a method group.
    /// </summary>
    public static EquatableTypeSymbol Create(ITypeSymbol typeSymbol) => new(typeSymbol);
}
