/*
 * Checks that the serializers the MessagePackGenerated attributes request on Collections carry
 * mutable, immutable, frozen and interface-typed collections and tuples through a write and a
 * read, and that queues and stacks keep their order. It also checks that the writer uses a
 * fixarray header up to 15 items and array16 from 16, that the reader accepts an array32 header,
 * and that a tuple whose array header claims the wrong length is rejected. Each test goes through
 * Pack's RoundTrip, Write or Read and compares the result with xUnit assertions.
 */
using System.Collections.Frozen;
using System.Collections.Immutable;
using Xunit;

namespace Galveto.MessagePack.SourceGenerators.Tests;

/// <summary>
/// Every collection property starts out empty, so a test can set only the ones it cares about; Pair
/// has no initializer, and its default has a null Key.
/// </summary>
public class Mutable
{
    public int[] Array { get; set; } = [];
    public List<string> List { get; set; } = [];
    public LinkedList<int> LinkedList { get; set; } = new();
    public Queue<int> Queue { get; set; } = new();
    public Stack<int> Stack { get; set; } = new();
    public HashSet<int> HashSet { get; set; } = [];
    public SortedSet<int> SortedSet { get; set; } = [];
    public Dictionary<string, int> Dictionary { get; set; } = [];
    public SortedDictionary<int, string> SortedDictionary { get; set; } = [];
    public SortedList<string, long> SortedList { get; set; } = [];
    public KeyValuePair<string, int> Pair { get; set; }
}

public class Immutable
{
    public ImmutableArray<int> Array { get; set; } = [];
    public ImmutableList<int> List { get; set; } = [];
    public ImmutableQueue<int> Queue { get; set; } = [];
    public ImmutableStack<int> Stack { get; set; } = [];
    public ImmutableHashSet<int> HashSet { get; set; } = [];
    public ImmutableSortedSet<int> SortedSet { get; set; } = [];
    public ImmutableDictionary<string, int> Dictionary { get; set; } = ImmutableDictionary<string, int>.Empty;
    public ImmutableSortedDictionary<string, int> SortedDictionary { get; set; } = ImmutableSortedDictionary<string, int>.Empty;
    public FrozenSet<int> FrozenSet { get; set; } = FrozenSet<int>.Empty;
    public FrozenDictionary<string, int> FrozenDictionary { get; set; } = FrozenDictionary<string, int>.Empty;
}

/// <summary>
/// Each property is typed as an interface, so reading has to build some concrete collection for it.
/// </summary>
public class Interfaces
{
    public IEnumerable<int> Enumerable { get; set; } = [];
    public ICollection<int> Collection { get; set; } = [];
    public IList<int> List { get; set; } = [];
    public IReadOnlyCollection<int> ReadOnlyCollection { get; set; } = [];
    public IReadOnlyList<int> ReadOnlyList { get; set; } = [];
    public ISet<int> Set { get; set; } = new HashSet<int>();
    public IReadOnlySet<int> ReadOnlySet { get; set; } = new HashSet<int>();
    public IDictionary<string, int> Dictionary { get; set; } = new Dictionary<string, int>();
    public IReadOnlyDictionary<string, int> ReadOnlyDictionary { get; set; } = new Dictionary<string, int>();
    public IImmutableList<int> ImmutableList { get; set; } = ImmutableList<int>.Empty;
    public IImmutableQueue<int> ImmutableQueue { get; set; } = ImmutableQueue<int>.Empty;
    public IImmutableStack<int> ImmutableStack { get; set; } = ImmutableStack<int>.Empty;
    public IImmutableSet<int> ImmutableSet { get; set; } = ImmutableHashSet<int>.Empty;
    public IImmutableDictionary<string, int> ImmutableDictionary { get; set; } = ImmutableDictionary<string, int>.Empty;
}

/// <summary>
/// Nine has more than the seven items a ValueTuple holds directly, so its last two sit in a nested
/// rest tuple; Reference and ReferenceFive are System.Tuple classes and may be null.
/// </summary>
public class Tuples
{
    public (int, string) Two { get; set; }
    public (int, string, bool, long, char, byte, short, uint, ulong) Nine { get; set; }
    public Tuple<int, string>? Reference { get; set; }
    public Tuple<int, int, int, int, int>? ReferenceFive { get; set; }
}

