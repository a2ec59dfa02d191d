/*
 * Provides plain static, non-extension encoders for headers and integers that append C# byte
 * expressions to a List<string> owned by the caller. Callers build a token list in wire order with
 * the Add methods, then pass it to BytesExpression to get a single expression. Multi-byte length
 * fields go through AddBytesForUInt16 or AddBytesForUInt32, so every length written after an
 * Array16, Array32, Str16, Str32, UInt16 or UInt32 marker is big-endian.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galveto.MessagePack.SourceGenerators.Generators;

/// <summary>
/// Holds the same helpers as MessagePackHelpers, and the output is identical for the
/// same input.
/// </summary>
internal static class TupleMessagePackWriteGenerator
{
    /// <summary>
    /// Writes two big-endian hex tokens, so 258 adds "0x01" and then "0x02".
    /// </summary>
    public static void AddBytesForUInt16(ushort value, List<string> items)
    {
        Span<byte> temp = stackalloc byte[2];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(temp, value);

        for (var i = 0; i < temp.Length; i++)
        {
            items.Add($"0x{temp[i]:x2}");
        }
    }

    public static void AddBytesForUInt32(uint value, List<string> items)
    {
        Span<byte> temp = stackalloc byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(temp, value);

        for (var i = 0; i < temp.Length; i++)
        {
            items.Add($"0x{temp[i]:x2}");
        }
    }

    /// <summary>
    /// A length of 15 still fits a fixarray; 16 switches to Array16 with two length bytes.
    /// </summary>
    public static void AddArrayHeaderBytes(int length, List<string> items)
    {
        if (length <= 15)
        {
            items.Add($"global::Galveto.MessagePack.MessagePackTypes.FixArrayFirst | {length}");
            return;
        }

        if (length <= 0xffff)
        {
            items.Add("global::Galveto.MessagePack.MessagePackTypes.Array16");
            AddBytesForUInt16((ushort)length, items);
            return;
        }

        items.Add("global::Galveto.MessagePack.MessagePackTypes.Array32");
        AddBytesForUInt32((uint)length, items);
    }

    public static void AddStrHeaderBytes(int length, List<string> items)
    {
        // 31 is the fixstr limit; lengths from 32 through 255 use Str8, with the length as a
        // single decimal token.
        if (length <= 31)
        {
            items.Add($"global::Galveto.MessagePack.MessagePackTypes.FixStrFirst | {length}");
        }
        else if (length <= 0xff)
        {
            items.Add("global::Galveto.MessagePack.MessagePackTypes.Str8");
            items.Add($"{length}");
        }
        else if (length <= 0xffff)
        {
            items.Add("global::Galveto.MessagePack.MessagePackTypes.Str16");
            AddBytesForUInt16((ushort)length, items);
        }
        else
        {
            items.Add("global::Galveto.MessagePack.MessagePackTypes.Str32");
            AddBytesForUInt32((uint)length, items);
        }
    }

    public static void AddUInt32Bytes(uint length, List<string> items)
    {
        // The 0x7f bound keeps positive fixint values in one token; 128 already needs the UInt8
        // marker plus 128.
        if (length <= 0x7f)
        {
            items.Add($"{length}");
        }
        else if (length <= 0xff)
        {
            items.Add("global::Galveto.MessagePack.MessagePackTypes.UInt8");
            items.Add($"{length}");
        }
        else if (length <= 0xffff)
        {
            items.Add("global::Galveto.MessagePack.MessagePackTypes.UInt16");
            AddBytesForUInt16((ushort)length, items);
        }
        else
        {
            items.Add("global::Galveto.MessagePack.MessagePackTypes.UInt32");
            AddBytesForUInt32(length, items);
        }
    }

    public static void AddBytes(IEnumerable<byte> bytes, List<string> items)
    {
        foreach (var b in bytes)
        {
            items.Add($"0x{b:x2}");
        }

    }

    /// <summary>
    /// Returns the lone token unwrapped, or all tokens joined inside square brackets.
    /// </summary>
    public static string BytesExpression(List<string>? items)
    {
        if (items is { Count: 1 })
        {
            return items[0];
        }

        return "[ " + string.Join(", ", items) + " ]";
    }
}
