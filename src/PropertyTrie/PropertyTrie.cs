using Galveto.MessagePack.SourceGenerators;

namespace Galveto.MessagePack.SourceGenerators.PropertyTrie
{
    /// <summary>
    /// Tries keyed by name length in UTF-8 bytes, so only names of equal byte length share a tree.
    /// </summary>
    public readonly record struct PropertyTrie(
        EquatableDictionary<int, IPropertyTrieForLength> Items);

    public readonly record struct PropertyTrieValue(
        string Name,
        EquatableArray<byte> NameBytes,
        int Index);

    /// <summary>
    /// The node of a trie over names of one byte length: a branch or a leaf.
    /// </summary>
    public interface IPropertyTrieForLength;

    /// <summary>
    /// Index is the byte position tested; each distinct byte there maps to a subtree.
    /// </summary>
    public readonly record struct PropertyTrieBranch(
        int Index,
        EquatableDictionary<byte, IPropertyTrieForLength> Values) : IPropertyTrieForLength;

    /// <summary>
    /// Holds the few names left, to be compared in full.
    /// </summary>
    public readonly record struct PropertyTrieLeaf(
        EquatableHashSet<PropertyTrieValue> Values) : IPropertyTrieForLength;
}
