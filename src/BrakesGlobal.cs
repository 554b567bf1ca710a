using UnityEngine;

/// <summary>
/// Creates the game's globals once per run, at boot.
/// </summary>
public static class BrakesGlobal
{
	public static void Create()
	{
		if (Global.instance != null)
			return;

		GameObject global = new GameObject("Global");
		Object.DontDestroyOnLoad(global);
		global.AddComponent<Global>();
		DraranorCompassWrapper.Setup();
	}
}
