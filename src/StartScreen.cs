/*
 * Controls the title screen: a splash panel that a tap dismisses, and a landing panel whose Play
 * button starts the game. Start fades in, and a tap calls EnterMain only after that fade finishes.
 * EnterMain sends returning players to Home and shows the landing panel on first run. The static
 * flags quickStart and showSplash let later loads skip the splash or jump straight into play.
 * Update also handles the gamepad back button and registers and drains deep links every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using FullInspector;

public class StartScreen : MonoBehaviour
{
	public static bool quickRestart = false;
	public static bool quickStart = false;
	public static event Action onEasterEggHatched;
    private bool screenTransitioning = true;

    private GameObject splashUI;
	private GameObject landingUI;
	public ChallengeScreen challengeScreen;

	private Canvas canvas;
	private Button landingStartButton;
	/// <summary>
	/// Static, so once EnterMain clears it, later loads of this screen skip the splash in Awake.
	/// </summary>
	static bool showSplash = true;
	public LayerMask easterEggMask;

	void Awake()
	{
		StoreManager.EnableAppReceiptRefresh();

		canvas = GetComponentInParent<Canvas>();

		landingUI = transform.Find("Landing").gameObject;
		splashUI = transform.Find("Splash").gameObject;
		landingUI.SetActive(false);
		splashUI.SetActive(true);

		landingStartButton = landingUI.transform.Find("Play").GetComponent<Button>();
		landingStartButton.onClick.AddListener(() =>
            {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                EnableInteraction(false);
                screenTransitioning = true;
                // Switching screens and starting the intro wait for the fade-out callback.
                Fader.instance.FadeOut(0.25f, true, () =>
                {
                    HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
                    GameManager.instance.StartGameIntro();
                });
            });

        TimeSpan diff = GameData.TimeToNextPresent();

        var timerText = splashUI.transform.Find("Present/Text").GetComponent<Text>();
        // Any time left shows the timer; none left shows the ready label.
        timerText.text = diff > TimeSpan.Zero
                        ? Translation.Format("gameoverscreen.tillnextpresent", diff.Hours, diff.Minutes)
                        : Translation.Get("common.ready");

        // When quickStart is set, Begin goes to the game instead, so EnterMain is skipped here.
        if (!showSplash && !quickStart)
			EnterMain();
	}

	void OnEnable()
	{
		SetFirstButtonForNavigation();
		CommonScreen.instance.distanceLabel.text = string.Empty;
	}

	void OnDisable()
	{
	}

	void SetFirstButtonForNavigation()
	{
	}

	/// <summary>
	/// Static, so handlers are registered once per process even if this screen loads again.
	/// </summary>
	static bool bDeeplinksRegistered = false;
	void RegisterDeeplinkHandlers()
	{
		if (bDeeplinksRegistered)
			return;

		DeepLinks.deeplinkProtocol = "failybrakes";

		CostumeScreen.RegisterDeeplinkHandlers();
		VehicleScreen.RegisterDeeplinkHandlers();
		Facebook.RegisterDeeplinkHandlers();
        ChallengeScreen.RegisterDeeplinkHandlers();

        bDeeplinksRegistered = true;
	}

	public void EnterMain()
	{
		// Leaves the splash up while the challenge screen is active.
		if (challengeScreen.active)
			return;

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
		
		if(GameData.GetFlag(GameData.GameFlag.FirstRunComplete) == true)
		{
			Fader.instance.FadeOut(0.15f, true, () => 
				{
					GameManager.instance.HideVehicle();
					HUDManager.instance.GoToScreen(HUDManager.Screen.Home);
				});
		}
		else
		{
			landingUI.SetActive(true);
		}
		
		splashUI.SetActive(false);
		showSplash = false;
	}

	void onFadeInOver()
	{
		screenTransitioning = false;
	}

	void EnableInteraction(bool enable)
	{
	}

	void Begin()
	{
		// Goes straight into play and clears the flag so the next load behaves normally.
		if(quickStart)
		{
			HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
			GameManager.instance.StartGameIntro();
			quickStart = false;
		}
		
		// onFadeInOver clears screenTransitioning, which unlocks the splash tap in Update.
		Fader.instance.FadeIn(0.15f, true, onFadeInOver);
	}

	void Start()
	{
		Fader.instance.SetFadeLevel(1f);
		
		Begin();

		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	IEnumerator MuteUntilAdClosed()
	{
		yield return GameManager.TryShowInterstitial();
		Begin();
	}

	void Update()
	{
		// While quickStart is set, input and deep links are not processed.
		if (quickStart)
			return;
		if (splashUI.activeSelf)
		{
			if (Input.GetMouseButtonDown(0) && screenTransitioning == false)
			{
				Vector2 position = Input.mousePosition;
				position.y = Screen.height - position.y;
                    EnterMain();
			}
		}

		if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			// Starts Android's home activity, which sends the app to the background instead of
			// quitting it; the using blocks release the Java references.
			using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", new object[]{"android.intent.action.MAIN"}))
				{
					intent.Call<AndroidJavaObject>("addCategory", new object[]{"android.intent.category.HOME"}).Dispose();
					currentActivity.Call("startActivity", new object[]{intent});
				}
			}
		}

		// Registration runs once; pending deep links are checked every frame after it.
		RegisterDeeplinkHandlers();
		DeepLinks.DoDeepPendingDeeplinks();
	}
}
