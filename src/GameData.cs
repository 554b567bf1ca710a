using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's save, kept in PlayerPrefs as one JSON record, and the stats of the current run.
/// </summary>
public static class GameData
{
	[Flags]
	public enum GameFlag
	{
		FirstRunComplete = 1,
		SecondRunComplete = 2,
		FirstPresent = 4,
		FirstPrize = 8
	}

	[Serializable]
	class SaveData
	{
		public long created;
		public int flags;
		public int coins;
		public float distanceTotal;
		public float distanceMax;
		public float distanceAchieved;
		public float distanceApplied;
		public List<string> purchases = new List<string>();
		public List<int> vehiclesUnlocked = new List<int>();
		public List<int> costumesUnlocked = new List<int>();
		public int vehicle;
		public int trial = -1;
		public int driver;
		public int[] costume = { 0, 1 };
		public int armor, shields, lmgs, rockets;
		public long lastPresent;
		public int seasonPresentStreak;
		public long lastSeasonPresent;
	}

	const string SaveKey = "gamedata";

	/// <summary>
	/// The daily present is due this long after the last one was collected.
	/// </summary>
	static readonly TimeSpan PresentInterval = TimeSpan.FromHours(6);

	static SaveData save = new SaveData();

	// The current run's stats.
	public static float travelledDistance;
	public static float thrownDistance;
	public static float thrownHeight;
	public static int carFlips;
	public static int treesHit;
	public static int coinsCollected;

	public static void Load()
	{
		string json = PlayerPrefs.GetString(SaveKey, string.Empty);
		save = string.IsNullOrEmpty(json) ? new SaveData { created = DateTime.UtcNow.Ticks } : JsonUtility.FromJson<SaveData>(json);
	}

	public static DateTime GetCreationDate()
	{
		return new DateTime(save.created, DateTimeKind.Utc);
	}

	public static void Save(bool toCloud = false)
	{
		PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(save));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// True when every given flag is set.
	/// </summary>
	public static bool GetFlag(GameFlag flag)
	{
		return (save.flags & (int)flag) == (int)flag;
	}

	public static void SetFlag(GameFlag flag)
	{
		save.flags |= (int)flag;
	}

	public static float GetTravelledDistanceTotal()
	{
		return save.distanceTotal;
	}

	/// <summary>
	/// The best single run.
	/// </summary>
	public static float GetTravelledDistanceMax()
	{
		return save.distanceMax;
	}

	/// <summary>
	/// The run's distance and coins go into the save, doubled for a player who bought the doubler.
	/// </summary>
	public static void ApplySessionStats()
	{
		float distance = travelledDistance * (HasDistanceDoubler() ? 2f : 1f);
		save.distanceTotal += distance;
		save.distanceMax = Mathf.Max(save.distanceMax, distance);
		save.coins += coinsCollected * (HasCoinDoubler() ? 2 : 1);
		DraranorCompass.ApplySessionStats();
	}

	/// <summary>
	/// The road milestones the total distance has passed since the last time give their rewards:
	/// coins and power-ups are added, vehicles and costumes unlocked.
	/// </summary>
	public static void ApplyAchievements()
	{
		foreach (MapMilestone milestone in MapMilestoneInfoSet.instance.GetMilestonesInRange(save.distanceAchieved, save.distanceTotal))
		{
			switch (milestone.type)
			{
				case MapMilestone.Type.Coins: save.coins += int.Parse(milestone.value); break;
				case MapMilestone.Type.Armor: save.armor += int.Parse(milestone.value); break;
				case MapMilestone.Type.Shields: save.shields += int.Parse(milestone.value); break;
				case MapMilestone.Type.LMG: save.lmgs += int.Parse(milestone.value); break;
				case MapMilestone.Type.Rockets: save.rockets += int.Parse(milestone.value); break;
				case MapMilestone.Type.Vehicle: SetVehicleUnlocked(VehicleInfoSet.instance.GetData(milestone.value).index); break;
				case MapMilestone.Type.Costume: SetCostumeUnlocked(CostumeInfoSet.instance.GetData(milestone.value).index); break;
			}
		}
		save.distanceAchieved = save.distanceTotal;
	}

	public static void ResetSessionStats()
	{
		travelledDistance = thrownDistance = thrownHeight = 0f;
		carFlips = treesHit = coinsCollected = 0;
	}

	/// <summary>
	/// A revived run goes on from the distance reached.
	/// </summary>
	public static void Revive(float resumeDistance)
	{
		travelledDistance = resumeDistance;
	}

	public static void SpendCoinsOnRevive(int coins)
	{
		save.coins -= coins;
	}

	/// <summary>
	/// The distance the map has already shown; the rest animates on its next opening.
	/// </summary>
	public static float GetAppliedDistanceTotal()
	{
		return save.distanceApplied;
	}

	public static void SetAppliedDistanceTotal(float distance)
	{
		save.distanceApplied = distance;
	}

	public static void AddDistanceFromReward(int distance)
	{
		save.distanceTotal += distance;
	}

	public static int GetTotalCoinCount()
	{
		return save.coins;
	}

	public static void AddPresentCoins(int coins)
	{
		save.coins += coins;
	}

	public static void AddCoinsByAd(int coins)
	{
		save.coins += coins;
	}

	public static void AddMissionCoins(int coins)
	{
		save.coins += coins;
	}

	public static void SpendCoins(int coins)
	{
		save.coins -= coins;
	}

