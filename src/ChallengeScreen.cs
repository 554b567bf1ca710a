using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a friend's replay challenge opened from a link, in a panel over the start screen.
/// </summary>
public class ChallengeScreen : MonoBehaviour
{
	static ChallengeScreen instance;

	public string replayId;

	GameObject panel;

	public bool active
	{
		get { return panel.activeSelf; }
	}

	void Awake()
	{
		instance = this;
		panel = transform.Find("Panel").gameObject;
		panel.transform.Find("Close").GetComponent<Button>().onClick.AddListener(() => panel.SetActive(false));
	}

	/// <summary>
	/// Opens the share sheet with the link in the body's text.
	/// </summary>
	public static void GenerateAndShareLink(string url, string subject, string bodyFormat, Transform anchor)
	{
		NativeShare.Share(subject, string.Format(bodyFormat, url));
	}

	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterHandler("challenge", id =>
		{
			instance.replayId = id;
			instance.panel.SetActive(true);
		});
	}
}
