/*
 * Keeps this object alive across scene loads, then unsubscribes and destroys it once the scene
 * with build index 2 loads.
 */
using UnityEngine;

public class LoadingObject : MonoBehaviour 
{

	void Awake() 
	{
		DontDestroyOnLoad(gameObject);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += this.OnSceneLoaded;
	}

	void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) 
	{
		if(scene.buildIndex == 2) 
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= this.OnSceneLoaded;

			Destroy(gameObject);
		}
	}
}
