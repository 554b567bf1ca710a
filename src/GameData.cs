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
		public float distanceTotal;
		public List<string> purchases = new List<string>();
		public long lastPresent;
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
