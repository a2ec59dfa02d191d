/*
 * Calls generated serializers through static abstract interface members, so a test names the
 * serializer class and the value type as type arguments. Writes go into an ArrayBufferWriter and
 * come back as a copied array. Reads wrap the bytes in a ReadOnlySequence. Read can split that
 * sequence into two linked segments, which makes a reader cross a segment boundary.
 */
using System.Buffers;

namespace Galveto.MessagePack.SourceGenerators.Tests;

/// <summary>
/// Calls the generated Read and Write through the interfaces the generated type implements.
/// </summary>
internal static class Pack
{
    public static byte[] Write<TSerializer, T>(T value) where TSerializer : IMessagePackWrite<T>
    {
        var buffer = new ArrayBufferWriter<byte>();
        var writer = new MessagePackBinaryWriter(buffer);
        // A static abstract member is called through the type parameter, which resolves to the
        // generated class's implementation.
        TSerializer.Write(value, ref writer);
        return buffer.WrittenSpan.ToArray();
    }

    /// <summary>
    /// With split above 0 the input is two segments, cut before byte split.
    /// </summary>
    public static T Read<TSerializer, T>(byte[] bytes, int split = 0) where TSerializer : IMessagePackRead<T>
    {
        var reader = new MessagePackBinaryReader(Sequence(bytes, split));
        TSerializer.Read(ref reader, out var value);
        return value;
    }

    public static byte[] ObjectWrite<TSerializer>(object? value, Type type) where TSerializer : IMessagePackObjectWrite
    {
        var buffer = new ArrayBufferWriter<byte>();
        var writer = new MessagePackBinaryWriter(buffer);
        TSerializer.ObjectWrite(value, type, ref writer);
        return buffer.WrittenSpan.ToArray();
    }

    public static object? ObjectRead<TSerializer>(byte[] bytes, Type type) where TSerializer : IMessagePackObjectRead
    {
        // ObjectRead always reads from a single segment.
        var reader = new MessagePackBinaryReader(new ReadOnlySequence<byte>(bytes));
        return TSerializer.ObjectRead(ref reader, type);
    }

    public static T RoundTrip<TSerializer, T>(T value) where TSerializer : IMessagePackRead<T>, IMessagePackWrite<T> =>
        Read<TSerializer, T>(Write<TSerializer, T>(value));

    private static ReadOnlySequence<byte> Sequence(byte[] bytes, int split)
    {
        // A split of zero or less gives one segment. A split beyond the array length makes
        // AsMemory throw.
        if (split <= 0)
        {
            return new ReadOnlySequence<byte>(bytes);
        }

        // RunningIndex is each segment's offset in the whole input. For 10 bytes with split 5, the
        // segments cover 0 to 5 and 5 to 10, with running indexes 0 and 5.
        var first = new Segment(bytes.AsMemory(0, split), 0);
        var second = new Segment(bytes.AsMemory(split), split);
        first.SetNext(second);
        // Ending at the second segment's full length makes the sequence cover every byte.
        return new ReadOnlySequence<byte>(first, 0, second, second.Memory.Length);
    }

    /// <summary>
    /// Memory, RunningIndex and Next have protected setters in ReadOnlySequenceSegment, so a
    /// subclass is needed to set them.
    /// </summary>
    private sealed class Segment : ReadOnlySequenceSegment<byte>
    {
        public Segment(ReadOnlyMemory<byte> memory, long runningIndex)
        {
            Memory = memory;
            RunningIndex = runningIndex;
        }

        public void SetNext(Segment next) => Next = next;
    }
}
