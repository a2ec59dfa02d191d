/*
 * Generates MessagePack reading code for dates and times, F# option, result and unit, Guid,
 * Nullable, string, Uri, arrays, Dictionary, and the frozen collections. Read carries the target
 * type symbol, unitInfo, unitAction and the IndentedTextWriter, and as an ITypeInfoVisitor each
 * Visit method writes the body of a generated method that assigns value for one kind of type.
 * Several bodies read an underlying type through another generated Read overload (int day numbers,
 * long ticks, string, DateTime, Dictionary, HashSet) and convert it, so those overloads must be
 * present too. Headers are tried with reader.Match for the compact encoding first; other encodings
 * go to helpers or static local functions marked not to be inlined, and malformed data throws.
 */
using Microsoft.CodeAnalysis;
using System;
using System.CodeDom.Compiler;
using System.Collections.Immutable;

namespace Galveto.MessagePack.SourceGenerators.Generators
{
    public readonly partial record struct Read(
        EquatableTypeSymbol type,
        UnitInfo unitInfo,
        UnitAction unitAction,
        IndentedTextWriter writer)
        : ITypeInfoVisitor<ValueTuple>, IEquatable<Read>
    {
        /// <summary>
        /// DateOnly travels as its int day number. DateOnly.FromDayNumber rebuilds it and throws
        /// for a number outside DateOnly's range.
        /// </summary>
        public ValueTuple VisitDateOnly(DateOnlyTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("Read(ref reader, out int dayNumber);");
                writer.WriteEmptyLine();
                writer.WriteLine("value = global::System.DateOnly.FromDayNumber(dayNumber);");
            }

            return default;
        }

        /// <summary>
        /// DateTime is read from the MessagePack timestamp extension (type byte 0xff), trying the
        /// 4-, 8- and 12-byte forms in turn. Each form yields a UTC DateTime, and any other header
        /// ends in a throw.
        /// </summary>
        public ValueTuple VisitDateTime(DateTimeTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                // unchecked makes the generated tick arithmetic wrap instead of throwing
                // OverflowException, even if the consuming project compiles with checked
                // arithmetic enabled.
                writer.WriteLine("unchecked");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("if (reader.Match([ global::Galveto.MessagePack.MessagePackTypes.FixExt4, 0xff ]))");
                    using (writer.Indent("{", "}"))
                    {
                        // A successful Match is treated as having consumed the header, so the next
                        // read starts at the 32-bit unsigned seconds count.
                        writer.WriteLine("var secondsSinceEpoch = reader.ReadUint();");
                        // The uint is widened to long before the constant is added, so the sum
                        // cannot wrap as a 32-bit value. Multiplying by TicksPerSecond
                        // (10,000,000) then gives DateTime ticks; seconds 1 adds 10,000,000 ticks
                        // to the constant's tick count.
                        writer.WriteLine("var utcTicks = ((long)secondsSinceEpoch + 62135596800L) * global::System.TimeSpan.TicksPerSecond;");
                        writer.WriteEmptyLine();
                        writer.WriteLine("value = new global::System.DateTime(utcTicks, global::System.DateTimeKind.Utc);");
                        writer.WriteEmptyLine();
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();
                    writer.WriteLine("if (reader.Match([ global::Galveto.MessagePack.MessagePackTypes.FixExt8, 0xff ]))");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine("var data64 = reader.ReadUlong();");
                        // The 64-bit payload holds seconds in its low 34 bits (0x3ffffffff is 2
                        // bits plus 32 bits set) and nanoseconds in the 30 bits above them, which
                        // the shift by 34 extracts.
                        writer.WriteLine("var secondsSinceEpoch = data64 & 0x3ffffffff;");
                        writer.WriteLine("var nanoseconds = data64 >> 34;");
                        writer.WriteEmptyLine();
                        // 999,999,999 is the largest fraction of a second in nanoseconds, so
                        // larger values are rejected with a bare exception.
                        writer.WriteLine("if (nanoseconds > 999_999_999u)");
                        using (writer.Indent("{", "}"))
                            writer.WriteLine("throw new();");
                        writer.WriteEmptyLine();
                        // A tick is 100 ns, so the nanoseconds are divided by 100 and the
                        // remainder is dropped. For example, 1,550 ns adds 15 ticks.
                        writer.WriteLine("var utcTicks = ((long)secondsSinceEpoch + 62135596800L) * global::System.TimeSpan.TicksPerSecond + (long)(nanoseconds / 100);");
                        writer.WriteEmptyLine();
                        writer.WriteLine("value = new global::System.DateTime(utcTicks, global::System.DateTimeKind.Utc);");
                        writer.WriteEmptyLine();
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();
                    // The 12-byte Ext8 form stores 32-bit nanoseconds followed by a signed 64-bit
                    // seconds count, so it can represent instants before the epoch.
                    writer.WriteLine("if (reader.Match([ global::Galveto.MessagePack.MessagePackTypes.Ext8, 12, 0xff ]))");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine("var nanoseconds = reader.ReadUint();");
                        writer.WriteLine("var secondsSinceEpoch = reader.ReadLong();");
                        writer.WriteEmptyLine();
                        writer.WriteLine("if (nanoseconds > 999_999_999u)");
                        using (writer.Indent("{", "}"))
                            writer.WriteLine("throw new();");
                        writer.WriteEmptyLine();
                        // The seconds are bounded so that the shifted value stays inside
                        // DateTime's valid tick range before it is multiplied and passed to the
                        // constructor.
                        writer.WriteLine("if (secondsSinceEpoch < -62135596800L || secondsSinceEpoch > 253402300799L)");
                        using (writer.Indent("{", "}"))
                            writer.WriteLine("throw new();");
                        writer.WriteEmptyLine();
                        writer.WriteLine("var utcTicks = (secondsSinceEpoch + 62135596800L) * global::System.TimeSpan.TicksPerSecond + (nanoseconds / 100);");
                        writer.WriteEmptyLine();
                        writer.WriteLine("value = new global::System.DateTime(utcTicks, global::System.DateTimeKind.Utc);");
                        writer.WriteEmptyLine();
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();
                    writer.WriteLine("throw new();");
                }
            }

