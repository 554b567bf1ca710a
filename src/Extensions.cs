using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shorthands the scripts use to reach children and wire buttons.
/// </summary>
public static class Extensions
{
	/// <summary>
	/// The component on the child at path, or on this object itself when path is null; null when the
	/// child or the component is missing.
	/// </summary>
	public static T Get<T>(this Component c, string path = null)
	{
		Transform t = path == null ? c.transform : c.transform.Find(path);
		return t == null ? default(T) : t.GetComponent<T>();
	}

	public static T Get<T>(this GameObject go, string path = null)
	{
		return go.transform.Get<T>(path);
	}
}

namespace RALNOREN.Extensions
{
	// WorldMap.cs imports this namespace; the extensions themselves are in the global namespace.
	static class Namespace
	{
	}
}
