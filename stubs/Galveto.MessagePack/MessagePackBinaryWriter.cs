// Replacement of the runtime library Galveto.MessagePack: writes MessagePack markers and big-endian
// numbers into an IBufferWriter<byte>.
using System;
using System.Buffers;
using System.Buffers.Binary;

namespace Galveto.MessagePack;

public ref struct MessagePackBinaryWriter
{
    private readonly IBufferWriter<byte> output;

    public MessagePackBinaryWriter(IBufferWriter<byte> output)
    {
        this.output = output;
    }

    public Span<byte> GetSpan(int sizeHint) => output.GetSpan(sizeHint);

    public void Advance(int count) => output.Advance(count);

    public void Write(byte value)
    {
        output.GetSpan(1)[0] = value;
        output.Advance(1);
    }

    public void Write(scoped ReadOnlySpan<byte> value) => output.Write(value);

    public void Write(uint value)
    {
        BinaryPrimitives.WriteUInt32BigEndian(output.GetSpan(4), value);
        output.Advance(4);
    }

    public void Write(ulong value)
    {
        BinaryPrimitives.WriteUInt64BigEndian(output.GetSpan(8), value);
        output.Advance(8);
    }

    public void Write(long value) => Write(unchecked((ulong)value));

    private void Write(ushort value)
    {
        BinaryPrimitives.WriteUInt16BigEndian(output.GetSpan(2), value);
        output.Advance(2);
    }

    public void WriteNil() => Write(MessagePackTypes.Nil);

    public void WriteBoolean(bool value) => Write(value ? MessagePackTypes.True : MessagePackTypes.False);

    public void WriteInt8(sbyte value) => Write([MessagePackTypes.Int8, unchecked((byte)value)]);

    public void WriteInt16(short value)
    {
        Write(MessagePackTypes.Int16);
        Write(unchecked((ushort)value));
    }

    public void WriteInt32(int value)
    {
        Write(MessagePackTypes.Int32);
        Write(unchecked((uint)value));
    }

    public void WriteInt64(long value)
    {
        Write(MessagePackTypes.Int64);
        Write(value);
    }

    public void WriteUInt8(byte value) => Write([MessagePackTypes.UInt8, value]);

    public void WriteUInt16(ushort value)
    {
        Write(MessagePackTypes.UInt16);
        Write(value);
    }

    public void WriteUInt32(uint value)
    {
        Write(MessagePackTypes.UInt32);
        Write(value);
    }

    public void WriteUInt64(ulong value)
    {
        Write(MessagePackTypes.UInt64);
        Write(value);
    }

    public void WriteFloat32(float value)
    {
        Write(MessagePackTypes.Float32);
        Write(BitConverter.SingleToUInt32Bits(value));
    }

    public void WriteFloat64(double value)
    {
        Write(MessagePackTypes.Float64);
        Write(BitConverter.DoubleToUInt64Bits(value));
    }

    public void WriteFixStr(byte length) => Write((byte)(MessagePackTypes.FixStrFirst | length));

    public void WriteStr8(byte length) => Write([MessagePackTypes.Str8, length]);

    public void WriteStr16(ushort length)
    {
        Write(MessagePackTypes.Str16);
        Write(length);
    }

    public void WriteStr32(uint length)
    {
        Write(MessagePackTypes.Str32);
        Write(length);
    }

    public void WriteBin8(byte length) => Write([MessagePackTypes.Bin8, length]);

    public void WriteFixArray(byte length) => Write((byte)(MessagePackTypes.FixArrayFirst | length));

    public void WriteArray16(ushort length)
    {
        Write(MessagePackTypes.Array16);
        Write(length);
    }

    public void WriteArray32(uint length)
    {
        Write(MessagePackTypes.Array32);
        Write(length);
    }

    public void WriteFixMap(byte length) => Write((byte)(MessagePackTypes.FixMapFirst | length));

    public void WriteMap16(ushort length)
    {
        Write(MessagePackTypes.Map16);
        Write(length);
    }

    public void WriteMap32(uint length)
    {
        Write(MessagePackTypes.Map32);
        Write(length);
    }

    public void WriteFixExt4(sbyte type) => Write([MessagePackTypes.FixExt4, unchecked((byte)type)]);

    public void WriteFixExt8(sbyte type) => Write([MessagePackTypes.FixExt8, unchecked((byte)type)]);

    public void WriteExt8(byte length, sbyte type) => Write([MessagePackTypes.Ext8, length, unchecked((byte)type)]);
}
