using UnityEngine;

/// <summary>
/// A theme the game can be played in. The current theme and the player's preference are static.
/// </summary>
public class ThemeInfo : ScriptableObject
{
	const string PreferenceKey = "theme.preference";

	public static int currentIndex;

	public static ThemeInfo current
	{
		get { return ThemeInfoSet.instance.data[currentIndex]; }
	}

	public static void SetTheme(int index)
	{
		currentIndex = index;
	}

	/// <summary>
	/// The theme the player last chose, by index in ThemeInfoSet.
	/// </summary>
	public static int GetThemePreference()
	{
		return PlayerPrefs.GetInt(PreferenceKey, 0);
	}

	public static void SetThemePreference(int index)
	{
		PlayerPrefs.SetInt(PreferenceKey, index);
		PlayerPrefs.Save();
	}
}
