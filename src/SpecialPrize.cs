/// <summary>
/// A secret prize picked up during a run, waiting to be shown on the map.
/// </summary>
public static class SpecialPrize
{
	/// <summary>
	/// Set by the run when the driver picks up a secret prize.
	/// </summary>
	static bool collected;

	public static bool GetCollectedPrize()
	{
		return collected;
	}
}
