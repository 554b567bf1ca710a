using UnityEngine;

/// <summary>
/// The in-app purchase shop.
/// </summary>
public class IAPShopScreen : MonoBehaviour
{
	/// <summary>
	/// The product the shop opens on next.
	/// </summary>
	public static string openToProduct;

	public enum MileClubTier
	{
		None,
		Bronze,
		Silver,
		Gold
	}

	/// <summary>
	/// The player's Mile Club membership, from the highest Mile Club product bought.
	/// </summary>
	public static MileClubTier GetUsersFlyerMilesTier()
	{
		for (MileClubTier tier = MileClubTier.Gold; tier > MileClubTier.None; tier--)
		{
			if (GameData.HasPurchased("fb.mileclub." + (int)tier))
				return tier;
		}
		return MileClubTier.None;
	}
}
