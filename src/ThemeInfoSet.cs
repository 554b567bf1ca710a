using UnityEngine;

/// <summary>
/// All themes, in theme index order.
/// </summary>
public class ThemeInfoSet : ScriptableObject
{
	static ThemeInfoSet loaded;

	public static ThemeInfoSet instance
	{
		get
		{
			if (loaded == null)
				loaded = Resources.Load<ThemeInfoSet>(Global.ResourceRoot + "/ThemeInfoSet");
			return loaded;
		}
	}

	public ThemeInfo[] data;
}
