using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The game's strings, by key, from the strings table in Resources.
/// </summary>
public static class Translation
{
	static Dictionary<string, string> strings;

	static Dictionary<string, string> Strings
	{
		get
		{
			if (strings == null)
			{
				TextAsset table = Resources.Load<TextAsset>(Global.ResourceRoot + "/Strings");
				strings = JsonSerializer.Deserialize<Dictionary<string, string>>(table.text);
			}
			return strings;
		}
	}

	/// <summary>
	/// The string for key; a key with no string is shown as it is.
	/// </summary>
	public static string Get(string key)
	{
		string value;
		return Strings.TryGetValue(key, out value) ? value : key;
	}

	public static string Format(string key, params object[] args)
	{
		return string.Format(Get(key), args);
	}

	/// <summary>
	/// A text from the server: a key when the table has it, else shown as it is.
	/// </summary>
	public static string Str(string keyOrText)
	{
		return Get(keyOrText);
	}
}
