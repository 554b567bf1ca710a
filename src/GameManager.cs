using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs the game scene: the save, the player's vehicle, the start of a run, pause and screenshot
/// mode.
/// </summary>
public class GameManager : MonoBehaviour
{
	public static GameManager instance;

	public static event Action onPaused;
	public static event Action onUnPaused;
	public static event Action onScreenShotToggled;
	public static event Action<bool> onApplicationPause;

	/// <summary>
	/// Raised when a run starts.
	/// </summary>
	public static Action onGameStarted;

	/// <summary>
	/// Set when the server requires a newer version of the app.
	/// </summary>
	public static bool gameVersionLocked;

	/// <summary>
	/// Runs started in this session.
	/// </summary>
	public static int totalRuns;

	/// <summary>
	/// No interstitial ad shows before this unscaled time.
	/// </summary>
	static float interstitialAllowedAt;
	const float InterstitialDelay = 180f;

	/// <summary>
	/// True once a run has ended, until the next one starts.
	/// </summary>
	public static bool gameOver;

	/// <summary>
	/// The next run goes on from the last one's distance.
	/// </summary>
	public static bool reviving;

	public Vehicle playerVehicle;
	public WorldMap worldMap;
	public GarageManager garage;
	public Light mainLight;

	/// <summary>
	/// The best single run when this run started.
	/// </summary>
	public float bestDistanceAtStart;

	/// <summary>
	/// Where the player's vehicle stood when this run started.
	/// </summary>
	public Vector3 startPos;

	/// <summary>
	/// The distance the run had at its start: none, or what a revive goes on from.
	/// </summary>
	float startDistance;

	public bool paused;
	public bool screenshotMode;

	/// <summary>
	/// True from the start of a run until it ends.
	/// </summary>
	bool running;

	public ScreenOrientation orientation
	{
		get { return Screen.width < Screen.height ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft; }
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// The map has set itself up; it stays hidden until the Home screen opens it.
	/// </summary>
	void Start()
	{
		worldMap.gameObject.SetActive(false);
	}

	public static void LoadSaveGame()
	{
		GameData.Load();
	}

	/// <summary>
	/// The next game scene plays in the player's preferred theme.
	/// </summary>
	public static void ConfigureNextScene(bool isQuick = false)
	{
		ThemeInfo.SetTheme(ThemeInfo.GetThemePreference());
	}

	/// <summary>
	/// Shows an interstitial ad when one is due, and waits until it closes.
	/// </summary>
	public static IEnumerator TryShowInterstitial()
	{
		if (Time.unscaledTime < interstitialAllowedAt || GameData.HasPaidToRemoveAds())
			yield break;

		bool closed = false;
		AdMediation.ShowInterstitial(() => closed = true);
		while (!closed)
			yield return null;
	}

	/// <summary>
	/// A rewarded ad was just watched: no interstitial for a while.
	/// </summary>
	public static void DelayInterstitialAd()
	{
		interstitialAllowedAt = Time.unscaledTime + InterstitialDelay;
	}

	/// <summary>
	/// Silences the game while an ad plays.
	/// </summary>
	public static void MuteGame()
	{
		AudioListener.pause = true;
	}

	public static void UnmuteGame()
	{
		AudioListener.pause = false;
	}

	/// <summary>
	/// Starts a run from the map, once it has faded out.
	/// </summary>
	public static void TriggerGameStart()
	{
		HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
		instance.StartGameIntro();
	}

	/// <summary>
	/// Starts a run: the vehicle is shown whole and the HUD is already on the Game screen.
	/// </summary>
	public void StartGameIntro()
	{
		playerVehicle.gameObject.SetActive(true);
		playerVehicle.ResetForRun();
		BrakesReplayManager.StartRun();
		playerVehicle.bGhost = BrakesReplayManager.PlayingReplay();
		bestDistanceAtStart = GameData.GetTravelledDistanceMax();
		startPos = playerVehicle.transform.position;
		startDistance = reviving ? GameData.travelledDistance : 0f;
		CommonScreen.instance.distanceLabel.enabled = true;
		gameOver = false;
		reviving = false;
		running = true;
		totalRuns++;
		if (onGameStarted != null)
			onGameStarted();
	}

	/// <summary>
	/// While the run is on, its distance follows the vehicle's way from the start, and never goes
	/// down.
	/// </summary>
	void Update()
	{
		if (!running || playerVehicle.crashed)
			return;

		GameData.travelledDistance = Mathf.Max(GameData.travelledDistance, startDistance + Vector3.Distance(startPos, playerVehicle.transform.position));
		CommonScreen.instance.distanceLabel.text = GameData.travelledDistance.ToString("F0");
	}

	/// <summary>
	/// Opens the garage on its vehicles; showEquipped focuses the equipped one. Without quick the
	/// garage fades in from black.
	/// </summary>
	public void LoadVehicleSelectionScene(bool quick, bool showEquipped)
	{
		GarageManager.state = GarageManager.State.Vehicles;
		if (showEquipped)
			VehicleGarage.showThisVehicle = GameData.GetVehicle();
		OpenGarage(quick);
	}

	public void LoadCostumeSelectionScene(bool quick)
	{
		GarageManager.state = GarageManager.State.Costumes;
		OpenGarage(quick);
	}

	void OpenGarage(bool quick)
	{
		HUDManager.instance.GoToScreen(HUDManager.Screen.None);
		if (!quick)
			Fader.instance.SetFadeLevel(1f);
		if (garage.gameObject.activeSelf)
			garage.SetState((int)GarageManager.state);
		else
			garage.gameObject.SetActive(true);
		garage.UpdateCoins();
	}

	/// <summary>
	/// The run is over and its screens are done.
	/// </summary>
	public void GameEndProcess()
	{
		running = false;
		paused = false;
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Starts the next run at once: with reloadScene the game scene loads afresh first, and its
	/// Start screen begins the run (StartScreen.quickStart).
	/// </summary>
	public void Restart(bool isQuick, bool reloadScene)
	{
		ConfigureNextScene(isQuick);
		if (reloadScene)
		{
			SceneManager.LoadScene(1);
			return;
		}
		HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
		StartGameIntro();
	}

	public void HideVehicle()
	{
		playerVehicle.gameObject.SetActive(false);
	}

	/// <summary>
	/// Toggles screenshot mode, which freezes the game while it is on.
	/// </summary>
	public void ScreenshotMode()
	{
		screenshotMode = !screenshotMode;
		Time.timeScale = screenshotMode ? 0f : 1f;
		if (onScreenShotToggled != null)
			onScreenShotToggled();
	}

	/// <summary>
	/// The app going to the background sends the batched analytics and pauses a run; coming back
	/// resumes it.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (onApplicationPause != null)
			onApplicationPause(pauseStatus);
		if (pauseStatus)
			Analytics.Flush();

		if (!running || playerVehicle.crashed || paused == pauseStatus)
			return;

		paused = pauseStatus;
		Time.timeScale = paused ? 0f : 1f;
		if (paused && onPaused != null)
			onPaused();
		else if (!paused && onUnPaused != null)
			onUnPaused();
	}
}
