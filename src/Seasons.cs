using System;

/// <summary>
/// Seasonal locations take the place of road locations while their season runs.
/// </summary>
public static class Seasons
{
	/// <summary>
	/// The seasonal location standing in for this road location, or the location itself.
	/// </summary>
	public static ThemeMapDatabase.MapLocation ApplyThemeHijack(ThemeMapDatabase.MapLocation location)
	{
		ThemeMapDatabase.MapLocation seasonal = Array.Find(ThemeMapDatabase.instance.content, l => l.replaces == location.id && SeasonsBase.Get(l.season).active);
		return seasonal ?? location;
	}

	/// <summary>
	/// The road location a seasonal location stands in for, or the location itself.
	/// </summary>
	public static ThemeMapDatabase.MapLocation ReverseThemeHijack(ThemeMapDatabase.MapLocation location)
	{
		if (string.IsNullOrEmpty(location.replaces))
			return location;
		return Array.Find(ThemeMapDatabase.instance.content, l => l.id == location.replaces);
	}
}
