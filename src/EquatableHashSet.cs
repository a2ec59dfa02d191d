/*
 * Wraps an ImmutableHashSet so two instances compare equal when they hold the same elements, in
 * any order. Equals uses SetEquals, which judges membership with this set's own comparer, while
 * GetHashCode combines element hashes from the default comparer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Galveto.MessagePack.SourceGenerators;

public readonly struct EquatableHashSet<T> : IEquatable<EquatableHashSet<T>>
    where T : notnull
{
    public readonly ImmutableHashSet<T> HashSet;

    public EquatableHashSet(ImmutableHashSet<T> hashSet)
    {
        HashSet = hashSet;
    }

    public bool Equals(EquatableHashSet<T> other)
    {
        return HashSet.SetEquals(other.HashSet);
    }

    public override bool Equals(object? obj)
    {
        if (obj is EquatableHashSet<T> other)
        {
            return Equals(other);
        }

        return false;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // An empty set hashes to 17.
            var hashCode = 17;

            foreach (var t in HashSet)
            {
                // Xor so the order doesn't matter.
                hashCode ^= EqualityComparer<T>.Default.GetHashCode(t);
            }

            return hashCode;
        }
    }
}
