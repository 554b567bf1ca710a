using System;
using UnityEngine;

/// <summary>
/// Swipes through a list: dragging across the screen moves progression by item widths, and each
/// whole step asks onDirectionIncrement to move; a tap without a drag is a click on the focused
/// item.
/// </summary>
public class SnapListController : MonoBehaviour
{
	public Func<int, bool> onDirectionIncrement;
	public Action onFocusClick;

	/// <summary>
	/// Screen pixels a drag covers per item.
	/// </summary>
	public float pixelsPerItem = 400f;

	/// <summary>
	/// The drag's offset from the focused item, in items.
	/// </summary>
	public float progression;
	public bool pause;

	bool dragging;
	bool moved;
	float startX;

	void Update()
	{
		if (pause)
			return;

		if (Input.GetMouseButtonDown(0))
		{
			dragging = true;
			moved = false;
			startX = Input.mousePosition.x;
		}
		else if (dragging && Input.GetMouseButton(0))
		{
			progression = (startX - Input.mousePosition.x) / pixelsPerItem;
			moved |= Mathf.Abs(progression) > 0.05f;
			int step = progression >= 0.5f ? 1 : progression <= -0.5f ? -1 : 0;
			if (step != 0 && onDirectionIncrement(step))
				startX -= step * pixelsPerItem;
			progression = (startX - Input.mousePosition.x) / pixelsPerItem;
		}
		else if (dragging)
		{
			dragging = false;
			progression = 0f;
			if (!moved && onFocusClick != null)
				onFocusClick();
		}
	}
}
