using UnityEngine;

/// <summary>
/// One vehicle: its product id and how the menus show it.
/// </summary>
public class VehicleInfo : ScriptableObject
{
	public int index;
	public string id;
	public string label;
}
