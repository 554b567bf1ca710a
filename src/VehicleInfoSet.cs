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
				loaded = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleInfoSet");
			return loaded;
		}
	}

	public VehicleInfo[] data;
}
