using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The overlay shared by the HUD screens: the distance label and the power-up effect panels.
/// </summary>
public class CommonScreen : MonoBehaviour
{
	public static CommonScreen instance;

	public Text distanceLabel;

	GameObject effectUI;
	Text coinsLabel;

	void Awake()
	{
		instance = this;
		distanceLabel = transform.Find("Distance").GetComponent<Text>();
		effectUI = transform.Find("EffectUI").gameObject;
		coinsLabel = transform.Find("Coins").GetComponent<Text>();
		UpdateCoinDisplay();
	}

	/// <summary>
	/// The distance label stays off until the next run.
	/// </summary>
	public void DisableDistanceLabel()
	{
		distanceLabel.enabled = false;
	}

	public void UpdateCoinDisplay()
	{
		coinsLabel.text = GameData.GetTotalCoinCount().ToString();
	}

	/// <summary>
	/// Hides the shared overlay, as for the update lock.
	/// </summary>
	public void HideUI()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Closes the power-up effect panels before the end of a run is shown.
	/// </summary>
	public void CloseEffectUI()
	{
		effectUI.SetActive(false);
	}
}
