/*
 * Rule tests that need no world: the valid ranges of ShowSettings, shot timing and burst choice,
 * and the freshness and due windows of requests. They also cover launch tilt offsets, preset
 * plans, and the text codec for remembered carvings.
 */
using EvbeZo;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// Ticks per second, so 10 × S is 10 s.
    /// </summary>
    const long S = 10_000_000;

    [Fact]
    public void ValidAcceptsBoundsAndRefusesJustOutside()
    {
        // Smallest and largest accepted values. Each edit below moves one field just past its
        // bound, or sets NaN or infinity, and each must fail.
        Assert.True(new ShowSettings { Rune = 1, Shots = 1, Interval = .5f, Fuse = 3 }.Valid);
        Assert.True(new ShowSettings { Spread = 2, Preset = 5, Pattern = 4, Rune = 8, Shots = 24, Delay = 30, Interval = 10, Fuse = 15 }.Valid);
        foreach (var edit in new Action<ShowSettings>[] {
            s => s.Spread = -1, s => s.Spread = 3, s => s.Preset = -1, s => s.Preset = 6, s => s.Pattern = -1, s => s.Pattern = 5,
            s => s.Rune = 0, s => s.Rune = 9, s => s.Shots = 0, s => s.Shots = 25, s => s.Delay = -.1f, s => s.Delay = 30.1f,
            s => s.Interval = .49f, s => s.Interval = 10.1f, s => s.Fuse = 2.9f, s => s.Fuse = 15.1f,
            s => s.Delay = float.NaN, s => s.Fuse = float.PositiveInfinity })
        {
            var s = new ShowSettings();
            edit(s);
            Assert.False(s.Valid);
        }
    }

    [Fact]
    public void DueBurstAtAndRhythm()
    {
        // Due is start + (Delay + k × Interval) seconds in ticks: 1.5 + 3 × 0.5 = 3 s, which gives
        // 9 + 3 × S.
        Assert.Equal(9 + 3 * S, new ShowSettings { Delay = 1.5f, Interval = .5f }.Due(9, 3));
        // Rune cycle maps k = 0, 1, 2, 3 to patterns 1, 2, 3, 1, and negative k to 1. Any other
        // pattern returns itself for every k.
        Assert.Equal(new[] { 1, 1, 2, 3, 1 }, new[] { -2, 0, 1, 2, 3 }.Select(new ShowSettings { Pattern = 4 }.BurstAt));
        Assert.Equal(2, new ShowSettings { Pattern = 2 }.BurstAt(5));
        // Rhythms 0 to 2 give 4 shots every 2 s, 8 every 1 s and 12 every 0.5 s; any other rhythm
        // throws.
        foreach (var (rhythm, shots, interval) in new[] { (0, 4, 2f), (1, 8, 1f), (2, 12, .5f) })
        {
            var s = new ShowSettings();
            s.ApplyRhythm(rhythm);
            Assert.Equal((shots, interval), (s.Shots, s.Interval));
        }
        foreach (var bad in new[] { -1, 3 })
            Assert.Throws<ArgumentOutOfRangeException>(() => new ShowSettings().ApplyRhythm(bad));
    }

    [Fact]
    public void FreshDueAndExpiredEdges()
    {
        const long t = 10 * S, late = S / 4;
        // The second time may be at most 1 s after or 3 s before the first, and it must be
        // strictly greater than the third.
        Assert.True(ShowRules.Fresh(t, t, t - 1) && !ShowRules.Fresh(t, t, t));
        Assert.True(ShowRules.Fresh(t, t + S, 0) && !ShowRules.Fresh(t, t + S + 1, 0));
        Assert.True(ShowRules.Fresh(t, t - 3 * S, 0) && !ShowRules.Fresh(t, t - 3 * S - 1, 0));
        // Due(now, shot) holds from the shot time through a quarter second after it; one tick
        // later the shot counts as expired.
        Assert.False(ShowRules.Due(t - 1, t));
        Assert.True(ShowRules.Due(t + late, t) && !ShowRules.Expired(t + late, t));
        Assert.True(!ShowRules.Due(t + late + 1, t) && ShowRules.Expired(t + late + 1, t));
    }

    static (float, float) Offset(int mode, int slot, int seed = 7)
    {
        LaunchSpread.Offset(mode, slot, seed, out var x, out var z);
        return (x, z);
    }

    [Fact]
    public void OffsetIsUprightRepeatingFanOrSeededScatter()
    {
        // Mode 0 is upright. The fan repeats every five slots. Scatter depends only on mode, slot
        // and seed.
        Assert.Equal((0f, 0f), Offset(0, 3));
        Assert.Equal(Offset(1, 0), Offset(1, 5));
        Assert.Equal(Offset(2, 3, 42), Offset(2, 3, 42));
        Assert.NotEqual(Offset(2, 3, 42), Offset(2, 4, 42));
        for (int slot = 0; slot < 200; slot++)
        {
            var (x, z) = Offset(2, slot, slot * 31);
            // x and z are horizontal lean per unit of height, so atan of their length is the tilt
            // angle; scatter keeps it between 8 and 25 degrees.
            Assert.InRange(Math.Atan(Math.Sqrt(x * x + z * z)) * 180 / Math.PI, 7.999, 25.001);
        }
        foreach (var (mode, slot) in new[] { (-1, 0), (3, 0), (1, -1) })
            Assert.Throws<ArgumentOutOfRangeException>(() => Offset(mode, slot));
    }

    [Theory]
    [InlineData(1, 2, 4, 6, 2.0, 1.0, 1)]
    [InlineData(2, 3, 4, 8, 1.5, 1.0, 1)]
    [InlineData(3, 5, 8, 10, 1.0, 1.0, 2)]
    [InlineData(4, 0, 5, 12, .75, .7, 1)]
    [InlineData(5, 3, 16, 24, .5, .3, 2)]
    public void PlanAppliesPresetToACopy(int preset, int index, int count, int shots, double interval, double delay, int spread)
    {
        var original = new ShowSettings { Rune = 5, Pattern = 3, Preset = preset, Delay = 9, Interval = 4 };
        var before = CarvingCodec.Encode(original);
        // Plan returns a separate object. It has the preset's shots, interval, delay and spread,
        // with Pattern and Preset reset to 0 and Rune kept. The original's encoding is unchanged.
        var p = ShowPresets.Plan(preset, index, count, original);
        Assert.Equal((shots, spread, 0, 0, 5), (p.Shots, p.Spread, p.Pattern, p.Preset, p.Rune));
        Assert.Equal(interval, p.Interval, 5);
        Assert.Equal(delay, p.Delay, 5);
        Assert.Equal(before, CarvingCodec.Encode(original));
        // Preset 4 delays mirror around the middle: with 5 launchers, index 0 and index 4 both get
        // |0 − 2| × 0.35 = 0.7 s.
        if (preset == 4) Assert.Equal(p.Delay, ShowPresets.Plan(4, count - 1 - index, count, original).Delay);
    }

    [Fact]
    public void PlanRejectsBadArguments()
    {
        // Preset must be 1 to 5, count 1 to 16, and index 0 to count − 1. A null base or an
        // invalid base throws as well.
        foreach (var (preset, index, count) in new[] { (0, 0, 1), (6, 0, 1), (1, 0, 0), (1, 0, 17), (1, -1, 4), (1, 4, 4) })
            Assert.Throws<ArgumentOutOfRangeException>(() => ShowPresets.Plan(preset, index, count, new()));
        Assert.Throws<ArgumentNullException>(() => ShowPresets.Plan(1, 0, 1, null));
        Assert.Throws<ArgumentException>(() => ShowPresets.Plan(1, 0, 1, new() { Rune = 0 }));
    }

    static object Fields(ShowSettings d) => (d.Rune, d.Shots, d.Pattern, d.Delay, d.Interval, d.Fuse, d.Spread, d.Preset);

    [Fact]
    public void CarvingRoundTripsReadsVersionOneAndRefusesBadText()
    {
        var plan = new ShowSettings { Rune = 3, Shots = 7, Pattern = 4, Delay = 2.3f, Interval = .7f, Fuse = 12.5f, Spread = 2, Preset = 5 };
        Assert.True(CarvingCodec.TryDecode(CarvingCodec.Encode(plan), out var d));
        Assert.Equal(Fields(plan), Fields(d));
        // Version-one text has seven fields and decodes with Spread and Preset set to 0.
        Assert.True(CarvingCodec.TryDecode("1|4|9|2|1.5|2.5|6", out d));
        Assert.Equal((4, 9, 2, 1.5f, 2.5f, 6f, 0, 0), Fields(d));
        Assert.Throws<ArgumentException>(() => CarvingCodec.Encode(new() { Shots = 0 }));
        // Refused inputs are empty text, an over-long field, eight fields, version 3, a non-number
        // and rune 9. Each failure also leaves the output null.
        foreach (var text in new[] { "", "2|1|6|0|" + new string('0', 250) + "|1|6|0|0", "2|1|6|0|0|1|6|0",
            "3|1|6|0|0|1|6|0|0", "2|1|x|0|0|1|6|0|0", "2|9|6|0|0|1|6|0|0" })
            Assert.False(CarvingCodec.TryDecode(text, out d) || d != null);
    }
}
