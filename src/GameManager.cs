using System;
using System.Collections;
using UnityEngine;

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

	public Vehicle playerVehicle;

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
		bool closed = false;
		AdMediation.ShowInterstitial(() => closed = true);
		while (!closed)
			yield return null;
	}

	/// <summary>
	/// Starts a run: the vehicle is shown whole and the HUD is already on the Game screen.
	/// </summary>
	public void StartGameIntro()
	{
		playerVehicle.gameObject.SetActive(true);
		playerVehicle.ResetForRun();
		running = true;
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
	/// The app going to the background pauses a run; coming back resumes it.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (onApplicationPause != null)
			onApplicationPause(pauseStatus);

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
