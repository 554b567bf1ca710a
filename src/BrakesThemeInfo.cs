using UnityEngine;

/// <summary>
/// This game's theme: how the menus show it.
/// </summary>
public class BrakesThemeInfo : ThemeInfo
{
	public string themeUIname;
	public Sprite themeIcon;
	public Color themeIconBGColor = Color.white;
}
