/*
 * Checks the path from launch to play. It covers splash loading and the scene switch, startup
 * analytics, the present timer, the first-run landing, deep links, screen changes on a crash,
 * screenshot mode, app pause, the more-games screen and the speedometer. Play.Start is used when
 * the boot itself is under test; Boot or BootToHome when it is only the starting point.
 * RoundsMissionProgress reads one mission's ratio through the achievement stub callback.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start: boot splash, start and landing screens, the HUD, the "more games" screen, the speedometer.
/// </summary>
public class StartTests : GameTest
{
	[Fact]
	public void BootLoadsTheGameAndShowsTheStartScreenAfterTheSplashClip()
	{
		Save(GameData.GameFlag.FirstRunComplete);
		ThemeInfo.SetThemePreference(2);
		Play.Start();
		var bar = Find<Image>("Splash/LoadingBar");

		EngineHost.Seconds(2f);
		Assert.Equal(0.5f, bar.fillAmount, 2);
		Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
		Assert.True(GameData.GetFlag(GameData.GameFlag.FirstRunComplete));
		Assert.NotNull(Global.instance);
		Assert.NotNull(BrakesBundleManager.bundles);
		Assert.Equal(2, ThemeInfo.currentIndex);
		Assert.NotNull(WorldBuilder.sections);
		Assert.NotNull(SkyboxRenderer.skybox);

		EngineHost.Seconds(1.9f);
		Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
		EngineHost.Seconds(0.2f);
		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		Assert.False(Shown("/Splash"));
		Assert.True(Global.instance != null);
		Assert.Equal(HUDManager.Screen.Start, HUDManager.instance.GetCurrentScreen());
		NoErrors();
	}

	[Fact]
	public void EachLaunchSendsTheSavesStartupStatsOnceTheGameSceneHasLoaded()
	{
		GameData.Load();
		GameData.AddPresentCoins(1234);
		GameData.AddDistanceFromReward(2500);
		GameData.SetCostumeUnlocked(9);
		GameData.Save();
		// The save's created timestamp is set to 20 days ago. The pattern replaces everything up
		// to the next comma, and 20 days is 2 whole weeks, hence saveAgeInWeeks=2.
		string created = "\"created\":" + DateTime.UtcNow.AddDays(-20).Ticks;
		PlayerPrefs.SetString("gamedata", Regex.Replace(PlayerPrefs.GetString("gamedata"), "\"created\":[^,]+", created));
		Boot();
		Assert.Equal("UnityAnalytics Startup {saveAgeInWeeks=2, coinsInBank=1234, mapDistance=2500, costumesOwned%=50, vehiclesOwned%=27, " +
			"iapAnything=False, adsPurchased=False, coinDoublerPurchased=False, distanceDoublerPurchased=False, failyMileClubPurchased=None}",
			AnalyticsLog.events.Single(e => e.StartsWith("UnityAnalytics Startup")));

		// A restart within the same launch must not send a second Startup event.
		GameManager.instance.Restart(true, true);
		EngineHost.Seconds(1f);
		Assert.Single(AnalyticsLog.events, e => e.StartsWith("UnityAnalytics Startup"));
	}

	[Fact]
	public void StartScreenShowsThePresentTimerOrReady()
	{
		Boot();
		Assert.Equal("Present ready!", TextAt("Canvas/StartScreen/Splash/Present/Text"));

		Restart();
		GameData.Load();
		GameData.SetPresentCollected();
		GameData.Save();
		Boot();
		Assert.Equal("Next present in 5h 59m", TextAt("Canvas/StartScreen/Splash/Present/Text"));

		Restart();
		GameData.Load();
		PresentDueIn(TimeSpan.FromSeconds(30));
		Boot();
		Assert.Equal("Next present in 0h 00m", TextAt("Canvas/StartScreen/Splash/Present/Text"));
	}

	[Fact]
	public void FirstRunGetsTheLockedDownLandingAndItsPlayStartsTheGame()
	{
		Play.Start();
		while (SceneManager.GetActiveScene().buildIndex != 1)
			EngineHost.Frame();
		EngineHost.Frame();
		EngineHost.Tap();
		Assert.False(Shown("Canvas/StartScreen/Landing"));

		EngineHost.Seconds(0.5f);
		EngineHost.Tap();
		Assert.True(Shown("Canvas/StartScreen/Landing"));
		Assert.False(Shown("Canvas/StartScreen/Splash"));
		Assert.False(Shown("Canvas/StartScreen/Landing/ButtonRow/Customization"));
		Assert.False(Find<Button>("Canvas/StartScreen/Landing/ButtonRow/Start/Empty").interactable);
		Assert.False(Find<Button>("Canvas/StartScreen/Landing/ButtonRow/Start/Add").interactable);
		Assert.False(Find<TweenColor>("Canvas/StartScreen/Landing/ButtonRow/Start/Empty").enabled);
		Assert.Equal(0.5f, Find<Image>("Canvas/StartScreen/Landing/ButtonRow/Start/Empty/Icon").color.a);
		Assert.True(Shown("Canvas/StartScreen/Landing/ButtonRow/Start/Play/TutorialHand"));
		Assert.False(Find<CanvasGroup>("Canvas/StartScreen/Landing/NotificationArea").interactable);

		// Play still shows the vehicle and starts the game even though it was hidden first.
		GameManager.instance.HideVehicle();
		Assert.True(Click("Canvas/StartScreen/Landing/Play"));
		EngineHost.Seconds(0.5f);
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
		Assert.True(GameManager.instance.playerVehicle.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void ReturningPlayerFadesToHomeAndBackAsksForTheHomeScreenOfTheOS()
	{
		BootToHome();
		Assert.False(GameManager.instance.playerVehicle.gameObject.activeSelf);

		HUDManager.instance.GoToScreen(HUDManager.Screen.Start);
		Play.Key("BACK");
		Assert.True(Logged("Android: android.content.Intent.addCategory(android.intent.category.HOME)"));
		Assert.True(Logged("startActivity(android.content.Intent)"));
	}

	[Fact]
	public void DeepLinksGoToTheirHandlersAndAChallengeHoldsTheSplash()
	{
		Boot();
		NativeDeepLinks.Open("failybrakes://challenge/replay42");
		EngineHost.Frame();
		Assert.Equal("replay42", Find<ChallengeScreen>("Canvas/StartScreen/Challenge").replayId);

		EngineHost.Tap();
		EngineHost.Seconds(0.5f);
		Assert.True(Shown("Canvas/StartScreen/Splash"));
		Click("Canvas/StartScreen/Challenge/Panel/Close");
		EngineHost.Tap();
		Assert.False(Shown("Canvas/StartScreen/Splash"));

		// A link with another scheme and one with an unknown host both leave Start current, and
		// the unknown host is logged. Run chains link, frames and show.
		Run("link", "other://vehicle/fb.vehicle.pickup", "link", "failybrakes://nothing/x");
		Assert.True(Logged("No handler for deep link failybrakes://nothing/x"));
		Assert.Equal(HUDManager.Screen.Start, HUDManager.instance.GetCurrentScreen());
		string shown = Run("link", "failybrakes://vehicle/fb.vehicle.pickup", "frames", "50", "show");
		Assert.Contains("Canvas/GaragePanel/VehicleGarage/Item/Text: \"Pickup\"", shown);
	}

	[Fact]
	public void HudShowsOneScreenAndACrashInGameEndsTheRoundOnce()
	{
		BootToHome();
		var hud = HUDManager.instance.transform;
		Play.Crash();
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());

		MissionsSystem.RefreshActiveMissions(true);
		HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
		GameManager.instance.StartGameIntro();
		Play.Crash();
		Assert.Equal(HUDManager.Screen.Crashed, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetLastScreen());
		EngineHost.Seconds(2.9f);
		Assert.Equal(HUDManager.Screen.Crashed, HUDManager.instance.GetCurrentScreen());
		EngineHost.Seconds(0.2f);
		Assert.Equal(HUDManager.Screen.GameOver, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(1f / 3f, RoundsMissionProgress(), 3);
		HUDManager.instance.GoToEndScreen();
		Assert.Equal(1f / 3f, RoundsMissionProgress(), 3);

		Assert.Equal(new[] { "GameOverScreen" }, Array.FindAll(Play.screenNames, name => hud.Find(name).gameObject.activeSelf));
		NoErrors();
	}

	/// <summary>
	/// Returns −1 unless a stub with id rounds.3 is reported; the count callback is ignored.
	/// </summary>
	static float RoundsMissionProgress()
	{
		float progress = -1f;
		MissionsSystem.CreateAchievementStubs(count => { }, (id, name, description, ratio, rewards, qtys, icon) => { if (id == "rounds.3") progress = ratio; });
		return progress;
	}

	[Fact]
	public void CliffInScreenshotModeDoesNotShowTheCrashScreen()
	{
		BootToHome();
		HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
		GameManager.instance.StartGameIntro();
		GameManager.instance.ScreenshotMode();
		Assert.Equal(HUDManager.Screen.Screenshot, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(0f, Time.timeScale);

		var cliff = Play.Make("Cliff", typeof(BoxCollider));
		cliff.tag = "Cliff";
		GameManager.instance.playerVehicle.SendMessage("OnTriggerEnter", cliff.GetComponent<Collider>());
		Assert.Equal(HUDManager.Screen.Screenshot, HUDManager.instance.GetCurrentScreen());

		GameManager.instance.ScreenshotMode();
		Assert.Equal(HUDManager.Screen.Crashed, HUDManager.instance.GetCurrentScreen());
	}

	[Fact]
	public void AppPauseDuringARunShowsThePauseScreen()
	{
		BootToHome();
		Run("pause");
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
		Run("resume");

		GameManager.TriggerGameStart();
		Run("pause", "frames", "10");
		Assert.Equal(HUDManager.Screen.Pause, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(0f, Time.timeScale);
		Run("resume");
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
	}

	[Fact]
	public void MoreGamesScreenOpensStorePagesAndGoesBack()
	{
		BootToHome();
		HUDManager.instance.GoToScreen(HUDManager.Screen.Draranor);
		HUDManager.instance.GoToScreen(HUDManager.Screen.Credits);
		HUDManager.instance.GoToScreen(HUDManager.Screen.Draranor);
		const string content = "Canvas/DraranorScreen/Landscape/Scroll View/Viewport/Content/";
		Assert.False(Shown(content + "FB"));
		Assert.True(Click(content + "FR"));
		Assert.True(Logged("OpenURL: https://play.google.com/store/apps/details?id=com.example.failybikes"));
		Assert.Contains(AnalyticsLog.events, e => e == "UnityAnalytics DraranorScreenBanner {game=FailyRider, result=Accepted}");
		Click("Canvas/DraranorScreen/Landscape/Twitter");
		Assert.True(Logged("OpenURL: https://twitter.com/examplestudio"));

		Play.Key("BACK");
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());

		HUDManager.instance.GoToScreen(HUDManager.Screen.Draranor);
		Assert.True(Click("Canvas/DraranorScreen/Back"));
		Assert.Equal(HUDManager.Screen.Settings, HUDManager.instance.GetCurrentScreen());
		Assert.Equal("UI_Button_Back", AudioManager.instance.GetComponent<AudioSource>().clip.name);
	}

	[Fact]
	public void SpeedoNeedleFollowsTheVehicleSpeedWithinItsAngles()
	{
		BootToHome();
		HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
		var needle = GameObject.Find("Canvas/GameScreen/Speedo/Needle").transform;
		var body = GameManager.instance.playerVehicle.rBody;

		body.velocity = new Vector3(0, 0, 12.5f);
		EngineHost.Frame();
		Assert.Equal(60f, needle.localEulerAngles.z, 2);
		body.velocity = new Vector3(0, 0, 100f);
		EngineHost.Frame();
		Assert.Equal(240f, needle.localEulerAngles.z, 2);

		// Records the smallest angle seen on each frame. A minimum of 0 shows the needle falls to
		// the bottom of its range at rest before driving brings it to 120°.
		float least = 360f;
		IEnumerator Watch()
		{
			for (;;)
			{
				least = Mathf.Min(least, needle.localEulerAngles.z);
				yield return null;
			}
		}
		body.velocity = Vector3.zero;
		GameManager.instance.StartCoroutine(Watch());
		Run("drive", "20", "frames", "1");
		Assert.Equal(0f, least, 2);
		Assert.Equal(120f, needle.localEulerAngles.z, 2);
	}
}
