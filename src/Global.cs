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
}
