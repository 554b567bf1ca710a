/*
 * Shows or hides this button to match the compass service's availability event, and once per
 * second of real time shows a pending-rewards badge with the reward count, capped at 99.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompassButton : MonoBehaviour 
{
	private GameObject counterObject;
	private Text counterText;
	private float timeTillCounterCheck;

	private void Awake()
	{
		counterObject = transform.Find("Counter").gameObject;
		counterText = counterObject.GetComponentInChildren<Text>();
	}

	/// <summary>
	/// Subscribing in Start and unsubscribing in OnDestroy keeps the handler registered for this
	/// object's whole lifetime, even while it is hidden.
	/// </summary>
	void Start () 
	{
		DraranorCompass.onShowHideCompassUI += ShowHideCompassButton;
	}

	void OnDestroy()
	{
		DraranorCompass.onShowHideCompassUI -= ShowHideCompassButton;
	}

	void Update()
	{
		// Unscaled time keeps the once-per-second check running while the game is paused or
		// slowed.
		timeTillCounterCheck -= Time.unscaledDeltaTime;
		if (timeTillCounterCheck < 0)
		{
			int counter = DraranorCompass.GetPendingRewards();
			if (counter > 0)
			{
				counterObject.SetActive(true);
				// Counts of 99 and above all show "99"; for example 150 shows "99".
				if (counter < 99)
				{
					counterText.text = counter.ToString();
				}
				else
				{
					counterText.text = "99";
				}
			}
			else
			{
				counterObject.SetActive(false);
			}
				
			timeTillCounterCheck = 1f;
		}
	}

	void OnEnable () 
	{
		// Syncs with the current availability on every enable, since availability changes may
		// arrive while this object is inactive.
		ShowHideCompassButton(DraranorCompass.isServiceAvailable());
	}

	private void ShowHideCompassButton(bool value)
	{
		this.gameObject.SetActive(value);
	}
}
