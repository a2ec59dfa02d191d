/*
 * Turns a string into generated C# text that lists its MessagePack str header and UTF-8 bytes,
 * with the header form chosen by the encoded length.
 */
using System;
using System.Linq;
using System.Text;

namespace Galveto.MessagePack.SourceGenerators.Generators;

internal static partial class MessagePackHelpers
{
    /// <summary>
    /// Output matches MessagePackConstantEncoding.BytesOfFullString, and byteCount reports payload
    /// bytes only. Example: a 40-byte string gives "...Str8, 40" followed by its 40 hex byte
    /// literals.
    /// </summary>
    public static string FullBytesForString(string str, out int byteCount)
    {
        var sb = new StringBuilder();
        var bs = Encoding.UTF8.GetBytes(str);

        byteCount = bs.Length;

        // Length is measured in UTF-8 bytes, not characters, so multibyte text can push a short
        // string past the 31-byte fixstr limit.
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
