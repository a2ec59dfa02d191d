/*
 * Builds an order with two lines, writes it through the Serializers class into a growable buffer,
 * prints the bytes as hex, then reads them back from one memory segment and prints each field,
 * with Placed in the round-trip O format.
 */
using System.Buffers;
using Galveto.MessagePack;

var order = new Order(42, "Tea", [new Line("Green", 2), new Line("Black", 1)], DateTime.UtcNow);

var buffer = new ArrayBufferWriter<byte>();
var writer = new MessagePackBinaryWriter(buffer);
Serializers.Write(order, ref writer);

Console.WriteLine(Convert.ToHexString(buffer.WrittenSpan));

var reader = new MessagePackBinaryReader(new ReadOnlySequence<byte>(buffer.WrittenMemory));
Serializers.Read(ref reader, out Order read);

Console.WriteLine($"{read.Id} {read.Customer} {read.Placed:O}");
foreach (var line in read.Lines)
{
    Console.WriteLine($"  {line.Item} x {line.Quantity}");
}

public record Order(int Id, string Customer, List<Line> Lines, DateTime Placed);

public record Line(string Item, int Quantity);

[MessagePackGenerated<Order>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
public partial class Serializers;
