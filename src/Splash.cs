/*
 * Loads save data, bundles, world and skybox while a bar fills, then loads the next scene in the
 * background and lets it activate once LoadNextScene is called. The object survives the scene
 * change and destroys itself when a scene other than build index 0 loads.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Splash : MonoBehaviour
{
	public int nextScene;
	private bool animComplete;
	
	private AsyncOperation sceneLoad;
	private AudioSource sound;
	private Animator animator;
	private Image loadingBar;
	/// <summary>
	/// Ceiling for the visible bar, raised by LoadScene as stages finish.
	/// </summary>
	private float fillTarget = 0;

	void Awake()
	{
		animator = GetComponent<Animator>();
		animator.enabled = false;

		loadingBar = transform.Get<Image>("LoadingBar");
		loadingBar.fillAmount = 0;

		sound = GetComponentInChildren<AudioSource>();
		StartCoroutine(DelayedSound());
		
		DontDestroyOnLoad(this.gameObject);
		
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void Start()
	{
		Analytics.OpenScreen("Splash");
		animator.enabled = true;
		StartCoroutine(LoadScene());
		StartCoroutine(LoadingBar());
	}

	IEnumerator DelayedSound()
	{
		DateTime startTime = System.DateTime.UtcNow;

		ResourceRequest request = Resources.LoadAsync(Global.ResourceRoot + "/SplashAudio");
		yield return request;
		sound.clip = request.asset as AudioClip;

		// Subtracting the load time starts the sound about 1.5 s after Awake; a slower load gives
		// a negative wait.
		float elapsedTime = (float)(System.DateTime.UtcNow - startTime).TotalMilliseconds * 0.001f;
		yield return new WaitForSeconds(1.5f - elapsedTime);
		sound.Play();
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.buildIndex != 0)
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			Destroy(gameObject);
		}
	}

	public void LoadNextScene()
	{
		animComplete = true;
	}

	IEnumerator LoadScene()
	{
		fillTarget = 0.1f;

		// At this point we're showing the splash animation on a black background
		// and loading the game data.
		
		yield return null;

		GameManager.LoadSaveGame();

		fillTarget = 0.2f;
		yield return null;

		BrakesGlobal.Create();
		yield return BrakesBundleManager.InitAsync();

		fillTarget = 0.3f;
		// Really basic stuff is done at this point, so lets get the next scene off the ground.

		GameManager.ConfigureNextScene(isQuick:true);

		yield return null;
		
		fillTarget = 0.6f;
		yield return WorldBuilder.PreloadAsync();

		SkyboxRenderer.LoadFromResources();
		while (SkyboxRenderer.asyncLoadInProgress)
		{
			yield return null;
		}

		fillTarget = 0.7f;

		// Time to fire off loading the next scene async.
		sceneLoad = SceneManager.LoadSceneAsync(nextScene);
		// Holds the loaded scene back; Unity stops progress at 0.9 and isDone stays false until
		// activation is allowed.
		sceneLoad.allowSceneActivation = false;

		while (!sceneLoad.isDone)
		{
			// At progress 0.9 this is 1.06, and LoadingBar caps it at 1.
			fillTarget = 0.7f + (sceneLoad.progress * 0.4f);

			if (animComplete)
			{
				sceneLoad.allowSceneActivation = true;
			}
				
			yield return null;
		}

		fillTarget = 1.0f;
	}

	IEnumerator LoadingBar()
	{
		while (loadingBar.fillAmount < 1.0f)
		{
			// Rises 0.25 per second, so an empty bar needs at least 4 s to fill, and it never
			// passes fillTarget.
			loadingBar.fillAmount += Time.deltaTime * 0.25f;
			loadingBar.fillAmount = Mathf.Min(Mathf.Min(1.0f, fillTarget), loadingBar.fillAmount);
			yield return null;
		}
	}
}
