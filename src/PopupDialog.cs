using System;
using UnityEngine;

/// <summary>
/// A modal popup on its own root object. Its buttons call Close with their result in the scene
/// (0 closes or cancels); Show hands the result to the caller.
/// </summary>
public class PopupDialog : MonoBehaviour
{
	static int shownCount;

	/// <summary>
	/// True while any popup or dynamic dialog is shown, so screens ignore BACK and taps behind it.
	/// </summary>
	public static bool anInstanceIsActive { get { return shownCount > 0 || DynamicDialog.anyShown; } }

	public event Action<int> onClosed;

	Action<int> onResult;
	bool shown;

	public void Show()
	{
		Show(null);
	}

	public void Show(Action<int> onResult)
	{
		this.onResult = onResult;
		if (!shown)
		{
			shown = true;
			shownCount++;
		}
		gameObject.SetActive(true);
	}

	public void Close(int result)
	{
		if (!shown)
			return;

		shown = false;
		shownCount--;
		gameObject.SetActive(false);

		Action<int> callback = onResult;
		onResult = null;
		if (callback != null)
			callback(result);
		if (onClosed != null)
			onClosed(result);
	}

	public void Dismiss()
	{
		Close(0);
	}

	void OnDestroy()
	{
		if (shown)
			shownCount--;
	}
}
