using System;
using UnityEngine;

/// <summary>
/// The map's locations: the road in order, then the seasonal ones that stand in for a road
/// location while their season runs.
/// </summary>
public class ThemeMapDatabase : ScriptableObject
{
	[Serializable]
	public class MapLocation
	{
		public string id;
		public string name;
		public string tagline;
		public BrakesThemeInfo theme;
		public float unlockDistance;
		public Color mapPlateColor = Color.white;
		public string themePackID;
		public string[] secretIDs = new string[0];

		/// <summary>
		/// For a seasonal location: the season, and the id of the road location it stands in for.
		/// </summary>
		public string season;
		public string replaces;

		[NonSerialized] public Sprite iconSprite;
		[NonSerialized] public Sprite photoSprite;

		/// <summary>
		/// Loads the postcard's stamp and photo, then calls back.
		/// </summary>
		public void LoadAssetsAsync(Action onLoaded)
		{
			Resources.LoadAsync<Sprite>(Global.ResourceRoot + "/Map/Icons/" + id).completed += icon =>
			{
				iconSprite = ((ResourceRequest)icon).asset as Sprite;
				Resources.LoadAsync<Sprite>(Global.ResourceRoot + "/Map/Photos/" + id).completed += photo =>
				{
					photoSprite = ((ResourceRequest)photo).asset as Sprite;
					onLoaded();
				};
			};
		}

		public void LoadPin(Action<Sprite> onLoaded)
		{
			Resources.LoadAsync<Sprite>(Global.ResourceRoot + "/Map/Pins/" + id).completed += pin => onLoaded(((ResourceRequest)pin).asset as Sprite);
		}
	}

	static ThemeMapDatabase loaded;

	public static ThemeMapDatabase instance
	{
		get
		{
			if (loaded == null)
				loaded = Resources.Load<ThemeMapDatabase>(Global.ResourceRoot + "/ThemeMapDatabase");
			return loaded;
		}
	}

	public MapLocation[] content;

	/// <summary>
	/// The road locations, in pin order.
	/// </summary>
	public MapLocation[] GetAllValidLocations()
	{
		return Array.FindAll(content, l => string.IsNullOrEmpty(l.replaces));
	}

	/// <summary>
	/// The index of the last road location.
	/// </summary>
	public int GetFinalLevelIndex()
	{
		return GetAllValidLocations().Length - 1;
	}

	public int GetLastTheme()
	{
		return GetFinalLevelIndex();
	}

	public float GetFurthestDistance()
	{
		return content[GetFinalLevelIndex()].unlockDistance;
	}

	public int GetMapIndex(ThemeInfo theme)
	{
		return Array.FindIndex(content, l => l.theme == theme);
	}

	/// <summary>
	/// The map index of a theme given by its index in ThemeInfoSet; -1 when no location has it.
	/// </summary>
	public int GetMapIndex(int themeId)
	{
		ThemeInfo[] themes = ThemeInfoSet.instance.data;
		return themeId >= 0 && themeId < themes.Length ? GetMapIndex(themes[themeId]) : -1;
	}

	/// <summary>
	/// The last road location the travelled distance has reached.
	/// </summary>
	public int GetIndexOfLastUnlockedTheme()
	{
		float distance = GameData.GetTravelledDistanceTotal();
		return Array.FindLastIndex(GetAllValidLocations(), l => l.unlockDistance <= distance);
	}

	public VehicleInfo[] GetSecretVehiclesInTheme(int mapIdx)
	{
		return Array.FindAll(VehicleInfoSet.instance.data, v => Array.IndexOf(content[mapIdx].secretIDs, v.id) >= 0);
	}

	public CostumeItemInfo[] GetSecretCostumesInTheme(int mapIdx)
	{
		return Array.FindAll(CostumeInfoSet.instance.data, c => Array.IndexOf(content[mapIdx].secretIDs, c.GetId()) >= 0);
	}

	/// <summary>
	/// The map has shown all the distance travelled.
	/// </summary>
	public static void ApplyDistanceUpdate()
	{
		GameData.SetAppliedDistanceTotal(GameData.GetTravelledDistanceTotal());
		GameData.Save();
	}
}
