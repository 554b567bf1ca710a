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

	void Awake()
	{
		instance = this;
		distanceLabel = transform.Find("Distance").GetComponent<Text>();
		effectUI = transform.Find("EffectUI").gameObject;
	}

	/// <summary>
	/// Closes the power-up effect panels before the end of a run is shown.
	/// </summary>
	public void CloseEffectUI()
	{
		effectUI.SetActive(false);
	}
}
