/*
 * Fills one leaderboard row's name, rank and distance texts from replay metadata and then shows
 * the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour
{
	[System.NonSerialized]
	public Text nameText, rankText, distanceText;
	[System.NonSerialized]
	public Button button;

	private ReplayMetaData replay;

	void Start()
	{
		AssignFields();

		button.onClick.AddListener(() =>
		{
		});
	}

	public void Setup(ReplayMetaData metadata)
	{
		replay = metadata;

		enabled = true;
		// The child lookups repeat here so the fields are set even when Setup runs before Start.
		AssignFields();

		nameText.text = replay.GetName();
		distanceText.text= replay.GetDistance();
		rankText.text = replay.GetRank();

		gameObject.SetActive(true);
	}

	private void AssignFields()
	{
		Transform me = transform;
		button     = me.Find("SocialButton").GetComponent<Button>();
		nameText   = me.Find("Name").GetComponent<Text>();
		rankText   = me.Find("Rank").GetComponent<Text>();
		distanceText   = me.Find("Distance").GetComponent<Text>();
	}
}
