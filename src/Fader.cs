using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The black overlay over the whole UI. Fades run on unscaled time, so they also work while the
/// game is paused; withAudio fades the sound along with the picture.
/// </summary>
public class Fader : MonoBehaviour
{
	public static Fader instance;

	CanvasGroup overlay;
	Coroutine fading;

	void Awake()
	{
		instance = this;
		overlay = GetComponent<CanvasGroup>();
	}

	public Coroutine FadeOut(float seconds, bool withAudio = false, Action onComplete = null)
	{
		return Fade(1f, seconds, withAudio, onComplete);
	}

	public Coroutine FadeIn(float seconds, bool withAudio = false, Action onComplete = null)
	{
		return Fade(0f, seconds, withAudio, onComplete);
	}

	/// <summary>
	/// 1 is fully black, 0 clear.
	/// </summary>
	public void SetFadeLevel(float level)
	{
		overlay.alpha = level;
		overlay.blocksRaycasts = level > 0f;
	}

	Coroutine Fade(float target, float seconds, bool withAudio, Action onComplete)
	{
		if (fading != null)
			StopCoroutine(fading);
		fading = StartCoroutine(Fading(target, seconds, withAudio, onComplete));
		return fading;
	}

	IEnumerator Fading(float target, float seconds, bool withAudio, Action onComplete)
	{
		float start = overlay.alpha;
		for (float t = 0f; t < seconds; t += Time.unscaledDeltaTime)
		{
			SetFadeLevel(Mathf.Lerp(start, target, t / seconds));
			if (withAudio)
				AudioListener.volume = 1f - overlay.alpha;
			yield return null;
		}
		SetFadeLevel(target);
		if (withAudio)
			AudioListener.volume = 1f - target;
		fading = null;
		if (onComplete != null)
			onComplete();
	}
}