[MessagePackGenerated<Mutable>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Immutable>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Interfaces>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Tuples>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<List<int>>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<ImmutableList<int>>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
public partial class Collections;

public class CollectionTests
{
    [Fact]
    public void MutableCollectionsRoundTrip()
    {
        var value = new Mutable
        {
            Array = [1, 2, 3],
            List = ["a", "b"],
            LinkedList = new([4, 5]),
            Queue = new([6, 7, 8]),
            Stack = new([9, 10, 11]),
            HashSet = [12, 13],
            SortedSet = [15, 14],
            Dictionary = new() { ["x"] = 1, ["y"] = 2 },
            SortedDictionary = new() { [2] = "two", [1] = "one" },
            SortedList = new() { ["b"] = 2, ["a"] = long.MaxValue },
            Pair = new("key", 99),
        };
        // Queue and Stack are left out here; their order is checked in
        // QueuesAndStacksKeepTheirOrder.
        var read = Pack.RoundTrip<Collections, Mutable>(value);
        Assert.Equal(value.Array, read.Array);
        Assert.Equal(value.List, read.List);
        Assert.Equal(value.LinkedList, read.LinkedList);
        Assert.Equal(value.HashSet, read.HashSet);
        Assert.Equal(value.SortedSet, read.SortedSet);
        Assert.Equal(value.Dictionary, read.Dictionary);
        Assert.Equal(value.SortedDictionary, read.SortedDictionary);
        // The long.MaxValue entry checks that a full 64-bit value survives the trip.
        Assert.Equal(value.SortedList, read.SortedList);
        Assert.Equal(value.Pair, read.Pair);
    }

    [Fact]
    public void QueuesAndStacksKeepTheirOrder()
    {
        // Pair gets an empty key instead of its default, whose Key is null.
        var mutable = Pack.RoundTrip<Collections, Mutable>(new Mutable { Queue = new([1, 2, 3]), Stack = new([1, 2, 3]), Pair = new("", 0) });
        Assert.Equal([1, 2, 3], mutable.Queue.ToArray());
        // The stack was built by pushing 1, 2, 3, so 3 must come back on top and the rest must
        // enumerate top first as 2, 1; a read that pushed items in their enumerated order would
        // put 1 on top instead.
        Assert.Equal(3, mutable.Stack.Pop());
        Assert.Equal([2, 1], mutable.Stack.ToArray());
        // ImmutableStack.Create also pushes in argument order, so 3 is on top and ToArray lists 3,
        // 2, 1, while the queue keeps 1 at its head.
        var immutable = Pack.RoundTrip<Collections, Immutable>(new Immutable { Queue = [1, 2, 3], Stack = ImmutableStack.Create(1, 2, 3) });
        Assert.Equal(1, immutable.Queue.Peek());
        Assert.Equal([1, 2, 3], immutable.Queue.ToArray());
        Assert.Equal(3, immutable.Stack.Peek());
        Assert.Equal([3, 2, 1], immutable.Stack.ToArray());
    }

    [Fact]
    public void ImmutableAndFrozenCollectionsRoundTrip()
    {
        var value = new Immutable
        {
            Array = [1, 2],
            List = [3, 4],
            HashSet = [5, 6],
            SortedSet = [8, 7],
            Dictionary = ImmutableDictionary.CreateRange([new KeyValuePair<string, int>("a", 1)]),
            SortedDictionary = ImmutableSortedDictionary.CreateRange([new KeyValuePair<string, int>("b", 2), new("a", 1)]),
            FrozenSet = new[] { 9, 10 }.ToFrozenSet(),
            FrozenDictionary = new Dictionary<string, int> { ["f"] = 6 }.ToFrozenDictionary(),
        };
        var read = Pack.RoundTrip<Collections, Immutable>(value);
        Assert.Equal(value.Array.ToArray(), read.Array.ToArray());
        Assert.Equal(value.List, read.List);
        Assert.Equal(value.HashSet, read.HashSet);
        Assert.Equal(value.SortedSet, read.SortedSet);
        Assert.Equal(value.Dictionary, read.Dictionary);
        Assert.Equal(value.SortedDictionary, read.SortedDictionary);
        // A frozen set's enumeration order is not specified, so both sides are sorted before the
        // comparison.
        Assert.Equal(value.FrozenSet.Order(), read.FrozenSet.Order());
        Assert.Equal(value.FrozenDictionary["f"], read.FrozenDictionary["f"]);
    }

    [Fact]
    public void InterfaceTypedCollectionsRoundTrip()
    {
        var value = new Interfaces
        {
            Enumerable = [1, 2],
            Collection = [3],
            List = [4, 5],
            ReadOnlyCollection = [6],
            ReadOnlyList = [7, 8],
            Set = new HashSet<int> { 9 },
            ReadOnlySet = new HashSet<int> { 10 },
            Dictionary = new Dictionary<string, int> { ["a"] = 1 },
            ReadOnlyDictionary = new Dictionary<string, int> { ["b"] = 2 },
            ImmutableList = ImmutableList.Create(11, 12),
            ImmutableQueue = ImmutableQueue.Create(13, 14),
            ImmutableStack = ImmutableStack.Create(15, 16),
            ImmutableSet = ImmutableHashSet.Create(17),
            ImmutableDictionary = ImmutableDictionary<string, int>.Empty.Add("c", 3),
        };
        var read = Pack.RoundTrip<Collections, Interfaces>(value);
        // Equivalent compares the public properties structurally; the two Equal calls below also
        // check the order of the immutable queue and stack.
        Assert.Equivalent(value, read, strict: true);
        Assert.Equal(value.ImmutableQueue, read.ImmutableQueue);
        Assert.Equal(value.ImmutableStack, read.ImmutableStack);
    }

    [Fact]
    public void ArrayHeadersFollowTheLength()
    {
        // An empty list is written as the single byte 0x90, a fixarray header whose low four bits
        // hold the length 0, and it reads back empty as both List and ImmutableList.
        Assert.Equal([0x90], Pack.Write<Collections, List<int>>([]));
        Assert.Empty(Pack.RoundTrip<Collections, List<int>>([]));
        Assert.Empty(Pack.RoundTrip<Collections, ImmutableList<int>>([]));
        var fifteen = Enumerable.Range(0, 15).ToList();
        // Fifteen items still fit the fixarray header: 0x90 | 15 = 0x9f.
        Assert.Equal(0x9f, Pack.Write<Collections, List<int>>(fifteen)[0]);
        Assert.Equal(fifteen, Pack.RoundTrip<Collections, ImmutableList<int>>([.. fifteen]));
        var sixteen = Enumerable.Range(0, 16).ToList();
        // Sixteen items no longer fit in four bits, so the header becomes 0xdc (array16) followed
        // by the big-endian count 0x00 0x10.
        Assert.Equal([0xdc, 0x00, 0x10], Pack.Write<Collections, List<int>>(sixteen)[..3]);
        Assert.Equal(sixteen, Pack.RoundTrip<Collections, List<int>>(sixteen));
        Assert.Equal(sixteen, Pack.RoundTrip<Collections, ImmutableList<int>>([.. sixteen]));
        // Reading accepts an array32 header, 0xdd with the four-byte count 2, ahead of the fixints
        // 1 and 2, even though a written two-item list would start with 0x92.
        Assert.Equal([1, 2], Pack.Read<Collections, List<int>>([0xdd, 0, 0, 0, 2, 1, 2]));
    }

    [Fact]
    public void TuplesRoundTripAsArraysAndCheckTheirLength()
    {
        // Nine mixes signed, unsigned, char, bool and string items, with negatives such as -4L and
        // -6, and the strict Equivalent below checks that each one comes back with its own type.
        var value = new Tuples
        {
            Two = (1, "one"),
            Nine = (1, "two", true, -4L, 'c', 5, -6, 7u, 8ul),
            Reference = Tuple.Create(2, "two"),
            ReferenceFive = Tuple.Create(1, 2, 3, 4, 5),
        };
        var bytes = Pack.Write<Collections, Tuples>(value);
        Assert.Equivalent(value, Pack.Read<Collections, Tuples>(bytes), strict: true);
        // The first 0x92 byte, a fixarray header of length 2, is changed to claim three items;
        // reading must then throw, which shows that tuple reading checks the array length.
        bytes[Array.IndexOf(bytes, (byte)0x92)] = 0x93;
        Assert.ThrowsAny<Exception>(() => Pack.Read<Collections, Tuples>(bytes));
    }
}
