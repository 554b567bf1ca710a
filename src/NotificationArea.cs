using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The notification drawer: a button per waiting notification, made from the first one under
/// List; tapping one opens it.
/// </summary>
public class NotificationArea : MonoBehaviour
{
	public void EnableInteraction(bool enable)
	{
		GetComponent<CanvasGroup>().interactable = enable;
	}

	void OnEnable()
	{
		Transform list = transform.Find("List");
		Transform template = list.GetChild(0);
		template.gameObject.SetActive(false);
		for (int i = list.childCount - 1; i > 0; i--)
			Destroy(list.GetChild(i).gameObject);

		foreach (DraranorMessages.Notification note in DraranorMessages.GetNotifications())
		{
			Transform item = Instantiate(template, list);
			item.gameObject.SetActive(true);
			item.Get<Text>("Text").text = note.title;
			item.GetComponent<Button>().onClick.AddListener(() =>
			{
				Destroy(item.gameObject);
				DraranorMessages.OpenNotification(note);
			});
		}
	}
}
