/*
 * Tests strings, Guid, Uri and the date and time types requested on TextAndTime. Strings take a
 * fixstr, str8 or str16 header chosen by their UTF-8 byte length, and they can be read when split
 * across two segments. DateTime uses the MessagePack timestamp extension, type -1, in its 32-, 64-
 * and 96-bit forms, depending on whether the value has a fraction of a second and whether its
 * seconds fit.
 */
using System.Text;
using Xunit;

namespace Galveto.MessagePack.SourceGenerators.Tests;

[MessagePackGenerated<string>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Guid>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<Uri>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<DateTime>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<DateOnly>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<TimeOnly>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<TimeSpan>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
[MessagePackGenerated<DateTimeOffset>(MessagePackUnitType.Read | MessagePackUnitType.Write)]
public partial class TextAndTime;

public class TextAndTimeTests
{
    [Fact]
    public void StringsRoundTripWithTheirHeaders()
    {
        Assert.Equal([0xa0], Pack.Write<TextAndTime, string>(""));
        Assert.Equal([0xa2, (byte)'h', (byte)'i'], Pack.Write<TextAndTime, string>("hi"));
        var longer = new string('x', 40);
        // 40 bytes exceeds fixstr's limit of 31, so the header is str8 (0xd9) with a one-byte
        // length.
        Assert.Equal([0xd9, 40], Pack.Write<TextAndTime, string>(longer)[..2]);
        var wide = new string('é', 200);
        // 'é' is two UTF-8 bytes, so 200 of them make 400 bytes, which is 0x0190 after the str16
        // marker 0xda.
        Assert.Equal([0xda, 0x01, 0x90], Pack.Write<TextAndTime, string>(wide)[..3]);
        // The last value mixes two-byte and three-byte characters with a surrogate pair.
        foreach (var value in new[] { "", "hi", longer, wide, "żółw 🐢" })
            Assert.Equal(value, Pack.RoundTrip<TextAndTime, string>(value));
    }

    [Fact]
    public void StringSplitAcrossSegmentsIsRead()
    {
        var bytes = Pack.Write<TextAndTime, string>("split across segments");
        // Splitting before byte 5 cuts inside the string's bytes, so the reader must join two
        // segments.
        Assert.Equal("split across segments", Pack.Read<TextAndTime, string>(bytes, split: 5));
    }

    [Fact]
    public void StringWithAWrongMarkerThrows()
    {
        Assert.ThrowsAny<Exception>(() => Pack.Read<TextAndTime, string>([0x05]));
    }

    [Fact]
    public void IdentityAndTimeRoundTrip()
    {
        var guid = Guid.NewGuid();
        Assert.Equal(guid, Pack.RoundTrip<TextAndTime, Guid>(guid));
        // The input is cut before byte 8 into two segments.
        Assert.Equal(guid, Pack.Read<TextAndTime, Guid>(Pack.Write<TextAndTime, Guid>(guid), split: 8));
        Assert.Equal(new Uri("https://example.org/a?b=c"), Pack.RoundTrip<TextAndTime, Uri>(new Uri("https://example.org/a?b=c")));
        Assert.Equal(new Uri("relative/path", UriKind.Relative), Pack.RoundTrip<TextAndTime, Uri>(new Uri("relative/path", UriKind.Relative)));
        Assert.Equal(new DateOnly(2024, 2, 29), Pack.RoundTrip<TextAndTime, DateOnly>(new DateOnly(2024, 2, 29)));
        Assert.Equal(new TimeOnly(23, 59, 58, 123), Pack.RoundTrip<TextAndTime, TimeOnly>(new TimeOnly(23, 59, 58, 123)));
        Assert.Equal(TimeSpan.FromDays(-3.25), Pack.RoundTrip<TextAndTime, TimeSpan>(TimeSpan.FromDays(-3.25)));
        var offset = new DateTimeOffset(2020, 5, 6, 7, 8, 9, TimeSpan.FromHours(-5));
        Assert.Equal(offset, Pack.RoundTrip<TextAndTime, DateTimeOffset>(offset));
        // DateTimeOffset equality compares only the instant, so the offset is checked separately.
        Assert.Equal(offset.Offset, Pack.RoundTrip<TextAndTime, DateTimeOffset>(offset).Offset);
    }

    [Fact]
    public void DateTimeUsesEachTimestampForm()
    {
        var seconds = new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc);
        // 0xd6 is fixext4 with type 0xff (-1), holding 32-bit seconds equal to 1.
        Assert.Equal([0xd6, 0xff, 0, 0, 0, 1], Pack.Write<TextAndTime, DateTime>(seconds));
        var fraction = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(1234567);
        // A nonzero fraction of a second needs the 64-bit form in fixext8 (0xd7).
        Assert.Equal([0xd7, 0xff], Pack.Write<TextAndTime, DateTime>(fraction)[..2]);
        var before = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(5);
        // Before 1970 the seconds are negative, so the 12-byte ext8 form is used: 0xc7, length 12,
        // type 0xff.
        Assert.Equal([0xc7, 12, 0xff], Pack.Write<TextAndTime, DateTime>(before)[..3]);
        foreach (var value in new[] { seconds, fraction, before, DateTime.MinValue, DateTime.MaxValue })
            Assert.Equal(value.Ticks, Pack.RoundTrip<TextAndTime, DateTime>(DateTime.SpecifyKind(value, DateTimeKind.Utc)).Ticks);
        // The type byte is 0x01 rather than 0xff, so this is not a timestamp.
        Assert.ThrowsAny<Exception>(() => Pack.Read<TextAndTime, DateTime>([0xd6, 0x01, 0, 0, 0, 1]));
    }
}
