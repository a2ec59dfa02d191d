// Replacement of the runtime library Galveto.MessagePack: reads MessagePack data, big-endian, from
// input that may be split over several segments.
using System;
using System.Buffers;
using System.IO;

namespace Galveto.MessagePack;

public ref struct MessagePackBinaryReader
{
    private SequenceReader<byte> reader;

    public MessagePackBinaryReader(ReadOnlySequence<byte> sequence)
    {
        reader = new SequenceReader<byte>(sequence);
    }

    /// <summary>
    /// Consumes the byte only when it is the next one.
    /// </summary>
    public bool Match(byte value)
    {
        if (reader.TryPeek(out var next) && next == value)
        {
            reader.Advance(1);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Consumes the bytes only when they are the next ones, across segments too.
    /// </summary>
    public bool Match(scoped ReadOnlySpan<byte> value) => reader.IsNext(value, advancePast: true);

    public byte ReadByte() => reader.TryRead(out var value) ? value : throw EndOfData();

    public ushort ReadUshort() => reader.TryReadBigEndian(out short value) ? unchecked((ushort)value) : throw EndOfData();

    public uint ReadUint() => reader.TryReadBigEndian(out int value) ? unchecked((uint)value) : throw EndOfData();

    public ulong ReadUlong() => unchecked((ulong)ReadLong());

    public long ReadLong() => reader.TryReadBigEndian(out long value) ? value : throw EndOfData();

    public float ReadFloat() => BitConverter.UInt32BitsToSingle(ReadUint());

    public double ReadDouble() => BitConverter.UInt64BitsToDouble(ReadUlong());

    /// <summary>
    /// Gives the next count bytes without copying; false, consuming nothing, when they do not lie
    /// in one segment.
    /// </summary>
    public bool TryRead(int count, out ReadOnlySpan<byte> span)
    {
        if (reader.UnreadSpan.Length >= count)
        {
            span = reader.UnreadSpan.Slice(0, count);
            reader.Advance(count);
            return true;
        }

        span = default;
        return false;
    }

    /// <summary>
    /// Copies the next destination.Length bytes, across segments, and consumes them.
    /// </summary>
    public void CopyTo(scoped Span<byte> destination)
    {
        if (!reader.TryCopyTo(destination))
        {
            throw EndOfData();
        }

        reader.Advance(destination.Length);
    }

    private static EndOfStreamException EndOfData() => new("The MessagePack data ended early.");
}
