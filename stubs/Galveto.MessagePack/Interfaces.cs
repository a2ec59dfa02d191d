// Replacement of the runtime library Galveto.MessagePack: the attribute that starts the generator
// and the interfaces that the generated type implements.
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Galveto.MessagePack;

[Flags]
public enum MessagePackUnitType
{
    Read = 1,
    Write = 2,
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
public sealed class MessagePackGeneratedAttribute<T>(MessagePackUnitType unitType) : Attribute;

public interface IMessagePackRead<T>
{
    static abstract void Read(ref MessagePackBinaryReader reader, out T value);
}

public interface IMessagePackWrite<T>
{
    static abstract void Write(T value, ref MessagePackBinaryWriter writer);
}

public interface IMessagePackObjectRead
{
    static abstract object? ObjectRead(ref MessagePackBinaryReader reader, Type type);
}

public interface IMessagePackObjectWrite
{
    static abstract void ObjectWrite(object? value, Type type, ref MessagePackBinaryWriter writer);
}

/// <summary>
/// Room for up to 15 items on the stack, for reading small collections.
/// </summary>
[InlineArray(15)]
public struct InlineArray15<T>
{
    private T element0;

    [UnscopedRef]
    public Span<T> AsSpan(int length) => MemoryMarshal.CreateSpan(ref element0, 15).Slice(0, length);
}
