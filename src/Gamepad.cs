using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Gamepad and Android buttons: BACK is the Escape key, as Android sends it.
/// </summary>
public static class Gamepad
{
	public enum Button
	{
		BACK,
		ACTION
	}

	static KeyCode Key(Button button)
	{
		return button == Button.BACK ? KeyCode.Escape : KeyCode.JoystickButton0;
	}

	public static bool GetButtonDown(Button button)
	{
		return Input.GetKeyDown(Key(button));
	}

	public static bool GetButtonUp(Button button)
	{
		return Input.GetKeyUp(Key(button));
	}

	/// <summary>
	/// A gamepad is connected.
	/// </summary>
	public static bool UsingGamepad()
	{
		return Input.GetJoystickNames().Length > 0;
	}

	/// <summary>
	/// The button a gamepad starts from on a screen.
	/// </summary>
	public static void SetFirstButtonForNavigation(UnityEngine.UI.Button button)
	{
		if (EventSystem.current != null)
			EventSystem.current.SetSelectedGameObject(button.gameObject);
	}

	public static GameObject GetCurrentlySelected()
	{
		return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
	}
}
