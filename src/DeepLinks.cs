using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Links that open the game (protocol://kind/value): the OS hands them over, and the handler
/// registered for the kind takes the value.
/// </summary>
public static class DeepLinks
{
	public static string deeplinkProtocol;

	static Dictionary<string, Action<string>> handlers = new Dictionary<string, Action<string>>();

	public static void RegisterHandler(string kind, Action<string> handler)
	{
		handlers[kind] = handler;
	}

	/// <summary>
	/// Hands each link the OS has pending to its handler; a link of another protocol or with no
	/// handler is dropped.
	/// </summary>
	public static void DoDeepPendingDeeplinks()
	{
		string url;
		while ((url = NativeDeepLinks.TakePendingLink()) != null)
		{
			string prefix = deeplinkProtocol + "://";
			if (!url.StartsWith(prefix))
				continue;

			string[] parts = url.Substring(prefix.Length).Split(new[] { '/' }, 2);
			Action<string> handler;
			if (handlers.TryGetValue(parts[0], out handler))
				handler(parts.Length > 1 ? parts[1] : string.Empty);
			else
				Debug.LogWarning("No handler for deep link " + url);
		}
	}
}
