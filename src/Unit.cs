/*
 * Gives each unit a value-equal pairing of a type symbol and a UnitType, with a total ordering.
 */
using System;
using System.Collections.Generic;
using static System.Collections.Generic.Comparer<(Galveto.MessagePack.SourceGenerators.EquatableTypeSymbol TypeSymbol, Galveto.MessagePack.SourceGenerators.UnitType Type)>;

namespace Galveto.MessagePack.SourceGenerators;

public readonly record struct Unit(EquatableTypeSymbol TypeSymbol, UnitType Type) : IComparable<Unit>
{
    /// <summary>
    /// Tuples compare element by element, so units sort by TypeSymbol first and then by Type.
    /// </summary>
    public int CompareTo(Unit other) => Default.Compare((TypeSymbol, Type), (other.TypeSymbol, other.Type));
}
