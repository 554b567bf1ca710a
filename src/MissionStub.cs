using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One mission in the game over screen's list: its name, what to do, how far along it is and its
/// reward.
/// </summary>
public class MissionStub : MonoBehaviour
{
	public string id;

	public void SetValues(string id, string name, string description, float ratio, string[] rewards, int[] qtys, Sprite icon)
	{
		this.id = id;
		transform.Get<Text>("Name").text = name;
		transform.Get<Text>("Description").text = description;
		transform.Get<Image>("Progress").fillAmount = ratio;
		transform.Get<Text>("Reward").text = qtys.Length > 0 ? qtys[0] + " " + rewards[0] : string.Empty;
		transform.Get<Image>("Icon").sprite = icon;
		transform.Find("Complete").gameObject.SetActive(ratio >= 1f);
	}
}
