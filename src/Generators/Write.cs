/*
 * Generates C# source for MessagePack serialization. Each Visit method emits the body of one
 * `public static Write(value, ref MessagePackBinaryWriter writer)` method for the target type, and
 * that body picks the most compact MessagePack header for the value's size or range when it runs.
 * The struct is an ITypeInfoVisitor, so a caller hands a type description to one Visit method.
 * That method opens the signature through WriteMethodAndIndentation and fills the body through the
 * captured IndentedTextWriter. The emitted bodies pass nested values, elements, keys and fields to
 * other Write overloads chosen by C# overload resolution. RetrieveExistingUnitDefinitions reports
 * which Write methods a type already declares.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;

namespace Galveto.MessagePack.SourceGenerators.Generators;

/// <summary>
/// Holds no state beyond its four captured values. Every Visit method returns `default(ValueTuple)`
/// because its output goes to the text writer, not to the return value. Inside the emitted strings,
/// `writer` is the generated method's MessagePackBinaryWriter parameter and `value` is the object
/// being serialized. Neither is this struct's field of the same name.
/// </summary>
public readonly record struct Write(
    EquatableTypeSymbol type,
    UnitInfo unitInfo,
    UnitAction unitAction,
    IndentedTextWriter writer) : ITypeInfoVisitor<ValueTuple>
{
    /// <summary>
    /// Each positional parameter is kept in a readonly field of the same name, which the methods
    /// below read. The `type` field supplies the fully qualified name used in signatures and casts,
    /// and its TypeSymbol decides whether a null check is emitted.
    /// </summary>
    private readonly EquatableTypeSymbol type = type;
    private readonly UnitInfo unitInfo = unitInfo;
    /// <summary>
    /// Read only by WriteMethodAndIndentation, where `UnitAction.WithPartial` adds the `partial`
    /// modifier to the emitted signature.
    /// </summary>
    private readonly UnitAction unitAction = unitAction;
    private readonly IndentedTextWriter writer = writer;

    /// <summary>
    /// Decides how union cases are identified on the wire. When true, each case is written with its
    /// name as a MessagePack string. When false, VisitFSharpUnion writes the numeric tag instead
    /// and, if every case is field-less with a tag from 0 to 127, a one-element array holding only
    /// the tag.
    /// </summary>
    private static readonly bool FSharpUnionsWithCaseNames = true;

    /// <summary>
    /// A DateOnly is sent as its int DayNumber. The `Write(int)` overload therefore picks its
    /// compact integer form, and a reader must rebuild the date from that day count.
    /// </summary>
    public ValueTuple VisitDateOnly(DateOnlyTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("Write(value.DayNumber, ref writer);");
        }

        return default;
    }

    /// <summary>
    /// Emits the MessagePack timestamp extension, type -1. It uses the 4-byte payload when only
    /// whole seconds below 2^32 are needed, the 8-byte payload when the seconds fit in 34 bits, and
    /// a 12-byte payload otherwise. The body runs unchecked so the tick arithmetic and the
    /// narrowing casts below never throw.
    /// </summary>
    public ValueTuple VisitDateTime(DateTimeTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                // Only `DateTimeKind.Local` values are shifted to UTC by the local zone's offset
                // at that instant. UTC and Unspecified values keep their ticks as they are, so an
                // Unspecified value is encoded as if it were UTC.
                writer.WriteLine("var localOffsetTicks =");
                using (writer.Indent())
                {
                    writer.WriteLine("value.Kind is global::System.DateTimeKind.Local");
                    using (writer.Indent())
                    {
                        writer.WriteLine("? global::System.TimeZoneInfo.Local.GetUtcOffset(value).Ticks");
                        writer.WriteLine(": 0L;");
                    }
                }

                writer.WriteEmptyLine();

                writer.WriteLine("var utcTicks = value.Ticks - localOffsetTicks;");

                writer.WriteEmptyLine();

                // DivRem truncates toward zero, so a negative utcTicks gives a negative remainder.
                // The branch below borrows one second to keep the sub-second part between 0 and
                // TicksPerSecond - 1. For example, utcTicks = -1 gives (0, -1), which becomes (-1,
                // 9,999,999).
                writer.WriteLine("var (seconds, hundredNanoseconds) = global::System.Math.DivRem(utcTicks, global::System.TimeSpan.TicksPerSecond);");

                writer.WriteEmptyLine();

                writer.WriteLine("if (hundredNanoseconds < 0)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("seconds--;");

                    writer.WriteLine("hundredNanoseconds += global::System.TimeSpan.TicksPerSecond;");
                }

                writer.WriteEmptyLine();

                // Instants before the epoch give a negative secondsSinceEpoch. A negative value
                // fails the 34-bit test below, because shifting it right keeps the sign bits, so
                // it always takes the 12-byte form.
                writer.WriteLine("var secondsSinceEpoch = seconds - 62135596800L;");

                writer.WriteEmptyLine();

                // Each tick is 100 ns, so the remainder from 0 to 9,999,999 becomes at most
                // 999,999,900 nanoseconds. That fits in a uint, and also in the 30 bits left above
                // the 34 seconds bits in data64.
                writer.WriteLine("var nanoseconds = 100u * ((uint)hundredNanoseconds);");

                writer.WriteEmptyLine();

                // The test passes only when 0 <= secondsSinceEpoch < 2^34. data64 then packs the
                // nanoseconds into the top 30 bits and the seconds into the low 34 bits.
                writer.WriteLine("if ((secondsSinceEpoch >> 34) == 0L)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("var data64 = ((ulong)nanoseconds << 34) | ((ulong)secondsSinceEpoch);");

                    writer.WriteEmptyLine();

                    // The upper 32 bits of data64 are zero only when nanoseconds is 0 and the
                    // seconds are below 2^32. For example, exactly 1,000 s after the epoch gives
                    // data64 = 1000 and takes the 4-byte form holding just the seconds.
                    writer.WriteLine("if ((data64 & 0xffffffff00000000uL) == 0uL)");
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine("writer.WriteFixExt4(-1);");
                        writer.WriteLine("writer.Write((uint)secondsSinceEpoch);");

                        writer.WriteEmptyLine();

                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    // This form covers a non-zero fraction, or seconds from 2^32 up to 2^34 - 1.
                    // For example, 1,000.5 s gives nanoseconds 500,000,000 shifted left 34 bits
                    // and OR-ed with 1000.
                    writer.WriteLine("writer.WriteFixExt8(-1);");
                    writer.WriteLine("writer.Write(data64);");

                    writer.WriteEmptyLine();

                    writer.WriteLine("return;");
                }

                writer.WriteEmptyLine();

                // This is the fallback for negative or very large seconds: an ext8 header with
                // length 12, then 4 bytes of nanoseconds and 8 bytes of signed seconds, in that
                // order.
                writer.WriteLine("writer.WriteExt8(12, -1);");
                writer.WriteLine("writer.Write(nanoseconds);");
                writer.WriteLine("writer.Write(secondsSinceEpoch);");
            }
        }

        return default;
    }

    /// <summary>
    /// Written as a two-element array: the instant as a UTC DateTime, then the offset in whole
    /// minutes. The `(int)` cast drops any fractional minutes, so an offset of +05:30 becomes 330.
    /// </summary>
    public ValueTuple VisitDateTimeOffset(DateTimeOffsetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("writer.WriteFixArray(2);");

            writer.WriteEmptyLine();

            writer.WriteLine("Write(value.UtcDateTime, ref writer);");
            writer.WriteLine("Write((int)value.Offset.TotalMinutes, ref writer);");
        }

        return default;
    }

    /// <summary>
    /// Written as an array of zero or one element: None becomes an empty array and Some(x) becomes
    /// [x]. The value option form tests its IsValueNone member, while the reference option form
    /// goes through OptionModule.IsNone.
    /// </summary>
    public ValueTuple VisitFSharpOption(FSharpOptionTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine(typeInfo.IsValueOption
                ? "if (value.IsValueNone)"
                : "if (global::Microsoft.FSharp.Core.OptionModule.IsNone(value))");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("writer.WriteFixArray(0);");

                writer.WriteEmptyLine();

                writer.WriteLine("return;");
            }

            writer.WriteEmptyLine();

            writer.WriteLine("writer.WriteFixArray(1);");

            writer.WriteEmptyLine();

            writer.WriteLine("Write(value.Value, ref writer);");
        }

        return default;
    }

    public ValueTuple VisitFSharpResult(FSharpResultTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            // A result is written as its union case is: [case name, value].
            writer.WriteLine("writer.WriteFixArray(2);");

            writer.WriteEmptyLine();

            // Only one of ResultValue and ErrorValue is written. The Ok branch returns early, so
            // the Error name and value are never also emitted after an Ok.
            writer.WriteLine("if (value.IsOk)");
            using (writer.Indent("{", "}"))
            {
                // FullBytesForString runs here, while the source is being generated. The case
                // name's bytes are therefore pasted into the emitted collection expression as
                // constants and are not encoded again on each call.
                writer.WriteLine($"writer.Write([ {MessagePackHelpers.FullBytesForString("Ok", out _)} ]);");
                writer.WriteLine("Write(value.ResultValue, ref writer);");
                writer.WriteLine("return;");
            }

            writer.WriteEmptyLine();

            writer.WriteLine($"writer.Write([ {MessagePackHelpers.FullBytesForString("Error", out _)} ]);");
            writer.WriteLine("Write(value.ErrorValue, ref writer);");
        }

        return default;
    }

    /// <summary>
    /// F# unit carries no data and is written as an empty array, one header byte.
    /// </summary>
    public ValueTuple VisitFSharpUnit(FSharpUnitTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("writer.WriteFixArray(0);");
        }

        return default;
    }

    /// <summary>
    /// Emitted as a bin8 value of length 16, followed by the GUID's 16 bytes in big-endian order.
    /// The bytes go straight into the span from GetSpan(16), and the TryWriteBytes result is
    /// discarded because that span holds at least 16 bytes.
    /// </summary>
    public ValueTuple VisitGuid(GuidTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("writer.WriteBin8(16);");

            writer.WriteEmptyLine();

            writer.WriteLine("var span = writer.GetSpan(16);");

            writer.WriteEmptyLine();

            // Advance must follow the write so the 16 bytes are committed after the bin8 header.
            // Without it, the next value would overwrite them.
            writer.WriteLine("_ = value.TryWriteBytes(span, bigEndian: true, out _);");

            writer.WriteEmptyLine();

            writer.WriteLine("writer.Advance(16);");
        }

        return default;
    }

    /// <summary>
    /// A null Nullable&lt;T&gt; becomes MessagePack nil. Otherwise the underlying value goes
    /// through its own Write overload, with no wrapper, so a reader cannot tell a non-null nullable
    /// from the plain value.
    /// </summary>
    public ValueTuple VisitNullable(NullableTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("if (value is null)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("writer.WriteNil();");
                writer.WriteLine("return;");
            }

            writer.WriteEmptyLine();

            writer.WriteLine("Write(value.Value, ref writer);");
        }

        return default;
    }

    /// <summary>
    /// Emits string encoding in two paths. Strings of up to 65,535 chars are measured exactly, get
    /// the smallest str header, and are then encoded. Longer strings go to WriteLarge, which
    /// encodes once into an oversized buffer and always uses a str32 header. A null string throws
    /// ArgumentNullException before anything is written.
    /// </summary>
    public ValueTuple VisitString(StringTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

                writer.WriteEmptyLine();

                writer.WriteLine("var charCount = value.Length;");

                writer.WriteEmptyLine();

                // Returning early for the empty string writes a single fixstr byte and skips both
                // the UTF-8 counting and the span request.
                writer.WriteLine("if (charCount == 0)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("writer.WriteFixStr(0);");
                    writer.WriteLine("return;");
                }

                writer.WriteEmptyLine();

                // The cast round-trip is true only for lengths up to 65,535 chars. Only those
                // strings pay for a separate GetByteCount pass; longer strings skip it and use
                // WriteLarge.
                writer.WriteLine("if ((ushort)charCount == charCount)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("var byteCount = global::System.Text.Encoding.UTF8.GetByteCount(value);");

                    writer.WriteEmptyLine();

                    writer.WriteLine("switch (byteCount)");
                    using (writer.Indent("{", "}"))
                    {
                        // The header is chosen from the exact UTF-8 byte count. Up to 31 bytes
                        // takes fixstr, because the mask clears the low five bits; up to 255 takes
                        // str8, up to 65,535 takes str16, and anything more takes str32. For
                        // example, "héllo" has 5 chars and 6 bytes and gets fixstr. Up to 65,535
                        // chars can still need up to 196,605 bytes, which is why str32 stays
                        // reachable on this path.
                        writer.WriteLine("case { } when (byteCount & ~0x1f) == 0:");
                        using (writer.Indent())
                        {
                            writer.WriteLine("writer.WriteFixStr((byte)byteCount);");
                            writer.WriteLine("break;");
                        }

                        writer.WriteEmptyLine();

                        writer.WriteLine("case { } when (byte)byteCount == byteCount:");
                        using (writer.Indent())
                        {
                            writer.WriteLine("writer.WriteStr8((byte)byteCount);");
                            writer.WriteLine("break;");
                        }

                        writer.WriteEmptyLine();

                        writer.WriteLine("case { } when (ushort)byteCount == byteCount:");
                        using (writer.Indent())
                        {
                            writer.WriteLine("writer.WriteStr16((ushort)byteCount);");
                            writer.WriteLine("break;");
                        }

                        writer.WriteEmptyLine();

                        writer.WriteLine("default:");
                        using (writer.Indent())
                        {
                            writer.WriteLine("writer.WriteStr32((uint)byteCount);");
                            writer.WriteLine("break;");
                        }
                    }

                    writer.WriteEmptyLine();

                    // The span is requested only after the header has been written, so the encoded
                    // bytes follow the header directly. Advance by exactly byteCount then commits
                    // them.
                    writer.WriteLine("var span = writer.GetSpan(byteCount);");

                    writer.WriteEmptyLine();

                    writer.WriteLine("_ = global::System.Text.Encoding.UTF8.GetBytes(value, span);");

                    writer.WriteEmptyLine();

                    writer.WriteLine("writer.Advance(byteCount);");

                    writer.WriteEmptyLine();

                    writer.WriteLine("return;");
                }
            }

            writer.WriteEmptyLine();

            // Reached only when the length did not fit the ushort test, because the short path
            // always returns.
            writer.WriteLine("WriteLarge(value, ref writer);");

            writer.WriteEmptyLine();
            writer.WriteEmptyLine();

            WriteNoInliningHint();
            // Declared as a local function inside the generated Write and marked NoInlining. This
            // keeps the large-string code out of the common path's body.
            writer.WriteLine(
                $"static void WriteLarge({type.FullyQualifiedName} value, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("var maxByteCount = global::System.Text.Encoding.UTF8.GetMaxByteCount(value.Length);");

                writer.WriteEmptyLine();

                // GetMaxByteCount bounds the encoded size, so one GetSpan call of 5 + maxByteCount
                // is enough. That is room for the marker byte, a 4-byte length and the text, with
                // no separate counting pass.
                writer.WriteLine("var span = writer.GetSpan(5 + maxByteCount);");

                writer.WriteEmptyLine();

                writer.WriteLine("span[0] = global::Galveto.MessagePack.MessagePackTypes.Str32;");

                writer.WriteEmptyLine();

                // The text is encoded first, from offset 5 on, because its real length is known
                // only afterwards. Offsets 1 to 4 are left for the length.
                writer.WriteLine("var bytesWritten = global::System.Text.Encoding.UTF8.GetBytes(value, span.Slice(5));");

                writer.WriteEmptyLine();

                // Fills in the reserved four bytes with the actual byte count in big-endian, as
                // str32 requires. Advance then commits only 5 + bytesWritten, so the unused tail
                // of the oversized span is not sent.
                writer.WriteLine(
                    "global::System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(" +
                    "span.Slice(1, 4), unchecked((uint)bytesWritten));");

                writer.WriteEmptyLine();

                writer.WriteLine("writer.Advance(5 + bytesWritten);");
            }
        }

        return default;
    }

    /// <summary>
    /// A TimeOnly is sent as its long tick count through the `Write(long)` overload, so the integer
    /// writer picks the compact form.
    /// </summary>
    public ValueTuple VisitTimeOnly(TimeOnlyTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("Write(value.Ticks, ref writer);");
        }

        return default;
    }

    /// <summary>
    /// A TimeSpan is sent as its signed long tick count through the `Write(long)` overload.
    /// Negative durations use the signed integer forms.
    /// </summary>
    public ValueTuple VisitTimeSpan(TimeSpanTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("Write(value.Ticks, ref writer);");
        }

        return default;
    }

    /// <summary>
    /// A Uri is written as its OriginalString through the string overload. A null Uri would fail on
    /// the member access before any byte is written.
    /// </summary>
    public ValueTuple VisitUri(UriTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("Write(value.OriginalString, ref writer);");
        }

        return default;
    }

    /// <summary>
    /// Null arrays are rejected before the header is written, so a failing call leaves no partial
    /// output.
    /// </summary>
    public ValueTuple VisitArray(ArrayTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Length");
        }

        return default;
    }

    /// <summary>
    /// Shared by the array, set, list and collection visitors. It emits a switch on the given
    /// length member that writes the smallest array header, then writes each element through the
    /// element type's Write overload. The emitted code assumes `value` is in scope and enumerable,
    /// and that the count equals the number of items the foreach yields.
    /// </summary>
    private static void WriteArrayLike(IndentedTextWriter writer, string lengthPropertyName)
    {
        writer.WriteLine($"switch (value.{lengthPropertyName})");
        using (writer.Indent("{", "}"))
        {
            // An empty collection writes the header and returns, so the element loop is never
            // reached for it.
            writer.WriteLine("case 0:");
            using (writer.Indent())
            {
                writer.WriteLine("writer.WriteFixArray(0);");
                writer.WriteLine("return;");
            }

            writer.WriteEmptyLine();

            // Lengths 1 to 15 use a one-byte fixarray, 16 to 65,535 use array16, and larger counts
            // use array32. For example, 20 elements get array16 with the 16-bit length 20. The
            // unchecked casts are exact because each guard bounds the length first.
            writer.WriteLine("case var length when length <= 15:");
            using (writer.Indent())
            {
                writer.WriteLine("writer.WriteFixArray(unchecked((byte)length));");
                writer.WriteLine("break;");
            }

            writer.WriteEmptyLine();

            writer.WriteLine("case var length when length <= ushort.MaxValue:");
            using (writer.Indent())
            {
                writer.WriteLine("writer.WriteArray16(unchecked((ushort)length));");
                writer.WriteLine("break;");
            }

            writer.WriteEmptyLine();

            writer.WriteLine("case var length:");
            using (writer.Indent())
            {
                writer.WriteLine("writer.WriteArray32(unchecked((uint)length));");
                writer.WriteLine("break;");
            }
        }

        writer.WriteEmptyLine();

        writer.WriteLine("foreach (var item in value)");
        using (writer.Indent("{", "}"))
        {
            writer.WriteLine("Write(item, ref writer);");
        }
    }

    /// <summary>
    /// A dictionary becomes a MessagePack map with one key and one value per entry, in the
    /// dictionary's own enumeration order.
    /// </summary>
    public ValueTuple VisitDictionary(DictionaryTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteMapLike(writer, "Count");
        }

        return default;
    }

    /// <summary>
    /// The map counterpart of WriteArrayLike, with the same size thresholds but fixmap, map16 and
    /// map32 headers. The header counts entries, not items, and each entry is written as its key
    /// followed by its value.
    /// </summary>
    private static void WriteMapLike(IndentedTextWriter writer, string lengthPropertyName)
    {
        writer.WriteLine($"switch (value.{lengthPropertyName})");
        using (writer.Indent("{", "}"))
        {
            writer.WriteLine("case 0:");
            using (writer.Indent())
            {
                writer.WriteLine("writer.WriteFixMap(0);");
                writer.WriteLine("return;");
            }

            writer.WriteEmptyLine();

            writer.WriteLine("case var length when length <= 15:");
            using (writer.Indent())
            {
                writer.WriteLine("writer.WriteFixMap(unchecked((byte)length));");
                writer.WriteLine("break;");
            }

            writer.WriteEmptyLine();

            writer.WriteLine("case var length when length <= ushort.MaxValue:");
            using (writer.Indent())
            {
                writer.WriteLine("writer.WriteMap16(unchecked((ushort)length));");
                writer.WriteLine("break;");
            }

            writer.WriteEmptyLine();

            writer.WriteLine("case var length:");
            using (writer.Indent())
            {
                writer.WriteLine("writer.WriteMap32(unchecked((uint)length));");
                writer.WriteLine("break;");
            }
        }

        writer.WriteEmptyLine();

        // The foreach yields key/value pairs. Writing Key and then Value for each one keeps the
        // pair count consistent with the entry count in the map header.
        writer.WriteLine("foreach (var item in value)");
        using (writer.Indent("{", "}"))
        {
            writer.WriteLine("Write(item.Key, ref writer);");
            writer.WriteLine("Write(item.Value, ref writer);");
        }
    }

    public ValueTuple VisitFrozenDictionary(FrozenDictionaryTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteMapLike(writer, "Count");
        }

        return default;
    }

    /// <summary>
    /// Sets are written as arrays in the set's enumeration order, the same as lists. Nothing on the
    /// wire marks them as sets.
    /// </summary>
    public ValueTuple VisitFrozenSet(FrozenSetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    /// <summary>
    /// An F# list has no count member here, so the emitted code walks the list twice: once to count
    /// the elements for the header, and once to write them. An empty list returns after a
    /// zero-length fixarray, so the counting code can start from one.
    /// </summary>
    public ValueTuple VisitFSharpList(FSharpListTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            writer.WriteLine("if (value.IsEmpty)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("writer.WriteFixArray(0);");

                writer.WriteEmptyLine();

                writer.WriteLine("return;");
            }

            writer.WriteEmptyLine();

            // Counting starts at 1 for the head that the IsEmpty check guarantees. For example,
            // for [a; b; c] the tail [b; c] raises the count to 2, [c] raises it to 3, and the
            // empty tail ends the loop at 3.
            writer.WriteLine("var length = 1;");

            writer.WriteEmptyLine();

            // The extra block limits the scope of `tail` to the counting walk. The writing loop
            // below declares its own `list` variable.
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("var tail = value.TailOrNull;");

                writer.WriteEmptyLine();

                writer.WriteLine("while (tail.IsCons)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("tail = tail.TailOrNull;");

                    writer.WriteEmptyLine();

                    writer.WriteLine("++length;");
                }
            }

            writer.WriteEmptyLine();

            // No case for zero is needed because the empty list has already returned. The
            // remaining thresholds match WriteArrayLike's: up to 15, up to 65,535, then array32.
            writer.WriteLine("switch (length)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("case { } when length <= 15:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteFixArray(unchecked((byte)length));");
                    writer.WriteLine("break;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("case { } when length <= ushort.MaxValue:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteArray16(unchecked((ushort)length));");
                    writer.WriteLine("break;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("default:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteArray32(unchecked((uint)length));");
                    writer.WriteLine("break;");
                }
            }

            writer.WriteEmptyLine();

            // The second walk follows the same cons cells as the count, so the number of items
            // written matches the header.
            writer.WriteLine("for (var list = value; list.IsCons; list = list.TailOrNull)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("Write(list.HeadOrDefault, ref writer);");
            }
        }

        return default;
    }

    public ValueTuple VisitFSharpMap(FSharpMapTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteMapLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitFSharpSet(FSharpSetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitHashSet(HashSetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    /// <summary>
    /// AsArray exposes the backing array of the ImmutableArray without copying it. The call is then
    /// forwarded to whichever Write overload takes that array type, and the `!` only silences the
    /// nullable warning.
    /// </summary>
    public ValueTuple VisitImmutableArray(ImmutableArrayTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("var array = global::System.Runtime.InteropServices.ImmutableCollectionsMarshal.AsArray(value);");

            writer.WriteEmptyLine();

            writer.WriteLine("Write(array!, ref writer);");
        }

        return default;
    }

    public ValueTuple VisitImmutableDictionary(ImmutableDictionaryTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteMapLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitImmutableHashSet(ImmutableHashSetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitImmutableList(ImmutableListTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    /// <summary>
    /// Queues and stacks have no Count member on the interface path used here, so they are written
    /// by the generic IEnumerable visitor.
    /// </summary>
    public ValueTuple VisitImmutableQueue(ImmutableQueueTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    public ValueTuple VisitImmutableSortedDictionary(ImmutableSortedDictionaryTypeInfo typeInfo) =>
        VisitDictionary(new(typeInfo.Key, typeInfo.Value));

    public ValueTuple VisitImmutableSortedSet(ImmutableSortedSetTypeInfo typeInfo) =>
        VisitHashSet(new(typeInfo.Element));

    public ValueTuple VisitImmutableStack(ImmutableStackTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    public ValueTuple VisitInterfaceCollection(InterfaceCollectionTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitInterfaceDictionary(InterfaceDictionaryTypeInfo typeInfo) =>
        VisitDictionary(new(typeInfo.Key, typeInfo.Value));

    /// <summary>
    /// Used both for plain enumerables and, by delegation, for the immutable queue and stack types.
    /// The header needs a count before any element is written.
    /// </summary>
    public ValueTuple VisitInterfaceEnumerable(InterfaceEnumerableTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            writer.WriteLine("var count =");
            using (writer.Indent())
            {
                // TryGetNonEnumeratedCount answers from a known count when the sequence exposes
                // one. Otherwise Count() enumerates the sequence once just to count it, and the
                // foreach enumerates it again. The sequence must yield the same number of items on
                // both passes, or the header will not match the items written.
                writer.WriteLine("global::System.Linq.Enumerable.TryGetNonEnumeratedCount(value, out var nonEnumeratedCount)");
                using (writer.Indent())
                {
                    writer.WriteLine("? nonEnumeratedCount");
                    writer.WriteLine(": value.Count();");
                }
            }

            writer.WriteEmptyLine();

            writer.WriteLine("switch (count)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("case 0:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteFixArray(0);");
                    writer.WriteLine("return;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("case var length when length <= 15:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteFixArray(unchecked((byte)length));");
                    writer.WriteLine("break;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("case var length when length <= ushort.MaxValue:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteArray16(unchecked((ushort)length));");
                    writer.WriteLine("break;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("case var length:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteArray32(unchecked((uint)length));");
                    writer.WriteLine("break;");
                }
            }

            writer.WriteEmptyLine();

            writer.WriteLine("foreach (var item in value)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("Write(item, ref writer);");
            }
        }

        return default;
    }

    public ValueTuple VisitInterfaceImmutableDictionary(InterfaceImmutableDictionaryTypeInfo typeInfo) =>
        VisitDictionary(new(typeInfo.Key, typeInfo.Value));

    public ValueTuple VisitInterfaceImmutableList(InterfaceImmutableListTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitInterfaceImmutableQueue(InterfaceImmutableQueueTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    public ValueTuple VisitInterfaceImmutableSet(InterfaceImmutableSetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitInterfaceImmutableStack(InterfaceImmutableStackTypeInfo typeInfo) =>
        VisitInterfaceEnumerable(new(typeInfo.Element));

    public ValueTuple VisitInterfaceList(InterfaceListTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitInterfaceReadOnlyCollection(InterfaceReadOnlyCollectionTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitInterfaceReadOnlyDictionary(InterfaceReadOnlyDictionaryTypeInfo typeInfo) =>
        VisitDictionary(new(typeInfo.Key, typeInfo.Value));

    public ValueTuple VisitInterfaceReadOnlyList(InterfaceReadOnlyListTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitInterfaceReadOnlySet(InterfaceReadOnlySetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitInterfaceSet(InterfaceSetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    /// <summary>
    /// KeyValuePair is a struct, so no null check is emitted before the two-element array.
    /// </summary>
    public ValueTuple VisitKeyValuePair(KeyValuePairTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            // A pair is written as a 2-element array, the key and then the value.
            writer.WriteLine("writer.WriteFixArray(2);");

            writer.WriteEmptyLine();

            writer.WriteLine("Write(value.Key, ref writer);");
            writer.WriteLine("Write(value.Value, ref writer);");
        }

        return default;
    }

    public ValueTuple VisitLinkedList(LinkedListTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    /// <summary>
    /// Reads Count and iterates a span over the list's backing storage from
    /// CollectionsMarshal.AsSpan. This avoids the List enumerator, and the count in the header is
    /// the same span length that the loop walks.
    /// </summary>
    public ValueTuple VisitList(ListTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("switch (value.Count)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("case 0:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteFixArray(0);");
                    writer.WriteLine("return;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("case var length when length <= 15:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteFixArray(unchecked((byte)length));");
                    writer.WriteLine("break;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("case var length when length <= ushort.MaxValue:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteArray16(unchecked((ushort)length));");
                    writer.WriteLine("break;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("case var length:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteArray32(unchecked((uint)length));");
                    writer.WriteLine("break;");
                }
            }

            writer.WriteEmptyLine();

            writer.WriteLine("var span = global::System.Runtime.InteropServices.CollectionsMarshal.AsSpan(value);");

            writer.WriteEmptyLine();

            writer.WriteLine("foreach (var item in span)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("Write(item, ref writer);");
            }
        }

        return default;
    }

    /// <summary>
    /// Queue and Stack are written through the HashSet visitor's array form, as arrays in their
    /// enumeration order.
    /// </summary>
    public ValueTuple VisitQueue(QueueTypeInfo typeInfo) =>
        VisitHashSet(new(typeInfo.Element));

    public ValueTuple VisitSortedDictionary(SortedDictionaryTypeInfo typeInfo) =>
        VisitDictionary(new(typeInfo.Key, typeInfo.Value));

    public ValueTuple VisitSortedList(SortedListTypeInfo typeInfo) =>
        VisitDictionary(new(typeInfo.Key, typeInfo.Value));

    public ValueTuple VisitSortedSet(SortedSetTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

            writer.WriteEmptyLine();

            WriteArrayLike(writer, "Count");
        }

        return default;
    }

    public ValueTuple VisitStack(StackTypeInfo typeInfo) =>
        VisitHashSet(new(typeInfo.Element));

    /// <summary>
    /// A class or struct becomes a MessagePack map keyed by property name. Each key string is
    /// pre-encoded at generation time, and each value is written through
    /// WriteNestedTypeWriteStatement. Only reference types get a null check, because a struct value
    /// cannot be null.
    /// </summary>
    public ValueTuple VisitClassStruct(ClassStructTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            if (type.TypeSymbol.IsReferenceType)
            {
                writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

                writer.WriteEmptyLine();
            }

            switch (typeInfo.Properties.Array.Length)
            {
                // Zero properties produce a single FixMapFirst byte, the header of an empty map,
                // with no entries after it.
                case 0:
                    writer.WriteLine("writer.Write(global::Galveto.MessagePack.MessagePackTypes.FixMapFirst);");
                    break;
                // With one property, the fixmap header for one entry and the key's bytes go out in
                // a single Write call, followed by the value. Returning here keeps the loop below
                // from writing that key a second time.
                case 1:
                    var kv = typeInfo.Properties.Array[0];
                    // 1 | fixstr
                    writer.WriteLine(
                        $"writer.Write([ global::Galveto.MessagePack.MessagePackTypes.FixMapFirst | 1, {MessagePackHelpers.FullBytesForString(kv.Key, out _)} ]);");

                    writer.WriteEmptyLine();

                    WriteNestedTypeWriteStatement(writer, kv.Key, kv.Value);
                    return default;
                // The header size is chosen now, at generation time, from the property count,
                // because the count is fixed for the type. For example, 20 properties emit
                // `WriteMap16(20)`.
                case var length when length <= 15:
                    writer.WriteLine($"writer.WriteFixMap({typeInfo.Properties.Array.Length});");
                    break;
                case var length when length <= ushort.MaxValue:
                    writer.WriteLine($"writer.WriteMap16({typeInfo.Properties.Array.Length});");
                    break;
                default:
                    writer.WriteLine($"writer.WriteMap32({typeInfo.Properties.Array.Length});");
                    break;
            }

            // Properties are written in the order of typeInfo.Properties, and each key is followed
            // by its value. This order must match the header count emitted above.
            foreach (var property in typeInfo.Properties.Array)
            {
                writer.WriteEmptyLine();

                writer.WriteLine(
                    $"writer.Write([ {MessagePackHelpers.FullBytesForString(property.Key, out var _)} ]);");

                writer.WriteEmptyLine();

                WriteNestedTypeWriteStatement(writer, property.Key, property.Value);
            }
        }

        return default;
    }

    /// <summary>
    /// Emits the value half of one property entry. A property marked as a nullable reference is
    /// tested first and becomes nil when null. Any other property is passed directly to its Write
    /// overload.
    /// </summary>
    internal static void WriteNestedTypeWriteStatement(
        IndentedTextWriter writer,
        string propertyName,
        NestedTypeInfo nestedTypeInfo)
    {
        if (nestedTypeInfo.IsNullableReferenceType)
        {
            // The surrounding braces give each `nonNullValue` pattern variable its own block. A
            // pattern variable declared in an if condition is in scope in the enclosing block, so
            // two nullable properties in one method would otherwise declare the same name twice
            // and the generated code would not compile.
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine($"if (value.{propertyName} is {{ }} nonNullValue)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("Write(nonNullValue, ref writer);");
                }

                writer.WriteLine("else");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("writer.WriteNil();");
                }
            }
        }
        else
        {
            writer.WriteLine($"Write(value.{propertyName}, ref writer);");
        }
    }

    /// <summary>
    /// An enum is written as its underlying integer type through that type's Write overload. Names
    /// never reach the wire, so reordering the numeric values changes the encoding.
    /// </summary>
    public ValueTuple VisitEnum(EnumTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine($"Write(({typeInfo.UnderlyingType.FullyQualifiedName})value, ref writer);");
        }

        return default;
    }

    /// <summary>
    /// An F# record is encoded exactly like a class or struct: a map of property name to value,
    /// built from the record's properties.
    /// </summary>
    public ValueTuple VisitFSharpRecord(FSharpRecordTypeInfo typeInfo)
    {
        return VisitClassStruct(new ClassStructTypeInfo(typeInfo.Properties, typeInfo.Properties.Array.Length));
    }

    /// <summary>
    /// Emits a union value as an array of the case identifier followed by the case's fields. A
    /// switch on Tag picks the case when there is more than one. Reference-type unions are
    /// null-checked first.
    /// </summary>
    public ValueTuple VisitFSharpUnion(FSharpUnionTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            if (!this.type.TypeSymbol.IsValueType)
            {
                this.writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

                this.writer.WriteEmptyLine();
            }

            // Orders the cases by ascending tag so the emitted switch is deterministic. A tag that
            // appears twice with a different case makes ToImmutableDictionary throw during
            // generation.
            var casesByTag = typeInfo.Cases.Array
                .ToImmutableDictionary(@case => @case.Tag, @case => @case)
                .OrderBy(pair => pair.Key)
                .ToImmutableArray();

            // This compact form applies only when case names are off and every case has no fields
            // and a tag from 0 to 127. Each value is then a one-element array holding the tag as a
            // single positive fixint byte.
            if (!FSharpUnionsWithCaseNames
                && casesByTag.All(pair => pair.Value is { Fields.Array.Length: 0, Tag: >= 0 and <= 127 }))
            {
                var bytes = new List<string>();

                MessagePackHelpers.AddArrayHeaderBytes(1, bytes);

                bytes.Add("unchecked((byte)value.Tag)");

                this.writer.WriteLine($"writer.Write({MessagePackHelpers.BytesExpression(bytes)});");

                return default;
            }

            // A single-case union needs no switch. WriteForCase is called with isSingleCase set to
            // true, so the fields are read from `value` without a cast.
            if (casesByTag.Length == 1)
            {
                var (tag, @case) = (casesByTag[0].Key, casesByTag[0].Value);

                WriteForCase(this.writer, this.type, tag, @case, isSingleCase: true);

                return default;
            }

            this.writer.WriteLine("switch (value.Tag)");
            using (this.writer.Indent("{", "}"))
            {
                for (var i = 0; i < casesByTag.Length; i++)
                {
                    var (tag, @case) = (casesByTag[i].Key, casesByTag[i].Value);

                    // The last case becomes `default:` rather than `case N:`. Any tag not matched
                    // by an earlier case falls into it, so every path through the generated switch
                    // writes something.
                    if (i < casesByTag.Length - 1)
                    {
                        this.writer.WriteLine($"case {tag}:");
                    }
                    else
                    {
                        this.writer.WriteLine("default:");
                    }

                    using (this.writer.Indent("{", "}"))
                    {
                        WriteForCase(this.writer, this.type, tag, @case, false);

                        // The blank line is emitted only after field writes. For a field-less
                        // case, the header write is followed directly by `break`.
                        if (@case.Fields.Array.Length != 0)
                        {
                            this.writer.WriteEmptyLine();
                        }

                        this.writer.WriteLine("break;");
                    }

                    if (i < casesByTag.Length - 1)
                    {
                        this.writer.WriteEmptyLine();
                    }
                }
            }
        }

        return default;

        // Builds the header bytes for one case at generation time, as a single constant Write,
        // then emits one Write per field. The header is an array sized 1 + fieldCount, then the
        // case name or tag. For example, a case named Circle with one field gives a two-element
        // array: the string "Circle", then the field.
        static void WriteForCase(
            IndentedTextWriter writer,
            EquatableTypeSymbol type,
            int tag,
            FSharpUnionTypeInfo.Case @case,
            bool isSingleCase)
        {
            var fieldNames = @case.Fields.Array;
            var fieldCount = fieldNames.Length;
            var arrayHeaderItemCount = 1 + fieldCount;

            // In a multi-case reference union, a case with fields is read through a cast to the
            // nested type named after the case, stored in `caseValue`. Value-type unions, single
            // cases and field-less cases read from `value` directly.
            var variableName = "value";
            if (!isSingleCase
                && fieldCount != 0
                && !type.TypeSymbol.IsValueType)
            {
                variableName = "caseValue";

                writer.WriteLine($"""
                    var {variableName} = ({type.FullyQualifiedName}.{@case.Name})value;
                    """);
                writer.WriteEmptyLine();
            }

            var bytes = new List<string>();

            MessagePackHelpers.AddArrayHeaderBytes(arrayHeaderItemCount, bytes);

            // With names on, the name is UTF-8 encoded now, and a str header sized by its byte
            // count precedes the bytes. Otherwise the tag is appended by AddUInt32Bytes, cast from
            // int to uint.
            if (FSharpUnionsWithCaseNames)
            {
                var caseNameBytes = Encoding.UTF8.GetBytes(@case.Name);

                MessagePackHelpers.AddStrHeaderBytes(caseNameBytes.Length, bytes);
                MessagePackHelpers.AddBytes(caseNameBytes, bytes);
            }
            else
            {
                MessagePackHelpers.AddUInt32Bytes((uint)tag, bytes);
            }

            writer.WriteLine($"writer.Write({MessagePackHelpers.BytesExpression(bytes)});");

            writer.WriteEmptyLine();

            foreach (var field in fieldNames)
            {
                // A nullable reference field is null-checked as in WriteNestedTypeWriteStatement,
                // inside its own block so the repeated `nonNullValue` names do not collide.
                if (field.Value.IsNullableReferenceType)
                {
                    using (writer.Indent("{", "}"))
                    {
                        writer.WriteLine($"if ({variableName}.{field.Key} is {{ }} nonNullValue)");
                        using (writer.Indent("{", "}"))
                        {
                            writer.WriteLine($"Write(nonNullValue, ref writer);");
                        }

                        writer.WriteLine("else");
                        using (writer.Indent("{", "}"))
                        {
                            writer.WriteLine("writer.WriteNil();");
                        }
                    }
                }
                else
                {
                    writer.WriteLine($"Write({variableName}.{field.Key}, ref writer);");
                }
            }
        }
    }

    /// <summary>
    /// A record is encoded with the same map layout as VisitClassStruct: a property-count header,
    /// then name/value pairs in property order, with the same single-property shortcut.
    /// </summary>
    public ValueTuple VisitRecord(RecordTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            if (type.TypeSymbol.IsReferenceType)
            {
                writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

                writer.WriteEmptyLine();
            }

            switch (typeInfo.Properties.Array.Length)
            {
                case 0:
                    writer.WriteLine("writer.Write(global::Galveto.MessagePack.MessagePackTypes.FixMapFirst);");
                    break;
                case 1:
                    var kv = typeInfo.Properties.Array[0];
                    // 1 | fixstr
                    writer.WriteLine(
                        $"writer.Write([ global::Galveto.MessagePack.MessagePackTypes.FixMapFirst | 1, {MessagePackHelpers.FullBytesForString(kv.Key, out _)} ]);");

                    writer.WriteEmptyLine();

                    WriteNestedTypeWriteStatement(writer, kv.Key, kv.Value);
                    return default;
                case var length when length <= 15:
                    writer.WriteLine($"writer.WriteFixMap({typeInfo.Properties.Array.Length});");
                    break;
                case var length when length <= ushort.MaxValue:
                    writer.WriteLine($"writer.WriteMap16({typeInfo.Properties.Array.Length});");
                    break;
                default:
                    writer.WriteLine($"writer.WriteMap32({typeInfo.Properties.Array.Length});");
                    break;
            }

            foreach (var property in typeInfo.Properties.Array)
            {
                writer.WriteEmptyLine();

                writer.WriteLine(
                    $"writer.Write([ {MessagePackHelpers.FullBytesForString(property.Key, out var _)} ]);");

                writer.WriteEmptyLine();

                WriteNestedTypeWriteStatement(writer, property.Key, property.Value);
            }
        }

        return default;
    }

    /// <summary>
    /// A tuple becomes a fixed-size array of its items in positional order. A reference Tuple gets
    /// a null check, which a ValueTuple does not need.
    /// </summary>
    public ValueTuple VisitTuple(TupleTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            var arrayHeaderItemCount = typeInfo.Items.Array.Length;

            // The count is checked while generating, so an unsupported tuple stops the generator
            // with an exception instead of emitting code. Keeping to 15 or fewer items also means
            // a fixarray header always fits.
            if (arrayHeaderItemCount >= 16)
            {
                throw new Exception("Tuples with 16 or more elements are not supported");
            }

            if (!typeInfo.IsValueTuple)
            {
                writer.WriteLine("global::System.ArgumentNullException.ThrowIfNull(value, nameof(value));");

                writer.WriteEmptyLine();
            }

            writer.WriteLine($"writer.WriteFixArray({arrayHeaderItemCount});");

            writer.WriteEmptyLine();

            for (var i = 0; i < arrayHeaderItemCount; i++)
            {
                var item = typeInfo.Items.Array[i];

                // Item names are 1-based, as Item1, Item2 and so on, matching the Tuple and
                // ValueTuple members; the eighth element is the nested Rest.
                writer.WriteLine($"Write(value.{(i == 7 ? "Rest" : $"Item{i + 1}")}, ref writer);");
            }
        }

        return default;
    }

    /// <summary>
    /// Booleans map directly to the MessagePack true and false bytes, so the method is only a
    /// forwarding call.
    /// </summary>
    public ValueTuple VisitBool(BoolTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("writer.WriteBoolean(value);");
        }

        return default;
    }

    /// <summary>
    /// Values up to 127 are written as the byte itself, a positive fixint. Larger values need the
    /// uint8 marker, so for example 200 takes two bytes.
    /// </summary>
    public ValueTuple VisitByte(ByteTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("switch (value)");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("case { } when (value & ~127u) == 0u:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.Write(value);");
                    writer.WriteLine("return;");
                }

                writer.WriteEmptyLine();

                writer.WriteLine("default:");
                using (writer.Indent())
                {
                    writer.WriteLine("writer.WriteUInt8(value);");
                    writer.WriteLine("return;");
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Writes a char as its UTF-16 code unit, not as a string. Values 0 to 127 take one byte, up to
    /// 255 take uint8, and anything higher takes uint16, so 'é' (233) is uint8 and 'Ā' (256) is
    /// uint16.
    /// </summary>
    public ValueTuple VisitChar(CharTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("switch (value)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("case { } when (value & ~127u) == 0u:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.Write((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (byte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt8((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("default:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt16((ushort)value);");
                        writer.WriteLine("return;");
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Doubles are always written as float64, even when a float32 would hold the value exactly.
    /// </summary>
    public ValueTuple VisitDouble(DoubleTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("writer.WriteFloat64(value);");
        }

        return default;
    }

    public ValueTuple VisitFloat(FloatTypeInfo typeInfo)
    {
        WriteAggressiveInliningHint();
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("writer.WriteFloat32(value);");
        }

        return default;
    }

    /// <summary>
    /// The checks run from the narrowest form to the widest, so the first match is the smallest
    /// encoding. The body is unchecked because adding 32 near int.MaxValue would otherwise overflow
    /// and throw.
    /// </summary>
    public ValueTuple VisitInt(IntTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("switch (value)");
                using (writer.Indent("{", "}"))
                {
                    // Adding 32 maps -32..127 to 0..159, and any value below -32 turns into a huge
                    // ulong after the cast. One comparison therefore selects the one-byte fixint
                    // range, and `(byte)value` gives the fixint byte directly. For example, -1
                    // becomes 0xFF, while -33 gives -1 + 0, which as a ulong is far above 160.
                    writer.WriteLine("case { } when (ulong)(value + 32) < 160:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.Write((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    // Signed forms are tried before unsigned ones of the same width. For example,
                    // -100 takes int8, 200 fails the sbyte round-trip and takes uint8, 40,000
                    // takes uint16, and -40,000 falls through to int32.
                    writer.WriteLine("case { } when (sbyte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt8((sbyte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (byte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt8((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (short)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt16((short)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (ushort)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt16((ushort)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("default:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt32(value);");
                        writer.WriteLine("return;");
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Uses the same narrowest-first chain as the int writer, extended with int32 and uint32 before
    /// the int64 fallback. For example, 3,000,000,000 fails the int round-trip and takes uint32.
    /// </summary>
    public ValueTuple VisitLong(LongTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("switch (value)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("case { } when (ulong)(value + 32) < 160:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.Write((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (sbyte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt8((sbyte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (byte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt8((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (short)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt16((short)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (ushort)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt16((ushort)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (int)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt32((int)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (uint)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt32((uint)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("default:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt64(value);");
                        writer.WriteLine("return;");
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// An sbyte either fits the fixint range of -32 to 127 and takes one byte, or takes int8 with
    /// two bytes. For example, -33 is written as int8.
    /// </summary>
    public ValueTuple VisitSByte(SByteTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("switch (value)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("case { } when (ulong)(value + 32) < 160:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.Write((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("default:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt8(value);");
                        writer.WriteLine("return;");
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Fixint, int8 and uint8 are tried in turn. Everything else, including 256 to 32,767 and
    /// values below -128, takes int16, so uint16 is never used for a short.
    /// </summary>
    public ValueTuple VisitShort(ShortTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("switch (value)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("case { } when (ulong)(value + 32) < 160:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.Write((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (sbyte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt8((sbyte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (byte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt8((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("default:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteInt16(value);");
                        writer.WriteLine("return;");
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Unsigned values need no negative checks. The mask test catches 0 to 127, then uint8, uint16
    /// and uint32 are used as the value grows.
    /// </summary>
    public ValueTuple VisitUInt(UIntTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("switch (value)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("case { } when (value & ~127u) == 0u:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.Write((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (byte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt8((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (ushort)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt16((ushort)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("default:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt32(value);");
                        writer.WriteLine("return;");
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// The mask uses a ulong literal so the whole 64-bit value is tested. Each wider form is tried
    /// until uint64 covers values above uint.MaxValue.
    /// </summary>
    public ValueTuple VisitULong(ULongTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("switch (value)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("case { } when (value & ~127ul) == 0ul:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.Write((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (byte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt8((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (ushort)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt16((ushort)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (uint)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt32((uint)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("default:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt64(value);");
                        writer.WriteLine("return;");
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// A ushort takes one byte up to 127, two bytes up to 255 with uint8, and three bytes with
    /// uint16 above that.
    /// </summary>
    public ValueTuple VisitUShort(UShortTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("unchecked");
            using (writer.Indent("{", "}"))
            {
                writer.WriteLine("switch (value)");
                using (writer.Indent("{", "}"))
                {
                    writer.WriteLine("case { } when (value & ~127u) == 0u:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.Write((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("case { } when (byte)value == value:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt8((byte)value);");
                        writer.WriteLine("return;");
                    }

                    writer.WriteEmptyLine();

                    writer.WriteLine("default:");
                    using (writer.Indent())
                    {
                        writer.WriteLine("writer.WriteUInt16(value);");
                        writer.WriteLine("return;");
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Must be called before WriteMethodAndIndentation so the attribute lands directly on the
    /// emitted method signature.
    /// </summary>
    private void WriteAggressiveInliningHint()
    {
        this.writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]");
    }

    /// <summary>
    /// Emits the attribute that keeps a method from being inlined. Here it is placed on the emitted
    /// WriteLarge local function.
    /// </summary>
    private void WriteNoInliningHint()
    {
        this.writer.WriteLine("[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]");
    }

    /// <summary>
    /// Writes the Write signature for the current type and returns the scope that closes its body.
    /// Visit methods wrap the body in `using` so the closing brace is emitted when the scope ends.
    /// The `partial` modifier appears only for `UnitAction.WithPartial`.
    /// </summary>
    private Indentation WriteMethodAndIndentation()
    {
        this.writer.WriteLine(
            $"public static {(this.unitAction is UnitAction.WithPartial ? "partial " : string.Empty)}void Write({this.type.FullyQualifiedName} value, ref global::Galveto.MessagePack.MessagePackBinaryWriter writer)");

        return this.writer.Indent("{", "}");
    }

    /// <summary>
    /// Scans a type's members named Write and keeps public static void methods that take a value by
    /// value and a `ref MessagePackBinaryWriter`. For each match it yields a Write unit keyed by
    /// the value's type, together with whether the method is a partial definition. Overloads with
    /// any other shape contribute nothing.
    /// </summary>
    public static IEnumerable<KeyValuePair<Unit, UnitExistingDefinition>> RetrieveExistingUnitDefinitions(
        INamedTypeSymbol targetTypeSymbol)
    {
        return targetTypeSymbol.GetMembers("Write")
            .SelectMany(symbol =>
                symbol is IMethodSymbol
                {
                    DeclaredAccessibility: Accessibility.Public,
                    IsStatic: true,
                    IsPartialDefinition: var isPartialDefinition,
                    Parameters:
                    [
                        // value
                        { RefKind: RefKind.None, Type: var valueType },
                        // writer
                        { RefKind: RefKind.Ref, Type: { } writerType }
                    ],
                    ReturnType: { } returnType
                }
                && writerType.FullyQualifiedName == "global::Galveto.MessagePack.MessagePackBinaryWriter"
                && returnType.FullyQualifiedName == "void"
                    ? new[]
                    {
                        new KeyValuePair<Unit, UnitExistingDefinition>(
                            new Unit(new EquatableTypeSymbol(valueType), UnitType.Write),
                            new UnitExistingDefinition(isPartialDefinition))
                    }
                    : Array.Empty<KeyValuePair<Unit, UnitExistingDefinition>>());
    }

    /// <summary>
    /// For a type with no known encoding, the emitted body throws NotImplementedException and
    /// carries an `#error` directive. The generated file will not compile until that type gets its
    /// own Write method.
    /// </summary>
    public ValueTuple VisitUnknown(UnknownTypeInfo typeInfo)
    {
        using (WriteMethodAndIndentation())
        {
            writer.WriteLine("throw new global::System.NotImplementedException();");

            writer.WriteEmptyLine();

            writer.WriteLine("#error Not implemented");
        }

        return default;
    }
}
