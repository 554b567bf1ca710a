/*
 * Drives the game's Analytics calls directly and compares what lands in AnalyticsLog.events with
 * the expected lines, each of which starts with a service name. Sent keeps the entries with a
 * given prefix in their logged order, and some tests compare the whole log instead. xUnit builds a
 * new instance for each test, so the constructor's objects exist before every test.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Analytics: each rule group, read from the analytics stand-ins' one event log.
/// </summary>
public class AnalyticsTests : EngineTest
{
	public AnalyticsTests()
	{
		Play.Make("GoogleAnalytics", typeof(GoogleAnalyticsV4));
		Play.Make("GameManager", typeof(GameManager));
	}

	static string[] Sent(string prefix)
	{
		return AnalyticsLog.events.Where(e => e.StartsWith(prefix)).ToArray();
	}

	[Fact]
	public void CoinsAreSentInWholeTensAndFlushedWhole()
	{
		// Organic coins reach 18 by the third call, and the expected log holds one send of 10; the
		// doubled 25 sends 20. The flush then sends the 8 and 5 that are left, and a second flush,
		// with nothing left, still sends two entries of 0.
		Analytics.AddCoinsForRun(7, false);
		Analytics.AddCoinsForRun(3, false);
		Assert.Empty(Sent("GameAnalytics"));
		Analytics.AddCoinsForRun(8, false);
		Analytics.AddCoinsForRun(25, true);
		Assert.Equal(new[] { "GameAnalytics Source Coins 10 CoreGameplay TrackCoin", "GameAnalytics Source Coins 20 CoreGameplay TrackCoinDoubler" }, Sent("GameAnalytics"));

		AnalyticsLog.events.Clear();
		Analytics.FlushAggregatedCoins();
		Analytics.FlushAggregatedCoins();
		Assert.Equal(new[] { "GameAnalytics Source Coins 8 CoreGameplay TrackCoin", "GameAnalytics Source Coins 5 CoreGameplay TrackCoinDoubler",
			"GameAnalytics Source Coins 0 CoreGameplay TrackCoin", "GameAnalytics Source Coins 0 CoreGameplay TrackCoinDoubler" }, Sent("GameAnalytics"));
	}

	[Fact]
	public void DistanceIsSentInThousandsAndFlushedInFiftiesKeepingTheRest()
	{
		// Organic 1000 then 730 sends 1000 and leaves 730; the doubled 2500 sends 2000 and leaves
		// 500. The flush sends 700 and 500, each cut to a multiple of 50. The 30 that is kept
		// makes the next 1000 reach 1030, which sends 1000.
		Analytics.AddDistanceForRun(1000, false);
		Assert.Empty(Sent("GameAnalytics"));
		Analytics.AddDistanceForRun(730, false);
		Analytics.AddDistanceForRun(2500, true);
		Assert.Equal(new[] { "GameAnalytics Source Distance 1000 CoreGameplay DistanceOrganic", "GameAnalytics Source Distance 2000 CoreGameplay DistanceDoubler" }, Sent("GameAnalytics"));

		AnalyticsLog.events.Clear();
		Analytics.Flush();
		Analytics.AddDistanceForRun(1000, false);
		Assert.Equal(new[] { "GoogleAnalytics dispatch", "UnityAnalytics flush" }, AnalyticsLog.events.Take(2));
		Assert.Equal(new[] { "GameAnalytics Source Distance 700 CoreGameplay DistanceOrganic", "GameAnalytics Source Distance 500 CoreGameplay DistanceDoubler",
			"GameAnalytics Source Distance 1000 CoreGameplay DistanceOrganic" }, Sent("GameAnalytics Source Distance"));
	}

	[Fact]
	public void IAPBonusesAreCreditedOnceEvenAfterARestart()
	{
		// The repeated car 3 is credited only once, and car 51 is labelled Monty; the credited car
		// ids are stored as a comma list in PlayerPrefs.
		Analytics.ApplyIAPBonusCar(3, 500);
		Analytics.ApplyIAPBonusCar(51, 900);
		Analytics.ApplyIAPBonusCar(3, 500);
		Analytics.ApplyIAPBonusCostume(3, 200);
		Assert.Equal(new[] { "GameAnalytics Source Coins 500 IAP IAPBonusCar", "GameAnalytics Source Coins 900 IAP IAPBonusMonty", "GameAnalytics Source Coins 200 IAP IAPBonusCostume" }, Sent("GameAnalytics"));
		Assert.Equal("3,51", PlayerPrefs.GetString("analytics.iap-bonus-car"));

		// After Save and Restart, only costume 4's credit is expected, so car 51 and costume 3,
		// which were credited before, are not credited again.
		PlayerPrefs.Save();
		Restart();
		Analytics.ApplyIAPBonusCar(51, 900);
		Analytics.ApplyIAPBonusCostume(3, 200);
		Analytics.ApplyIAPBonusCostume(4, 200);
		Assert.Equal(new[] { "GameAnalytics Source Coins 200 IAP IAPBonusCostume" }, Sent("GameAnalytics"));
	}

	[Fact]
	public void RewardsFallIntoTheirBrackets()
	{
		// The labels name brackets, not amounts: 100 milestone coins fall under Milestone150, 49
		// mission coins under MissionCoin50 and 1200 miles under MissionDistance1500. Both prize
		// calls sink a fixed 200.
		foreach (string coins in new[] { "50", "75", "100", "400" })
			Analytics.MilestoneCoins(coins);
		foreach (int coins in new[] { 49, 120, 400 })
			Analytics.MissionCoins(coins);
		foreach (int miles in new[] { 1000, 1200, 2000 })
			Analytics.MissionMiles(miles);
		Analytics.PrizeCollected(-1);
		Analytics.PrizeCollected(40);
		Assert.Equal(new[] {
			"GameAnalytics Source Coins 50 Milestone Milestone50", "GameAnalytics Source Coins 75 Milestone Milestone75",
			"GameAnalytics Source Coins 100 Milestone Milestone150", "GameAnalytics Source Coins 400 Milestone Milestone200",
			"GameAnalytics Source Coins 49 Missions MissionCoin50", "GameAnalytics Source Coins 120 Missions MissionCoin100",
			"GameAnalytics Source Coins 400 Missions MissionCoin150",
			"GameAnalytics Source Distance 1000 Missions MissionDistance1000", "GameAnalytics Source Distance 1200 Missions MissionDistance1500",
			"GameAnalytics Source Distance 2000 Missions MissionDistance2000",
			"GameAnalytics Sink Coins 200 PrizeSpin PrizeFields", "GameAnalytics Sink Coins 200 PrizeSpin PrizeSeasonal" }, Sent("GameAnalytics"));
	}

	[Fact]
	public void IAPProductsMapToTheirItemIdsAndUnknownOnesAreDropped()
	{
		ShopItemDataSet.ShopItemData Item(ShopItemDataSet.ShopItemData.ConsumableType type, int value)
		{
			return new ShopItemDataSet.ShopItemData { type = type, value = value };
		}
		// No entry is expected for 1300 coins, for SHIELD or for Ability.None; the armor powerup
		// counts as 1 under CoreGameplay.
		Analytics.IAPResource(Item(ShopItemDataSet.ShopItemData.ConsumableType.COINS, 1200));
		Analytics.IAPResource(Item(ShopItemDataSet.ShopItemData.ConsumableType.COINS, 1300));
		Analytics.IAPResource(Item(ShopItemDataSet.ShopItemData.ConsumableType.MILES, 75000));
		Analytics.IAPResource(Item(ShopItemDataSet.ShopItemData.ConsumableType.ROCKETS, 16));
		Analytics.IAPResource(Item(ShopItemDataSet.ShopItemData.ConsumableType.PACK, 5));
		Analytics.IAPResource(Item(ShopItemDataSet.ShopItemData.ConsumableType.SHIELD, 6));
		Analytics.TrackPowerup(Vehicle.Ability.Armor);
		Analytics.TrackPowerup(Vehicle.Ability.None);
		Assert.Equal(new[] {
			"GameAnalytics Source Coins 1200 IAP CoinPack1200", "GameAnalytics Source Distance 75000 IAP DistanceBoost75000",
			"GameAnalytics Source Powerup 16 IAP MissilePack16", "GameAnalytics Source Powerup 5 IAP MultiPack5",
			"GameAnalytics Source Powerup 1 CoreGameplay TrackArmor" }, Sent("GameAnalytics"));
	}

	[Fact]
	public void ScreenTimeIsReportedOnlyAfterAQuarterSecondAndNotWhilePaused()
	{
		// The first Screen entries appear only on the fourth OpenScreen, after the 300 ms wait,
		// and report 0 to both Unity and Google.
		Analytics.OpenScreen("Home");
		Analytics.OpenScreen("Settings");
		Assert.Empty(Sent("UnityAnalytics Screen"));

		Thread.Sleep(300);
		Analytics.OpenScreen("Home");
		Assert.Empty(Sent("UnityAnalytics Screen"));
		Analytics.OpenScreen("Game");
		Assert.Equal(new[] { "UnityAnalytics Screen {timeSpent=0}" }, Sent("UnityAnalytics Screen"));
		Assert.Equal(new[] { "GoogleAnalytics Screen timeSpent 0 seconds 0" }, Sent("GoogleAnalytics Screen"));

		// 1200 ms paused plus 300 ms running still reports 0, so paused time is not counted.
		EngineHost.ApplicationPause(true);
		Thread.Sleep(1200);
		EngineHost.ApplicationPause(false);
		Thread.Sleep(300);
		Analytics.OpenScreen("Home");
		Assert.Equal("UnityAnalytics Screen {timeSpent=0}", Sent("UnityAnalytics Screen").Last());
	}

	[Fact]
	public void StartupStatsAreBucketedForGoogleAndExactForUnity()
	{
		// Twenty days become 2 weeks. Google gets bucketed values: 1234 coins as 1200, 2500 as
		// 2000m, 47% as 40%. Unity gets the exact values, and AppsFlyer gets only the save age.
		GameData.Load();
		Analytics.LogStartup(DateTime.UtcNow.AddDays(-20), 2500, 1234, 47, 5);
		Assert.Equal(new[] {
			"GoogleAnalytics Startup saveAgeInWeeks 2 weeks 0", "GoogleAnalytics Startup coinsInBank 1200 coins 0",
			"GoogleAnalytics Startup mapDistance 2000m 0", "GoogleAnalytics Startup costumesOwned 40% 0",
			"GoogleAnalytics Startup vehiclesOwned 0% 0", "GoogleAnalytics Startup iapAnything no 0",
			"GoogleAnalytics Startup adsPurchased no 0", "GoogleAnalytics Startup coinDoublerPurchased no 0",
			"GoogleAnalytics Startup distanceDoublerPurchased no 0", "GoogleAnalytics Startup failyMileClubPurchased None 0" }, Sent("GoogleAnalytics"));
		Assert.Contains("UnityAnalytics Startup {saveAgeInWeeks=2, coinsInBank=1234, mapDistance=2500, costumesOwned%=47, vehiclesOwned%=5", AnalyticsLog.events.Single(e => e.StartsWith("UnityAnalytics")));
		Assert.Equal(new[] { "AppsFlyer Startup {saveAgeInWeeks=2}" }, Sent("AppsFlyer"));
	}

	[Fact]
	public void GameOverReportsToEveryServiceWithTheThemeAndOrientation()
	{
		// Theme 1 is logged as theme.canyon, and true gives the type Ghost. 1234.5 goes to Unity
		// as 1234 and to Google and AppsFlyer as 1200m. The whole log is compared, so the order of
		// the entries matters.
		ThemeInfo.SetTheme(1);
		Analytics.GameOver(1234.5f, true);
		Assert.Equal(new[] {
			"GoogleAnalytics Game GameOverGhost 1200m 0", "UnityAnalytics GameOver {type=Ghost, travelled=1234}",
			"UnityAnalytics GameOverV2 {type=Ghost, travelled=1234}", "UnityAnalytics GameOverV3 {type=Ghost, travelled=1234}",
			"AppsFlyer Game {GameOverGhost=1200m}", "GoogleAnalytics ThemeUsed theme.canyon Ghost 0",
			"UnityAnalytics ThemeUsed {theme=theme.canyon, type=Ghost}", "GoogleAnalytics OrientationUsed LandscapeLeft  0",
			"UnityAnalytics OrientationUsed {value=LandscapeLeft}" }, AnalyticsLog.events);
	}
}
