/*
 * Checks the Home screen over the world map for a returning player. It covers which location menu
 * opens first, Home's buttons and their fades, notifications, purchase status, the update lock,
 * map pins, milestone and unlock popups, the daily present, the back key and the mission badge.
 * Driven writes the save before boot, and ToHome boots, taps past Start and waits until Home is
 * current. Pins and PinLabels read the map's pins in child order, and the tests otherwise reach
 * into screens by scene path.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Home screen over the world map, for a returning player.
/// </summary>
public class HomeTests : GameTest
{
	const string Home = "Canvas/HomeScreen";
	const string Map = "Canvas/WorldMap";
	const string Menu = Map + "/LocationMenu";

	/// <summary>
	/// A returning player's save with this much road driven, all of it already shown on the map.
	/// </summary>
	static void Driven(float distance, float applied)
	{
		// Only FirstRunComplete is set, unlike the garage and menu helpers, so the second-run flag
		// stays off.
		Save(GameData.GameFlag.FirstRunComplete);
		GameData.AddDistanceFromReward((int)distance);
		// An applied total below the driven distance leaves a gap that the map animates on
		// arrival; ProgressAnimatesMilestonesAndTheUnlockedLocation passes 1200 and 0 for this.
		GameData.SetAppliedDistanceTotal(applied);
		GameData.Save();
	}

	/// <summary>
	/// The tap leaves the Start screen, and three seconds cover the fade. The assert fails the
	/// calling test at this point if Home was not reached.
	/// </summary>
	static void ToHome()
	{
		Boot();
		EngineHost.Tap();
		EngineHost.Seconds(3f);
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
	}

	static UIMapLocation[] Pins()
	{
		return GameObject.Find(Map + "/Area/Viewport/Content").GetComponentsInChildren<UIMapLocation>();
	}

	/// <summary>
	/// The pins' labels, in road order; null where a label is hidden.
	/// </summary>
	static string[] PinLabels()
	{
		// Each pin's Completion child holds its label; an inactive one yields null, and a pin
		// without that child would throw.
		return GameObject.Find(Map + "/Area/Viewport/Content/LocationPins").transform.GetChildren()
			.Select(icon => icon.Find("Completion")).Select(t => t.gameObject.activeSelf ? t.GetComponent<Text>().text : null).ToArray();
	}

	/// <summary>
	/// Preference 1 is unlocked at 1500, so its menu opens first. The viewport is resized to 600
	/// before leaving and coming back, so the scroll position checked afterwards is worked out for
	/// that height, and because the menu was hidden it stays closed on return.
	/// </summary>
	[Fact]
	public void HomeOpensTheMapAtTheUnlockedPreferenceAndReopensItWhereItWas()
	{
		Driven(1500, 1500);
		ThemeInfo.SetThemePreference(1);
		ToHome();
		Assert.Equal("Dusty Canyon", TextAt(Menu + "/PinArea/Name"));

		Find<UIMapLocationMenu>(Menu).HideWithSfx();
		EngineHost.Seconds(1f);
		Find<ScrollRect>(Map + "/Area").viewport.sizeDelta = new Vector2(1920, 600);
		HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		Assert.False(Shown(Map));
		HUDManager.instance.GoToScreen(HUDManager.Screen.Home);
		EngineHost.Seconds(3f);
		Assert.True(Shown(Map));
		Assert.False(Shown(Menu));
		// Its pin, 390 up the 1080 content, is centred in the 600 viewport: (390 - 300) / (1080 - 600).
		Assert.Equal(0.1875f, Find<ScrollRect>(Map + "/Area").verticalNormalizedPosition, 3);
		NoErrors();
	}

	/// <summary>
	/// At 500 driven, location 3 is locked, so location 0 opens instead and the stored preference
	/// reads back as 0.
	/// </summary>
	[Fact]
	public void ALockedPreferenceOpensLocationZeroAndIsSaved()
	{
		Driven(500, 500);
		ThemeInfo.SetThemePreference(3);
		ToHome();
		Assert.Equal("Faily Fields", TextAt(Menu + "/PinArea/Name"));
		Assert.Equal(0, ThemeInfo.GetThemePreference());
	}

	/// <summary>
	/// Preference 5 is kept as it is, and the menu shows Dusty Canyon, which is unlocked at 1500.
	/// </summary>
	[Fact]
	public void ASeasonalPreferenceOpensWhenItsRoadLocationIsUnlocked()
	{
		Driven(1500, 1500);
		ThemeInfo.SetThemePreference(5);
		ToHome();
		Assert.Equal(5, ThemeInfo.GetThemePreference());
		Assert.Equal("Dusty Canyon", TextAt(Menu + "/PinArea/Name"));
	}

	[Fact]
	public void HomeButtonsFadeToTheirScreens()
	{
		Driven(0, 0);
		ToHome();
		// Each button plays the select sound at once but leaves Home current. The screen changes
		// only after 0.2 s of fade, and after another 0.2 s the fader is fully transparent. Every
		// pass first returns to Home and waits 3 s so the previous fade has ended.
		foreach (var (button, screen) in new[] { ("Missions", HUDManager.Screen.Missions), ("SettingsButton", HUDManager.Screen.Settings), ("IAPShopButton", HUDManager.Screen.IAPShop) })
		{
			HUDManager.instance.GoToScreen(HUDManager.Screen.Home);
			EngineHost.Seconds(3f);
			Assert.True(Click(Home + "/Main/" + button));
			Assert.Equal("UI_Select", AudioManager.instance.GetComponent<AudioSource>().clip.name);
			Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
			EngineHost.Seconds(0.2f);
			Assert.Equal(screen, HUDManager.instance.GetCurrentScreen());
			EngineHost.Seconds(0.2f);
			Assert.Equal(0f, Find<CanvasGroup>("Canvas/Fader").alpha);
		}

		// After a restart and a boot with no Start tap, going straight to Home is expected to
		// leave the Missions button hidden.
		Restart();
		Boot();
		HUDManager.instance.GoToScreen(HUDManager.Screen.Home);
		Assert.False(Shown(Home + "/Main/Missions"));
	}

	[Fact]
	public void NotificationsShowTheirCountAndOpenInTheDialog()
	{
		Driven(0, 0);
		ToHome();
		Find<UIMapLocationMenu>(Menu).Hide();
		Assert.False(Shown(Home + "/Main/NotificationsButton"));
		DraranorMessages.AddNotification(new DraranorMessages.Notification { title = "Hello", message = "A new road is open" });
		DraranorMessages.AddNotification(new DraranorMessages.Notification { title = "Sale", message = "Coins half price" });
		Assert.Equal("2", TextAt(Home + "/Main/NotificationsButton/Counter/text"));

		Click(Home + "/Main/NotificationsButton");
		Assert.True(Shown(Home + "/Main/NotificationArea"));
		Click(Home + "/Main/NotificationArea/ScreenDimmer");
		Assert.False(Shown(Home + "/Main/NotificationArea"));

		Click(Home + "/Main/NotificationsButton");
		var items = GameObject.Find(Home + "/Main/NotificationArea/List").transform.GetChildren().Where(t => t.gameObject.activeSelf).ToArray();
		Assert.Equal(new[] { "Hello", "Sale" }, items.Select(t => t.Get<Text>("Text").text));
		// Opening the first notification shows its message in the dynamic dialog while the drawer
		// stays open, and Option0 closes the dialog.
		EngineHost.Click(items[0].GetComponent<Button>());
		Assert.Equal("A new road is open", TextAt("Canvas/DynamicDialog/Dialog/Message"));
		Assert.True(Shown(Home + "/Main/NotificationArea"));
		EngineHost.Click(GameObject.Find("Canvas/DynamicDialog/Dialog/Options/Option0").GetComponent<Button>());
		Assert.False(Shown("Canvas/DynamicDialog"));

		// Once both have been opened, the drawer and the notifications button are expected to be
		// hidden.
		EngineHost.Click(items[1].GetComponent<Button>());
		Assert.False(Shown(Home + "/Main/NotificationArea"));
		Assert.False(Shown(Home + "/Main/NotificationsButton"));
	}

	[Fact]
	public void PurchaseStatesShowTheirTextAndPurchasingBlocksInput()
	{
		Driven(0, 0);
		ToHome();
		var hud = Find<CanvasGroup>("Canvas");
		StoreManager.SimulateTransactionForTest("fb.coinpack.1", StoreManager.SKPaymentTransactionState.Purchasing);
		Assert.Equal("Purchasing...", TextAt(Home + "/TransactionStatus/Text"));
		Assert.False(hud.interactable);
		foreach (var (state, text) in new[] { (StoreManager.SKPaymentTransactionState.Deferred, "Purchase waiting for approval"),
			(StoreManager.SKPaymentTransactionState.Purchased, "Purchase successful!"), (StoreManager.SKPaymentTransactionState.Failed, "Purchase failed"),
			(StoreManager.SKPaymentTransactionState.Canceled, "Purchase failed") })
		{
			StoreManager.SimulateTransactionForTest("fb.coinpack.1", state);
			Assert.True(hud.interactable);
			Assert.Equal(text, TextAt(Home + "/TransactionStatus/Text"));
			EngineHost.Seconds(2.1f);
			Assert.False(Shown(Home + "/TransactionStatus"));
		}
	}

	[Fact]
	public void ALockedVersionShowsOnlyTheUpdateLock()
	{
		Driven(0, 0);
		Boot();
		GameManager.gameVersionLocked = true;
		HUDManager.instance.GoToScreen(HUDManager.Screen.Home);
		EngineHost.Seconds(1f);
		Assert.False(Shown(Home + "/Main"));
		Assert.False(Shown(Map));
		Assert.False(Shown("Canvas/CommonScreen"));
		Assert.Equal("Version 1.0: please update to keep playing", TextAt(Home + "/UpdateLock/version"));
		Click(Home + "/UpdateLock");
		Assert.True(Logged("OpenURL: https://play.google.com/store/apps/details?id=com.example.game"));
	}

	[Fact]
	public void MapShowsTheRoadLockedByDistanceAndOpensAPinsMenu()
	{
		Driven(1500, 1500);
		ThemeInfo.SetThemePreference(0);
		ToHome();
		Find<UIMapLocationMenu>(Menu).HideWithSfx();
		EngineHost.Seconds(6f);
		Assert.Equal(5, Pins().Length);
		Assert.Equal(new[] { "3/5", "2/4", "1500m to go", null, null }, PinLabels());
		Assert.NotNull(Find<RawImage>(Map + "/Area/Viewport/Content/GuidePlate").texture);

		var pins = GameObject.Find(Map + "/Area/Viewport/Content/LocationPins").transform;
		EngineHost.Click(pins.GetChild(2).GetComponent<Button>());
		EngineHost.Seconds(1f);
		Assert.True(Shown(Menu + "/Postcard"));
		Assert.Equal("Frosty Peaks", TextAt(Menu + "/Postcard/Name/Value"));
		Assert.False(Shown(Menu + "/Items/Options"));

		Find<UIMapLocationMenu>(Menu).HideWithSfx();
		EngineHost.Seconds(6f);
		Click(Map + "/Area/Viewport/Content/Extras");
		EngineHost.Seconds(1f);
		Assert.Equal("Parts unknown", TextAt(Menu + "/PinArea/Name"));
		Assert.Equal(1, GameObject.Find(Menu + "/Items/Scrollview/Viewport/Content").transform.GetChildren().Count(t => t.gameObject.activeSelf));
	}

	[Fact]
	public void ProgressAnimatesMilestonesAndTheUnlockedLocation()
	{
		Driven(1200, 0);
		ToHome();
		var milestone = GameObject.Find(Map + "/MilestonePopup");
		Assert.NotNull(milestone);
		// Passing true includes inactive pins, so no pin can hide from the check.
		Assert.All(GameObject.Find(Map + "/Area/Viewport/Content/LocationPins").GetComponentsInChildren<Button>(true), pin => Assert.False(pin.interactable));
		Assert.Equal("50 coins", TextAt(Map + "/MilestonePopup/Panel/Name"));
		Click(Map + "/MilestonePopup/Panel/Options/Done");
		EngineHost.Seconds(2f);
		Assert.Equal("Dusty Canyon", TextAt(Map + "/UnlockPopup/Panel/Name/Value"));
		Click(Map + "/UnlockPopup/Panel/Close");
		Assert.Equal("Buggy", TextAt(Map + "/MilestonePopup/Panel/Name"));
		Click(Map + "/MilestonePopup/Panel/Options/Equip");
		Assert.Equal(3, GameData.GetVehicle());
		EngineHost.Seconds(0.5f);
		Assert.Equal("Cowboy", TextAt(Map + "/MilestonePopup/Panel/Name"));
		Click(Map + "/MilestonePopup/Panel/Options/Done");
		Assert.True(Shown(Map + "/Progress"));
		Click(Map + "/Progress/Skip");
		EngineHost.Seconds(2f);
		Assert.False(Shown(Map + "/Progress"));
		Assert.Equal(1200f, GameData.GetAppliedDistanceTotal());
		NoErrors();
	}

	[Fact]
	public void TheDailyPresentIsGivenAfterARun()
	{
		Driven(0, 0);
		ToHome();
		Assert.False(Shown(Map + "/GiftPopup"));

		HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
		GameManager.instance.StartGameIntro();
		HUDManager.instance.GoToScreen(HUDManager.Screen.Home);
		EngineHost.Seconds(3f);
		Assert.Equal("Daily present!", TextAt(Map + "/GiftPopup/Panel/Header"));
		Assert.Equal("200 coins", TextAt(Map + "/GiftPopup/Panel/Name"));
		Click(Map + "/GiftPopup/Panel/Options/Done");
		Assert.Equal(200, GameData.GetTotalCoinCount());
		Assert.True(GameData.TimeToNextPresent() > TimeSpan.FromHours(5));
		EngineHost.Seconds(1f);
		Assert.Equal("200", TextAt("Canvas/CommonScreen/Coins"));
	}

	[Fact]
	public void BackClosesTheDrawerThenThePopupThenLeavesTheApp()
	{
		Driven(0, 0);
		ToHome();
		DraranorMessages.AddNotification(new DraranorMessages.Notification { title = "Hello", message = "Hi" });
		Click(Home + "/Main/NotificationsButton");
		Play.Key("BACK");
		Assert.False(Shown(Home + "/Main/NotificationArea"));
		Assert.True(Shown(Menu));
		Play.Key("BACK");
		EngineHost.Seconds(6f);
		Assert.False(Shown(Menu));
		Assert.False(Logged("startActivity"));
		Play.Key("BACK");
		Assert.True(Logged("Android: com.unity3d.player.UnityPlayer.currentActivity.startActivity(android.content.Intent)"));
	}

	[Fact]
	public void MissionBadgeShowsPrizeNewOrTheRemainingCount()
	{
		Driven(0, 0);
		ToHome();
		const string badge = Home + "/Main/Missions";
		Assert.True(Shown(badge + "/New"));
		MissionsSystem.RefreshActiveMissions(true);
		Assert.False(Shown(badge + "/New"));
		Assert.Equal("3", TextAt(badge + "/Counter/Text"));

		GameData.travelledDistance = 1000;
		GameData.coinsCollected = 20;
		MissionsSystem.EndRound();
		Assert.Equal("1", TextAt(badge + "/Counter/Text"));
		MissionsSystem.EndRound();
		MissionsSystem.EndRound();
		Assert.True(Shown(badge + "/Prize"));
		Assert.False(Shown(badge + "/Counter"));
	}

	[Fact]
	public void PathsNameTheNthOfSeveralNamesakesAsShowPrintsThem()
	{
		BootToHome();
		EngineHost.Seconds(3f);
		const string pins = Map + "/Area/Viewport/Content/LocationPins/";
		Run("click", Menu + "/Dimmer", "frames", "60");
		Assert.Contains(pins + "Icon#5 [button]", Run("show"));

		Run("click", pins + "Icon#2", "frames", "60");
		Assert.Equal("Dusty Canyon", TextAt(Menu + "/Postcard/Name/Value"));
		Assert.Contains("not clickable", Run("click", pins + "Icon#6"));
	}
}
