/*
 * Gives EquatableArray value semantics: two arrays are equal when both are default or when they
 * hold equal items at every index, and the hash is built from the items in order, so equal arrays
 * hash alike.
 */
using System.Collections.Generic;

namespace Galveto.MessagePack.SourceGenerators;

public readonly partial struct EquatableArray<T>
{
    /// <summary>
    /// Element-wise equality, so two arrays built apart with equal items compare equal.
    /// </summary>
    public bool Equals(EquatableArray<T> other)
    {
        // A default array never equals a non-default one, even an empty one.
        if (Array.IsDefault || other.Array.IsDefault)
        {
            return Array.IsDefault == other.Array.IsDefault;
        }

        if (Array.Length != other.Array.Length)
        {
            return false;
        }

        for (var i = 0; i < Array.Length; i++)
        {
            if (!EqualityComparer<T>.Default.Equals(Array[i], other.Array[i]))
            {
                return false;
            }
        }

        return true;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = 17;

            if (Array.IsDefault)
            {
                return hashCode;
            }

            foreach (var item in Array)
            {
                // Items 1 and 2, which hash to themselves, give (17*31+1)*31+2 = 16370; unchecked
                // lets large values wrap around.
                hashCode = hashCode * 31 + EqualityComparer<T>.Default.GetHashCode(item!);
            }

            return hashCode;
        }
    }
}
