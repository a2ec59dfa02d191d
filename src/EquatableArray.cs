/*
 * Wraps an ImmutableArray in a struct that implements IEquatable, so object-based equality
 * forwards to the typed Equals overload.
 */
using System;
using System.Collections.Immutable;

namespace Galveto.MessagePack.SourceGenerators;

public readonly partial struct EquatableArray<T> : IEquatable<EquatableArray<T>>
{
    public readonly ImmutableArray<T> Array;

    public EquatableArray(ImmutableArray<T> array)
    {
        Array = array;
    }

    public override bool Equals(object? obj)
    {
        // Null or any other type compares unequal.
        if (obj is EquatableArray<T> other)
        {
            return Equals(other);
        }

        return false;
    }
}
