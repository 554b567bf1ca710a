// The scenes, as the Unity editor would hold them: each object the code looks up, its components, and the
// inspector fields the code reads. No art: sprites and sounds are the engine stand-in's blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static partial class Play
{
	static readonly string[] screenNames = { "VehicleTrialScreen", "PresentCollectScreen", "GiftCollectScreen", "StartScreen", "HomeScreen", "GameScreen", "PauseScreen", "CrashScreen", "GameOverScreen", "PrizeScreen", "SettingsScreen", "CreditsScreen", "DraranorScreen", "ScreenshotScreen", "PlayGamesScreen", "ReviveStartScreen", "MissionsScreen", "IAPShopScreen", "ShopPanel", "PowerupSelectScreen" };

	static partial void RegisterScenes()
	{
		EngineHost.RegisterResource(Global.ResourceRoot + "/SplashAudio", new AudioClip { name = "SplashAudio" });
		EngineHost.RegisterScene(0, "Splash", BuildSplash);
		EngineHost.RegisterScene(1, "Game", BuildGame);
	}

	/// <summary>
	/// Scene 0: the boot splash. Its clip ends with the LoadNextScene event.
	/// </summary>
	static void BuildSplash()
	{
		Make("Splash/LoadingBar", typeof(Image));
		var splash = Make("Splash", typeof(Splash), typeof(Animator), typeof(AudioSource));
		splash.GetComponent<Splash>().nextScene = 1;
		EngineHost.AddClip(splash.GetComponent<Animator>(), "Splash", 4f, "LoadNextScene");
	}

	/// <summary>
	/// Scene 1: the main canvas with the HUD and its screens, and the game's objects.
	/// </summary>
	static void BuildGame()
	{
		Make("Canvas", typeof(Canvas), typeof(CanvasGroup));
		BuildStartScreen();
		BuildDraranorScreen();
		Make("Canvas/GameScreen/Speedo/Needle", typeof(SpeedoNeedle));
		var needle = EngineHost.Find("Canvas/GameScreen/Speedo/Needle").GetComponent<SpeedoNeedle>();
		needle.baseVelocity = 0f;
		needle.peakVelocity = 50f;
		needle.needleMin = 120f;
		needle.needleMax = -120f;
		foreach (string screen in screenNames)
			Make("Canvas/" + screen).SetActive(false);
		Make("Canvas", typeof(HUDManager));

		Make("Canvas/CommonScreen/Distance", typeof(Text));
		Make("Canvas/CommonScreen/EffectUI");
		Make("Canvas/CommonScreen", typeof(CommonScreen));
		Make("Canvas/Fader", typeof(Image), typeof(CanvasGroup), typeof(Fader));

		var audio = Make("AudioManager", typeof(AudioSource));
		Make("AudioManager/Ambience", typeof(AudioSource));
		var audioManager = audio.AddComponent<AudioManager>();
		audioManager.ambience = audio.transform.Find("Ambience").gameObject;
		audioManager.soundEffects = Array.ConvertAll(Enum.GetNames(typeof(AudioManager.SoundType)), n => Resources.Load<AudioClip>("Sounds/" + n));

		var vehicle = Make("Vehicle", typeof(Rigidbody), typeof(BoxCollider), typeof(Vehicle));
		vehicle.layer = LayerMask.NameToLayer("Vehicle");
		Make("GameManager", typeof(GameManager)).GetComponent<GameManager>().playerVehicle = vehicle.GetComponent<Vehicle>();
		Make("GoogleAnalytics", typeof(GoogleAnalyticsV4));
	}

	static void BuildStartScreen()
	{
		const string root = "Canvas/StartScreen";
		Make(root + "/Splash/Present/Text", typeof(Text));
		Make(root + "/Landing/Play", typeof(Image), typeof(Button));
		Make(root + "/Landing/NotificationArea", typeof(CanvasGroup), typeof(NotificationArea));
		Make(root + "/Landing/ButtonRow/Customization", typeof(Button));
		Make(root + "/Landing/ButtonRow/Start/Empty", typeof(Image), typeof(Button), typeof(TweenColor));
		Make(root + "/Landing/ButtonRow/Start/Empty/Icon", typeof(Image));
		Make(root + "/Landing/ButtonRow/Start/Add", typeof(Button));
		Make(root + "/Landing/ButtonRow/Start/Play/TutorialHand").SetActive(false);
		Make(root + "/Landing", typeof(LandingScreen));
		Make(root + "/Challenge/Panel/Close", typeof(Button));
		Make(root + "/Challenge/Panel").SetActive(false);
		var challenge = Make(root + "/Challenge", typeof(ChallengeScreen));
		Make(root, typeof(StartScreen)).GetComponent<StartScreen>().challengeScreen = challenge.GetComponent<ChallengeScreen>();
	}

	static void BuildDraranorScreen()
	{
		const string root = "Canvas/DraranorScreen";
		Make(root + "/Back", typeof(Button));
		foreach (string game in new[] { "CS", "SI", "FB", "FR", "FT", "FS" })
			Make(root + "/Landscape/Scroll View/Viewport/Content/" + game, typeof(Image), typeof(Button));
		Make(root + "/Landscape/Twitter", typeof(Button));
		Make(root + "/Landscape/Facebook", typeof(Button));
		Make(root, typeof(DraranorScreen));
	}

	static partial void RunGameCommand(string command, Queue<string> queue, TextWriter output)
	{
		switch (command)
		{
			case "crash":
				Crash();
				break;
			case "screen":
				HUDManager.instance.GoToScreen((HUDManager.Screen)Enum.Parse(typeof(HUDManager.Screen), queue.Dequeue()));
				EngineHost.Frame();
				break;
			default:
				output.WriteLine("unknown command: " + command);
				break;
		}
	}

	/// <summary>
	/// The player's vehicle hits something: the physics engine's collision message.
	/// </summary>
	public static void Crash()
	{
		var obstacle = Make("Obstacle", typeof(BoxCollider)).GetComponent<Collider>();
		GameManager.instance.playerVehicle.SendMessage("OnCollisionEnter", new Collision { collider = obstacle }, SendMessageOptions.DontRequireReceiver);
		EngineHost.Frame();
	}
}
