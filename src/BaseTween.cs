using System;
using UnityEngine;

public enum TweenMode
{
	Once,
	Loop,
	PingPong
}

/// <summary>
/// Moves a value from its start to its end along a curve over duration seconds of unscaled time.
/// </summary>
public abstract class BaseTween : MonoBehaviour
{
	public float duration = 1f;
	public bool playOnAwake;
	public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public TweenMode mode;

	public event Action onTweenStop;

	float time;
	bool playing;
	bool reversed;

	/// <summary>
	/// With playOnAwake the tween plays forward from its start each time its object is shown.
	/// </summary>
	void OnEnable()
	{
		if (playOnAwake)
		{
			Reset(true);
			Play();
		}
	}

	/// <summary>
	/// Plays on from where the tween is, or from the start once it has finished.
	/// </summary>
	public void Play()
	{
		if (time >= 1f)
			time = 0f;
		playing = true;
	}

	public void Stop()
	{
		playing = false;
		if (onTweenStop != null)
			onTweenStop();
	}

	/// <summary>
	/// Back to the start; apply puts the value there at once.
	/// </summary>
	public void Reset(bool apply)
	{
		time = 0f;
		reversed = false;
		if (apply)
			Apply(curve.Evaluate(0f));
	}

	public void ReverseAndPlay()
	{
		reversed = !reversed;
		time = 1f - time;
		Play();
	}

	void Update()
	{
		if (!playing)
			return;

		time += Time.unscaledDeltaTime / Mathf.Max(duration, 0.0001f);
		if (time >= 1f)
		{
			if (mode == TweenMode.Once)
			{
				Apply(curve.Evaluate(reversed ? 0f : 1f));
				time = 1f;
				Stop();
				return;
			}
			if (mode == TweenMode.PingPong)
				reversed = !reversed;
			time -= 1f;
		}
		Apply(curve.Evaluate(reversed ? 1f - time : time));
	}

	protected abstract void Apply(float factor);
}
