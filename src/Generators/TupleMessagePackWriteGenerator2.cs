/*
 * Produces comma-separated C# byte-literal text for MessagePack map and string headers whose
 * contents are fixed when code is generated. BytesOfFullMapHeader chooses fixmap, Map16 or Map32
 * by entry count and hands the length to BytesOfUInt16 or BytesOfUInt32 for big-endian rendering.
 * BytesOfFullString encodes its own header and then appends the UTF-8 payload. Each method builds
 * a fresh StringBuilder and keeps no state between calls.
 */
using System;
using System.Text;

namespace Galveto.MessagePack.SourceGenerators.Generators;

internal static class TupleMessagePackWriteGenerator2
{
    public static string BytesOfUInt16(ushort value)
    {
        Span<byte> bs = stackalloc byte[2];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(bs, value);

        var sb = new StringBuilder();
        for (var i = 0; i < bs.Length; i++)
        {
            sb.Append($", 0x{bs[i]:x2}");
        }

        sb.Remove(0, 2);

        return sb.ToString();
    }

    /// <summary>
    /// Example: 70000 renders as "0x00, 0x01, 0x11, 0x70"; the Remove call strips the separator
    /// added before the first byte.
    /// </summary>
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
    /// Zero entries yields the bare FixMapFirst marker, and counts from 1 to 15 are OR-ed into it;
    /// both cases count as one byte in fullByteCount.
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
            // The count of 3 covers the marker plus the two length bytes appended after it.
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
    /// For "hi" the result is "...FixStrFirst | 2, 0x68, 0x69" with a byteCount of 2, because the
    /// header is not counted.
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
            // Above 65535 bytes, the length takes four big-endian bytes after the Str32 marker.
            Span<byte> bs4 = stackalloc byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bs4, (uint) byteCount);

            sb.Append("global::Galveto.MessagePack.MessagePackTypes.Str32");
            for (var i = 0; i < bs4.Length; i++)
            {
                sb.Append($", 0x{bs4[i]:x2}");
            }
        }

        foreach (var b in bs)
        {
            sb.Append($", 0x{b:x2}");
        }

        return sb.ToString();
    }
}
