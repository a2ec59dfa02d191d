/*
 * Emits the C# deserializer bodies that the Read visitor produces for classes and structs, enums,
 * F# records and F# unions, writing all text through the shared writer. For a class or struct, the
 * generated code first takes a fast path: it matches the map header and then each property name
 * byte for byte, in declaration order. At the first name that differs, it passes the values read
 * so far to a generated static ReadUnordered function. That function finds each name through a
 * trie-shaped switch and records seen properties in a bitset. Both paths end in the same
 * WriteValueConstruction output.
 */
using System;
using System.Buffers;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Galveto.MessagePack.SourceGenerators.PropertyTrie;

using static Galveto.MessagePack.SourceGenerators.Generators.MessagePackConstantEncoding;

namespace Galveto.MessagePack.SourceGenerators.Generators;

public readonly partial record struct Read : ITypeInfoVisitor<ValueTuple>, IEquatable<Read>
{
    /// <summary>
    /// Emits one deserializer method. It has an in-order fast path, a jump label into the
    /// out-of-order reader, and that reader as a static local function. Every generated property
    /// local is named propertyValue{i}, where i is the property's position in typeInfo.Properties.
    /// The fast path, the ReadUnordered call, the switch cases and the trie leaves all agree on
    /// that index.
    /// </summary>
    public ValueTuple VisitClassStruct(ClassStructTypeInfo typeInfo)
    {
        using Indentation _ = WriteMethodAndIndentation();

        var properties = typeInfo.Properties.Array;
        var constructorParameterCount = typeInfo.ConstructorParameterCount;

        // The exact header bytes are compared as text. A single byte uses the scalar Match
        // overload; longer encodings use a collection expression.
        var bytes = BytesOfFullMapHeader(properties.Length, out var bytesCount);
        if (bytesCount == 1)
        {
            writer.WriteLine($"if (!reader.Match({bytes}))");
        }
        else
        {
            writer.WriteLine($"if (!reader.Match([ {bytes} ]))");
        }
        // The fallback block runs only when the exact header match fails. Up to 15 entries, the
        // header is checked through the fixmap-sized helper, and up to 65535 through the map16
        // helper. Larger counts get an unconditional throw, so only the exact header bytes are
        // accepted for them.
        using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
        {
            if (properties.Length is >= 0 and <= 15)
            {
                writer.WriteLine($"global::Galveto.MessagePack.MessagePackHelpersEnsure.MapLengthNonCanonical(ref reader, {properties.Length});");
            }
            else if (properties.Length is <= 65535)
            {
                writer.WriteLine($"global::Galveto.MessagePack.MessagePackHelpersEnsure.Map16LengthNonCanonical(ref reader, {properties.Length});");
            }
            else
            {
                writer.WriteLine($"global::Galveto.MessagePack.MessagePackHelpersThrow.ElementNotMapOfLength({properties.Length});");
            }
        }

        writer.WriteEmptyLine();

        // An empty type skips both name matching and the unordered reader and just emits value =
        // new().
        if (properties.Length > 0)
        {
            for (int i = 0; i < properties.Length; i++)
            {
                var pair = properties[i];
                var propertyType = pair.Value;
                // Locals start at default so that properties skipped by a Nil value stay at their
                // default. For reference types the trailing ! suppresses the nullable warning on
                // that default.
                writer.WriteLine($"var propertyValue{i} = default({propertyType.FullyQualifiedName}){(propertyType.TypeSymbol.TypeSymbol.IsReferenceType ? "!" : "")};");
            }

            writer.WriteEmptyLine();
            // Set just before each goto. It tells ReadUnordered how many leading properties were
            // already read in order.
            writer.WriteLine($"int propertiesRead;");
            writer.WriteEmptyLine();

            // Fast path. It expects entry i of the map to be property i's name, followed by its
            // value.
            for (int i = 0; i < properties.Length; i++)
            {
                var property = properties[i];
                var name = property.Key;
                var propertyType = property.Value;

                // Each name is matched as its complete MessagePack string encoding, header
                // included. The unordered reader then starts by reading a string header byte, so
                // the generated code relies on a failed Match leaving the reader at this name.
                bytes = BytesOfFullString(name, out bytesCount);
                writer.WriteLine($"if (!reader.Match([ {bytes} ]))");
                using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                {
                    // Example: if the third name differs, propertiesRead becomes 2. ReadUnordered
                    // then treats properties 0 and 1 as already present.
                    writer.WriteLine($"propertiesRead = {i};");
                    writer.WriteLine($"goto ReadUnordered;");
                }
                writer.WriteEmptyLine();

                // For nullable reference properties a Nil value is consumed by Match and the local
                // keeps its null default. Any other value is read normally.
                if (propertyType.IsNullableReferenceType)
                {
                    writer.WriteLine($"if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.Nil))");
                    using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                    {
                        writer.WriteLine($"Read(ref reader, out propertyValue{i});");
                    }
                }
                else
                {
                    writer.WriteLine($"Read(ref reader, out propertyValue{i});");
                }

                writer.WriteEmptyLine();
            }

            // Reached only when every name matched in order. The value is built directly and the
            // method returns before the unordered label.
            WriteValueConstruction(writer, properties, constructorParameterCount);

            writer.WriteEmptyLine();
            writer.WriteLine($"return;");
            writer.WriteEmptyLine();

            // Contains the "Read properties in random order" logic
            writer.WriteEmptyLine();
            // The label and the call come after the return, so only the goto reaches them. Locals
            // are passed by ref so that values already read are kept, and value is assigned by the
            // callee.
            writer.WriteLine($"ReadUnordered:");
            using (IndentedTextWriterExtensions.Indent(writer, "ReadUnordered(", ");"))
            {
                writer.WriteLine($"ref reader,");
                for (int i = 0; i < properties.Length; i++)
                {
                    writer.WriteLine($"ref propertyValue{i},");
                }
                writer.WriteLine($"propertiesRead,");
                writer.WriteLine($"out value");
            }
        }
        else
        {
            writer.WriteLine($"value = new();");
        }

        if (properties.Length > 0)
        {
            // The trie groups property names by byte length and then by distinguishing byte
            // positions. maxLength is the longest name, which decides how large the name copy
            // buffer must be.
            var propertyTrie = PropertyTrieBuilder.Build(properties.Select(pair => pair.Key));
            var maxLength = propertyTrie.Items.Dictionary.Max(pair => pair.Key);

            writer.WriteEmptyLine();
            writer.WriteEmptyLine();

            // The unordered reader is kept out of line, so the fast path's method stays small when
            // names arrive in declaration order.
            WriteNoInliningHint();
            using (IndentedTextWriterExtensions.Indent(writer, "static void ReadUnordered(", ")"))
            {
                writer.WriteLine($"ref global::Galveto.MessagePack.MessagePackBinaryReader reader,");
                for (var i = 0; i < properties.Length; i++)
                {
                    var pair = properties[i];
                    var propertyType = pair.Value;
                    writer.WriteLine($"ref {propertyType.FullyQualifiedName} propertyValue{i},");
                }
                writer.WriteLine($"int propertiesRead,");
                writer.WriteLine($"out {type.FullyQualifiedName} value");
            }
            using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
            {
                // Up to 64 properties fit one ulong bitmask. Above that, the generated code keeps
                // a span of ulongs, one bit per property.
                if (properties.Length > 64)
                {
                    // Ceiling division: 130 properties give (130 + 63) / 64 = 3 slices.
                    writer.WriteLine($"scoped Span<ulong> readPropertyFlags = stackalloc ulong[{(properties.Length + 64 - 1) / 64}];");
                    writer.WriteEmptyLine();

                    using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                    {
                        writer.WriteLine($"int i;");
                        writer.WriteEmptyLine();

                        // propertiesRead is at most the property count minus one, so the index i
                        // used after the loop is always within the span. Example: 130 properties
                        // with propertiesRead 70 gives 1 full slice set to all ones and slice 1
                        // set to (1 << 6) - 1 = 63.
                        writer.WriteLine($"var propertyFullSlicesRead = propertiesRead / {64};");
                        writer.WriteLine($"var propertyLastSliceBitsRead = propertiesRead % {64};");
                        writer.WriteEmptyLine();

                        writer.WriteLine($"for (i = 0; i < propertyFullSlicesRead; i++)");
                        using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                        {
                            writer.WriteLine($"readPropertyFlags[i] = ulong.MaxValue;");
                        }

                        writer.WriteEmptyLine();
                        writer.WriteLine($"readPropertyFlags[i] = (1uL << propertyLastSliceBitsRead) - 1;");
                    }
                }
                else
                {
                    // In C# a ulong shift count is taken modulo 64, so 1uL << 64 would give 1
                    // rather than 0. The guard substitutes all ones in that case.
                    writer.WriteLine($"var readPropertyFlags = propertiesRead < {64} ? (1uL << propertiesRead) - 1 : ulong.MaxValue;");
                }
                writer.WriteEmptyLine();

                // Holds the open try block, so the finally can be emitted after the read loop
                // closes.
                IDisposable? tryFinallyIndentation = null;
                // Names longer than 256 bytes need a rented array, returned in a finally. Shorter
                // name sets use a fixed 256-byte stack buffer.
                if (maxLength > 256)
                {
                    writer.WriteLine($"var propertyNameArray = global::System.Buffers.ArrayPool<byte>.Shared.Rent({maxLength});");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"try");
                    tryFinallyIndentation = IndentedTextWriterExtensions.Indent(writer, "{", "}");
                    writer.WriteLine($"var propertyNameBuffer = propertyNameArray.AsSpan();");
                    writer.WriteEmptyLine();
                }
                else
                {
                    writer.WriteLine($"scoped Span<byte> propertyNameBuffer = stackalloc byte[256];");
                    writer.WriteEmptyLine();
                }

                // The loop runs exactly once per map entry not yet consumed. Duplicates and
                // unknown names throw, so finishing the loop means every property was read once.
                writer.WriteLine($"for (var propertiesToRead = {properties.Length} - propertiesRead; propertiesToRead > 0; propertiesToRead--)");
                using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                {
                    writer.WriteLine($"var propertyNameBytesLength =");
                    using (IndentedTextWriterExtensions.Indent(writer))
                    {
                        // Decodes the string header into a byte length: fixstr from the low bits
                        // of the type byte, str8, str16 or str32 from the following bytes. Any
                        // other type byte throws, so keys must be strings.
                        writer.WriteLine($"reader.ReadByte() switch");
                        using (IndentedTextWriterExtensions.Indent(writer, "{", "};"))
                        {
                            writer.WriteLine($"var type when (type & global::Galveto.MessagePack.MessagePackTypes.FixStrTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixStrFirst =>");
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                writer.WriteLine($"type & global::Galveto.MessagePack.MessagePackTypes.FixStrValueMask,");
                            }

                            writer.WriteLine($"global::Galveto.MessagePack.MessagePackTypes.Str8 =>");
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                writer.WriteLine($"reader.ReadByte(),");
                            }

                            writer.WriteLine($"global::Galveto.MessagePack.MessagePackTypes.Str16 =>");
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                writer.WriteLine($"reader.ReadUshort(),");
                            }

                            writer.WriteLine($"global::Galveto.MessagePack.MessagePackTypes.Str32 =>");
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                // A str32 length above int.MaxValue overflows the checked cast and
                                // throws instead of becoming negative.
                                writer.WriteLine($"checked((int)reader.ReadUint()),");
                            }

                            writer.WriteLine($"_ =>");
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                writer.WriteLine($"throw new()");
                            }
                        }
                    }
                    writer.WriteEmptyLine();

                    writer.WriteLine($"scoped ReadOnlySpan<byte> propertyNameBytes;");
                    writer.WriteEmptyLine();

                    // When the name bytes are contiguous in the input, they are used in place.
                    // Otherwise they are copied into the scratch buffer, so the lookup below
                    // always sees one span.
                    writer.WriteLine($"if (!reader.TryRead(propertyNameBytesLength, out propertyNameBytes))");
                    using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                    {
                        writer.WriteLine($"var copyBuffer = propertyNameBuffer.Slice(0, propertyNameBytesLength);");
                        writer.WriteLine($"reader.CopyTo(copyBuffer);");
                        writer.WriteLine($"propertyNameBytes = copyBuffer;");
                    }
                    writer.WriteEmptyLine();

                    // The outer switch on byte length limits candidates to names of that length.
                    // An unknown length maps to -1.
                    writer.WriteLine($"var propertyIndex =");
                    using (IndentedTextWriterExtensions.Indent(writer))
                    {
                        writer.WriteLine($"propertyNameBytesLength switch");
                        using (IndentedTextWriterExtensions.Indent(writer, "{", "};"))
                        {
                            // Arms are ordered by key so the generated text is the same on every
                            // run.
                            foreach (var entry in propertyTrie.Items.Dictionary.OrderBy(pair => pair.Key))
                            {
                                var length = entry.Key;
                                var node = entry.Value;
                                writer.WriteLine($"{length} =>");
                                using (IndentedTextWriterExtensions.Indent(writer))
                                {
                                    WritePropertyTrieNode(writer, node);
                                }
                            }

                            writer.WriteLine($"_ =>");
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                writer.WriteLine($"-1");
                            }
                        }
                    }
                    writer.WriteEmptyLine();

                    // -1 comes from any unmatched length, byte or full-name comparison, so unknown
                    // keys are rejected.
                    writer.WriteLine($"if (propertyIndex == -1)");
                    using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                    {
                        writer.WriteLine($"throw new();");
                    }
                    writer.WriteEmptyLine();

                    // Selects the same single-mask or sliced layout that was used when the flags
                    // were initialized.
                    if (properties.Length > 64)
                    {
                        writer.WriteLine($"var propertySliceIndex = propertyIndex / {64};");
                        writer.WriteLine($"var propertyBitIndex = propertyIndex % {64};");
                        writer.WriteEmptyLine();

                        // A set bit means the property was already read, either in order or
                        // earlier in this loop, so a repeated key throws.
                        writer.WriteLine($"if ((readPropertyFlags[propertySliceIndex] & (1uL << propertyBitIndex)) != 0)");
                        using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                        {
                            writer.WriteLine($"throw new();");
                        }
                    }
                    else
                    {
                        writer.WriteLine($"if ((readPropertyFlags & (1uL << propertyIndex)) != 0)");
                        using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                        {
                            writer.WriteLine($"throw new();");
                        }
                    }
                    writer.WriteEmptyLine();

                    // propertyIndex is known to be between 0 and the count minus one here. The
                    // last property therefore becomes the default arm, and the switch has no
                    // fall-out path.
                    writer.WriteLine($"switch (propertyIndex)");
                    using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                    {
                        for (var i = 0; i < properties.Length; i++)
                        {
                            var pair = properties[i];

                            if (i == properties.Length - 1)
                            {
                                writer.WriteLine($"default:");
                            }
                            else
                            {
                                writer.WriteLine($"case {i}:");
                            }
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                var propertyType = pair.Value;
                                if (propertyType.IsNullableReferenceType)
                                {
                                    writer.WriteLine($"if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.Nil))");
                                    using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                                    {
                                        writer.WriteLine($"Read(ref reader, out propertyValue{i});");
                                    }
                                    writer.WriteEmptyLine();
                                }
                                else
                                {
                                    writer.WriteLine($"Read(ref reader, out propertyValue{i});");
                                }
                                writer.WriteLine($"break;");
                            }

                            if (i != properties.Length - 1)
                            {
                                writer.WriteEmptyLine();
                            }
                        }
                    }
                    writer.WriteEmptyLine();

                    // Marks the property only after its value has been read.
                    if (properties.Length > 64)
                    {
                        writer.WriteLine($"readPropertyFlags[propertySliceIndex] |= 1UL << propertyBitIndex;");
                    }
                    else
                    {
                        writer.WriteLine($"readPropertyFlags |= 1uL << propertyIndex;");
                    }
                }
                // Disposing the stored indentation closes the try block, so the finally attaches
                // to it.
                if (tryFinallyIndentation is not null)
                {
                    tryFinallyIndentation.Dispose();
                    writer.WriteLine("finally");
                    using (IndentedTextWriterExtensions.Indent(writer, "{", "}"))
                    {
                        writer.WriteLine("global::System.Buffers.ArrayPool<byte>.Shared.Return(propertyNameArray);");
                    }
                }
                writer.WriteEmptyLine();

                // The same construction as the fast path, now with every local filled.
                WriteValueConstruction(writer, properties, constructorParameterCount);
            }

            // Writes one trie node as a nested switch-expression arm, which is why its closing
            // brace carries a comma. A branch switches on the byte at a fixed index and recurses
            // into children. A leaf compares the whole name against each remaining candidate and
            // yields that property's index. No match at any level yields -1.
            void WritePropertyTrieNode(IndentedTextWriter writer, IPropertyTrieForLength node)
            {
                if (node is PropertyTrieBranch branch)
                {
                    writer.WriteLine($"propertyNameBytes[{branch.Index}] switch");
                    using (IndentedTextWriterExtensions.Indent(writer, "{", "},"))
                    {
                        foreach (var entry in branch.Values.Dictionary.OrderBy(pair => pair.Key))
                        {
                            var value = entry.Key;
                            var child = entry.Value;
                            writer.WriteLine($"{value} =>");
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                WritePropertyTrieNode(writer, child);
                            }
                        }

                        writer.WriteLine($"_ =>");
                        using (IndentedTextWriterExtensions.Indent(writer))
                        {
                            writer.WriteLine($"-1");
                        }
                    }
                }
                else if (node is PropertyTrieLeaf leaf)
                {
                    writer.WriteLine($"propertyNameBytes switch");
                    using (IndentedTextWriterExtensions.Indent(writer, "{", "},"))
                    {
                        // Leaf candidates are sorted by name so the output is deterministic. The
                        // full-span comparison confirms bytes that the branches did not test.
                        foreach (var name in leaf.Values.HashSet.OrderBy(value => value.Name))
                        {
                            writer.WriteLine($"var name when global::System.MemoryExtensions.SequenceEqual(name, \"{name.Name}\"u8) =>");
                            using (IndentedTextWriterExtensions.Indent(writer))
                            {
                                writer.WriteLine($"{name.Index},");
                            }
                        }

                        writer.WriteLine($"_ =>");
                        using (IndentedTextWriterExtensions.Indent(writer))
                        {
                            writer.WriteLine($"-1");
                        }
                    }
                }
                else
                {
                    // Only branch and leaf node kinds are handled. Any other node kind stops
                    // generation.
                    throw new InvalidOperationException("This should be unreachable.");
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Reads the value as the enum's underlying type and casts it. Any number of that type
    /// converts, whether or not it names a declared member.
    /// </summary>
    public ValueTuple VisitEnum(EnumTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("Read(ref reader, out " + typeInfo.UnderlyingType.FullyQualifiedName + " underlying);");
            writer.WriteEmptyLine();
            writer.WriteLine("value = (" + type.FullyQualifiedName + ")underlying;");
        }

        return default;
    }

    /// <summary>
    /// F# records reuse the class/struct generator, with a constructor parameter count equal to the
    /// full property count.
    /// </summary>
    public ValueTuple VisitFSharpRecord(FSharpRecordTypeInfo typeInfo)
    {
        return this.VisitClassStruct(new(typeInfo.Properties, typeInfo.Properties.Array.Length));
    }

    /// <summary>
    /// Chooses one of three union layouts by how the cases group by field count.
    /// </summary>
    public ValueTuple VisitFSharpUnion(FSharpUnionTypeInfo typeInfo)
    {
        using Indentation _ = WriteMethodAndIndentation();

        // Cases are grouped by field count, and within a group they are keyed and sorted by tag.
        // Building the tag dictionary throws if two cases in a group share a tag. Example: A() tag
        // 0, B(int) tag 1 and C(int) tag 2 give groups {0: [A]} and {1: [B, C]}.
        var groups = typeInfo.Cases.Array
            .GroupBy(@case => @case.Fields.Array.Length)
            .ToImmutableDictionary(
                grouping => grouping.Key,
                grouping => grouping.ToImmutableDictionary(@case => @case.Tag, @case => @case).OrderBy(pair => pair.Key).ToImmutableArray()
            )
            .OrderBy(pair => pair.Key)
            .ToImmutableArray();

        // A union with no cases has zero groups and takes the multi-group branch.
        if (groups.Length == 1)
        {
            var group = groups[0];
            var length = group.Key;
            var cases = group.Value;
            if (cases.Length == 1)
            {
                var single = cases[0];
                var tag = single.Key;
                var unionCase = single.Value;
                // Without case names a single case must carry tag 0, or generation fails.
                if (!FSharpUnionsWithCaseNames && tag != 0)
                {
                    throw new Exception("Malformed F# union: single case with non-zero tag");
                }
                FSharpUnionWithSingleCase(length, unionCase);
            }
            else
            {
                FSharpUnionWithSingleCaseGroup(length, cases);
            }
        }
        else
        {
            // Covers both several field-count groups and the zero-case union.
            FSharpUnionWithMultiCaseGroup(groups);
        }

        return default;
    }
}
