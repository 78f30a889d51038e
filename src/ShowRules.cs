namespace EvbeZo;

public static class ShowRules
{
	public const double LateTolerance = .25;
	public static bool Fresh(long now, long request, long previous) =>
		request > previous && request <= now + 10_000_000 && request >= now - 30_000_000;
	public static bool Due(long now, long due) => now >= due && now - due <= (long)(LateTolerance * 10_000_000);
	public static bool Expired(long now, long due) => now - due > (long)(LateTolerance * 10_000_000);
}
