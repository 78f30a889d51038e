/*
 * Checks timing in ticks. A request is fresh if it is newer than the previous one and falls
 * between 3 s before and 1 s after now. A shot counts as due until 0.25 s late and as expired
 * after that.
 */
using System;

namespace EvbeZo;

public static class ShowRules
{
	public const double LateTolerance = .25;
	public static bool Fresh(long now, long request, long previous) =>
		request > previous && request <= now + TimeSpan.TicksPerSecond && request >= now - 3 * TimeSpan.TicksPerSecond;
	public static bool Due(long now, long due) => now >= due && now - due <= (long)(LateTolerance * TimeSpan.TicksPerSecond);
	public static bool Expired(long now, long due) => now - due > (long)(LateTolerance * TimeSpan.TicksPerSecond);
}
