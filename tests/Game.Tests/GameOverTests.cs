/*
 * Plays whole runs of the booted game and checks what the game over screen shows and does. This
 * covers distances, coins, presents, missions, the offer, Back, replays, challenges, the
 * leaderboard and sharing against a local replay server. Returning writes a save past the tutorial
 * and taps to Home. Run starts, drives and crashes a run, then waits for the game over screen, and
 * Finish presses Restart to return Home. Tests call them in that order, and CloseMissionPopups
 * clears queued mission popups before the bottom row is used.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The end of a run: the game over screen, missions, restarting, replays, the leaderboard and sharing.
/// </summary>
public class GameOverTests : GameTest
{
	const string Screen = "Canvas/GameOverScreen";
	/// <summary>
	/// Row ends in a slash, so a button name can be appended directly.
	/// </summary>
	const string Row = Screen + "/BottomRowButtons/";

	/// <summary>
	/// A returning player past the tutorial runs, on the Home screen.
	/// </summary>
	static void Returning(int coins = 0, float best = 0f, bool presentDue = false)
	{
		// Both tutorial flags are set, so no tutorial run is played.
		Save(GameData.GameFlag.FirstRunComplete, GameData.GameFlag.SecondRunComplete);
		// The best distance is stored by applying a session with that travelled distance, and the
		// session is then cleared so the next run starts from zero.
		GameData.travelledDistance = best;
		GameData.ApplySessionStats();
		GameData.ResetSessionStats();
		GameData.AddPresentCoins(coins);
		// Unless presentDue is set, the present is marked collected, which starts its timer.
		if (!presentDue)
			GameData.SetPresentCollected();
		GameData.Save();
		Boot();
		EngineHost.Tap();
		EngineHost.Seconds(3f);
	}

	/// <summary>
	/// A run from the map that drives this far, collects these coins and crashes; the game over
	/// screen then shows.
	/// </summary>
	static void Run(float distance, int coins = 0, bool fromMap = true)
	{
		// With fromMap false the start trigger is skipped, for runs the game began itself after
		// Replay, Retry or a challenge.
		if (fromMap)
			GameManager.TriggerGameStart();
		Play.Drive(distance);
		GameData.coinsCollected = coins;
		Play.Crash();
		// The game over screen is current 3.1 seconds after the crash, and 1.5 more seconds let it
		// finish showing.
		EngineHost.Seconds(3.1f);
		Assert.Equal(HUDManager.Screen.GameOver, HUDManager.instance.GetCurrentScreen());
		EngineHost.Seconds(1.5f);
	}

	static void CloseMissionPopups()
	{
		// Click returns false once no Option0 is found, so each queued popup is accepted in turn;
		// two frames let the next one appear.
		while (Click(Screen + "/MissionCompletePopup/Dialog/Options/Option0"))
			EngineHost.Frames(2);
		EngineHost.Seconds(0.5f);
	}

	static void Finish()
	{
		Assert.True(Click(Row + "Restart"));
		EngineHost.Seconds(1f);
	}

	static string[] Dialog(string root)
	{
		return new[] { TextAt(root + "/Dialog/Title"), TextAt(root + "/Dialog/Message") };
	}

	[Fact]
	public void TheRunsEndShowsDistancesRecordsTheRunAndAnimatesTheButtons()
	{
		Returning(best: 150, presentDue: true);
		GameManager.TriggerGameStart();
		Play.Drive(20f);
		Assert.Equal("20", TextAt("Canvas/CommonScreen/Distance"));
		// Moving the vehicle back to startPos must not lower travelledDistance below 20.
		GameManager.instance.playerVehicle.transform.position = GameManager.instance.startPos;
		EngineHost.Frame();
		Assert.Equal(20f, GameData.travelledDistance);
		Run(420.4f, 7, fromMap: false);
		Assert.Equal("420", TextAt(Screen + "/Distances/Last"));
		Assert.Equal("Best: 420m", TextAt(Screen + "/Distances/Best"));
		Assert.True(Shown(Screen + "/Distances/BestDistanceReward"));
		// The total is the earlier best of 150 plus this run's 420.4, so the 20 driven before the
		// move is not counted again.
		Assert.Equal(570.4f, GameData.GetTravelledDistanceTotal(), 2);
		Assert.Equal(7 + 20 + 50, GameData.GetTotalCoinCount());
		Assert.Equal("READY!", TextAt(Screen + "/Present/Text"));
		Assert.Contains("UnityAnalytics GameOver {type=Normal, travelled=420}", AnalyticsLog.events);
		Assert.Contains("UnityAnalytics CoinsCollected {value=7, type=PerRun}", AnalyticsLog.events);
		Assert.Contains("UnityAnalytics GameOver {type=NewBestDistance, travelled=420}", AnalyticsLog.events);
		// The session distance is cleared at the game over.
		Assert.Equal(0f, GameData.travelledDistance);

		var row = new[] { "Leaderboard", "Share", "Replay", "GhostChallenge", "Restart" }.Select(b => GameObject.Find(Row + b).transform).ToArray();
		Assert.All(row, b => Assert.Equal(Vector3.one, b.localScale));
		Click(Row + "Restart");
		EngineHost.Seconds(0.2f);
		// 0.2 seconds after Restart the buttons shrink in a staggered way: Leaderboard, first in
		// the row, is smaller than Restart, which is already below 1.
		Assert.True(row[0].localScale.x < row[4].localScale.x && row[4].localScale.x < 1f);
		EngineHost.Seconds(1.5f);
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
		Assert.Equal("77", TextAt("Canvas/CommonScreen/Coins"));
		// These are Play commands, run through the base Run.
		Run("pause", "resume");
		Assert.Contains("GameAnalytics Source Distance 400 CoreGameplay DistanceOrganic", AnalyticsLog.events);

		GameData.SetPresentCollected();
		Run(500);
		CloseMissionPopups();
		Assert.Equal(new[] { "500", "Best: 500m" }, new[] { TextAt(Screen + "/Distances/Last"), TextAt(Screen + "/Distances/Best") });
		Assert.True(Shown(Screen + "/Distances/BestDistanceReward"));
		// The present was just collected, so the rounded-down wait of the six-hour interval shows
		// 5h 59m.
		Assert.Equal("Next present in 5h 59m", TextAt(Screen + "/Present/Text"));
		Assert.Contains("UnityAnalytics GameOver {type=Normal, travelled=500}", AnalyticsLog.events);
		Finish();
		// With 30 seconds left, the minutes round down to 0h 00m.
		PresentDueIn(TimeSpan.FromSeconds(30));
		Run(90);
		Assert.Equal(new[] { "90", "Best: 500m" }, new[] { TextAt(Screen + "/Distances/Last"), TextAt(Screen + "/Distances/Best") });
		Assert.Equal("Next present in 0h 00m", TextAt(Screen + "/Present/Text"));
		// 90 is below the best of 500, so no best-distance reward shows.
		Assert.False(Shown(Screen + "/Distances/BestDistanceReward"));
		NoErrors();
	}

	[Fact]
	public void AFirstRunsRestartHighlightIsNotAddedOnceTheScreenIsLeft()
	{
		// This starts with no save: a first-time player taps through and presses Play on the
		// landing screen.
		Boot();
		EngineHost.Tap();
		EngineHost.Seconds(0.5f);
		Click("Canvas/StartScreen/Landing/Play");
		Run("frames", "30", "drive", "350", "crash", "frames", "160");
		Assert.Equal("350", TextAt(Screen + "/Distances/Last"));
		Click(Row + "Restart");
		EngineHost.Seconds(2f);
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
		// The Restart highlight must not appear once the game over screen has been left.
		Assert.False(Shown("Canvas/Highlight/Restart"));

		Run(100);
		Click(Row + "Replay");
		EngineHost.Seconds(2f);
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
		NoErrors();
	}

	[Fact]
	public void MissionsProgressWithRunsAndCompletedOnesAndRankUpsPayOut()
	{
		Returning();
		Run(0);
		// The first game over shows the new daily missions note and three active Item rows.
		Assert.Equal("New daily missions!", TextAt(Screen + "/Missions/Note/Text"));
		var names = GameObject.Find(Screen + "/Missions").transform.GetChildren().Where(t => t.gameObject.activeSelf && t.name.StartsWith("Item")).Select(t => t.Get<Text>("Name").text);
		Assert.Equal(new[] { "Sunday drive", "Regular", "Pocket money" }, names);
		Finish();

		// 400m with 25 coins completes two missions; accepting the first pays 50, and the second
		// brings the total to 125.
		Run(400, 25);
		Assert.Equal(new[] { "Mission Complete!", "Sunday drive" }, Dialog(Screen + "/MissionCompletePopup"));
		Assert.True(Shown(Screen + "/MissionCompletePopup/Dialog/Mission"));
		int coins = GameData.GetTotalCoinCount();
		Click(Screen + "/MissionCompletePopup/Dialog/Options/Option0");
		Assert.Equal(coins + 50, GameData.GetTotalCoinCount());
		EngineHost.Frames(2);
		Assert.Equal(new[] { "Mission Complete!", "Pocket money" }, Dialog(Screen + "/MissionCompletePopup"));
		Click(Screen + "/MissionCompletePopup/Dialog/Options/Option0");
		Assert.Equal(coins + 125, GameData.GetTotalCoinCount());
		Assert.Contains("GameAnalytics Source Coins 75 Missions MissionCoin50", AnalyticsLog.events);
		EngineHost.Seconds(1f);
		// One assigned mission is left.
		Assert.Equal(1, MissionsSystem.GetAssignedMissionsRemaining());
		Finish();

		Run(0);
		Finish();
		Run(0);
		// Two more runs complete Regular, and a reward stays owed until its popups are accepted.
		Assert.True(MissionsSystem.RewardOwed());
		Assert.Equal(new[] { "Mission Complete!", "Regular" }, Dialog(Screen + "/MissionCompletePopup"));
		Click(Screen + "/MissionCompletePopup/Dialog/Options/Option0");
		EngineHost.Frames(2);
		// The rank-up popup follows without the mission panel, and together the two pay 50 + 250.
		Assert.Equal(new[] { "Rank Up!", "Rank 2" }, Dialog(Screen + "/MissionCompletePopup"));
		Assert.False(Shown(Screen + "/MissionCompletePopup/Dialog/Mission"));
		Click(Screen + "/MissionCompletePopup/Dialog/Options/Option0");
		Assert.False(MissionsSystem.RewardOwed());
		Assert.Equal(coins + 125 + 50 + 250, GameData.GetTotalCoinCount());
		EngineHost.Seconds(1f);
		Finish();
		Run(0);
		// The next run shows no popup and leaves the coins unchanged.
		Assert.False(Shown(Screen + "/MissionCompletePopup"));
		Assert.Equal(coins + 125 + 50 + 250, GameData.GetTotalCoinCount());
		NoErrors();
	}

	[Fact]
	public void EveryThirdRunOffersAnUpgradeAndBuyingItIsRefused()
	{
		Returning();
		// The first two runs go straight back Home; the third Restart opens the offer.
		for (int i = 0; i < 2; i++)
		{
			Run(0);
			Finish();
			Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
		}
		Run(0);
		Click(Row + "Restart");
		EngineHost.Seconds(0.5f);
		Assert.Equal(new[] { "Special offer", "Double every coin you collect, forever!" }, Dialog(Screen + "/PopupOfferDialog"));
		Assert.Equal("$3.99", TextAt(Screen + "/PopupOfferDialog/Dialog/Options/Option0/Text"));
		Click(Screen + "/PopupOfferDialog/Dialog/Options/Option0");
		Assert.Equal("Purchasing...", TextAt(Screen + "/TransactionStatus/Text"));
		// The screen stops taking input while the purchase is pending; the failure then shows,
		// hides after 2.5 seconds, and the game returns Home.
		Assert.False(Find<CanvasGroup>(Screen).interactable);
		EngineHost.Seconds(1f);
		Assert.Equal("Purchase failed", TextAt(Screen + "/TransactionStatus/Text"));
		Assert.False(GameData.HasCoinDoubler());
		EngineHost.Seconds(2.5f);
		Assert.False(Shown(Screen + "/TransactionStatus"));
		EngineHost.Seconds(1f);
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
		Assert.True(Logged("Ads: no interstitial available"));
	}

	[Fact]
	public void BackRestartsUnlessAPopupIsOpen()
	{
		Returning();
		Run(0);
		// Transform.Find is used because GameObject.Find skips inactive objects, and the popup is
		// still hidden here.
		var retry = GameObject.Find(Screen).transform.Find("RetryGhostPopup").GetComponent<PopupDialog>();
		retry.Show();
		// Back is ignored while the retry popup is open, and again while the share dialog is open.
		Play.Key("BACK");
		EngineHost.Seconds(1f);
		Assert.Equal(HUDManager.Screen.GameOver, HUDManager.instance.GetCurrentScreen());
		retry.Dismiss();
		Click(Row + "Share");
		Play.Key("BACK");
		EngineHost.Seconds(1f);
		Assert.Equal(HUDManager.Screen.GameOver, HUDManager.instance.GetCurrentScreen());
		// Option1 closes the share dialog, after which Back restarts to Home.
		Click("Canvas/DynamicDialog/Dialog/Options/Option1");
		Play.Key("BACK");
		EngineHost.Seconds(1f);
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
	}

	[Fact]
	public void ReplayAndChallengeRestartTheLoopAndALostChallengeOffersARetry()
	{
		Returning();
		Run(0);
		Finish();
		Run(300);
		CloseMissionPopups();
		// The challenge races the ghost of the 300m run.
		Click(Row + "GhostChallenge");
		EngineHost.Seconds(1f);
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
		Assert.True(BrakesReplayManager.ChallengingReplay());
		Assert.Equal(300f, BrakesReplayManager.ghostReplay.distance);

		// 200m loses to the 300m ghost, so Retry is offered and keeps the same ghost.
		Run(200, fromMap: false);
		Assert.True(Shown(Screen + "/RetryGhostPopup"));
		Click(Screen + "/RetryGhostPopup/Dialog/Options/Retry");
		EngineHost.Seconds(1f);
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(300f, BrakesReplayManager.ghostReplay.distance);

		// After declining, Replay plays the 100m run back with the player's vehicle as a ghost.
		Run(100, fromMap: false);
		Click(Screen + "/RetryGhostPopup/Dialog/Options/No");
		Click(Row + "Replay");
		EngineHost.Seconds(1f);
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
		Assert.True(BrakesReplayManager.PlayingReplay());
		Assert.Equal(100f, BrakesReplayManager.currentReplay.distance);
		Assert.True(GameManager.instance.playerVehicle.bGhost);

		Run(0, fromMap: false);
		CloseMissionPopups();
		// After a replayed run Share is hidden; after a normal run it shows again.
		Assert.False(Shown(Row + "Share"));
		Finish();
		Run(50);
		Assert.True(Shown(Row + "Share"));
		NoErrors();
	}

	[Fact]
	public void LeaderboardAsksToSignInOrReportsAndOpensTheBoard()
	{
		Returning();
		Run(321.5f);
		// While not signed in, the button shows sign-in; clicking it logs a refusal and submits no
		// score.
		Assert.True(Shown(Row + "Leaderboard/GPGSignIn"));
		Assert.False(Shown(Row + "Leaderboard/GPGLeaderboard"));
		Click(Row + "Leaderboard");
		Assert.True(Logged("Sign-in: refused"));
		Assert.Empty(Leaderboards.scores);

		GameCenter_GPGSManager.SignInForTest();
		// Signing in submits the best of 321.5 scaled by 1000 to 321500.
		Assert.Equal(321500, Leaderboards.scores["failyleaderboard"]);
		Assert.True(Shown(Row + "Leaderboard/GPGLeaderboard"));
		Click(Row + "Leaderboard");
		Assert.True(Logged("Leaderboard failyleaderboard shown"));
		Finish();
		Run(400);
		CloseMissionPopups();
		// The new best of 400 replaces it as 400000.
		Assert.Equal(400000, Leaderboards.scores["failyleaderboard"]);
	}

	[Fact]
	public void SharingUploadsTheReplayAndHandsTheLinkToTheShareSheet()
	{
		Returning();
		Run(512);
		Assert.True(Click(Row + "Share"));
		Assert.Equal("Can your friends beat this?", TextAt("Canvas/DynamicDialog/Dialog/Message"));
		Click("Canvas/DynamicDialog/Dialog/Options/Option0");
		// The loop alternates frames with short sleeps until the share sheet line is logged, and
		// gives up after 300 tries.
		for (int i = 0; i < 300 && !Logged("Share sheet:"); i++)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(5);
		}
		EngineHost.Frames(2);
		Assert.Contains(EngineHost.log, l => l.StartsWith("Share sheet: Faily Brakes | Check out my score in Faily Brakes! http://127.0.0.1:") && l.Contains("/r/"));
		byte[] replay = BrakesReplayManager.currentReplay.SaveDataToMemory();
		// Requests are compared up to their last slash, which drops the varying id and size; the
		// GET is compared whole.
		Assert.Equal(new[] { "GET /replays/init 0", "POST /replays/upload/", "POST /replays/confirm/" }, ReplayServer.requests.Select(r => r.Substring(0, r.StartsWith("GET") ? r.Length : r.LastIndexOf('/') + 1)));
		// The upload request ends with the byte length of the saved replay.
		Assert.EndsWith(" " + replay.Length, ReplayServer.requests[1]);
		Assert.False(Shown(Screen + "/ShareFeedback"));
		Assert.Contains("UnityAnalytics ReplayShared {type=new}", AnalyticsLog.events);
	}

	[Theory]
	[InlineData(null, "", "No Server Found")]
	[InlineData(ReplayServer.Step.Init, null, "Bad init response.")]
	[InlineData(ReplayServer.Step.Upload, null, "Error - upload failed")]
	[InlineData(ReplayServer.Step.Confirm, null, "Error - Bad confirm response.")]
	public void EachFailedShareStepShowsItsError(ReplayServer.Step? refuse, string address, string error)
	{
		Returning();
		Run(512);
		// A null refuse maps to Step.None, so only the empty address makes that case fail.
		ReplayServer.refuse = refuse ?? ReplayServer.Step.None;
		ReplayServer.address = address;
		Click(Row + "Share");
		Click("Canvas/DynamicDialog/Dialog/Options/Option0");
		// The loop waits, with the same frames and sleeps, until the dynamic dialog is shown with
		// the Error title.
		for (int i = 0; i < 300 && !(Shown("Canvas/DynamicDialog") && TextAt("Canvas/DynamicDialog/Dialog/Title") == "Error"); i++)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(5);
		}
		Assert.Equal(new[] { "Error", error }, Dialog("Canvas/DynamicDialog"));
		// A failed step never reaches the share sheet.
		Assert.False(Logged("Share sheet:"));
	}
}
