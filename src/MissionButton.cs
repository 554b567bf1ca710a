/*
 * Shows at most one badge on the missions button, chosen from MissionsSystem state, and redraws it
 * on enable and on each of four mission events.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionButton : MonoBehaviour
{
	private Text counterTxt;
	private GameObject counterObj;
	private GameObject prizeObj;
	private GameObject newObj;

	void Awake()
	{
		counterObj = transform.Find("Counter").gameObject;
		counterTxt = counterObj.GetComponentInChildren<Text>(true);
		prizeObj = transform.Find("Prize").gameObject;
		newObj = transform.Find("New").gameObject;
	}

	void OnEnable()
	{
		Refresh();

		MissionsSystem.onProcess += Refresh;
		MissionsSystem.onRewardOffered += Refresh;
		MissionsSystem.onRewardOwed += Refresh;
		MissionsSystem.onRewardOwedAwarded += Refresh;
	}

	void OnDisable()
	{
		MissionsSystem.onProcess -= Refresh;
		MissionsSystem.onRewardOffered -= Refresh;
		MissionsSystem.onRewardOwed -= Refresh;
		MissionsSystem.onRewardOwedAwarded -= Refresh;
	}

	private void Refresh()
	{
		// An owed reward takes priority and shows only the prize badge.
		if (MissionsSystem.RewardOwed() == true)
		{
			counterObj.SetActive(false);
			prizeObj.SetActive(true);
			newObj.SetActive(false);
		}
		// haven't done, or... has it been one day?
		else if (!MissionsSystem.HasHadMissionsAssignedBefore() || (MissionsSystem.HasHadMissionsAssignedBefore() && MissionsSystem.GetTimeSinceAssignedMissionsLast().Days >= 1)) 
		{
			// The new badge shows when missions were never assigned or at least one full day has
			// passed since the last assignment, for example 25 hours.
			counterObj.SetActive(false);
			prizeObj.SetActive(false);
			newObj.SetActive(true);
		}
		else if (MissionsSystem.GetTimeSinceAssignedMissionsLast().Days < 1 && MissionsSystem.GetAssignedMissionsRemaining() > 0)
		{
			// Within the day, remaining missions show as a count, so 20 hours with 2 remaining
			// shows 2; with none remaining, no badge shows.
			counterObj.SetActive(true);
			prizeObj.SetActive(false);
			newObj.SetActive(false);

			counterTxt.text = MissionsSystem.GetAssignedMissionsRemaining().ToString();
		}
		else
		{
			counterObj.SetActive(false);
			prizeObj.SetActive(false);
			newObj.SetActive(false);
		}
	}
}
