using System;
using UnityEngine;

/// <summary>
/// All costumes of both drivers, in index order. Costumes 0 and 1 are the two drivers' own.
/// </summary>
public class CostumeInfoSet : ScriptableObject
{
	static CostumeInfoSet loaded;

	public static CostumeInfoSet instance
	{
		get
		{
			if (loaded == null)
				loaded = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeInfoSet");
			return loaded;
		}
	}

	public CostumeItemInfo[] data;

	/// <summary>
	/// The index of the costume with this product id, or -1.
	/// </summary>
	public int GetIndex(string id)
	{
		return Array.FindIndex(data, c => c.GetId() == id);
	}

	public CostumeItemInfo GetData(int dataIndex)
	{
		return data[dataIndex];
	}

	/// <summary>
	/// The costume with this product id, or null.
	/// </summary>
	public CostumeItemInfo GetData(string id)
	{
		return Array.Find(data, c => c.GetId() == id);
	}

	public CostumeItemInfo GetCostume(int index)
	{
		return GetData(index);
	}

	public CostumeItemInfo GetCostume(string productId)
	{
		return GetData(productId);
	}

	/// <summary>
	/// The costumes of a map location; -1 gives the extras, the premium ones.
	/// </summary>
	public CostumeItemInfo[] GetThemeLocationCostumes(int mapIdx)
	{
		if (mapIdx == -1)
			return Array.FindAll(data, c => c.premium);
		return Array.FindAll(data, c => c.set == mapIdx && !c.premium);
	}
}
