/// <summary>
/// Sets up the DraranorCompass service on the global object, starts a new round on every game
/// start, and handles two of its callbacks. A product grant is matched against coins, then
/// vehicles, then costumes, and each match is saved and refreshes the coin display or the selection
/// scene. Stat sync adds the session's counters, with distances scaled to integers, and counts one
/// run for the current theme.
/// </summary>
public class DraranorCompassWrapper
{
	public static void Setup()
	{
		Global.instance.gameObject.AddComponent<DraranorCompass>();
		DraranorCompass.Init("1.0", "YOUR_APP_ID", new string[]
		{
			"YOUR_ZONE_ID_1",
			"YOUR_ZONE_ID_2"
		}, null);
		// Each subscription adds another handler, so Setup should run once or every event fires
		// more than once.
		GameManager.onGameStarted += DraranorCompass.StartRound;
		DraranorCompass.onGrantDigitalProductItem += HandleGrantDigitalProductItem;
		DraranorCompass.onApplySessionStats += HandleSyncCompassStats;
	}

	private static void HandleGrantDigitalProductItem(string product, int quantity)
	{
		// A product name matching none of coins, a vehicle or a costume grants nothing.
		if (product.CompareTo("coins") == 0)
		{
			GameData.AddMissionCoins(quantity);
			GameData.Save();
			CommonScreen.instance.UpdateCoinDisplay();
		}
		else
		{
			int vehicleIndex = VehicleInfoSet.instance.GetIndex(product);
			if (vehicleIndex != -1)
			{
				GameData.SetVehicleUnlocked(vehicleIndex);
				GameData.Save();
				GameManager.instance.LoadVehicleSelectionScene(false, false);
			}
			else
			{
				int costumeIndex = CostumeInfoSet.instance.GetIndex(product);
				if (costumeIndex != -1)
				{
					GameData.SetCostumeUnlocked(costumeIndex);
					GameData.Save();
					GameManager.instance.LoadCostumeSelectionScene(false);
				}
			}
		}
	}

	private static void HandleSyncCompassStats()
	{
		// No stats are sent while a replay plays.
		if (BrakesReplayManager.PlayingReplay())
		{
			return;
		}
		// Float distances are multiplied by 1000 and truncated, so 12.3456 becomes 12345.
		DraranorCompass.IncrementStat("distance_travelled", (int)(GameData.travelledDistance * 1000f));
		DraranorCompass.IncrementStat("distance_thrown", (int)(GameData.thrownDistance * 1000f));
		DraranorCompass.IncrementStat("height_thrown", (int)(GameData.thrownHeight * 1000f));
		DraranorCompass.IncrementStat("car_flips", GameData.carFlips);
		DraranorCompass.IncrementStat("trees_hit", GameData.treesHit);
		DraranorCompass.IncrementStat("coins_collected", GameData.coinsCollected);
		string[] themeNames = new string[]
		{
			"FailyFields",
			"DustyCanyon",
			"FrostyPeaks",
			"MagicFields",
			"ApocalypseDown",
			"Halloween",
			"Christmas"
		};
		// Index 2 gives "theme_runs_FrostyPeaks", and an index outside the list gives the stat
		// name "theme_runs_".
		string themeName = (ThemeInfo.currentIndex >= themeNames.Length || ThemeInfo.currentIndex < 0) ? string.Empty : themeNames[ThemeInfo.currentIndex];
		DraranorCompass.IncrementStat("theme_runs_" + themeName, 1);
	}
}
