/*
 * Switches the UI between child screen objects by deactivating the current screen and activating
 * the requested one. Awake maps each Screen value to a child found by name, and Start opens the
 * screen stored in the static goToScreen. After that, vehicle and GameManager events drive the
 * crash, pause and screenshot changes. A crash shows Crashed, then a coroutine waits three seconds
 * and, if Crashed is still showing, ends the round and opens GameOver once.
 */
using UnityEngine;

using System.Collections;

public class HUDManager : MonoBehaviour
{
	/// <summary>
	/// Values from VehicleTrial upward index the screens array, so their order must match
	/// screenNames; None (-1) means no screen is shown.
	/// </summary>
	public enum Screen
	{
		None = -1,
		VehicleTrial,
		PresentCollect,
		GiftCollect,
		Start,
		Home,
		Game,
		Pause,
		Crashed,
		GameOver,
		Prize,
		Settings,
		Credits,
		Draranor,
		Screenshot,
		PlayGames,
		ReviveStart,
		Missions,
		IAPShop,
		ShopPanel,
		PowerupSelectScreen
	}

	/// <summary>
	/// Start opens this screen, and GoToScreen resets it to Start after every switch, so a value
	/// set elsewhere applies to one start only.
	/// </summary>
	public static HUDManager.Screen goToScreen = Screen.Start;

	public static HUDManager instance;
	
	private Screen currentScreen = Screen.None;
	private Screen lastScreen = Screen.None;

	private GameObject[] screens;
	private static string[] screenNames = new string[]{"VehicleTrialScreen", "PresentCollectScreen", "GiftCollectScreen", "StartScreen", "HomeScreen", "GameScreen", "PauseScreen", "CrashScreen", "GameOverScreen", "PrizeScreen", "SettingsScreen", "CreditsScreen", "DraranorScreen", "ScreenshotScreen", "PlayGamesScreen", "ReviveStartScreen", "MissionsScreen", "IAPShopScreen", "ShopPanel", "PowerupSelectScreen"};

	const float endScreenDelay = 3.0f;
	/// <summary>
	/// Guards GoToEndScreen so the round is ended and GameOver opened once per crash;
	/// ShowCrashedScreen clears it.
	/// </summary>
	private bool fadingToEndScreen;

	public Screen GetCurrentScreen()
	{
		return currentScreen;
	}

	public Screen GetLastScreen()
	{
		return lastScreen;
	}

	public void SetLastScreen(Screen lastScreen)
	{
		this.lastScreen = lastScreen;
	}


	void Awake()
	{
		instance = this;

		screens = new GameObject[screenNames.Length];
		for (int i = 0; i < screenNames.Length; i++)
		{
			// A name with no matching child leaves its slot null.
			Transform child = transform.Find(screenNames[i]);
			if (child)
			{
				screens[i] = child.gameObject;
			}
		}
	}

	void Start()
	{
		GoToScreen(goToScreen);
	}

	void OnEnable()
	{
		Vehicle.onVehicleCrashed += ShowCrashedScreen;
		Vehicle.onVehicleCliffed += ShowCrashedScreen;
		GameManager.onPaused += Paused;
		// Both pause events go to Paused, which reads the current paused flag to pick Pause or
		// Game.
		GameManager.onUnPaused += Paused;
		GameManager.onScreenShotToggled += Screenshot;
	}

	void OnDisable()
	{
		Vehicle.onVehicleCrashed -= ShowCrashedScreen;
		Vehicle.onVehicleCliffed -= ShowCrashedScreen;
		GameManager.onPaused -= Paused;
		GameManager.onUnPaused -= Paused;
		GameManager.onScreenShotToggled -= Screenshot;
	}

	void ShowCrashedScreen()
	{
		// Only a crash during normal play counts, so a cliff event after a crash event finds
		// Crashed showing and does not restart the delay.
		if (!GameManager.instance.screenshotMode && currentScreen == Screen.Game)
		{
			GoToScreen(Screen.Crashed);
			fadingToEndScreen = false;
			ShowDelayedGameOverScreen();
		}
	}

	// this is for powerups that kill you after a delay, such as the coffin
	public void ShowDelayedGameOverScreen()
	{
		StartCoroutine(DelayEndScreen());
	}

	private IEnumerator DelayEndScreen()
	{
		yield return new WaitForSeconds(endScreenDelay);

		if (GameManager.instance.screenshotMode)
		{
			GameManager.instance.ScreenshotMode(); //HACK: to set the time scale to 0 if it's still 1 (it should be 0 already...)
		}

		// If the player left Crashed during the delay, for example into Screenshot, no end screen
		// is shown.
		if (instance.GetCurrentScreen() == HUDManager.Screen.Crashed )
		{
			GoToEndScreen();
		}
	}

	public void GoToEndScreen()
	{
		if (fadingToEndScreen)
		{
			return;
		}
		fadingToEndScreen = true;

		CommonScreen.instance.CloseEffectUI();

		// Mission progress is closed only when missions are allowed and no replay is playing.
		if (MissionsSystem.Allowed() && !BrakesReplayManager.PlayingReplay())
		{
			MissionsSystem.EndRound();
		}
		GoToScreen(Screen.GameOver);
	}

	private void Paused()
	{
		GoToScreen(GameManager.instance.paused ? HUDManager.Screen.Pause : HUDManager.Screen.Game);
	}

	private void Screenshot()
	{
		// Leaving screenshot mode returns to Game during live play, but to Crashed after a crash
		// or during a replay.
		if (!GameManager.instance.playerVehicle.crashed && !BrakesReplayManager.PlayingReplay())
		{
			GoToScreen((GameManager.instance.screenshotMode ? Screen.Screenshot : Screen.Game));
		}
		else
		{
			GoToScreen((GameManager.instance.screenshotMode ? Screen.Screenshot : Screen.Crashed));
		}
	}

	public void GoToScreen(Screen screenId)
	{
		// Returning early keeps lastScreen from being overwritten with the current screen itself.
		if (screenId == currentScreen)
		{
			return;
		}

		if (currentScreen >= 0) // -1 initial state
		{
			screens[(int)currentScreen].SetActive(false);
		}

		lastScreen = currentScreen;

		currentScreen = screenId;
		if (screenId >= 0)
		{
			screens[(int)screenId].SetActive(true);
			// Analytics receives the enum name, for example "GameOver".
			Analytics.OpenScreen(screenId.ToString());
		}

		goToScreen = Screen.Start;
	}
}
