using UnityEngine;

/// <summary>
/// All costumes of both drivers, in index order.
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
}
