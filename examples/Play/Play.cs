// The start: stands for the Unity player. It registers the scenes (the objects a scene holds, their
// components and the inspector fields the code reads), loads scene 0 and runs the commands given as
// arguments or on standard input: frames N, tap, click PATH, key BACK, link URL, pause, resume,
// drive METRES, crash, screen NAME, show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Play
{
	public static void Main(string[] args)
	{
		IEnumerable<string> commands = args.Length > 0 ? args : Console.In.ReadToEnd().Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		EngineHost.logWriter = Console.Out;
		Start();
		Run(commands, Console.Out);
	}

	/// <summary>
	/// Launches the game as the player does: the scenes are registered and scene 0 is loaded.
	/// </summary>
	public static void Start()
	{
		RegisterScenes();
		EngineHost.LoadScene(0);
	}

	static partial void RegisterScenes();

	/// <summary>
	/// Runs the commands in order, writing what each shows.
	/// </summary>
	public static void Run(IEnumerable<string> commands, TextWriter output)
	{
		var queue = new Queue<string>(commands);
		while (queue.Count > 0)
		{
			string command = queue.Dequeue();
			output.WriteLine("> " + command + (withArgument.Contains(command) ? " " + queue.Peek() : ""));
			switch (command)
			{
				case "frames": EngineHost.Frames(int.Parse(queue.Dequeue())); break;
				case "tap": EngineHost.Tap(); break;
				case "click": output.WriteLine(Click(queue.Dequeue()) ? "clicked" : "not clickable"); EngineHost.Frame(); break;
				case "key": Key(queue.Dequeue()); break;
				case "link": NativeDeepLinks.Open(queue.Dequeue()); EngineHost.Frame(); break;
				case "pause": EngineHost.ApplicationPause(true); EngineHost.Frame(); break;
				case "resume": EngineHost.ApplicationPause(false); EngineHost.Frame(); break;
				case "show": Show(output); break;
				default: RunGameCommand(command, queue, output); break;
			}
		}
	}

	static readonly string[] withArgument = { "frames", "click", "key", "link", "screen", "drive" };

	static partial void RunGameCommand(string command, Queue<string> queue, TextWriter output);

	/// <summary>
	/// Presses a key for one frame. BACK is Escape, as on Android.
	/// </summary>
	public static void Key(string name)
	{
		KeyCode key = name == "BACK" ? KeyCode.Escape : (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		EngineHost.PressKey(key);
		EngineHost.Frame();
		EngineHost.ReleaseKey(key);
	}

	/// <summary>
	/// Clicks the Button on the active object at path, as a tap on it would.
	/// </summary>
	public static bool Click(string path)
	{
		GameObject go = Find(path);
		return go != null && EngineHost.Click(go.GetComponent<Button>());
	}

	/// <summary>
	/// Finds the active object at path. A name may end in #N for the N-th active object of that name
	/// among its siblings (from 1); without it, the first.
	/// </summary>
	public static GameObject Find(string path)
	{
		IEnumerable<Transform> level = GameObject.FindObjectsOfType<Transform>().Where(t => t.parent == null);
		Transform found = null;
		foreach (string part in path.Split('/'))
		{
			int mark = part.LastIndexOf('#');
			string name = mark < 0 ? part : part.Substring(0, mark);
			int n = mark < 0 ? 1 : int.Parse(part.Substring(mark + 1));
			found = level.Where(t => t.name == name && t.gameObject.activeSelf).Skip(n - 1).FirstOrDefault();
			if (found == null)
				return null;
			level = found.Cast<Transform>();
		}
		return found.gameObject;
	}

	/// <summary>
	/// Makes (or finds) the object at path, making the missing objects on the way, and adds the given
	/// components to it. A scene is built with one call per object.
	/// </summary>
	public static GameObject Make(string path, params Type[] components)
	{
		Transform t = null;
		foreach (string part in path.Split('/'))
		{
			Transform next = t == null
				? SceneManager.GetActiveScene().GetRootGameObjects().Select(g => g.transform).FirstOrDefault(r => r.name == part)
				: t.Find(part);
			if (next == null)
			{
				next = new GameObject(part, typeof(RectTransform)).transform;
				next.SetParent(t, false);
			}
			t = next;
		}
		foreach (Type type in components)
			t.gameObject.AddComponent(type);
		return t.gameObject;
	}

	/// <summary>
	/// Prints the active objects' visible texts and buttons, under each root.
	/// </summary>
	public static void Show(TextWriter output)
	{
		if (HUDManager.instance != null)
			output.WriteLine("screen: " + HUDManager.instance.GetCurrentScreen());
		foreach (GameObject root in GameObject.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject))
			ShowTree(root.transform, "", output);
	}

	static void ShowTree(Transform t, string path, TextWriter output)
	{
		if (!t.gameObject.activeSelf)
			return;
		var namesakes = t.parent == null ? new List<Transform> { t } : t.parent.Cast<Transform>().Where(s => s.name == t.name && s.gameObject.activeSelf).ToList();
		string name = namesakes.Count > 1 ? t.name + "#" + (namesakes.IndexOf(t) + 1) : t.name;
		path = path.Length == 0 ? name : path + "/" + name;
		var text = t.GetComponent<Text>();
		if (text != null && text.enabled && text.text.Length > 0)
			output.WriteLine("  " + path + ": \"" + text.text.Replace("\n", "\\n") + "\"");
		var button = t.GetComponent<Button>();
		if (button != null && button.enabled)
			output.WriteLine("  " + path + " [button" + (button.interactable ? "" : ", locked") + "]");
		foreach (Transform child in t)
			ShowTree(child, path, output);
	}
}
