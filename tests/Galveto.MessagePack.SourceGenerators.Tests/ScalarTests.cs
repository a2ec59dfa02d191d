/*
 * Tests the generated serializers for bool, char and the built-in numeric types. Values are chosen
 * at the edges between MessagePack integer forms. Writes must pick the exact byte forms shown.
 * Reads accept a wider encoding into a narrower type when the value fits. Out-of-range values, nil
 * and wrong markers are rejected.
 */
using Xunit;

namespace Galveto.MessagePack.SourceGenerators.Tests;

[MessagePackGenerated<bool>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<byte>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<sbyte>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<short>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<ushort>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<int>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<uint>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<long>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<ulong>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<float>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<double>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<char>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
public partial class Scalars;

public class ScalarTests
{
    [Fact]
    public void ScalarsRoundTripAtTheirLimits()
    {
        Assert.True(Pack.RoundTrip<Scalars, bool>(true));
        Assert.False(Pack.RoundTrip<Scalars, bool>(false));
        foreach (var value in new byte[] { 0, 127, 128, byte.MaxValue })
            Assert.Equal(value, Pack.RoundTrip<Scalars, byte>(value));
        // -32 is the lowest negative fixint, and -33 is the first value that needs int8.
        foreach (var value in new sbyte[] { sbyte.MinValue, -33, -32, -1, 0, sbyte.MaxValue })
            Assert.Equal(value, Pack.RoundTrip<Scalars, sbyte>(value));
        // -128 is the last value that fits int8 and -129 needs int16. 200 fits in one unsigned
        // byte, while 300 does not.
        foreach (var value in new short[] { short.MinValue, -129, -128, 200, 300, short.MaxValue })
            Assert.Equal(value, Pack.RoundTrip<Scalars, short>(value));
        foreach (var value in new ushort[] { 0, 255, 256, ushort.MaxValue })
            Assert.Equal(value, Pack.RoundTrip<Scalars, ushort>(value));
        foreach (var value in new[] { int.MinValue, -32769, -32768, -1, 0, 127, 128, 65535, 65536, int.MaxValue })
            Assert.Equal(value, Pack.RoundTrip<Scalars, int>(value));
        foreach (var value in new[] { 0u, 65536u, uint.MaxValue })
            Assert.Equal(value, Pack.RoundTrip<Scalars, uint>(value));
        // Each inner value lies just beyond a 32-bit range, so it needs a 64-bit form.
        foreach (var value in new[] { long.MinValue, int.MinValue - 1L, uint.MaxValue + 1L, long.MaxValue })
            Assert.Equal(value, Pack.RoundTrip<Scalars, long>(value));
        foreach (var value in new[] { 0ul, uint.MaxValue + 1ul, ulong.MaxValue })
            Assert.Equal(value, Pack.RoundTrip<Scalars, ulong>(value));
        Assert.Equal(-1.5f, Pack.RoundTrip<Scalars, float>(-1.5f));
        Assert.Equal(Math.PI, Pack.RoundTrip<Scalars, double>(Math.PI));
        // Chars are read from integer forms, as the 'A' case below shows. '€' is 0x20AC, which
        // needs two bytes.
        foreach (var value in new[] { 'A', 'é', '€' })
            Assert.Equal(value, Pack.RoundTrip<Scalars, char>(value));
    }

    [Fact]
    public void WritesTheShortestEncoding()
    {
        Assert.Equal([0x05], Pack.Write<Scalars, int>(5));
        Assert.Equal([0xff], Pack.Write<Scalars, int>(-1));
        // -128 is below the negative fixint range, so it takes the int8 marker 0xd0 with two's
        // complement 0x80.
        Assert.Equal([0xd0, 0x80], Pack.Write<Scalars, int>(-128));
        Assert.Equal([0xcc, 0xc8], Pack.Write<Scalars, int>(200));
        // 300 is 0x012c, written big-endian after the int16 marker 0xd1. -32769 needs int32
        // (0xd2), and is 0xffff7fff in two's complement.
        Assert.Equal([0xd1, 0x01, 0x2c], Pack.Write<Scalars, int>(300));
        Assert.Equal([0xd2, 0xff, 0xff, 0x7f, 0xff], Pack.Write<Scalars, int>(-32769));
        Assert.Equal([0xcf, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff], Pack.Write<Scalars, ulong>(ulong.MaxValue));
        Assert.Equal([0xc3], Pack.Write<Scalars, bool>(true));
        // 1.5 as an IEEE single is 0x3fc00000, written big-endian after the float32 marker 0xca.
        Assert.Equal([0xca, 0x3f, 0xc0, 0x00, 0x00], Pack.Write<Scalars, float>(1.5f));
    }

    [Fact]
    public void ReadsWiderEncodingsIntoNarrowTypes()
    {
        // A uint16 holding 5 fits in a byte.
        Assert.Equal(5, Pack.Read<Scalars, byte>([0xcd, 0x00, 0x05]));
        // An int64 holding -2 fits in an sbyte.
        Assert.Equal(-2, Pack.Read<Scalars, sbyte>([0xd3, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xfe]));
        Assert.Equal(7u, Pack.Read<Scalars, uint>([0xd2, 0x00, 0x00, 0x00, 0x07]));
        Assert.Equal('A', Pack.Read<Scalars, char>([0xcc, 0x41]));
    }

    [Fact]
    public void RejectsValuesOutOfRangeAndWrongMarkers()
    {
        // 0x0100 is 256, one past byte's maximum. The second case is 0xff, a negative fixint -1,
        // read into a uint.
        Assert.ThrowsAny<OverflowException>(() => Pack.Read<Scalars, byte>([0xcd, 0x01, 0x00]));
        Assert.ThrowsAny<OverflowException>(() => Pack.Read<Scalars, uint>([0xff]));
        // nil is not an integer.
        Assert.ThrowsAny<Exception>(() => Pack.Read<Scalars, int>([0xc0]));
        // 0x01 is a fixint, not a bool marker.
        Assert.ThrowsAny<Exception>(() => Pack.Read<Scalars, bool>([0x01]));
        // A float64 is refused for a float even when its value is zero.
        Assert.ThrowsAny<Exception>(() => Pack.Read<Scalars, float>([0xcb, 0, 0, 0, 0, 0, 0, 0, 0]));
    }
}
