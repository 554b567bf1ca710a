using System.Collections;
using UnityEngine;

/// <summary>
/// Reads the list of asset bundles the game ships with. The bundles' content is loaded from
/// Resources when a world needs it.
/// </summary>
public static class BrakesBundleManager
{
	public static string[] bundles;

	public static IEnumerator InitAsync()
	{
		ResourceRequest request = Resources.LoadAsync<TextAsset>(Global.ResourceRoot + "/Bundles");
		yield return request;
		TextAsset list = request.asset as TextAsset;
		bundles = list == null ? new string[0] : list.text.Split(new[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
	}
}
