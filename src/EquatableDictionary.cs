/*
 * Wraps an ImmutableDictionary so two instances compare by their key-value contents rather than by
 * reference, and hash consistently with that. Equals checks identity, then count, then looks up
 * each key in the other dictionary and compares values with the default comparer. GetHashCode
 * combines per-entry hashes so enumeration order has no effect.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Galveto.MessagePack.SourceGenerators;

public readonly struct EquatableDictionary<TKey, TValue> :
    System.IEquatable<EquatableDictionary<TKey, TValue>>
    where TKey : notnull
{
    public readonly ImmutableDictionary<TKey, TValue> Dictionary;

    public EquatableDictionary(ImmutableDictionary<TKey, TValue> dictionary)
    {
        Dictionary = dictionary;
    }

    public bool Equals(EquatableDictionary<TKey, TValue> other)
    {
        // The same instance is equal without walking its entries.
        if (ReferenceEquals(Dictionary, other.Dictionary))
        {
            return true;
        }

        // Differing counts rule out equality; with equal counts, finding every key in the other
        // dictionary is enough to show the key sets match.
        if (Dictionary.Count != other.Dictionary.Count)
        {
            return false;
        }

        foreach (var kvp in Dictionary)
        {
            if (!other.Dictionary.TryGetValue(kvp.Key, out var otherValue))
            {
                return false;
            }
            
            if (!EqualityComparer<TValue>.Default.Equals(kvp.Value, otherValue))
            {
                return false;
            }
        }

        return true;
    }

    public override bool Equals(object? obj)
    {
        if (obj is EquatableDictionary<TKey, TValue> other)
        {
            return Equals(other);
        }

        return false;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = 17;

            foreach (var kvp in Dictionary)
            {
                var k = 17;
                // Each entry hashes as (17*31 + keyHash)*31 + valueHash, so the same key paired
                // with a different value gives a different k.
                k = k * 31 + EqualityComparer<TKey>.Default.GetHashCode(kvp.Key);
                k = k * 31 + EqualityComparer<TValue>.Default.GetHashCode(kvp.Value);

                // Xor so the order doesn't matter.
                hashCode ^= k;
            }

            return hashCode;
        }
    }
}
