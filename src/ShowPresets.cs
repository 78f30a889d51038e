/*
 * Supplies names and descriptions for preset numbers 0 to 5 and builds the per-launcher plan for
 * presets 1 to 5. Plan copies one launcher's valid settings, then sets shot count, interval,
 * spread and a delay derived from the launcher's index among count launchers. Out-of-range
 * presets, counts or indexes throw instead of falling back.
 */
using System;

namespace EvbeZo;

public static class ShowPresets
{
	public static string Name(int preset) => preset switch
	{
		0 => "Custom arrangement", 1 => "Hearthlight Welcome", 2 => "Fjord Echoes",
		3 => "Northern Rain", 4 => "Viking Salute", 5 => "Grand Thing Finale", _ => throw new ArgumentOutOfRangeException(nameof(preset)),
	};
	public static string Description(int preset) => preset switch
	{
		0 => "Use each launcher's saved timing, burst and direction.",
		1 => "Six gentle fan shots per launcher, two seconds apart, with a half-second ripple.",
		2 => "Eight fan shots per launcher; paired launchers answer each other in staggered echoes.",
		3 => "Ten scattered shots per launcher, one second apart, with a soft stagger.",
		4 => "Twelve fan shots per launcher, three-quarter-second beats opening from the centre of the launcher order.",
		5 => "Twenty-four scattered shots per launcher, half a second apart, in a tightly staggered finale.",
		_ => throw new ArgumentOutOfRangeException(nameof(preset)),
	};
	// Returns an adjusted copy; the original launcher settings stay untouched.
	public static ShowSettings Plan(int preset, int index, int count, ShowSettings original)
	{
		if (preset is < 1 or > 5) throw new ArgumentOutOfRangeException(nameof(preset));
		// The 16-launcher limit matches the panel's "up to 16".
		if (count is < 1 or > 16) throw new ArgumentOutOfRangeException(nameof(count));
		if (index < 0 || index >= count) throw new ArgumentOutOfRangeException(nameof(index));
		if (original == null) throw new ArgumentNullException(nameof(original));
		if (!original.Valid) throw new ArgumentException("Invalid source launcher settings", nameof(original));
		var settings = original.Copy();
		// Burst pattern becomes Vanilla and Preset is cleared; rune and fuse come from the source.
		settings.Pattern = 0;
		settings.Preset = 0;
		switch (preset)
		{
		case 1: settings.Shots = 6; settings.Interval = 2; settings.Delay = index * .5f; settings.Spread = 1; break;
		// Odd indexes answer 0.75 s later and each pair adds 0.25 s, so indexes 0 to 3 wait 0,
		// 0.75, 0.25 and 1.0 s.
		case 2: settings.Shots = 8; settings.Interval = 1.5f; settings.Delay = (index % 2) * .75f + (index / 2) * .25f; settings.Spread = 1; break;
		case 3: settings.Shots = 10; settings.Interval = 1; settings.Delay = index * .2f; settings.Spread = 2; break;
		case 4:
			settings.Shots = 12; settings.Interval = .75f;
			// Delay grows with distance from the middle index; with 5 launchers, index 0 waits 0.7
			// s and index 2 waits 0. With 4, indexes 0 and 1 wait 0.525 s and 0.175 s.
			settings.Delay = Math.Abs(index - (count - 1) * .5f) * .35f; settings.Spread = 1;
			break;
		case 5: settings.Shots = 24; settings.Interval = .5f; settings.Delay = index * .1f; settings.Spread = 2; break;
		}
		return settings;
	}
}
