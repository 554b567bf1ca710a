using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls a strip of items so the chosen one is in view.
/// </summary>
public class ScrollItemFocus : MonoBehaviour
{
	List<Transform> items = new List<Transform>();

	public int index { get; private set; }

	public void ResetItems()
	{
		items.Clear();
		index = 0;
	}

	public void AddItem(Transform item)
	{
		items.Add(item);
	}

	/// <summary>
	/// Scrolls to the item; animate is not used, the strip moves at once.
	/// </summary>
	public void SetIndex(int index, bool animate)
	{
		this.index = Mathf.Clamp(index, 0, Mathf.Max(0, items.Count - 1));
		ScrollRect scroll = GetComponent<ScrollRect>();
		scroll.horizontalNormalizedPosition = items.Count > 1 ? this.index / (float)(items.Count - 1) : 0f;
	}
}
