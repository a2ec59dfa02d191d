/*
 * Tests how targets are gathered and completed. Closure names only Tree, split over one Read
 * attribute and one Write attribute, yet serializers also exist for Leaf and Level, reached
 * through Tree's members. Other tests cover dispatch on a runtime Type through ObjectRead and
 * ObjectWrite, including an F# union case whose runtime type is not Shape. They also cover a
 * private generic class nested in a generic class, and a class whose own Write is kept while its
 * declared partial Read is filled in.
 */
using System.Text;
using FSharpTypes;
using Xunit;

namespace Galveto.MessagePack.SourceGenerators.Tests;

public enum Level { Low, High }

public class Leaf
{
    public Level Level { get; set; }
}

public class Tree
{
    public string Name { get; set; } = "";
    public List<Leaf> Leaves { get; set; } = [];
}

[MessagePackGenerated<Tree>(MessagePackUnitType.Read)]
[MessagePackGenerated<Tree>(MessagePackUnitType.Write)]
public partial class Closure;

public class Celsius
{
    public double Degrees { get; set; }
}

[MessagePackGenerated<Celsius>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
public partial class Custom
{
    // The user's own format: a bare float 64 instead of a map.
    public static void Write(Celsius value, ref MessagePackBinaryWriter writer) => writer.WriteFloat64(value.Degrees);

    /// <summary>
    /// A bodiless partial declaration that generated code implements with the default map format.
    /// Write and Read on Custom therefore use different formats.
    /// </summary>
    public static partial void Read(ref MessagePackBinaryReader reader, out Celsius value);
}

public partial class Outer<TOuter>
{
    [MessagePackGenerated<Leaf>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
    private partial class Nested<TInner> where TInner : struct;

    /// <summary>
    /// Nested is private, so it is reached only from inside Outer. int meets the struct constraint
    /// on TInner.
    /// </summary>
    public static object? ReadThroughNested(Leaf leaf) => Pack.ObjectRead<Nested<int>>(Pack.Write<Nested<int>, Leaf>(leaf), typeof(Leaf));
}

public class PipelineTests
{
    /// <summary>
    /// The second leaf keeps the default Level, Low, so both enum values are written.
    /// </summary>
    private static readonly Tree Sample = new() { Name = "oak", Leaves = [new() { Level = Level.High }, new()] };

    [Fact]
    public void OneAttributeReachesEveryTypeAndRepeatedOnesMerge()
    {
        var read = Pack.RoundTrip<Closure, Tree>(Sample);
        Assert.Equal("oak", read.Name);
        Assert.Equal([Level.High, Level.Low], read.Leaves.Select(leaf => leaf.Level));
        Assert.Equal(Level.High, Pack.RoundTrip<Closure, Leaf>(new Leaf { Level = Level.High }).Level);
        Assert.Equal(Level.High, Pack.RoundTrip<Closure, Level>(Level.High));
    }

    [Fact]
    public void ObjectReadAndWriteDispatchOnTheType()
    {
        var bytes = Pack.ObjectWrite<Closure>(Sample, typeof(Tree));
        Assert.Equal(Pack.Write<Closure, Tree>(Sample), bytes);
        Assert.Equal("oak", Assert.IsType<Tree>(Pack.ObjectRead<Closure>(bytes, typeof(Tree))).Name);
        var leaf = Pack.ObjectWrite<Closure>(new Leaf { Level = Level.High }, typeof(Leaf));
        Assert.Equal(Level.High, Assert.IsType<Leaf>(Pack.ObjectRead<Closure>(leaf, typeof(Leaf))).Level);

        var circle = Shape.NewCircle(2.5);
        // The write is given the union case's own runtime type, while the read below is given
        // Shape.
        var written = Pack.ObjectWrite<FSharp>(circle, circle.GetType());
        Assert.NotEqual(typeof(Shape), circle.GetType());
        Assert.Equal(circle, Pack.ObjectRead<FSharp>(written, typeof(Shape)));

        // Guid is not among Closure's types, so both the write and the read throw.
        Assert.ThrowsAny<Exception>(() => Pack.ObjectWrite<Closure>(Guid.Empty, typeof(Guid)));
        Assert.ThrowsAny<Exception>(() => Pack.ObjectRead<Closure>(bytes, typeof(Guid)));
    }

    [Fact]
    public void NestedAndGenericTargetsAreCompleted()
    {
        Assert.Equal(Level.High, Assert.IsType<Leaf>(Outer<string>.ReadThroughNested(new Leaf { Level = Level.High })).Level);
    }

    [Fact]
    public void TheUsersOwnDefinitionsAreKeptOrFilledIn()
    {
        // 0xcb marks float64, followed by the big-endian bytes. Reversing BitConverter's output
        // yields big-endian only on a little-endian host.
        Assert.Equal([0xcb, .. BitConverter.GetBytes(21.5).Reverse()], Pack.Write<Custom, Celsius>(new Celsius { Degrees = 21.5 }));
        // 0xa7 is a fixstr of 7 bytes for "Degrees". The generated Read expects the map form even
        // though the user's Write emits a bare float.
        byte[] map = [0x81, 0xa7, .. Encoding.UTF8.GetBytes("Degrees"), 0xcb, .. BitConverter.GetBytes(-3.0).Reverse()];
        Assert.Equal(-3.0, Pack.Read<Custom, Celsius>(map).Degrees);
    }
}
