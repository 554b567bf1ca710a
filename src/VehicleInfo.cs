using UnityEngine;

/// <summary>
/// One vehicle: its product id, the map location (set) it belongs to, and how the menus show it.
/// </summary>
public class VehicleInfo : ScriptableObject
{
	public int index;
	public string id;
	public string label;
	public int set;

	/// <summary>
	/// Shown in the garage even before it is owned.
	/// </summary>
	public bool active = true;
	public bool special;
	public Vehicle.Ability specialAbility = Vehicle.Ability.None;

	/// <summary>
	/// Sold in the shop only; listed under the map's extras.
	/// </summary>
	public bool premium;

	/// <summary>
	/// Won as a location's secret prize.
	/// </summary>
	public bool available_secret;
	public int bonusCoins;

	public GameObject LoadPrefab()
	{
		return Resources.Load<GameObject>(Global.ResourceRoot + "/Vehicles/" + id);
	}
}
