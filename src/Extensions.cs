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

	public static bool TryGet<T>(this GameObject go, out T component)
	{
		component = go.GetComponent<T>();
		return component != null;
	}

	/// <summary>
	/// Replaces the listeners with this one.
	/// </summary>
	public static void Set(this UnityEvent e, UnityAction action)
	{
		e.RemoveAllListeners();
		e.AddListener(action);
	}

	public static void Set(this Button button, UnityAction action)
	{
		button.onClick.Set(action);
	}

	public static void Set(this Text text, string value)
	{
		text.text = value;
	}

	/// <summary>
	/// Shows the text with this value, or hides it for null.
	/// </summary>
	public static void SetActiveContent(this Text text, string value)
	{
		text.gameObject.SetActive(value != null);
		if (value != null)
			text.text = value;
	}

	/// <summary>
	/// The direct children, in sibling order.
	/// </summary>
	public static Transform[] GetChildren(this Transform t)
	{
		Transform[] children = new Transform[t.childCount];
		for (int i = 0; i < children.Length; i++)
			children[i] = t.GetChild(i);
		return children;
	}

	/// <summary>
	/// The direct child objects that are active, or all of them with includeInactive.
	/// </summary>
	public static GameObject[] GetChildren(this GameObject go, bool includeInactive = false)
	{
		Transform[] children = go.transform.GetChildren();
		return Array.ConvertAll(Array.FindAll(children, c => includeInactive || c.gameObject.activeSelf), c => c.gameObject);
	}

	public static void EnableOnly(this GameObject[] objs, int index)
	{
		for (int i = 0; i < objs.Length; i++)
			objs[i].SetActive(i == index);
	}

	public static void EnableOnly(this GameObject[] objs, string name)
	{
		foreach (GameObject obj in objs)
			obj.SetActive(obj.name == name);
	}

	public static void EnableOnlyChild(this Transform t, string childName)
	{
		foreach (Transform child in t)
			child.gameObject.SetActive(child.name == childName);
	}

	public static T First<T>(this T[] array)
	{
		return array[0];
	}

	/// <summary>
	/// World bounds around every renderer in the object and its children.
	/// </summary>
	public static Bounds GetRendererBounds(this GameObject go)
	{
		Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
			return new Bounds(go.transform.position, Vector3.zero);
		Bounds bounds = renderers[0].bounds;
		foreach (Renderer r in renderers)
			bounds.Encapsulate(r.bounds);
		return bounds;
	}
}

namespace RALNOREN.Extensions
{
	// WorldMap.cs imports this namespace; the extensions themselves are in the global namespace.
	static class Namespace
	{
	}
}
