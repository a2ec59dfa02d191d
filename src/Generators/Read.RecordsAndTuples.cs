/*
 * Emits C# source that reads MessagePack data into F# union cases, records and tuples, writing
 * each generated statement through the shared `writer` and naming the target type through the
 * `type` member. Record readers take a fast path that expects map keys in declaration order. On
 * the first out-of-order key they hand the partly filled locals to a generated `ReadUnordered`
 * function. That function finds each name through a switch tree built from a property trie keyed
 * by name byte length, and tracks read properties in a bit set. Tuples are read as fixed-length
 * arrays, either into value-tuple fields or into locals passed to a constructor.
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

public readonly partial record struct Read : ITypeInfoVisitor<ValueTuple>
{
    /// <summary>
    /// Emits a `switch (tag)` over one group of union cases. Each case block reads that case's
    /// fields in order into locals `field0`, `field1` and so on, then assigns `value` and returns,
    /// so no generated case falls through into the next. A tag outside the group reaches the
    /// `default` arm, which throws.
    /// </summary>
    void FSharpUnionTagMatch(ImmutableArray<System.Collections.Generic.KeyValuePair<int, FSharpUnionTypeInfo.Case>> caseGroup)
    {
        writer.WriteLine("switch (tag)");

        using (writer.Indent("{", "}"))
        {
            foreach (var item in caseGroup)
            {
                var tag = item.Key;
                var @case = item.Value;

                writer.WriteLine($"case {tag}:");

                using (writer.Indent("{", "}"))
                {
                    // Counts fields so that each local gets the same suffix that the constructor
                    // call below uses for it.
                    var index = 0;

                    foreach (var field in @case.Fields.Array)
                    {
                        var fieldType = field.Value;

                        // A nullable reference field starts as null and is read only when the
                        // reader does not match Nil. Any other field is declared and read in one
                        // statement through `out`.
                        if (fieldType.IsNullableReferenceType)
                        {
                            writer.WriteLine($"{fieldType.FullyQualifiedName} field{index} = null;");
                            writer.WriteEmptyLine();
                            writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.Nil))");

                            using (writer.Indent("{", "}"))
                                writer.WriteLine($"Read(ref reader, out field{index});");
                        }
                        else
                        {
                            writer.WriteLine($"Read(ref reader, out {fieldType.FullyQualifiedName} field{index});");
                        }

                        writer.WriteEmptyLine();

                        index++;
                    }

                    // A case without fields is referenced as a member named after the case. A case
                    // with fields is built by the `New` plus case-name factory with the locals in
                    // field order, so two fields give `NewCase(field0, field1)`.
                    if (@case.Fields.Array.Length == 0)
                    {
                        writer.WriteLine($"value = {type.FullyQualifiedName}.{@case.Name};");
                    }
                    else
                    {
                        writer.WriteEmptyLine();
                        writer.WriteLine("value =");

                        using (writer.Indent())
                        {
                            using (writer.Indent($"{type.FullyQualifiedName}.New{@case.Name}(", ");"))
                            {
                                // The first argument has no leading comma and each later one is
                                // preceded by a comma and a line break, so no trailing comma is
                                // emitted.
                                writer.Write("field0");

                                for (var i = 1; i < @case.Fields.Array.Length; i++)
                                {
                                    writer.WriteLine(",");
                                    writer.Write($"field{i}");
                                }

                                writer.WriteLine();
                            }
                        }
                    }

                    writer.WriteEmptyLine();
                    writer.WriteLine("return;");
                }

                writer.WriteEmptyLine();
            }

            // Only tags listed in this group are valid here; any other value throws in the
            // generated code.
            writer.WriteLine("default:");

            using (writer.Indent("{", "}"))
                writer.WriteLine("throw new();");
        }
    }

    /// <summary>
    /// Emits the reader for a record. It writes a header check, then an in-order read into locals
    /// `propertyValue0…` followed by the positional constructor call, and for non-empty records a
    /// local `ReadUnordered` function. The fast path and that function share the locals by ref and
    /// pass the count already read, so the function marks exactly those leading properties as done.
    /// </summary>
    public ValueTuple VisitRecord(RecordTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            var properties = typeInfo.Properties.Array;

            // The expected map header is precomputed as literal bytes for the exact property
            // count. A one-byte header is matched as a single value and a longer one as a byte
            // collection.
            var headerBytes = BytesOfFullMapHeader(properties.Length, out var headerBytesLength);

            if (headerBytesLength == 1)
            {
                writer.WriteLine($"if (!reader.Match({headerBytes}))");
            }
            else
            {
                writer.WriteLine($"if (!reader.Match([ {headerBytes} ]))");
            }

            using (writer.Indent("{", "}"))
            {
                // When the exact header bytes do not match, the generated code defers to a helper
                // picked by MessagePack map size class. Up to 15 entries fit a fixmap and up to
                // 65535 a map16, so 3 properties use MapLengthNonCanonical and 20 use
                // Map16LengthNonCanonical. Larger counts emit a throw call.
                if (properties.Length <= 0b1111)
                {
                    writer.WriteLine($"global::Galveto.MessagePack.MessagePackHelpersEnsure.MapLengthNonCanonical(ref reader, {properties.Length});");
                }
                else if (properties.Length <= 65535)
                {
                    writer.WriteLine($"global::Galveto.MessagePack.MessagePackHelpersEnsure.Map16LengthNonCanonical(ref reader, {properties.Length});");
                }
                else
                {
                    writer.WriteLine($"global::Galveto.MessagePack.MessagePackHelpersThrow.ElementNotMapOfLength({properties.Length});");
                }
            }

            writer.WriteEmptyLine();

            if (properties.Length > 0)
            {
                for (var index = 0; index < properties.Length; index++)
                {
                    var (name, propertyType) = properties[index];

                    // Locals start at default, and reference types get `!` so the generated code
                    // raises no nullable warning for the placeholder.
                    writer.WriteLine($"var propertyValue{index} = default({propertyType.FullyQualifiedName}){(propertyType.TypeSymbol.TypeSymbol.IsReferenceType ? "!" : "")};");
                }

                writer.WriteEmptyLine();
                writer.WriteLine("int propertiesRead;");
                writer.WriteEmptyLine();

                // Fast path: each key must be the property's full name string, in declaration
                // order. On the first mismatch `propertiesRead` records how many were already
                // read. For properties a, b, c with keys a, c, b this stops at index 1 and jumps
                // to the unordered reader.
                for (var index = 0; index < properties.Length; index++)
                {
                    var (name, propertyType) = properties[index];
                    var nameBytes = BytesOfFullString(name, out var nameBytesLength);

                    writer.WriteLine($"if (!reader.Match([ {nameBytes} ]))");

                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine($"propertiesRead = {index};");
                        writer.WriteLine("goto ReadUnordered;");
                    }

                    writer.WriteEmptyLine();

                    // A nullable reference property keeps its null default when the value is Nil.
                    if (propertyType.IsNullableReferenceType)
                    {
                        writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.Nil))");

                        using (writer.Indent("{", "}"))
                            writer.WriteLine($"Read(ref reader, out propertyValue{index});");
                    }
                    else
                    {
                        writer.WriteLine($"Read(ref reader, out propertyValue{index});");
                    }

                    writer.WriteEmptyLine();
                }

                // Reached only when every key matched in order; the locals go to `new(...)` in
                // declaration order.
                writer.WriteLine("value =");

                using (writer.Indent())
                {
                    using (writer.Indent("new(", ");"))
                    {
                        writer.Write("propertyValue0");

                        for (var i = 1; i < properties.Length; i++)
                        {
                            var (name, propertyType) = properties[i];

                            writer.WriteLine(",");
                            writer.Write($"propertyValue{i}");
                        }

                        writer.WriteLine();
                    }
                }

                writer.WriteEmptyLine();
                writer.WriteLine("return;");
                writer.WriteEmptyLine();
                writer.WriteEmptyLine();
                writer.WriteLine("ReadUnordered:");

                // Passes every local by ref so values read on the fast path are kept. The function
                // sets `value` itself.
                using (writer.Indent("ReadUnordered(", ");"))
                {
                    writer.WriteLine("ref reader,");

                    for (var index = 0; index < properties.Length; index++)
                    {
                        var (name, propertyType) = properties[index];

                        writer.WriteLine($"ref propertyValue{index},");
                    }

                    writer.WriteLine("propertiesRead,");
                    writer.WriteLine("out value");
                }
            }
            else
            {
                // With no properties only the header is checked, and the record is built with
                // `new()`.
                writer.WriteLine("value = new();");
            }

            if (properties.Length > 0)
            {
                // The trie's keys are name byte lengths, so the largest key is the longest
                // property name in bytes; it sizes the name buffer below.
                var trie = PropertyTrieBuilder.Build(properties.Select(pair => pair.Key));

                var maximumNameByteSize = trie.Items.Dictionary.Max(pair => pair.Key);

                writer.WriteEmptyLine();
                writer.WriteEmptyLine();

                WriteNoInliningHint();

                using (writer.Indent("static void ReadUnordered(", ")"))
                {
                    writer.WriteLine("ref global::Galveto.MessagePack.MessagePackBinaryReader reader,");

                    for (var index = 0; index < properties.Length; index++)
                    {
                        var (name, propertyType) = properties[index];

                        writer.WriteLine($"ref {propertyType.FullyQualifiedName} propertyValue{index},");
                    }

                    writer.WriteLine($"int propertiesRead,");
                    writer.WriteLine($"out {type.FullyQualifiedName} value");
                }

                using (writer.Indent("{", "}"))
                {
                    // Each property has one bit. Above 64 properties the bits live in a stack span
                    // of ceil(n/64) ulongs, so 70 properties give 2. The first `propertiesRead`
                    // bits are set: whole words to all ones, then the low bits of the next word.
                    // With 70 properties and 65 read, word 0 is all ones and word 1 is 1. The fast
                    // path always jumps at an index below n, so `i` stays inside the span.
                    if (properties.Length > 0b1000000)
                    {
                        writer.WriteLine($"scoped Span<ulong> readPropertyFlags = stackalloc ulong[{(int)Math.Ceiling(properties.Length / (decimal)0b1000000)}];");

                        writer.WriteEmptyLine();

                        using (writer.Indent("{", "}"))
                        {
                            writer.WriteLine("int i;");
                            writer.WriteEmptyLine();
                            writer.WriteLine($"var propertyFullSlicesRead = propertiesRead / {0b1000000};");
                            writer.WriteLine($"var propertyLastSliceBitsRead = propertiesRead % {0b1000000};");
                            writer.WriteEmptyLine();
                            writer.WriteLine("for (i = 0; i < propertyFullSlicesRead; i++)");

                            using (writer.Indent("{", "}"))
                                writer.WriteLine("readPropertyFlags[i] = ulong.MaxValue;");

                            writer.WriteEmptyLine();
                            writer.WriteLine("readPropertyFlags[i] = (1uL << propertyLastSliceBitsRead) - 1;");
                        }
                    }
                    else
                    {
                        // With at most 64 properties one ulong holds the bits. The guard avoids
                        // `1uL << 64`: C# masks a ulong shift count to six bits, so that shift
                        // gives 1 and the mask would become 0. With 3 read the mask is 0b111.
                        writer.WriteLine($"var readPropertyFlags = propertiesRead < {0b1000000} ? (1uL << propertiesRead) - 1 : ulong.MaxValue;");
                    }

                    writer.WriteEmptyLine();

                    IDisposable? tryBlock = null;

                    // If any name exceeds 256 bytes, a pooled array of the longest name's size is
                    // rented and returned in a finally written after the loop. Otherwise a
                    // 256-byte stack buffer is used.
                    if (maximumNameByteSize > 256)
                    {
                        writer.WriteLine($"var propertyNameArray = global::System.Buffers.ArrayPool<byte>.Shared.Rent({maximumNameByteSize});");

                        writer.WriteEmptyLine();
                        writer.WriteLine("try");

                        // The try block stays open across the emitted loop and is closed just
                        // before `finally` is written.
                        tryBlock = writer.Indent("{", "}");

                        writer.WriteLine("var propertyNameBuffer = propertyNameArray.AsSpan();");
                        writer.WriteEmptyLine();
                    }
                    else
                    {
                        writer.WriteLine("scoped Span<byte> propertyNameBuffer = stackalloc byte[256];");
                        writer.WriteEmptyLine();
                    }

                    // The loop runs once per property not yet read. Unknown and repeated names
                    // throw, so each pass fills a distinct property, and after the loop every
                    // local holds a read value.
                    writer.WriteLine($"for (var propertiesToRead = {properties.Length} - propertiesRead; propertiesToRead > 0; propertiesToRead--)");

                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine("var propertyNameBytesLength =");

                        using (writer.Indent())
                        {
                            // Decodes the MessagePack string header. A fixstr keeps its length in
                            // its low bits, and str8, str16 and str32 are followed by a 1-, 2- or
                            // 4-byte length. The 32-bit length is converted under `checked`, so a
                            // value above int.MaxValue throws, and any other type byte throws.
                            writer.WriteLine("reader.ReadByte() switch");

                            using (writer.Indent("{", "};"))
                            {
                                writer.WriteLine("var type when (type & global::Galveto.MessagePack.MessagePackTypes.FixStrTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixStrFirst =>");

                                using (writer.Indent())
                                    writer.WriteLine("type & global::Galveto.MessagePack.MessagePackTypes.FixStrValueMask,");

                                writer.WriteLine("global::Galveto.MessagePack.MessagePackTypes.Str8 =>");

                                using (writer.Indent())
                                    writer.WriteLine("reader.ReadByte(),");

                                writer.WriteLine("global::Galveto.MessagePack.MessagePackTypes.Str16 =>");

                                using (writer.Indent())
                                    writer.WriteLine("reader.ReadUshort(),");

                                writer.WriteLine("global::Galveto.MessagePack.MessagePackTypes.Str32 =>");

                                using (writer.Indent())
                                    writer.WriteLine("checked((int)reader.ReadUint()),");

                                writer.WriteLine("_ =>");

                                using (writer.Indent())
                                    writer.WriteLine("throw new()");
                            }
                        }

                        writer.WriteEmptyLine();
                        writer.WriteLine("scoped ReadOnlySpan<byte> propertyNameBytes;");
                        writer.WriteEmptyLine();
                        // TryRead yields the name bytes without copying when it can. Otherwise
                        // they are copied into a slice of the buffer of exactly that length.
                        writer.WriteLine("if (!reader.TryRead(propertyNameBytesLength, out propertyNameBytes))");

                        using (writer.Indent("{", "}"))
                        {
                            writer.WriteLine("var copyBuffer = propertyNameBuffer.Slice(0, propertyNameBytesLength);");
                            writer.WriteLine("reader.CopyTo(copyBuffer);");
                            writer.WriteLine("propertyNameBytes = copyBuffer;");
                        }

                        writer.WriteEmptyLine();
                        writer.WriteLine("var propertyIndex =");

                        using (writer.Indent())
                        {
                            // Names are dispatched first on byte length and then through the trie
                            // node for that length. A length or byte with no matching arm yields
                            // -1, which is rejected just below.
                            writer.WriteLine("propertyNameBytesLength switch");

                            using (writer.Indent("{", "};"))
                            {
                                foreach (var (nameBytesLength, branch) in trie.Items.Dictionary.OrderBy(pair => pair.Key))
                                {
                                    writer.WriteLine($"{nameBytesLength} =>");

                                    using (writer.Indent())
                                        WritePropertyTrieNode(writer, branch);
                                }

                                writer.WriteLine("_ =>");

                                using (writer.Indent())
                                    writer.WriteLine("-1");
                            }
                        }

                        writer.WriteEmptyLine();
                        writer.WriteLine("if (propertyIndex == -1)");

                        using (writer.Indent("{", "}"))
                            writer.WriteLine("throw new();");

                        writer.WriteEmptyLine();

                        // A set bit means this key already appeared, so a duplicate key throws
                        // instead of overwriting the earlier value.
                        if (properties.Length > 0b1000000)
                        {
                            writer.WriteLine($"var propertySliceIndex = propertyIndex / {0b1000000};");
                            writer.WriteLine($"var propertyBitIndex = propertyIndex % {0b1000000};");
                            writer.WriteEmptyLine();
                            writer.WriteLine("if ((readPropertyFlags[propertySliceIndex] & (1uL << propertyBitIndex)) != 0)");

                            using (writer.Indent("{", "}"))
                                writer.WriteLine("throw new();");
                        }
                        else
                        {
                            writer.WriteLine("if ((readPropertyFlags & (1uL << propertyIndex)) != 0)");

                            using (writer.Indent("{", "}"))
                                writer.WriteLine("throw new();");
                        }

                        writer.WriteEmptyLine();
                        writer.WriteLine("switch (propertyIndex)");

                        using (writer.Indent("{", "}"))
                        {
                            for (var index = 0; index < properties.Length; index++)
                            {
                                var (name, propertyType) = properties[index];

                                // Since -1 was already rejected, the last property takes the
                                // `default:` arm instead of its own case label.
                                if (index == properties.Length - 1)
                                    writer.WriteLine("default:");
                                else
                                    writer.WriteLine($"case {index}:");

                                using (writer.Indent())
                                {
                                    if (propertyType.IsNullableReferenceType)
                                    {
                                        writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.Nil))");

                                        using (writer.Indent("{", "}"))
                                            writer.WriteLine($"Read(ref reader, out propertyValue{index});");

                                        writer.WriteEmptyLine();
                                    }
                                    else
                                    {
                                        writer.WriteLine($"Read(ref reader, out propertyValue{index});");
                                    }

                                    writer.WriteLine("break;");
                                }

                                if (index != properties.Length - 1)
                                    writer.WriteEmptyLine();
                            }
                        }

                        writer.WriteEmptyLine();

                        // The bit is set only after the value was read, marking the property as
                        // done for the duplicate check.
                        if (properties.Length > 0b1000000)
                        {
                            writer.WriteLine("readPropertyFlags[propertySliceIndex] |= 1UL << propertyBitIndex;");
                        }
                        else
                        {
                            writer.WriteLine("readPropertyFlags |= 1uL << propertyIndex;");
                        }
                    }

                    if (tryBlock is not null)
                    {
                        // Closes the try braces before the finally that returns the rented array
                        // to the pool.
                        tryBlock.Dispose();

                        writer.WriteLine("finally");

                        using (writer.Indent("{", "}"))
                            writer.WriteLine("global::System.Buffers.ArrayPool<byte>.Shared.Return(propertyNameArray);");
                    }

                    writer.WriteEmptyLine();
                    // All properties are read by now, so the record is built from every local in
                    // declaration order.
                    writer.WriteLine("value =");

                    using (writer.Indent())
                    {
                        using (writer.Indent("new(", ");"))
                        {
                            writer.Write("propertyValue0");

                            for (var i = 1; i < properties.Length; i++)
                            {
                                var (name, propertyType) = properties[i];

                                writer.WriteLine(",");
                                writer.Write($"propertyValue{i}");
                            }

                            writer.WriteLine();
                        }
                    }
                }

                // Writes one trie node as a nested switch expression. Its closing brace ends in a
                // comma because it sits inside an arm of the enclosing switch expression.
                void WritePropertyTrieNode(IndentedTextWriter writer, IPropertyTrieForLength node)
                {
                    // A branch switches on the name byte at the node's index and recurses once per
                    // distinct byte, in ascending order so the output is stable.
                    if (node is PropertyTrieBranch branch)
                    {
                        writer.WriteLine($"propertyNameBytes[{branch.Index}] switch");

                        using (writer.Indent("{", "},"))
                        {
                            foreach (var (nameByte, subBranch) in branch.Values.Dictionary.OrderBy(pair => pair.Key))
                            {
                                writer.WriteLine($"{nameByte} =>");

                                using (writer.Indent())
                                    WritePropertyTrieNode(writer, subBranch);
                            }

                            writer.WriteLine("_ =>");

                            using (writer.Indent())
                                writer.WriteLine("-1");
                        }
                    }
                    else if (node is PropertyTrieLeaf leaf)
                    {
                        // A leaf compares the whole name against each remaining candidate as a
                        // UTF-8 literal and yields that property's index, or -1 if none is equal.
                        writer.WriteLine("propertyNameBytes switch");

                        using (writer.Indent("{", "},"))
                        {
                            foreach (var (name, _, index) in leaf.Values.HashSet.OrderBy(value => value.Name))
                            {
                                writer.WriteLine($"var name when global::System.MemoryExtensions.SequenceEqual(name, \"{name}\"u8) =>");

                                using (writer.Indent())
                                    writer.WriteLine($"{index},");
                            }

                            writer.WriteLine("_ =>");

                            using (writer.Indent())
                                writer.WriteLine("-1");
                        }
                    }
                    else
                    {
                        // Only branch and leaf nodes are expected from the trie builder.
                        throw new InvalidOperationException("This should be unreachable.");
                    }
                }
            }

            return default;
        }
    }

    /// <summary>
    /// Emits the reader for a tuple, encoded as a MessagePack array with one element per item in
    /// order.
    /// </summary>
    public ValueTuple VisitTuple(TupleTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            var items = typeInfo.Items.Array;

            // The header is matched as a fixarray, whose length fits in four bits, so at most 15
            // items; 3 items match `FixArrayFirst | 3`.
            if (items.Length >= 16)
                throw new Exception("Tuples with 16 or more elements are not supported");

            writer.WriteLine($"if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst | {items.Length}))");

            // Any other array header is left to the helper, which checks for the same item count.
            using (writer.Indent("{", "}"))
                writer.WriteLine($"global::Galveto.MessagePack.MessagePackHelpersEnsure.ArrayLengthNonCanonical(ref reader, {items.Length});");

            writer.WriteEmptyLine();

            if (typeInfo.IsValueTuple)
            {
                // Value tuple elements are fields, so they are read straight into value.ItemN.
                // Item numbering starts at 1, hence i + 1; the eighth element is the nested Rest.
                writer.WriteLine($"value = default({type.FullyQualifiedName});");
                writer.WriteEmptyLine();

                for (var i = 0; i < items.Length; i++)
                {
                    var item = items[i];

                    // Each item is read in place through `out value.ItemN`; `value` was set to
                    // default first, so it is fully assigned before the fields are written one by
                    // one.
                    writer.WriteLine($"Read(ref reader, out value.{(i == 7 ? "Rest" : $"Item{i + 1}")});");
                }
            }
            else
            {
                // Other tuples are read into locals `item1…` and built with a single constructor
                // call in item order.
                for (var i = 0; i < items.Length; i++)
                {
                    var item = items[i];

                    writer.WriteLine($"Read(ref reader, out {item.FullyQualifiedName} item{i + 1});");
                    writer.WriteEmptyLine();
                }

                writer.WriteLine("value =");

                using (writer.Indent())
                {
                    using (writer.Indent("new(", ");"))
                    {
                        // With no items the emitted call is an empty `new()`.
                        if (items.Length > 0)
                        {
                            writer.Write("item1");

                            for (var i = 1; i < items.Length; i++)
                            {
                                writer.WriteLine(",");
                                writer.Write($"item{i + 1}");
                            }

                            writer.WriteLine();
                        }
                    }
                }
            }

            return default;
        }
    }
}
