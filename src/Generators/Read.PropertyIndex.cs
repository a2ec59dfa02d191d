/*
 * Writes generated C# that maps the UTF-8 bytes in propertyNameBytes to a property index, or -1
 * when nothing matches, by walking a property trie. Branch nodes become a switch on one byte
 * position whose arms recurse into child nodes. Leaf nodes become a switch comparing the whole
 * name against each candidate.
 */
using System;
using System.CodeDom.Compiler;

using Microsoft.CodeAnalysis;

using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Galveto.MessagePack.SourceGenerators.PropertyTrie;

namespace Galveto.MessagePack.SourceGenerators.Generators;

public readonly partial record struct Read : ITypeInfoVisitor<ValueTuple>, IEquatable<Read>
{
	internal static void GetIndexFromPropertyNameRecursive(IndentedTextWriter writer, IPropertyTrieForLength node)
	{
		switch (node)
		{
			case PropertyTrieBranch branch:
			{
				writer.WriteLine($$"""propertyNameBytes[{{branch.Index}}] switch""");
				using Indentation currentGroup = writer.Indent("{", "},");
				// Ordering by byte keeps the generated text identical from run to run.
				foreach ((byte key, IPropertyTrieForLength value) in branch.Values.Dictionary.OrderBy(pair => pair.Key))
				{
					writer.WriteLine($"{key} =>");
					using (writer.Indent()) GetIndexFromPropertyNameRecursive(writer, value);
				}
				// Any byte with no child means no property matches.
				writer.WriteLine("_ =>");
				using (writer.Indent()) writer.WriteLine("-1");
				return;
			}
			case PropertyTrieLeaf leaf:
			{
				writer.WriteLine($"""propertyNameBytes switch""");
				using Indentation currentGroup = writer.Indent("{", "},");
				// Names are sorted because HashSet enumeration order is not fixed, so the output
				// stays deterministic.
				foreach (PropertyTrieValue value in leaf.Values.HashSet.OrderBy((PropertyTrieValue value) => value.Name))
				{
					writer.WriteLine($"""var name when global::System.MemoryExtensions.SequenceEqual(name, "{value.Name}"u8) =>""");
					using (writer.Indent()) writer.WriteLine($"{value.Index},");
				}
				writer.WriteLine("_ =>");
				using (writer.Indent()) writer.WriteLine("-1");
				return;
			}
			default:
				throw new InvalidOperationException("This should be unreachable.");
		}
	}
}
