// Replacement of the runtime library Galveto.MessagePack: the helpers that generated code calls
// once the first byte of an element is not the shortest encoding it expected.
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Galveto.MessagePack;

/// <summary>
/// Reads the wider encodings of a value whose marker byte, type, was already read.
/// </summary>
public static class MessagePackHelpersRead
{
    public static byte LargerByte(ref MessagePackBinaryReader reader, byte type) => byte.CreateChecked(LargerInteger(ref reader, type));

    public static sbyte LargerSbyte(ref MessagePackBinaryReader reader, byte type) => sbyte.CreateChecked(LargerInteger(ref reader, type));

    public static short LargerShort(ref MessagePackBinaryReader reader, byte type) => short.CreateChecked(LargerInteger(ref reader, type));

    public static ushort LargerUshort(ref MessagePackBinaryReader reader, byte type) => ushort.CreateChecked(LargerInteger(ref reader, type));

    public static char LargerChar(ref MessagePackBinaryReader reader, byte type) => (char)LargerUshort(ref reader, type);

    public static int LargerInt(ref MessagePackBinaryReader reader, byte type) => int.CreateChecked(LargerInteger(ref reader, type));

    public static uint LargerUint(ref MessagePackBinaryReader reader, byte type) => uint.CreateChecked(LargerInteger(ref reader, type));

    public static long LargerLong(ref MessagePackBinaryReader reader, byte type) => long.CreateChecked(LargerInteger(ref reader, type));

    public static ulong LargerUlong(ref MessagePackBinaryReader reader, byte type) => ulong.CreateChecked(LargerInteger(ref reader, type));

    public static int LargerArrayLength(ref MessagePackBinaryReader reader, byte type) => type switch
    {
        MessagePackTypes.Array16 => reader.ReadUshort(),
        MessagePackTypes.Array32 => checked((int)reader.ReadUint()),
        _ => throw MessagePackHelpersThrow.Unexpected(type, "array"),
    };

    public static int LargerMapLength(ref MessagePackBinaryReader reader, byte type) => type switch
    {
        MessagePackTypes.Map16 => reader.ReadUshort(),
        MessagePackTypes.Map32 => checked((int)reader.ReadUint()),
        _ => throw MessagePackHelpersThrow.Unexpected(type, "map"),
    };

    public static int LargerStrLength(ref MessagePackBinaryReader reader, byte type) => type switch
    {
        MessagePackTypes.Str8 => reader.ReadByte(),
        MessagePackTypes.Str16 => reader.ReadUshort(),
        MessagePackTypes.Str32 => checked((int)reader.ReadUint()),
        _ => throw MessagePackHelpersThrow.Unexpected(type, "str"),
    };

    /// <summary>
    /// Decodes a string whose bytes are split over segments.
    /// </summary>
    public static string MultiSegmentString(ref MessagePackBinaryReader reader, int byteCount)
    {
        var bytes = new byte[byteCount];
        reader.CopyTo(bytes);
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Any integer encoding, fixints included, as a value wide enough for all of them.
    /// </summary>
    private static Int128 LargerInteger(ref MessagePackBinaryReader reader, byte type) => type switch
    {
        < 0x80 => type,
        >= MessagePackTypes.NegativeFixIntFirst => unchecked((sbyte)type),
        MessagePackTypes.UInt8 => reader.ReadByte(),
        MessagePackTypes.UInt16 => reader.ReadUshort(),
        MessagePackTypes.UInt32 => reader.ReadUint(),
        MessagePackTypes.UInt64 => reader.ReadUlong(),
        MessagePackTypes.Int8 => unchecked((sbyte)reader.ReadByte()),
        MessagePackTypes.Int16 => unchecked((short)reader.ReadUshort()),
        MessagePackTypes.Int32 => unchecked((int)reader.ReadUint()),
        MessagePackTypes.Int64 => reader.ReadLong(),
        _ => throw MessagePackHelpersThrow.Unexpected(type, "integer"),
    };
}

/// <summary>
/// Called when the shortest header of the expected length did not match: accepts a longer header
/// of that same length, and throws on anything else. A short (fix) header can then only carry
/// another length, so the Larger readers, which reject it, serve here.
/// </summary>
public static class MessagePackHelpersEnsure
{
    public static void ArrayLengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        Ensure(MessagePackHelpersRead.LargerArrayLength(ref reader, reader.ReadByte()), length, "array");

    public static void Array16LengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        ArrayLengthNonCanonical(ref reader, length);

    public static void Array32LengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        ArrayLengthNonCanonical(ref reader, length);

    public static void MapLengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        Ensure(MessagePackHelpersRead.LargerMapLength(ref reader, reader.ReadByte()), length, "map");

    public static void Map16LengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        MapLengthNonCanonical(ref reader, length);

    public static void StrLengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        Ensure(MessagePackHelpersRead.LargerStrLength(ref reader, reader.ReadByte()), length, "str");

    public static void Str8LengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        StrLengthNonCanonical(ref reader, length);

    public static void Str16LengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        StrLengthNonCanonical(ref reader, length);

    public static void Str32LengthNonCanonical(ref MessagePackBinaryReader reader, int length) =>
        StrLengthNonCanonical(ref reader, length);

    public static void Bin8LengthNonCanonical(ref MessagePackBinaryReader reader, int length)
    {
        var type = reader.ReadByte();
        long actual = type switch
        {
            MessagePackTypes.Bin8 => reader.ReadByte(),
            MessagePackTypes.Bin16 => reader.ReadUshort(),
            MessagePackTypes.Bin32 => reader.ReadUint(),
            _ => throw MessagePackHelpersThrow.Unexpected(type, "bin"),
        };
        Ensure(actual, length, "bin");
    }

    private static void Ensure(long actual, int expected, string kind)
    {
        if (actual != expected)
        {
            throw new InvalidDataException($"Expected a {kind} of length {expected}, found {actual}.");
        }
    }
}

/// <summary>
/// Throws for an element of the wrong kind; the bool return lets a call stand where a value is
/// expected.
/// </summary>
public static class MessagePackHelpersThrow
{
    [DoesNotReturn]
    public static bool ElementNotBoolean() => throw new InvalidDataException("The element is not a boolean.");

    [DoesNotReturn]
    public static bool ElementNotFloat32() => throw new InvalidDataException("The element is not a float 32.");

    [DoesNotReturn]
    public static bool ElementNotFloat64() => throw new InvalidDataException("The element is not a float 64.");

    [DoesNotReturn]
    public static bool ElementNotMapOfLength(int length) => throw new InvalidDataException($"The element is not a map of length {length}.");

    [DoesNotReturn]
    public static bool ElementNotArrayOfLength(int length) => throw new InvalidDataException($"The element is not an array of length {length}.");

    internal static InvalidDataException Unexpected(byte type, string kind) => new($"Unexpected marker 0x{type:x2} for {kind}.");
}
