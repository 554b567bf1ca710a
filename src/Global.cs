using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The object that lives for the whole run of the game, made by BrakesGlobal.Create at boot. It
/// hosts coroutines that must outlive a scene.
/// </summary>
public class Global : MonoBehaviour
{
	/// <summary>
	/// The folder under Resources that holds the game's own resources.
	/// </summary>
	public static string ResourceRoot = "Game";

	public static Global instance;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Runs the action once the wait is over, whatever scene is showing then.
	/// </summary>
	public static void After(YieldInstruction wait, Action action)
	{
		instance.StartCoroutine(Wait(wait, action));
	}

	static IEnumerator Wait(YieldInstruction wait, Action action)
	{
		yield return wait;
		action();
	}

	/// <summary>
	/// Opens the game's page in the store, to update it.
	/// </summary>
	public static void GoToStore()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
	}
}
