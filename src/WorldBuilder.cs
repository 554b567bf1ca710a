using System.Collections;
using UnityEngine;

/// <summary>
/// Preloads the road sections of the theme the next scene plays in.
/// </summary>
public static class WorldBuilder
{
	public static GameObject[] sections;

	public static IEnumerator PreloadAsync()
	{
		string folder = Global.ResourceRoot + "/Worlds/" + ThemeInfo.current.name;
		ResourceRequest request = Resources.LoadAsync<GameObject>(folder + "/Section");
		yield return request;
		sections = Resources.LoadAll<GameObject>(folder);
	}
}
