/*
 * Extension methods that collect MessagePack headers and integer encodings as separate C#
 * expression tokens in a List<string> owned by the caller. Each call appends to the end of the
 * list, so calls must be made in wire order. Length fields go through AddBytesForUInt16 or
 * AddBytesForUInt32 as big-endian hex literals. BytesExpression then joins the list into one
 * source expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galveto.MessagePack.SourceGenerators.Generators;

internal static partial class MessagePackHelpers
{
    public static void AddBytesForUInt16(this ushort value, List<string> items)
    {
        Span<byte> temp = stackalloc byte[2];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(temp, value);

        for (var i = 0; i < temp.Length; i++)
        {
            items.Add($"0x{temp[i]:x2}");
        }
    }

    public static void AddBytesForUInt32(this uint value, List<string> items)
    {
        Span<byte> temp = stackalloc byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(temp, value);

        for (var i = 0; i < temp.Length; i++)
        {
            items.Add($"0x{temp[i]:x2}");
        }
    }

    /// <summary>
    /// Picks the smallest array header: fixarray up to 15, Array16 up to 65535, otherwise Array32.
    /// For example, 300 adds Array16, 0x01, 0x2c.
    /// </summary>
    public static void AddArrayHeaderBytes(this int length, List<string> items)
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

    public static void AddStrHeaderBytes(this int length, List<string> items)
    {
        // Unlike FullBytesForString, a zero length here still yields "FixStrFirst | 0".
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

    /// <summary>
    /// Values up to 127 are emitted as a bare positive fixint. For example, 200 becomes UInt8 then
    /// 200, and 70000 becomes UInt32 then 0x00, 0x01, 0x11, 0x70.
    /// </summary>
    public static void AddUInt32Bytes(this uint length, List<string> items)
    {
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

    public static void AddBytes(this IEnumerable<byte> bytes, List<string> items)
    {
        foreach (var b in bytes)
        {
            items.Add($"0x{b:x2}");
        }

    }

    /// <summary>
    /// A single token is returned bare, so a one-byte sequence stays a plain value. Otherwise the
    /// tokens are wrapped as "[ a, b ]", and an empty list gives "[  ]".
    /// </summary>
    public static string BytesExpression(this List<string>? items)
    {
        if (items is { Count: 1 })
        {
            return items[0];
        }

        return "[ " + string.Join(", ", items) + " ]";
    }
}
