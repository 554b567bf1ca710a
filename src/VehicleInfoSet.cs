using System;
using UnityEngine;

/// <summary>
/// All vehicles, in index order.
/// </summary>
public class VehicleInfoSet : ScriptableObject
{
	static VehicleInfoSet loaded;

	public static VehicleInfoSet instance
	{
		get
		{
			if (loaded == null)
				loaded = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleSet");
			return loaded;
		}
	}

	public VehicleInfo[] data;

	/// <summary>
	/// The index of the vehicle with this product id, or -1.
	/// </summary>
	public int GetIndex(string id)
	{
		return Array.FindIndex(data, v => v.id == id);
	}

	public VehicleInfo GetData(int dataIndex)
	{
		return data[dataIndex];
	}

	/// <summary>
	/// The vehicle with this product id, or null.
	/// </summary>
	public VehicleInfo GetData(string id)
	{
		return Array.Find(data, v => v.id == id);
	}

	/// <summary>
	/// The vehicles of a map location; -1 gives the extras, the premium ones.
	/// </summary>
	public VehicleInfo[] GetThemeLocationVehicles(int mapIdx)
	{
		if (mapIdx == -1)
			return Array.FindAll(data, v => v.premium);
		return Array.FindAll(data, v => v.set == mapIdx && !v.premium);
	}
}
