/*
 * Awards a map location's prize each time the screen is enabled. It looks up the current theme's
 * map index, takes the eligible prize vehicles and costumes from GameData, and picks one at
 * random. It then charges the prize cost, unlocks and shows the item, sets the first-prize flag,
 * saves and refreshes the coin display. With nothing eligible or too few coins, it clears prize
 * and goes Home before anything is spent.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prize of a map location: for its price in coins, one of the location's secret vehicles or
/// costumes not yet owned, picked at random, shown and unlocked.
/// </summary>
public class PrizeScreen : MonoBehaviour
{
	public PrizeInfo prize;

	Image icon;
	Text label;

	void Awake()
	{
		icon = transform.Get<Image>("Icon");
		label = transform.Get<Text>("Name");
		transform.Get<Button>("Done").onClick.AddListener(() => HUDManager.instance.GoToScreen(HUDManager.Screen.Home));
	}

	void OnEnable()
	{
		int mapIdx = ThemeMapDatabase.instance.GetMapIndex(ThemeInfo.current);
		VehicleInfo[] vehicles = GameData.GetEligiblePrizeCars(mapIdx);
		CostumeItemInfo[] costumes = GameData.GetEligiblePrizeCostumes(mapIdx);
		if (vehicles.Length + costumes.Length == 0 || GameData.GetTotalCoinCount() < WorldMap.PRIZE_COST)
		{
			prize = null;
			HUDManager.instance.GoToScreen(HUDManager.Screen.Home);
			return;
		}

		// One range covers both arrays. With 2 vehicles and 3 costumes, picks 0 and 1 take
		// vehicles[pick], and pick 3 takes costumes[3 - 2], which is costumes[1].
		int pick = Random.Range(0, vehicles.Length + costumes.Length);
		prize = pick < vehicles.Length ? new PrizeInfo(null, vehicles[pick]) : new PrizeInfo(costumes[pick - vehicles.Length], null);

		GameData.SpendCoins(WorldMap.PRIZE_COST);
		Analytics.PrizeCollected(mapIdx);
		if (prize.vehicle != null)
		{
			GameData.SetVehicleUnlocked(prize.vehicle.index);
			icon.sprite = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, prize.vehicle.index, 512);
			label.text = prize.vehicle.label;
			Analytics.PrizeAwarded(prize.vehicle.index, false);
		}
		else
		{
			GameData.SetCostumeUnlocked(prize.costume.index);
			// The costume's driver value is cast directly to an item type, so its numbering must
			// match ItemPreviewSystem.ItemType.
			icon.sprite = ItemPreviewSystem.instance.CreateItemSprite((ItemPreviewSystem.ItemType)prize.costume.driver, prize.costume.index, 512);
			label.text = prize.costume.label;
			Analytics.PrizeCostumeAwarded(prize.costume.index, false);
		}
		GameData.SetFlag(GameData.GameFlag.FirstPrize);
		GameData.Save();
		CommonScreen.instance.UpdateCoinDisplay();
	}
}
