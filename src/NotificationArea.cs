using UnityEngine;

/// <summary>
/// The notification drawer.
/// </summary>
public class NotificationArea : MonoBehaviour
{
	public void EnableInteraction(bool enable)
	{
		GetComponent<CanvasGroup>().interactable = enable;
	}
}
