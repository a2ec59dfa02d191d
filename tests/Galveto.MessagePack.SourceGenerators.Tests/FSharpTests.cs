/*
 * Checks that the serializers requested on FSharp round-trip the F# lists, maps, sets, options,
 * value options and results held in Wrappers, plus a record and single-case and multi-case unions.
 * It also checks that a union is written as an array holding its case name and then its fields, so
 * an unknown case name fails on reading.
 */
using System.Text;
using FSharpTypes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

namespace Galveto.MessagePack.SourceGenerators.Tests;

[MessagePackGenerated<Wrappers>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Employee>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Email>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Shape>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Switch>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
public partial class FSharp;

public class FSharpTests
{
    [Fact]
    public void FSharpCollectionsAndWrappersRoundTrip()
    {
        var value = new Wrappers(
            ListModule.OfSeq([1, 2, 3]),
            MapModule.OfSeq([Tuple.Create("a", 1), Tuple.Create("b", 2)]),
            SetModule.OfSeq(["x", "y"]),
            FSharpOption<int>.Some(4),
            FSharpOption<string>.None,
            FSharpValueOption<int>.NewValueSome(5),
            FSharpValueOption<int>.ValueNone,
            FSharpResult<int, string>.NewOk(6),
            FSharpResult<int, string>.NewError("bad"),
            null!);
        Assert.Equal(value, Pack.RoundTrip<FSharp, Wrappers>(value));
        // The null arguments are None, since F# represents an option's None as null, and the
        // default of a value option is ValueNone.
        var empty = new Wrappers(FSharpList<int>.Empty, MapModule.Empty<string, int>(), SetModule.Empty<string>(), null!, null!, default, default, value.Ok, value.Ok, null!);
        Assert.Equal(empty, Pack.RoundTrip<FSharp, Wrappers>(empty));
        // Twenty list items are more than the fifteen a fixarray header can count.
        var longer = new Wrappers(ListModule.OfSeq(Enumerable.Range(0, 20)), empty.Map, empty.Set, value.Some, value.None, default, default, value.Ok, value.Error, null!);
        Assert.Equal(longer, Pack.RoundTrip<FSharp, Wrappers>(longer));
    }

    [Fact]
    public void FSharpRecordsAndUnionsRoundTrip()
    {
        var person = new Employee("Ada", 36, FSharpOption<string>.Some("A"));
        Assert.Equal(person, Pack.RoundTrip<FSharp, Employee>(person));
        Assert.Equal(Email.NewEmail("a@b.c"), Pack.RoundTrip<FSharp, Email>(Email.NewEmail("a@b.c")));
        foreach (var shape in new[] { Shape.NewCircle(1.5), Shape.NewRectangle(2, 3), Shape.Empty })
            Assert.Equal(shape, Pack.RoundTrip<FSharp, Shape>(shape));
        foreach (var @switch in new[] { Switch.Off, Switch.NewOn(7) })
            Assert.Equal(@switch, Pack.RoundTrip<FSharp, Switch>(@switch));
    }

    [Fact]
    public void UnionsAreWrittenWithTheirCaseNames()
    {
        // 0x92 is a two-item array, 0xa6 is a fixstr of six bytes for Circle and 0xcb is a float64
        // marker; reversing BitConverter's bytes gives big-endian order on a little-endian
        // machine.
        byte[] circle = [0x92, 0xa6, .. Encoding.UTF8.GetBytes("Circle"), 0xcb, .. BitConverter.GetBytes(1.5).Reverse()];
        Assert.Equal(circle, Pack.Write<FSharp, Shape>(Shape.NewCircle(1.5)));
        // Empty has no fields, so it is written as a one-item array holding the fixstr header 0xa5
        // and the five bytes of its name.
        Assert.Equal([0x91, 0xa5, .. Encoding.UTF8.GetBytes("Empty")], Pack.Write<FSharp, Shape>(Shape.Empty));
        Assert.ThrowsAny<Exception>(() => Pack.Read<FSharp, Shape>([0x91, 0xa5, .. Encoding.UTF8.GetBytes("Blank")]));
        Assert.ThrowsAny<Exception>(() => Pack.Read<FSharp, Email>([0x92, 0xa5, .. Encoding.UTF8.GetBytes("Other"), 0xa0]));
    }
}
