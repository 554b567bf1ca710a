/*
 * Drives a promo screen that lists other games and has two social buttons. Awake wires the back
 * button and gives each child of the scroll content a click listener keyed by that child's name.
 * OpenGamePage maps that name to an analytics label and a store page. OnEnable remembers which
 * screen led here, and Update sends a gamepad back or action press to that screen, while the
 * on-screen back button always goes to Settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class DraranorScreen : MonoBehaviour
{
	private Button backButton;
	const string draranorInvaders_URL = "https://play.google.com/store/apps/details?id=com.example.invaders";
	const string cartoonSurvivor_URL = "https://play.google.com/store/apps/details?id=com.example.cartoonsurvivor";
	const string failyBrakes_URL = "https://play.google.com/store/apps/details?id=com.example.failybrakes";
	const string failyRider_URL = "https://play.google.com/store/apps/details?id=com.example.failybikes";
	const string failyTumbler_URL = "https://play.google.com/store/apps/details?id=com.example.failytumbler";
	const string failySkater_URL = "https://play.google.com/store/apps/details?id=com.example.failyskater";
	const string twitterURL = "https://twitter.com/examplestudio";
	const string facebookURL = "https://www.facebook.com/000000000000000";

	/// <summary>
	/// Uses the child's name as its game code; the lambda captures this per-call local, so each
	/// button opens its own page.
	/// </summary>
	void SetupButton(Transform t)
	{
		string gameCode = t.name;

		// A child named FB is hidden and gets no listener, so it never reaches OpenGamePage.
		if (gameCode == "FB")
		{
			t.gameObject.SetActive(false);
			return;
		}

		var btn = t.GetComponentInChildren<Button>();
		btn.onClick.AddListener(() =>
		{
			OpenGamePage(gameCode);
		});
	}

	void Awake()
	{
		backButton = transform.Find("Back").GetComponent<Button>();
		backButton.onClick.AddListener(() =>
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		});

		Transform content = transform.Find("Landscape/Scroll View/Viewport/Content");
		foreach(Transform t in content)
		{
			SetupButton(t);
		}

		var twitterButton = transform.Find("Landscape/Twitter").GetComponent<Button>();
		twitterButton.onClick.AddListener(OpenTwitter);

		var FBButton = transform.Find("Landscape/Facebook").GetComponent<Button>();
		FBButton.onClick.AddListener(OpenFaceBook);
	}

	HUDManager.Screen lastScreen;
	/// <summary>
	/// Skips Credits so that a visit to Credits does not become the gamepad's return target; if the
	/// first enable follows Credits, lastScreen keeps its enum default.
	/// </summary>
	void OnEnable()
	{
		var screen = HUDManager.instance.GetLastScreen();
		if (screen != HUDManager.Screen.Credits)
		{
			lastScreen = screen;
		}
	}

	void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.ACTION))
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
			HUDManager.instance.GoToScreen(lastScreen);
		}
	}

	/// <summary>
	/// Any code without a case, such as a renamed child, does nothing.
	/// </summary>
	void OpenGamePage(string game)
	{
		switch (game)
		{
			case "CS":
				Analytics.DraranorScreenBanner("CartoonSurvivor");
				Application.OpenURL(cartoonSurvivor_URL);
				break;
			case "SI":
				Analytics.DraranorScreenBanner("DraranorInvaders");
				Application.OpenURL(draranorInvaders_URL);
				break;
			case "FB":
				Analytics.DraranorScreenBanner("FailyBrakes");
				Application.OpenURL(failyBrakes_URL);
				break;
			case "FR":
				Analytics.DraranorScreenBanner("FailyRider");
				Application.OpenURL(failyRider_URL);
				break;
			case "FT":
				Analytics.DraranorScreenBanner("FailyTumbler");
				Application.OpenURL(failyTumbler_URL);
				break;
			case "FS":
				Analytics.DraranorScreenBanner("FailySkater");
				Application.OpenURL(failySkater_URL);
				break;
			default:
				break;
		}
	}

	void OpenTwitter()
	{
		Application.OpenURL(twitterURL);
	}

	void OpenFaceBook()
	{
		Application.OpenURL(facebookURL);
	}
}
