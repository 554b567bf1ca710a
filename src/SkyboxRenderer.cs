/*
 * Starts an asynchronous load of the current theme's skybox material. Polling asyncLoadInProgress
 * returns true while it loads, and once it is done stores the material in skybox and clears the
 * request.
 */
using UnityEngine;

/// <summary>
/// Loads the sky of the current theme.
/// </summary>
public static class SkyboxRenderer
{
	public static Material skybox;

	static ResourceRequest request;

	public static bool asyncLoadInProgress
	{
		get
		{
			if (request == null || !request.isDone)
				return request != null;
			skybox = request.asset as Material;
			request = null;
			return false;
		}
	}

	public static void LoadFromResources()
	{
		request = Resources.LoadAsync<Material>(Global.ResourceRoot + "/Skyboxes/" + ThemeInfo.current.name);
	}
}
