using UnityEngine;

/// <summary>
/// One costume of one of the two drivers (0 the guy, 1 the girl).
/// </summary>
public class CostumeItemInfo : ScriptableObject
{
	public int index;
	public int driver;
	public string label;
	public int set;
	public string productId;
	public string costumeId;
	public CrashEffect.Effect specialAbility = CrashEffect.Effect.None;
	public bool premium;
	public int bonusCoins;

	/// <summary>
	/// A new copy of the costume's model, for the caller to take apart and destroy.
	/// </summary>
	public GameObject LoadPrefab()
	{
		return Instantiate(Resources.Load<GameObject>(Global.ResourceRoot + "/Costumes/" + costumeId));
	}

	/// <summary>
	/// The costume's product id.
	/// </summary>
	public string GetId()
	{
		return productId;
	}

	/// <summary>
	/// The costume's own name, for analytics.
	/// </summary>
	public string GetCostumeID()
	{
		return costumeId;
	}
}
