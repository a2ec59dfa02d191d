/*
 * Groups names by UTF-8 byte length and, for each length, builds a tree whose branches each test
 * one byte position and split the names by the byte found there, down to leaves of at most two
 * names. Each name carries an index, taken from its position or its paired key.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Galveto.MessagePack.SourceGenerators.PropertyTrie
{
    public static class PropertyTrieBuilder
    {
        /// <summary>
        /// Index is the name's position in the input sequence.
        /// </summary>
        public static PropertyTrie Build(IEnumerable<string> items)
        {
            return new(
                Items: new(
                    items
                        .Select((string item, int index) => new PropertyTrieValue(item, new(ImmutableCollectionsMarshal.AsImmutableArray(Encoding.UTF8.GetBytes(item).ToArray())), index))
                        .GroupBy(item => item.NameBytes.Array.Length)
                        .ToImmutableDictionary(
                            group => group.Key,
                            group => BuildForLength(ImmutableCollectionsMarshal.AsImmutableArray(group.ToArray()), 2))));
        }

        /// <summary>
        /// Here each name's index is its pair's key, not its position.
        /// </summary>
        public static PropertyTrie Build(IEnumerable<KeyValuePair<int, string>> items)
        {
            return new(
                Items: new(
                    items
                        .Select((pair) => new PropertyTrieValue(pair.Value, new(ImmutableCollectionsMarshal.AsImmutableArray(Encoding.UTF8.GetBytes(pair.Value).ToArray())), pair.Key))
                        .GroupBy(item => item.NameBytes.Array.Length)
                        .ToImmutableDictionary(
                            group => group.Key,
                            group => BuildForLength(ImmutableCollectionsMarshal.AsImmutableArray(group.ToArray()), 2))));
        }

        private static IPropertyTrieForLength BuildForLength(ImmutableArray<PropertyTrieValue> items, int min)
        {
            // Two or fewer names end the split, and the leaf holds them as a set.
            if (items.Length <= min)
            {
                return new PropertyTrieLeaf(new(items.ToImmutableHashSet()));
            }

            (int distinct, int product) Spread(int index)
            {
                // distinct counts the different bytes at one position, and product multiplies the
                // group sizes: bytes a, a, b, c give distinct 3 and product 2·1·1 = 2.
                return (
                    distinct: items
                        .Select(item => item.NameBytes.Array[index])
                        .Distinct()
                        .Count(),
                    product: items
                        .Select(item => item.NameBytes.Array[index])
                        .GroupBy(b => b)
                        .Select(group => group.Count())
                        .Aggregate((a, b) => a * b));
            }

            var bestIndex = 0;
            var bestSpread = Spread(0);
            // Every name in this group has the same byte length, so the first name's length bounds
            // the positions scanned.
            var length = items[0].NameBytes.Array.Length;
            for (var index = 1; index < length; index++)
            {
                var spread = Spread(index);
                // The position with more distinct bytes wins; on a tie, the larger product favours
                // even groups, so four names split 2+2 (product 4) beat 3+1 (product 3).
                if (spread.distinct > bestSpread.distinct
                    || (spread.distinct == bestSpread.distinct && spread.product > bestSpread.product))
                {
                    bestIndex = index;
                    bestSpread = spread;
                }
            }

            return new PropertyTrieBranch(
                Index: bestIndex,
                Values: new(items
                    .GroupBy(item => item.NameBytes.Array[bestIndex])
                    .ToImmutableDictionary(
                        group => group.Key,
                        group => BuildForLength(ImmutableCollectionsMarshal.AsImmutableArray(group.ToArray()), min))));
        }
    }
}
