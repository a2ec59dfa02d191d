/*
 * Emits the bodies of generated MessagePack Read methods for F# lists, maps and sets, HashSet, and
 * the System.Collections.Immutable types, writing C# text through the shared writer.
 * WriteMethodAndIndentation opens each generated method and closes it when disposed. Most bodies
 * decode a collection header into a length first, then read each element by calling the generated
 * Read overload for the element, key or value type, so those overloads must exist in the produced
 * code. Small counts get their own paths: an empty result, a single item, an inline buffer for
 * fewer than 16 items, or a pooled array. The visitors written out here return default, because
 * only the emitted text matters.
 */
using System;
using System.CodeDom.Compiler;
using static Galveto.MessagePack.SourceGenerators.IndentedTextWriterExtensions;

namespace Galveto.MessagePack.SourceGenerators.Generators
{
    public readonly partial record struct Read : ITypeInfoVisitor<ValueTuple>, IEquatable<Read>
    {
        /// <summary>
        /// Writes a reader for an F# list. F# lists are chains of immutable cons cells that can
        /// only be built from the tail, so for two or more items the elements are read into a
        /// buffer first and linked afterwards.
        /// </summary>
        public ValueTuple VisitFSharpList(FSharpListTypeInfo typeInfo)
        {
            // The disposable is held until VisitFSharpList returns, so every line written below
            // lands inside the generated method body and the closing part is written last.
            using var _ = WriteMethodAndIndentation();

            // The header byte is read once and kept in type, because it is needed both for the
            // fixarray test and as the argument to LargerArrayLength.
            writer.WriteLine("var type = reader.ReadByte();");
            writer.WriteEmptyLine();
            writer.WriteLine("var length =");
            using (writer.Indent())
            {
                // A fixarray header carries its element count in its own low bits, which
                // FixArrayValueMask extracts. Any other header byte goes to LargerArrayLength
                // together with the reader to obtain the count.
                writer.WriteLine($"(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
                using (writer.Indent())
                {
                    writer.WriteLine($"? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                    writer.WriteLine($": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
                }
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"switch (length)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"case 0:");
                using (writer.Indent("{", "}"))
                {
                    // Zero elements map to the shared Empty list, so no cell is built.
                    writer.WriteLine($"value = {type.FullyQualifiedName}.Empty;");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"return;");
                }
                writer.WriteEmptyLine();

                writer.WriteLine($"case 1:");
                using (writer.Indent("{", "}"))
                {
                    // A single element is read and consed onto Empty directly, with no buffer
                    // helper.
                    writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName} head);");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"value = new {type.FullyQualifiedName}(head, {type.FullyQualifiedName}.Empty);");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"return;");
                }
                writer.WriteEmptyLine();

                // Only counts 2 through 15 reach this case, because 0 and 1 matched earlier. These
                // counts fit the InlineArray15 buffer, so no pooled array is rented for them.
                writer.WriteLine($"case {{ }} when length < 16:");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"value = ReadWithInlineArray(ref reader, length);");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"return;");
                }
                writer.WriteEmptyLine();

                writer.WriteLine($"default:");
                using (writer.Indent("{", "}"))
                {
                    // Counts of 16 or more fall through to a buffer rented from ArrayPool.
                    writer.WriteLine($"value = ReadWithPoolArray(ref reader, length);");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"return;");
                }
            }

            writer.WriteEmptyLine();
            writer.WriteEmptyLine();
            // Both helpers are emitted as static local functions after the switch and marked not
            // to be inlined. They take the reader by ref, so their reads advance the caller's
            // reader.
            WriteNoInliningHint();
            writer.WriteLine($"static {type.FullyQualifiedName} ReadWithInlineArray(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, int length)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"var inlineArray = new global::Galveto.MessagePack.InlineArray15<{typeInfo.Element.FullyQualifiedName}>();");
                writer.WriteEmptyLine();
                // AsSpan(length) limits the view to the decoded count. The caller only passes
                // length below 16, so it never exceeds the 15 slots.
                writer.WriteLine($"var span = inlineArray.AsSpan(length);");
                writer.WriteEmptyLine();
                
                // All elements are read in stream order before any cell exists, because the list
                // has to be assembled starting from its last element.
                writer.WriteLine($"for (var i = 0; i < span.Length; i++)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"Read(ref reader, out span[i]);");
                }
                writer.WriteEmptyLine();

                writer.WriteLine($"var list = {type.FullyQualifiedName}.Empty;");
                writer.WriteEmptyLine();

                // Consing from the last index back to 0 keeps stream order. For items a, b, c it
                // builds c::[], then b::c::[], then a::b::c::[].
                writer.WriteLine($"for (var i = span.Length - 1; i >= 0; i--)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"list = new {type.FullyQualifiedName}(span[i], list);");
                }
                writer.WriteEmptyLine();

                writer.WriteLine($"return list;");
            }
            
            writer.WriteEmptyLine();
            writer.WriteEmptyLine();
            WriteNoInliningHint();
            writer.WriteLine($"static {type.FullyQualifiedName} ReadWithPoolArray(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, int length)");
            using (writer.Indent("{", "}"))
            {
                // Rent may return an array longer than requested, so the span below is cut to
                // exactly length items and any extra slots are ignored.
                writer.WriteLine($"var array = global::System.Buffers.ArrayPool<{typeInfo.Element.FullyQualifiedName}>.Shared.Rent(length);");
                writer.WriteEmptyLine();

                writer.WriteLine($"try");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"var span = array.AsSpan(0, length);");
                    writer.WriteEmptyLine();

                    writer.WriteLine($"for (var i = 0; i < span.Length; i++)");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine($"Read(ref reader, out span[i]);");
                    }
                    writer.WriteEmptyLine();

                    writer.WriteLine($"var list = {type.FullyQualifiedName}.Empty;");
                    writer.WriteEmptyLine();

                    writer.WriteLine($"for (var i = span.Length - 1; i >= 0; i--)");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine($"list = new {type.FullyQualifiedName}(span[i], list);");
                    }
                    writer.WriteEmptyLine();

                    writer.WriteLine($"return list;");
                }
                // The finally returns the buffer to the pool even when an element read throws.
                // clearArray is true only when the element type is or holds references, so the
                // pooled array does not keep those objects reachable, while plain value types skip
                // the clearing.
                writer.WriteLine($"finally");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"global::System.Buffers.ArrayPool<{typeInfo.Element.FullyQualifiedName}>.Shared.Return(array, " +
                        $"clearArray: global::System.Runtime.CompilerServices.RuntimeHelpers.IsReferenceOrContainsReferences<{typeInfo.Element.FullyQualifiedName}>());");
                }
            }

            return default;
        }

        /// <summary>
        /// Writes a reader for an F# Map from a MessagePack map header. Each entry is a key
        /// followed by its value, and entries are folded one by one into an immutable map starting
        /// from MapModule.Empty.
        /// </summary>
        public ValueTuple VisitFSharpMap(FSharpMapTypeInfo typeInfo)
        {
            using var _ = WriteMethodAndIndentation();

            writer.WriteLine("var type = reader.ReadByte();");
            writer.WriteEmptyLine();
            writer.WriteLine("var length =");
            using (writer.Indent())
            {
                // Same header decoding as for arrays, but with the fixmap masks and
                // LargerMapLength.
                writer.WriteLine($"(type & global::Galveto.MessagePack.MessagePackTypes.FixMapTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixMapFirst");
                using (writer.Indent())
                {
                    writer.WriteLine($"? type & global::Galveto.MessagePack.MessagePackTypes.FixMapValueMask");
                    writer.WriteLine($": global::Galveto.MessagePack.MessagePackHelpersRead.LargerMapLength(ref reader, type);");
                }
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"var map = global::Microsoft.FSharp.Collections.MapModule.Empty<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>();");
            writer.WriteEmptyLine();

            // Counting length down to zero means a zero-length header skips the loop and yields
            // the empty map.
            writer.WriteLine($"while (length != 0)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"Read(ref reader, out {typeInfo.Key.FullyQualifiedName} itemKey);");
                writer.WriteLine($"Read(ref reader, out {typeInfo.Value.FullyQualifiedName} itemValue);");
                writer.WriteEmptyLine();

                // MapModule.Add returns a new map and replaces an existing binding, so when a key
                // repeats in the input the later value wins.
                writer.WriteLine($"map = global::Microsoft.FSharp.Collections.MapModule.Add(itemKey, itemValue, map);");
                writer.WriteEmptyLine();

                writer.WriteLine($"--length;");
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"value = map;");

            return default;
        }

        /// <summary>
        /// Writes a reader for an F# Set from an array header, adding each element with
        /// SetModule.Add. A repeated element leaves the set unchanged, so the result can hold fewer
        /// items than the header count.
        /// </summary>
        public ValueTuple VisitFSharpSet(FSharpSetTypeInfo typeInfo)
        {
            using var _ = WriteMethodAndIndentation();

            writer.WriteLine("var type = reader.ReadByte();");
            writer.WriteEmptyLine();
            writer.WriteLine("var length =");
            using (writer.Indent())
            {
                writer.WriteLine($"(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
                using (writer.Indent())
                {
                    writer.WriteLine($"? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                    writer.WriteLine($": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
                }
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"var set = global::Microsoft.FSharp.Collections.SetModule.Empty<{typeInfo.Element.FullyQualifiedName}>();");
            writer.WriteEmptyLine();

            writer.WriteLine($"while (length != 0)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName} element);");
                writer.WriteEmptyLine();

                writer.WriteLine($"set = global::Microsoft.FSharp.Collections.SetModule.Add(element, set);");
                writer.WriteEmptyLine();

                writer.WriteLine($"--length;");
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"value = set;");

            return default;
        }

        /// <summary>
        /// Writes a reader for a HashSet from an array header. Add returns false on a repeated
        /// element and the generated code ignores that result, so duplicates collapse silently.
        /// </summary>
        public ValueTuple VisitHashSet(HashSetTypeInfo typeInfo)
        {
            using var _ = WriteMethodAndIndentation();

            writer.WriteLine("var type = reader.ReadByte();");
            writer.WriteEmptyLine();
            writer.WriteLine("var length =");
            using (writer.Indent())
            {
                writer.WriteLine($"(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
                using (writer.Indent())
                {
                    writer.WriteLine($"? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                    writer.WriteLine($": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
                }
            }
            writer.WriteEmptyLine();

            // Passing length to the constructor presizes the set to the header count, so adding
            // distinct elements does not regrow it.
            writer.WriteLine($"var set = new {type.FullyQualifiedName}(length);");
            writer.WriteEmptyLine();

            writer.WriteLine($"while (length != 0)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName} element);");
                writer.WriteEmptyLine();

                writer.WriteLine($"set.Add(element);");
                writer.WriteEmptyLine();

                writer.WriteLine($"--length;");
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"value = set;");

            return default;
        }

        /// <summary>
        /// Writes a reader for ImmutableArray that reuses the plain array reader and then wraps the
        /// array with ImmutableCollectionsMarshal.AsImmutableArray. The array is local to the
        /// generated method and is not kept anywhere else after wrapping.
        /// </summary>
        public ValueTuple VisitImmutableArray(ImmutableArrayTypeInfo typeInfo)
        {
            // The hint is written before WriteMethodAndIndentation so that the attribute appears
            // above the generated method's signature.
            WriteAggressiveInliningHint();
            using var _ = WriteMethodAndIndentation();

            writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName}[] array);");
            writer.WriteEmptyLine();

            writer.WriteLine($"value = global::System.Runtime.InteropServices.ImmutableCollectionsMarshal.AsImmutableArray(array);");

            return default;
        }

        /// <summary>
        /// Writes a reader for ImmutableDictionary that fills a builder entry by entry and freezes
        /// it at the end.
        /// </summary>
        public ValueTuple VisitImmutableDictionary(ImmutableDictionaryTypeInfo typeInfo)
        {
            using var _ = WriteMethodAndIndentation();

            writer.WriteLine("var type = reader.ReadByte();");
            writer.WriteEmptyLine();
            writer.WriteLine("var length =");
            using (writer.Indent())
            {
                writer.WriteLine($"(type & global::Galveto.MessagePack.MessagePackTypes.FixMapTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixMapFirst");
                using (writer.Indent())
                {
                    writer.WriteLine($"? type & global::Galveto.MessagePack.MessagePackTypes.FixMapValueMask");
                    writer.WriteLine($": global::Galveto.MessagePack.MessagePackHelpersRead.LargerMapLength(ref reader, type);");
                }
            }
            writer.WriteEmptyLine();

            // An empty map returns the shared Empty instance and skips creating a builder.
            writer.WriteLine("if (length == 0)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"value = global::System.Collections.Immutable.ImmutableDictionary<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>.Empty;");
                writer.WriteEmptyLine();
                writer.WriteLine("return;");
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"var builder = global::System.Collections.Immutable.ImmutableDictionary.CreateBuilder<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>();");
            writer.WriteEmptyLine();

            // length is known to be nonzero here, so the do/while runs its body exactly length
            // times. With 3 it reads an entry, drops to 2, reads, drops to 1, reads, drops to 0
            // and exits.
            writer.WriteLine($"do");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"Read(ref reader, out {typeInfo.Key.FullyQualifiedName} itemKey);");
                writer.WriteLine($"Read(ref reader, out {typeInfo.Value.FullyQualifiedName} itemValue);");
                writer.WriteEmptyLine();

                // Entries go through the builder's Add, so a repeated key is handled by Add's
                // rules rather than an overwrite written here.
                writer.WriteLine($"builder.Add(itemKey, itemValue);");
            }
            writer.WriteLine($"while (--length != 0);");
            writer.WriteEmptyLine();

            // ToImmutable turns the builder's contents into the final dictionary once every entry
            // has been added.
            writer.WriteLine($"value = builder.ToImmutable();");

            return default;
        }

        /// <summary>
        /// Writes a reader for ImmutableHashSet using the same empty check and builder loop as the
        /// dictionary reader. Elements are added one at a time, and the builder's Add keeps a
        /// single copy of any repeated element.
        /// </summary>
        public ValueTuple VisitImmutableHashSet(ImmutableHashSetTypeInfo typeInfo)
        {
            using var _ = WriteMethodAndIndentation();

            writer.WriteLine("var type = reader.ReadByte();");
            writer.WriteEmptyLine();
            writer.WriteLine("var length =");
            using (writer.Indent())
            {
                writer.WriteLine($"(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
                using (writer.Indent())
                {
                    writer.WriteLine($"? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                    writer.WriteLine($": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
                }
            }
            writer.WriteEmptyLine();

            writer.WriteLine("if (length == 0)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"value = {type.FullyQualifiedName}.Empty;");
                writer.WriteEmptyLine();
                writer.WriteLine("return;");
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"var builder = global::System.Collections.Immutable.ImmutableHashSet.CreateBuilder<{typeInfo.Element.FullyQualifiedName}>();");
            writer.WriteEmptyLine();

            writer.WriteLine($"do");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName} element);");
                writer.WriteEmptyLine();

                writer.WriteLine($"builder.Add(element);");
            }
            // Runs the body once per element, for the same reason as the dictionary loop: length
            // is nonzero at this point.
            writer.WriteLine($"while (--length != 0);");
            writer.WriteEmptyLine();

            writer.WriteLine($"value = builder.ToImmutable();");

            return default;
        }

        /// <summary>
        /// Writes a reader for ImmutableList with the same size branches as the F# list reader.
        /// Here the buffered helpers hand the whole span to ImmutableList.Create instead of linking
        /// cells.
        /// </summary>
        public ValueTuple VisitImmutableList(ImmutableListTypeInfo typeInfo)
        {
            using var _ = WriteMethodAndIndentation();

            writer.WriteLine("var type = reader.ReadByte();");
            writer.WriteEmptyLine();
            writer.WriteLine("var length =");
            using (writer.Indent())
            {
                writer.WriteLine($"(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
                using (writer.Indent())
                {
                    writer.WriteLine($"? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                    writer.WriteLine($": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
                }
            }
            writer.WriteEmptyLine();

            writer.WriteLine($"switch (length)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"case 0:");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"value = {type.FullyQualifiedName}.Empty;");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"return;");
                }
                writer.WriteEmptyLine();

                writer.WriteLine($"case 1:");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"Read(ref reader, out {typeInfo.Element.FullyQualifiedName} element);");
                    writer.WriteEmptyLine();
                    // A single element becomes a one-item list through Empty.Add, with no buffer.
                    writer.WriteLine($"value = {type.FullyQualifiedName}.Empty.Add(element);");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"return;");
                }
                writer.WriteEmptyLine();

                // Only counts 2 through 15 arrive here, because cases 0 and 1 come first.
                writer.WriteLine($"case < 16:");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"value = ReadWithInlineArray(ref reader, length);");
                    writer.WriteEmptyLine();
                    writer.WriteLine($"return;");
                }
                writer.WriteEmptyLine();

                writer.WriteLine($"default:");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"value = ReadWithPoolArray(ref reader, length);");
                    writer.WriteLine($"return;");
                }
            }
            writer.WriteEmptyLine();
            writer.WriteEmptyLine();
            WriteNoInliningHint();
            writer.WriteLine($"static {type.FullyQualifiedName} ReadWithInlineArray(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, int length)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"var inlineArray = new global::Galveto.MessagePack.InlineArray15<{typeInfo.Element.FullyQualifiedName}>();");
                writer.WriteEmptyLine();
                writer.WriteLine($"var span = inlineArray.AsSpan(length);");
                writer.WriteEmptyLine();

                writer.WriteLine($"for (var i = 0; i < span.Length; i++)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"Read(ref reader, out span[i]);");
                }
                writer.WriteEmptyLine();

                // A span cannot be stored in the list, so Create must take the items out of it.
                // This lets the inline buffer go out of scope when the helper returns.
                writer.WriteLine($"return global::System.Collections.Immutable.ImmutableList.Create(span);");
            }
            writer.WriteEmptyLine();
            writer.WriteEmptyLine();
            WriteNoInliningHint();
            writer.WriteLine($"static {type.FullyQualifiedName} ReadWithPoolArray(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, int length)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"var array = global::System.Buffers.ArrayPool<{typeInfo.Element.FullyQualifiedName}>.Shared.Rent(length);");
                writer.WriteEmptyLine();

                writer.WriteLine($"try");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"var span = array.AsSpan(0, length);");
                    writer.WriteEmptyLine();

                    writer.WriteLine($"for (var i = 0; i < span.Length; i++)");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine($"Read(ref reader, out span[i]);");
                    }
                    writer.WriteEmptyLine();

                    // The list is created from the span before the finally gives the array back to
                    // the pool, so the returned list does not depend on the pooled array.
                    writer.WriteLine($"return global::System.Collections.Immutable.ImmutableList.Create(span);");
                }
                writer.WriteLine($"finally");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"global::System.Buffers.ArrayPool<{typeInfo.Element.FullyQualifiedName}>.Shared.Return(array, " +
                        $"clearArray: global::System.Runtime.CompilerServices.RuntimeHelpers.IsReferenceOrContainsReferences<{typeInfo.Element.FullyQualifiedName}>());");
                }
            }

            return default;
        }

        /// <summary>
        /// Delegates to ReadThrough with the element array type as the intermediate, and
        /// ImmutableQueue.Create builds the queue from the variable read.
        /// </summary>
        public ValueTuple VisitImmutableQueue(ImmutableQueueTypeInfo typeInfo) =>
            ReadThrough($"{typeInfo.Element.FullyQualifiedName}[]", "global::System.Collections.Immutable.ImmutableQueue.Create(read)");

        /// <summary>
        /// Reads a Dictionary of the same key and value types through ReadThrough, then
        /// ToImmutableSortedDictionary produces the result ordered by the key type's default
        /// comparer.
        /// </summary>
        public ValueTuple VisitImmutableSortedDictionary(ImmutableSortedDictionaryTypeInfo typeInfo) =>
            ReadThrough($"global::System.Collections.Generic.Dictionary<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}>", "global::System.Collections.Immutable.ImmutableSortedDictionary.ToImmutableSortedDictionary(read)");
    }
}
