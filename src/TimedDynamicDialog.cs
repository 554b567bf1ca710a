/*
 * Adds a countdown to DynamicDialog, run as a coroutine on Global. Show stops any earlier
 * countdown, wraps the caller's callback so that answering stops the timer, and starts a new
 * countdown that closes the dialog with 0 when time runs out.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dynamic dialog that answers 0 by itself once its time runs out; its Timer text counts down.
/// </summary>
public class TimedDynamicDialog : DynamicDialog
{
	Text timer;
	Coroutine countdown;

	public TimedDynamicDialog(Transform root) : base(root)
	{
		timer = root.Get<Text>("Dialog/Timer");
	}

	public void Show(string title, string message, Sprite icon, bool isMission, Action<int> onResult, float timeoutSeconds, params string[] options)
	{
		if (countdown != null)
			Global.instance.StopCoroutine(countdown);
		Show(title, message, icon, isMission, result =>
		{
			if (countdown != null)
				Global.instance.StopCoroutine(countdown);
			countdown = null;
			onResult(result);
		}, options);
		countdown = Global.instance.StartCoroutine(Countdown(timeoutSeconds));
	}

	IEnumerator Countdown(float seconds)
	{
		for (float left = seconds; left > 0f; left -= Time.unscaledDeltaTime)
		{
			timer.text = Mathf.CeilToInt(left).ToString();
			yield return null;
		}
		// Cleared before Close, so if Close leads to the wrapped callback, it finds no running
		// countdown to stop.
		countdown = null;
		Close(0);
	}
}
