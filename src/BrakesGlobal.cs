using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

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
		SceneManager.sceneLoaded += LogStartup;
	}

	/// <summary>
	/// The launch's stats go out once the game scene, which holds the analytics component, has loaded.
	/// </summary>
	static void LogStartup(Scene scene, LoadSceneMode mode)
	{
		SceneManager.sceneLoaded -= LogStartup;
		VehicleInfo[] vehicles = VehicleInfoSet.instance.data;
		CostumeItemInfo[] costumes = CostumeInfoSet.instance.data;
		Analytics.LogStartup(GameData.GetCreationDate(), (int)GameData.GetTravelledDistanceTotal(), GameData.GetTotalCoinCount(),
			costumes.Count(c => GameData.GetCostumeAvailable(c.index)) * 100 / costumes.Length,
			vehicles.Count(v => GameData.GetVehicleAvailable(v.index)) * 100 / vehicles.Length);
	}
}
