using UnityEngine;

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
}