	public static int GetTotalArmorCount()
	{
		return save.armor;
	}

	public static int GetTotalShieldCount()
	{
		return save.shields;
	}

	public static int GetTotalLMGCount()
	{
		return save.lmgs;
	}

	public static int GetTotalRocketCount()
	{
		return save.rockets;
	}

	public static int GetVehicle()
	{
		return save.vehicle;
	}

	public static void SetVehicle(int index)
	{
		save.vehicle = index;
	}

	public static int GetDriver()
	{
		return save.driver;
	}

	public static void SetDriver(int driver)
	{
		save.driver = driver;
	}

	public static int GetCostume(int driver)
	{
		return save.costume[driver];
	}

	public static void SetCostume(int driver, int index)
	{
		save.costume[driver] = index;
	}

	public static void SetVehicleUnlocked(int index)
	{
		if (!save.vehiclesUnlocked.Contains(index))
			save.vehiclesUnlocked.Add(index);
	}

	public static void SetCostumeUnlocked(int index)
	{
		if (!save.costumesUnlocked.Contains(index))
			save.costumesUnlocked.Add(index);
	}

	/// <summary>
	/// Owned: the first vehicle, one unlocked or bought, or the free one of a location reached.
	/// </summary>
	public static bool GetVehicleAvailable(int index)
	{
		VehicleInfo vehicle = VehicleInfoSet.instance.data[index];
		return index == 0 || index == save.trial || save.vehiclesUnlocked.Contains(index) || HasPurchased(vehicle.id)
			|| Array.IndexOf(VehicleInfoSet.instance.GetThemeLocationVehicles(vehicle.set), vehicle) == 0 && LocationReached(vehicle.set);
	}

	/// <summary>
	/// Listed in the garage: owned, or of a location reached.
	/// </summary>
	public static bool GetVehicleUnlocked(int index)
	{
		return GetVehicleAvailable(index) || LocationReached(VehicleInfoSet.instance.data[index].set);
	}

	/// <summary>
	/// Ends a vehicle on trial.
	/// </summary>
	public static void CancelTrial()
	{
		save.trial = -1;
	}

	/// <summary>
	/// Owned: the drivers' own two, one unlocked or bought, or the free one of a location reached.
	/// </summary>
	public static bool GetCostumeAvailable(int index)
	{
		CostumeItemInfo costume = CostumeInfoSet.instance.data[index];
		return index <= 1 || save.costumesUnlocked.Contains(index) || GetCostumePurchased(index)
			|| Array.IndexOf(CostumeInfoSet.instance.GetThemeLocationCostumes(costume.set), costume) == 0 && LocationReached(costume.set);
	}

	public static bool GetCostumePurchased(int index)
	{
		return HasPurchased(CostumeInfoSet.instance.data[index].GetId());
	}

	static bool LocationReached(int mapIdx)
	{
		ThemeMapDatabase.MapLocation location = Seasons.ReverseThemeHijack(ThemeMapDatabase.instance.content[mapIdx]);
		return save.distanceTotal >= location.unlockDistance;
	}

	/// <summary>
	/// The secret vehicles of a map location not yet owned: what its prize can still give.
	/// </summary>
	public static VehicleInfo[] GetEligiblePrizeCars(int mapIdx)
	{
		return Array.FindAll(ThemeMapDatabase.instance.GetSecretVehiclesInTheme(mapIdx), v => !GetVehicleAvailable(v.index));
	}

	public static CostumeItemInfo[] GetEligiblePrizeCostumes(int mapIdx)
	{
		return Array.FindAll(ThemeMapDatabase.instance.GetSecretCostumesInTheme(mapIdx), c => !GetCostumeAvailable(c.index));
	}

	/// <summary>
	/// Zero or less when the present is due; the first one is due at once.
	/// </summary>
	public static TimeSpan TimeToNextPresent()
	{
		if (save.lastPresent == 0)
			return TimeSpan.Zero;
		return new DateTime(save.lastPresent, DateTimeKind.Utc) + PresentInterval - DateTime.UtcNow;
	}

	/// <summary>
	/// The daily present was collected now; the next is due after the interval.
	/// </summary>
	public static void SetPresentCollected()
	{
		save.lastPresent = DateTime.UtcNow.Ticks;
	}

	/// <summary>
	/// One seasonal present a day while the season runs.
	/// </summary>
	public static bool EligibleForPresentForSeason()
	{
		return new DateTime(save.lastSeasonPresent, DateTimeKind.Utc).Date < DateTime.UtcNow.Date;
	}

	public static int GetPresentsForSeasonCollectedStreak()
	{
		return save.seasonPresentStreak;
	}

	public static void SetPresentForSeasonCollected()
	{
		save.seasonPresentStreak++;
		save.lastSeasonPresent = DateTime.UtcNow.Ticks;
	}

	public static void AddPurchase(string productId)
	{
		if (!save.purchases.Contains(productId))
			save.purchases.Add(productId);
	}

	public static bool HasPurchased(string productId)
	{
		return save.purchases.Contains(productId);
	}

	public static bool HasInAppPurchasedAnything()
	{
		return save.purchases.Count > 0;
	}

	public static bool HasPaidToRemoveAds()
	{
		return HasPurchased("fb.removeads");
	}

	public static bool HasCoinDoubler()
	{
		return HasPurchased("fb.coindoubler");
	}

	public static bool HasDistanceDoubler()
	{
		return HasPurchased("fb.distancedoubler");
	}
}
