/*
 * Renders a string as generated C# text that holds its MessagePack str header and UTF-8 bytes,
 * choosing fixstr, Str8, Str16 or Str32 by encoded length.
 */
using System;
using System.Text;

namespace Galveto.MessagePack.SourceGenerators.Generators;

internal static class TypeInfoMessagePackWriteGenerator2
{
    /// <summary>
    /// Gives the same output as MessagePackHelpers.FullBytesForString for the same
    /// input.
    /// </summary>
    public static string FullBytesForString(string str, out int byteCount)
    {
        var sb = new StringBuilder();
        var bs = Encoding.UTF8.GetBytes(str);

        byteCount = bs.Length;

        // The bounds follow the header widths: up to 31 bytes fits in the fixstr marker, up to 255
        // needs one extra byte, and up to 65535 needs two.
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
            Span<byte> header16 = stackalloc byte[2];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(header16, (ushort) byteCount);

            sb.Append("global::Galveto.MessagePack.MessagePackTypes.Str16");
            // Iterating the stack-allocated span emits its big-endian bytes high byte first, each
            // as ", 0xNN" after the marker.
            foreach (var h in header16)
            {
                sb.Append($", 0x{h:x2}");
            }
        }
        else
        {
            Span<byte> header32 = stackalloc byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(header32, (uint) byteCount);

            sb.Append("global::Galveto.MessagePack.MessagePackTypes.Str32");
            foreach (var h in header32)
            {
                sb.Append($", 0x{h:x2}");
            }
        }

        // Payload bytes follow the header, each written as a hex literal with a leading separator.
        foreach (var b in bs)
        {
            sb.Append($", 0x{b:x2}");
        }

        return sb.ToString();
    }
}
