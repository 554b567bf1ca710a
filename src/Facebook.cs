using UnityEngine;

/// <summary>
/// Links from Facebook posts of the game.
/// </summary>
public class Facebook
{
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterHandler("facebook", id => Debug.Log("Deep link from Facebook " + id));
	}
}
