/*
 * Builds C# source text for MessagePack byte sequences that are known when code is generated. Each
 * method returns a comma-separated list of byte literals or MessagePackTypes constant expressions
 * for pasting into generated code. BytesOfUInt16 and BytesOfUInt32 render big-endian length
 * fields, and BytesOfFullMapHeader reuses them after the Map16 or Map32 marker. BytesOfFullString
 * writes its own header bytes inline, then appends every UTF-8 byte of the string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galveto.MessagePack.SourceGenerators.Generators;

internal static class MessagePackConstantEncoding
{
    /// <summary>
    /// Example: 0x1234 is written big-endian as 0x12 then 0x34, giving "0x12, 0x34".
    /// </summary>
    public static string BytesOfUInt16(ushort value)
    {
        Span<byte> bs = stackalloc byte[2];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(bs, value);

        var sb = new StringBuilder();
        for (var i = 0; i < bs.Length; i++)
        {
            sb.Append($", 0x{bs[i]:x2}");
        }

        // Each byte was appended with a leading ", ", so dropping the first two characters leaves
        // a list with no leading separator.
        sb.Remove(0, 2);

        return sb.ToString();
    }

    public static string BytesOfUInt32(uint value)
    {
        Span<byte> bs = stackalloc byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bs, value);

        var sb = new StringBuilder();
        for (var i = 0; i < bs.Length; i++)
        {
            sb.Append($", 0x{bs[i]:x2}");
        }

        sb.Remove(0, 2);

        return sb.ToString();
    }

    /// <summary>
    /// fullByteCount is the header's total size including the marker: 1 for up to 15 entries, 3 for
    /// up to 65535, and 5 above that. For example, 20 entries gives "...Map16, 0x00, 0x14" and a
    /// count of 3.
    /// </summary>
    public static string BytesOfFullMapHeader(int length, out int fullByteCount)
    {
        var sb = new StringBuilder();

        if (length <= 15)
        {
            fullByteCount = 1;

            if (length == 0)
            {
                sb.Append("global::Galveto.MessagePack.MessagePackTypes.FixMapFirst");
            }
            else
            {
                sb.Append($"global::Galveto.MessagePack.MessagePackTypes.FixMapFirst | {length}");
            }
        }
        else if (length <= UInt16.MaxValue)
        {
            fullByteCount = 3;
            sb.Append("global::Galveto.MessagePack.MessagePackTypes.Map16, " + BytesOfUInt16((ushort) length));
        }
        else
        {
            fullByteCount = 5;
            sb.Append("global::Galveto.MessagePack.MessagePackTypes.Map32, " + BytesOfUInt32((uint) length));
        }

        return sb.ToString();
    }

    /// <summary>
    /// byteCount is only the UTF-8 payload length and does not count header bytes; the returned
    /// text holds the header, then the payload.
    /// </summary>
    public static string BytesOfFullString(string str, out int byteCount)
    {
        var sb = new StringBuilder();
        var bs = Encoding.UTF8.GetBytes(str);

        byteCount = bs.Length;

        if (byteCount is >= 0 and <= 31)
        {
            if (byteCount == 0)
            {
                sb.Append("global::Galveto.MessagePack.MessagePackTypes.FixStrFirst");
            }
            else
            {
                sb.Append($"global::Galveto.MessagePack.MessagePackTypes.FixStrFirst | {byteCount}");
            }
        }
        else if (byteCount <= 0xff)
        {
            // The Str8 length byte is written in decimal, unlike the hex length bytes of Str16 and
            // Str32.
            sb.Append($"global::Galveto.MessagePack.MessagePackTypes.Str8, {byteCount}");
        }
        else if (byteCount <= 0xffff)
        {
            Span<byte> bs2 = stackalloc byte[2];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(bs2, (ushort) byteCount);

            sb.Append("global::Galveto.MessagePack.MessagePackTypes.Str16");
            for (var i = 0; i < bs2.Length; i++)
            {
                sb.Append($", 0x{bs2[i]:x2}");
            }
        }
        else
        {
            Span<byte> bs4 = stackalloc byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bs4, (uint) byteCount);

            sb.Append("global::Galveto.MessagePack.MessagePackTypes.Str32");
            for (var i = 0; i < bs4.Length; i++)
            {
                sb.Append($", 0x{bs4[i]:x2}");
            }
        }

        // An empty string appends nothing here, so the result is just the FixStrFirst marker.
        foreach (var b in bs)
        {
            sb.Append($", 0x{b:x2}");
        }

        return sb.ToString();
    }
}
