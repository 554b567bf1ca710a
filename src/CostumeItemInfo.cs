using UnityEngine;

/// <summary>
/// One costume of one of the two drivers (0 the guy, 1 the girl).
/// </summary>
public class CostumeItemInfo : ScriptableObject
{
	public int index;
	public int driver;
	public string label;
	public string productId;

	/// <summary>
	/// The costume's product id.
	/// </summary>
	public string GetId()
	{
		return productId;
	}
}
