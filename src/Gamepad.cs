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

	/// <summary>
	/// Left and right move between the shown buttons, in this order.
	/// </summary>
	public static void LinkButtonsHorizontally(UnityEngine.UI.Button[] buttons)
	{
		UnityEngine.UI.Button[] shown = System.Array.FindAll(buttons, b => b.gameObject.activeInHierarchy);
		for (int i = 0; i < shown.Length; i++)
		{
			UnityEngine.UI.Navigation navigation = shown[i].navigation;
			navigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
			navigation.selectOnLeft = i > 0 ? shown[i - 1] : null;
			navigation.selectOnRight = i < shown.Length - 1 ? shown[i + 1] : null;
			shown[i].navigation = navigation;
		}
	}

	public static GameObject GetCurrentlySelected()
	{
		return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
	}
}
