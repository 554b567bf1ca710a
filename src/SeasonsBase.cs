/// <summary>
/// Seasons are switched on from the server's settings.
/// </summary>
public static class SeasonsBase
{
	public class Season
	{
		public string name;

		public bool active
		{
			get { return CloudSettings.GetBoolean("season." + name, false); }
		}
	}

	/// <summary>
	/// Seasonal presents are given while the Christmas gifts season runs.
	/// </summary>
	public static bool usingPresents
	{
		get { return Get("ChristmasGifts").active; }
	}

	public static Season Get(string seasonName)
	{
		return new Season { name = seasonName };
	}
}
