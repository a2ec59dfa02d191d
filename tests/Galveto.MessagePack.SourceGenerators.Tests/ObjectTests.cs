/*
 * Covers generated serializers for enums, nullable values, classes with setters, structs with
 * fields, classes built through a primary constructor, records and record structs, all requested
 * on Objects. Objects are written as maps keyed by member name, in declaration order, as the byte
 * checks show. Reading accepts the keys in any order and takes a map16 header as well as a fixmap.
 * It rejects unknown names, repeated names and missing members. Str builds the expected key
 * encodings by hand.
 */
using System.Text;
using Xunit;

namespace Galveto.MessagePack.SourceGenerators.Tests;

/// <summary>
/// Blue is 200, above the positive fixint range, so it forces the uint8 form.
/// </summary>
public enum Color : byte { Red = 1, Green = 2, Blue = 200 }

/// <summary>
/// A negative value and one needing more than 32 bits test the full range of a long-backed enum.
/// </summary>
public enum Delta : long { Back = -5, Far = 1L << 40 }

public class Settable
{
    public int Number { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public Color Color { get; set; }
    public int? Maybe { get; set; }
}

public struct Point
{
    public int X;
    public int Y;
}

public class Built(int id, string label)
{
    public int Id { get; } = id;
    public string Label { get; } = label;
}

public record Person(string First, string Last, int Age, string? Middle);

public record struct Pair(int Left, Point Right);

[MessagePackGenerated<Color>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Delta>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Settable>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Point>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Built>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Person>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Pair>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
public partial class Objects;

public class ObjectTests
{
    /// <summary>
    /// This holds only for strings of up to 31 UTF-8 bytes, since fixstr keeps the length in the
    /// low five bits of 0xa0. For example, "Number" is 6 bytes, giving 0xa6 and then the six bytes.
    /// </summary>
    private static byte[] Str(string value) => [(byte)(0xa0 | Encoding.UTF8.GetByteCount(value)), .. Encoding.UTF8.GetBytes(value)];

    [Fact]
    public void EnumsAndNullablesRoundTrip()
    {
        // 0xcc is the uint8 marker, followed by 200.
        Assert.Equal([0xcc, 200], Pack.Write<Objects, Color>(Color.Blue));
        Assert.Equal(Color.Blue, Pack.RoundTrip<Objects, Color>(Color.Blue));
        Assert.Equal(Delta.Back, Pack.RoundTrip<Objects, Delta>(Delta.Back));
        Assert.Equal(Delta.Far, Pack.RoundTrip<Objects, Delta>(Delta.Far));
        Assert.Equal(7, Pack.RoundTrip<Objects, Settable>(new() { Maybe = 7 }).Maybe);
        Assert.Null(Pack.RoundTrip<Objects, Settable>(new() { Maybe = null }).Maybe);
    }

    [Fact]
    public void ClassWithSettersIsAMapByName()
    {
        var value = new Settable { Number = 3, Name = "n", Note = "note", Color = Color.Green, Maybe = 1 };
        var bytes = Pack.Write<Objects, Settable>(value);
        // 0x85 is a fixmap of five entries, one per property. Only the first two entries are
        // compared: Number as fixint 3, then Name as "n".
        byte[] start = [0x85, .. Str("Number"), 3, .. Str("Name"), .. Str("n")];
        Assert.Equal(start, bytes[..start.Length]);
        var read = Pack.RoundTrip<Objects, Settable>(value);
        Assert.Equivalent(value, read);
    }

    [Fact]
    public void StructsAndConstructorsRoundTrip()
    {
        Assert.Equal(new Point { X = -4, Y = 9 }, Pack.RoundTrip<Objects, Point>(new Point { X = -4, Y = 9 }));
        var built = Pack.RoundTrip<Objects, Built>(new Built(12, "twelve"));
        Assert.Equal((12, "twelve"), (built.Id, built.Label));
    }

    [Fact]
    public void NilIsAcceptedForANullableReferenceMember()
    {
        var bytes = Pack.Write<Objects, Settable>(new Settable { Note = null });
        // 0xc0 is nil, written for the null Note.
        Assert.Contains((byte)0xc0, bytes);
        Assert.Null(Pack.Read<Objects, Settable>(bytes).Note);
    }

    [Fact]
    public void PropertiesInAnotherOrderAreRead()
    {
        // 0x82 is a two-entry fixmap with Y before X, the reverse of the field order.
        byte[] bytes = [0x82, .. Str("Y"), 2, .. Str("X"), 1];
        Assert.Equal(new Point { X = 1, Y = 2 }, Pack.Read<Objects, Point>(bytes));
        // 0xde is map16 with a big-endian count of 0, 2, so the wider header is accepted for the
        // same two entries.
        Assert.Equal(new Point { X = 1, Y = 2 }, Pack.Read<Objects, Point>([0xde, 0, 2, .. Str("X"), 1, .. Str("Y"), 2]));
        // The keys are in neither constructor order nor declaration order, and Middle is nil. The
        // reader must gather all four before calling the constructor.
        byte[] person = [0x84, .. Str("Age"), 30, .. Str("Middle"), 0xc0, .. Str("Last"), .. Str("L"), .. Str("First"), .. Str("F")];
        Assert.Equal(new Person("F", "L", 30, null), Pack.Read<Objects, Person>(person));
    }

    [Fact]
    public void UnknownOrRepeatedNamesAndWrongHeadersThrow()
    {
        // Z names no member of Point.
        Assert.ThrowsAny<Exception>(() => Pack.Read<Objects, Point>([0x82, .. Str("X"), 1, .. Str("Z"), 2]));
        // Y is repeated and X never appears, though the header count of 2 is met.
        Assert.ThrowsAny<Exception>(() => Pack.Read<Objects, Point>([0x82, .. Str("Y"), 1, .. Str("Y"), 2]));
        // The header promises one entry, so Y is missing.
        Assert.ThrowsAny<Exception>(() => Pack.Read<Objects, Point>([0x81, .. Str("X"), 1]));
        // The count of 4 is used up by a repeated Age, leaving Middle absent.
        Assert.ThrowsAny<Exception>(() => Pack.Read<Objects, Person>([0x84, .. Str("Age"), 30, .. Str("Age"), 31, .. Str("Last"), .. Str("L"), .. Str("First"), .. Str("F")]));
    }

    [Fact]
    public void RecordsRoundTrip()
    {
        var person = new Person("Ada", "Lovelace", 36, null);
        Assert.Equal(person, Pack.RoundTrip<Objects, Person>(person));
        // This covers the non-null case for Middle, after the null case above.
        Assert.Equal(person with { Middle = "King" }, Pack.RoundTrip<Objects, Person>(person with { Middle = "King" }));
        var pair = new Pair(5, new Point { X = 1, Y = 2 });
        Assert.Equal(pair, Pack.RoundTrip<Objects, Pair>(pair));
    }
}
