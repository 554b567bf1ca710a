using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A test that runs the game from its start, with Play's own scenes.
/// </summary>
public abstract class GameTest : EngineTest
{
	/// <summary>
	/// Prepares the save before the game starts, through the game's own save code.
	/// </summary>
	protected static void Save(params GameData.GameFlag[] flags)
	{
		GameData.Load();
		foreach (var flag in flags)
			GameData.SetFlag(flag);
		GameData.Save();
	}

	/// <summary>
	/// Leaves this long until the next present, as the save of a present collected that much less
	/// than the interval ago holds it.
	/// </summary>
	protected static void PresentDueIn(TimeSpan left)
	{
		GameData.SetPresentCollected();
		GameData.Save();
		long collected = (DateTime.UtcNow - TimeSpan.FromHours(6) + left).Ticks;
		PlayerPrefs.SetString("gamedata", Regex.Replace(PlayerPrefs.GetString("gamedata"), "\"lastPresent\":[^,}]+", "\"lastPresent\":" + collected));
		GameData.Load();
	}

	/// <summary>
	/// Starts the game and runs until the Start screen has faded in.
	/// </summary>
	protected static void Boot()
	{
		Play.Start();
		for (int i = 0; i < 1000 && SceneManager.GetActiveScene().buildIndex != 1; i++)
			EngineHost.Frame();
		EngineHost.Seconds(0.5f);
		Assert.Equal(HUDManager.Screen.Start, HUDManager.instance.GetCurrentScreen());
	}

	/// <summary>
	/// Boots a returning player and taps through to the Home screen.
	/// </summary>
	protected static void BootToHome()
	{
		Save(GameData.GameFlag.FirstRunComplete);
		Boot();
		EngineHost.Tap();
		EngineHost.Seconds(0.5f);
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
	}

	/// <summary>
	/// Runs Play's commands, as a player gives them, and returns what they printed.
	/// </summary>
	protected static string Run(params string[] commands)
	{
		var output = new StringWriter();
		Play.Run(commands, output);
		return output.ToString();
	}

	protected static bool Click(string path)
	{
		bool clicked = Play.Click(path);
		EngineHost.Frame();
		return clicked;
	}

	protected static T Find<T>(string path)
	{
		return GameObject.Find(path).GetComponent<T>();
	}

	protected static string TextAt(string path)
	{
		return Find<Text>(path).text;
	}

	protected static bool Shown(string path)
	{
		return GameObject.Find(path) != null;
	}

	protected static bool Logged(string line)
	{
		return EngineHost.log.Any(l => l.Contains(line));
	}

	protected static void NoErrors()
	{
		Assert.Empty(EngineHost.errors);
	}
}