            return default;
        }

        public ValueTuple VisitDateTimeOffset(DateTimeOffsetTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                // The compact header for a two-element array is matched directly. Any other header
                // goes to ArrayLengthNonCanonical with the expected length 2.
                writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst | 2))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("global::Galveto.MessagePack.MessagePackHelpersEnsure.ArrayLengthNonCanonical(ref reader, 2);");
                }
                writer.WriteEmptyLine();
                // The payload order is the DateTime first, then the offset in whole minutes. The
                // DateTime reader above always produces UTC values.
                writer.WriteLine("Read(ref reader, out global::System.DateTime dateTime);");
                writer.WriteLine("Read(ref reader, out int offsetMinutes);");
                writer.WriteEmptyLine();
                // 840 minutes is 14 hours, the offset limit DateTimeOffset accepts, so
                // out-of-range offsets fail here before construction.
                writer.WriteLine("if (offsetMinutes < -840 || offsetMinutes > 840)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("throw new();");
                }
                writer.WriteEmptyLine();
                writer.WriteLine("var offsetTimeSpan = global::System.TimeSpan.FromMinutes(offsetMinutes);");
                // The DateTimeOffset constructor takes clock ticks in the offset's local time, so
                // the offset is added to the UTC ticks. UTC 10:00 with offsetMinutes 120 gives
                // ticks for 12:00 with offset +02:00, which is the same instant.
                writer.WriteLine("var ticks = dateTime.Ticks + offsetTimeSpan.Ticks;");
                writer.WriteEmptyLine();
                writer.WriteLine("value = new global::System.DateTimeOffset(ticks, offsetTimeSpan);");
            }

            return default;
        }

        /// <summary>
        /// An F# option is an array with zero or one element. IsValueOption chooses between the
        /// ValueNone/NewValueSome members and the None member and constructor.
        /// </summary>
        public ValueTuple VisitFSharpOption(FSharpOptionTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("switch (reader.ReadByte())");
                using (writer.Indent("{", "}"))
                {
                    // The byte is compared whole: the empty fixarray header means no value, and
                    // the header with count 1 means one item follows.
                    writer.WriteLine("case global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst:");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine(
                            typeInfo.IsValueOption
                            ? $"value = {type.FullyQualifiedName}.ValueNone;"
                            : $"value = {type.FullyQualifiedName}.None;");
                        writer.WriteEmptyLine();
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();
                    writer.WriteLine("case global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst | 1:");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine($"Read(ref reader, out {typeInfo.Item.FullyQualifiedName} item);");
                        writer.WriteEmptyLine();
                        writer.WriteLine(
                            typeInfo.IsValueOption
                            ? $"value = {type.FullyQualifiedName}.NewValueSome(item);"
                            : $"value = new {type.FullyQualifiedName}(item);");
                        writer.WriteEmptyLine();
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();
                    // Every other header byte is passed on to ReadNonCanonical, which is emitted
                    // after the switch.
                    writer.WriteLine("case var type:");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine("value = ReadNonCanonical(ref reader, type);");
                        writer.WriteEmptyLine();
                        writer.WriteLine("return;");
                    }
                }

                writer.WriteEmptyLine();
                writer.WriteEmptyLine();
                WriteNoInliningHint();
                // Accepts array16 and array32 headers only when their count is 0 or 1. Any other
                // header byte or count throws, so a longer array is never partly consumed as an
                // option.
                writer.WriteLine($"static {type.FullyQualifiedName} ReadNonCanonical(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, byte type)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("var length =");
                    using (writer.Indent())
                    {
                        writer.WriteLine("type switch");
                        using (writer.Indent("{", "};"))
                        {
                            writer.WriteLine("global::Galveto.MessagePack.MessagePackTypes.Array16 => reader.ReadUshort(),");
                            writer.WriteLine("global::Galveto.MessagePack.MessagePackTypes.Array32 => reader.ReadUint(),");
                            writer.WriteLine("_ => throw new()");
                        }
                    }
                    writer.WriteEmptyLine();
                    writer.WriteLine("switch (length)");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine("case 0:");
                        using (writer.Indent("{", "}"))
                        {
                            writer.WriteLine(
                                typeInfo.IsValueOption
                                ? $"return {type.FullyQualifiedName}.ValueNone;"
                                : $"return {type.FullyQualifiedName}.None;");
                        }

                        writer.WriteEmptyLine();
                        writer.WriteLine("case 1:");
                        using (writer.Indent("{", "}"))
                        {
                            writer.WriteLine($"Read(ref reader, out {typeInfo.Item.FullyQualifiedName} item);");
                            writer.WriteEmptyLine();
                            writer.WriteLine(
                                typeInfo.IsValueOption
                                ? $"return {type.FullyQualifiedName}.NewValueSome(item);"
                                : $"return new {type.FullyQualifiedName}(item);");
                        }

                        writer.WriteEmptyLine();
                        writer.WriteLine("default:");
                        using (writer.Indent("{", "}"))
                        {
                            writer.WriteLine("throw new();");
                        }
                    }
                }
            }

            return default;
        }

        /// <summary>
        /// An F# Result is written as a two-element array holding a string tag and then the
        /// payload. The tag's encoded bytes are computed at generation time by FullBytesForString
        /// and compared byte for byte with Match.
        /// </summary>
        public ValueTuple VisitFSharpResult(FSharpResultTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst | 2))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("global::Galveto.MessagePack.MessagePackHelpersEnsure.ArrayLengthNonCanonical(ref reader, 2);");
                }
                writer.WriteEmptyLine();
                writer.WriteLine($"if (reader.Match([ {MessagePackHelpers.FullBytesForString("Ok", out _)} ]))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"Read(ref reader, out {typeInfo.Ok.FullyQualifiedName} ok);");
                    writer.WriteLine($"value = {type.FullyQualifiedName}.NewOk(ok);");
                    writer.WriteLine("return;");
                }
                writer.WriteEmptyLine();
                // If the tag is neither Ok nor Error, the generated code throws before reading any
                // payload.
                writer.WriteLine($"if (!reader.Match([ {MessagePackHelpers.FullBytesForString("Error", out _)} ]))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("throw new();");
                }
                writer.WriteEmptyLine();
                writer.WriteLine($"Read(ref reader, out {typeInfo.Error.FullyQualifiedName} error);");
                writer.WriteLine($"value = {type.FullyQualifiedName}.NewError(error);");
            }

            return default;
        }

        /// <summary>
        /// F# unit is an empty array. It carries no data, so after the header check value is simply
        /// set to default.
        /// </summary>
        public ValueTuple VisitFSharpUnit(FSharpUnitTypeInfo typeInfo)
        {
            WriteAggressiveInliningHint();
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("if (!reader.Match(global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("global::Galveto.MessagePack.MessagePackHelpersEnsure.ArrayLengthNonCanonical(ref reader, 0);");
                }
                writer.WriteEmptyLine();
                writer.WriteLine("value = default!;");
            }

            return default;
        }

        /// <summary>
        /// A Guid is a bin8 value of exactly 16 bytes, interpreted in big-endian byte order by the
        /// Guid constructor.
        /// </summary>
        public ValueTuple VisitGuid(GuidTypeInfo typeInfo)
        {
            WriteAggressiveInliningHint();
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("if (!reader.Match([ global::Galveto.MessagePack.MessagePackTypes.Bin8, 16 ]))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("global::Galveto.MessagePack.MessagePackHelpersEnsure.Bin8LengthNonCanonical(ref reader, 16);");
                }
                writer.WriteEmptyLine();
                // TryRead returns the 16 bytes as one span when it can. When it returns false,
                // ReadCopying copies them into a 16-byte stack buffer with CopyTo, and the same
                // big-endian constructor is used.
                writer.WriteLine("if (!reader.TryRead(16, out var bytes))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("ReadCopying(ref reader, out value);");
                    writer.WriteEmptyLine();
                    writer.WriteLine("return;");
                }
                writer.WriteEmptyLine();
                writer.WriteLine("value = new global::System.Guid(bytes, bigEndian: true);");
                writer.WriteEmptyLine();
                writer.WriteEmptyLine();
                WriteNoInliningHint();
                writer.WriteLine("static void ReadCopying(ref global::Galveto.MessagePack.MessagePackBinaryReader reader, out global::System.Guid value)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("scoped Span<byte> buffer = stackalloc byte[16];");
                    writer.WriteEmptyLine();
                    writer.WriteLine("reader.CopyTo(buffer);");
                    writer.WriteEmptyLine();
                    writer.WriteLine("value = new global::System.Guid(buffer, bigEndian: true);");
                }
            }

            return default;
        }

        /// <summary>
        /// A Nullable&lt;T&gt; is Nil for null; otherwise the underlying value is read by its own
        /// Read overload and then assigned.
        /// </summary>
        public ValueTuple VisitNullable(NullableTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("if (reader.Match(global::Galveto.MessagePack.MessagePackTypes.Nil))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("value = null;");
                    writer.WriteLine("return;");
                }

                writer.WriteEmptyLine();
                writer.WriteLine($"Read(ref reader, out {typeInfo.TypeSymbol.FullyQualifiedName} nonNullValue);");
                writer.WriteEmptyLine();
                writer.WriteLine("value = nonNullValue;");
            }

            return default;
        }

        /// <summary>
        /// A string is a MessagePack str: a fixstr carries its byte count in its low bits, and
        /// other headers go to LargerStrLength. The payload is decoded as UTF-8.
        /// </summary>
        public ValueTuple VisitString(StringTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("var type = reader.ReadByte();");
                writer.WriteEmptyLine();
                writer.WriteLine("var byteCount =");
                using (writer.Indent())
                {
                    writer.WriteLine("(type & global::Galveto.MessagePack.MessagePackTypes.FixStrTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixStrFirst");
                    using (writer.Indent())
                    {
                        writer.WriteLine("? type & global::Galveto.MessagePack.MessagePackTypes.FixStrValueMask");
                        writer.WriteLine(": global::Galveto.MessagePack.MessagePackHelpersRead.LargerStrLength(ref reader, type);");
                    }
                }
                writer.WriteEmptyLine();
                // A zero-length payload yields string.Empty without touching the buffer.
                writer.WriteLine("if (byteCount == 0)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("value = string.Empty;");
                    writer.WriteLine("return;");
                }
                writer.WriteEmptyLine();
                // When the whole payload is available as one span it is decoded directly;
                // otherwise MultiSegmentString reads it from the reader across pieces.
                writer.WriteLine("if (reader.TryRead(byteCount, out var buffer))");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("value = global::System.Text.Encoding.UTF8.GetString(buffer);");
                    writer.WriteLine("return;");
                }
                writer.WriteEmptyLine();
                writer.WriteLine("value = global::Galveto.MessagePack.MessagePackHelpersRead.MultiSegmentString(ref reader, byteCount);");
            }

            return default;
        }

        /// <summary>
        /// TimeOnly is rebuilt from a long tick count. The constructor throws when the ticks are
        /// negative or reach a full day.
        /// </summary>
        public ValueTuple VisitTimeOnly(TimeOnlyTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("Read(ref reader, out long ticks);");
                writer.WriteEmptyLine();
                writer.WriteLine("value = new global::System.TimeOnly(ticks);");
            }

            return default;
        }

        /// <summary>
        /// TimeSpan is rebuilt from a long tick count; every long value is a valid TimeSpan.
        /// </summary>
        public ValueTuple VisitTimeSpan(TimeSpanTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("Read(ref reader, out long ticks);");
                writer.WriteEmptyLine();
                writer.WriteLine("value = new global::System.TimeSpan(ticks);");
            }

            return default;
        }

        /// <summary>
        /// The URI is read as a string, and RelativeOrAbsolute lets both relative and absolute
        /// strings construct without a kind mismatch.
        /// </summary>
        public ValueTuple VisitUri(UriTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("Read(ref reader, out string uriString);");
                writer.WriteEmptyLine();
                writer.WriteLine("value = new global::System.Uri(uriString, global::System.UriKind.RelativeOrAbsolute);");
            }

            return default;
        }

        /// <summary>
        /// Arrays are read from an array header, and each element is read in place through the
        /// element's Read overload.
        /// </summary>
        public ValueTuple VisitArray(ArrayTypeInfo typeInfo)
        {
            WriteAggressiveInliningHint();

            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("var type = reader.ReadByte();");
                writer.WriteEmptyLine();
                writer.WriteLine("var length =");
                using (writer.Indent())
                {
                    writer.WriteLine("(type & global::Galveto.MessagePack.MessagePackTypes.FixArrayTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst");
                    using (writer.Indent())
                    {
                        writer.WriteLine("? type & global::Galveto.MessagePack.MessagePackTypes.FixArrayValueMask");
                        writer.WriteLine(": global::Galveto.MessagePack.MessagePackHelpersRead.LargerArrayLength(ref reader, type);");
                    }
                }
                writer.WriteEmptyLine();
                writer.WriteLine("if (length == 0)");
                using (writer.Indent("{", "}"))
                {
                    // Zero elements return the shared Array.Empty instance instead of allocating.
                    writer.WriteLine($"value = Array.Empty<{typeInfo.Element.FullyQualifiedName}>();");
                    writer.WriteEmptyLine();
                    writer.WriteLine("return;");
                }
                writer.WriteEmptyLine();
                // ArrayCreationExpression puts the length into the outermost rank of the type
                // name. For int[][] it yields new int[length][].
                writer.WriteLine(
                    $"var array = {ArrayCreationExpression(type.FullyQualifiedName, "length")};");
                writer.WriteEmptyLine();
                writer.WriteLine("for (var i = 0; i < array.Length; i++)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("Read(ref reader, out array[i]);");
                }
                writer.WriteEmptyLine();
                writer.WriteLine("value = array;");
            }

            return default;
        }

        /// <summary>
        /// Builds an array creation expression by placing the length inside the first bracket pair
        /// of the type name. For "int[][]" with "length", it returns "new int[length][]". An empty
        /// name throws.
        /// </summary>
        private static string ArrayCreationExpression(
            string fullyQualifiedName,
            string length)
        {
            var full = fullyQualifiedName.AsSpan();
            var span = full;

            if (span.IsEmpty)
            {
                throw new InvalidOperationException("Not an array type");
            }

            // Drops the final ']'. For "int[][]" this leaves "int[][".
            span = span.Slice(0, span.Length - 1);

            // Trailing "][" pairs are stripped until only the first '[' remains. "int[][" loses
            // "][" and becomes "int[", and since its last two characters are "t[" the loop stops.
            while (span.Length > 2 && span.Slice(span.Length - 2).SequenceEqual("][".AsSpan()))
            {
                span = span.Slice(0, span.Length - 2);
            }

            // rest is everything that was cut off, "][]" in the example, so the result is "new
            // int[" + length + "][]".
            var rest = full.Slice(span.Length);

            if (rest.IsEmpty)
            {
                throw new InvalidOperationException("Not an array type");
            }

            return $"new {span.ToString()}{length}{rest.ToString()}";
        }

        /// <summary>
        /// A Dictionary is read from a map header into an instance presized to the header count.
        /// Each entry's key and value are read in that order.
        /// </summary>
        public ValueTuple VisitDictionary(DictionaryTypeInfo typeInfo)
        {
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine("var type = reader.ReadByte();");
                writer.WriteEmptyLine();
                writer.WriteLine("var length =");
                using (writer.Indent())
                {
                    writer.WriteLine("(type & global::Galveto.MessagePack.MessagePackTypes.FixMapTypeMask) == global::Galveto.MessagePack.MessagePackTypes.FixMapFirst");
                    using (writer.Indent())
                    {
                        writer.WriteLine("? type & global::Galveto.MessagePack.MessagePackTypes.FixMapValueMask");
                        writer.WriteLine(": global::Galveto.MessagePack.MessagePackHelpersRead.LargerMapLength(ref reader, type);");
                    }
                }
                writer.WriteEmptyLine();
                writer.WriteLine($"var dictionary = new {type.FullyQualifiedName}(length);");
                writer.WriteEmptyLine();
                writer.WriteLine("while (length != 0)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine($"Read(ref reader, out {typeInfo.Key.FullyQualifiedName} itemKey);");
                    writer.WriteLine($"Read(ref reader, out {typeInfo.Value.FullyQualifiedName} itemValue);");
                    writer.WriteEmptyLine();
                    // Dictionary.Add throws on a repeated key, so input with duplicate keys fails
                    // instead of overwriting.
                    writer.WriteLine("dictionary.Add(itemKey, itemValue);");
                    writer.WriteEmptyLine();
                    writer.WriteLine("--length;");
                }
                writer.WriteEmptyLine();
                writer.WriteLine("value = dictionary;");
            }

            return default;
        }

        /// <summary>
        /// A FrozenDictionary is read as a Dictionary of the same key and value types and then
        /// converted with ToFrozenDictionary. It therefore shares that reader's duplicate-key
        /// behavior.
        /// </summary>
        public ValueTuple VisitFrozenDictionary(FrozenDictionaryTypeInfo typeInfo)
        {
            WriteAggressiveInliningHint();
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine($"Read(ref reader, out global::System.Collections.Generic.Dictionary<{typeInfo.Key.FullyQualifiedName}, {typeInfo.Value.FullyQualifiedName}> dictionary);");
                writer.WriteEmptyLine();
                writer.WriteLine("value = global::System.Collections.Frozen.FrozenDictionary.ToFrozenDictionary(dictionary);");
            }

            return default;
        }

        /// <summary>
        /// A FrozenSet is read as a HashSet of the element type, where repeated elements collapse,
        /// and then converted with ToFrozenSet.
        /// </summary>
        public ValueTuple VisitFrozenSet(FrozenSetTypeInfo typeInfo)
        {
            WriteAggressiveInliningHint();
            using (WriteMethodAndIndentation())
            {
                writer.WriteLine($"Read(ref reader, out global::System.Collections.Generic.HashSet<{typeInfo.Element.FullyQualifiedName}> hashSet);");
                writer.WriteEmptyLine();
                writer.WriteLine("value = global::System.Collections.Frozen.FrozenSet.ToFrozenSet(hashSet);");
            }

            return default;
        }
    }
}
