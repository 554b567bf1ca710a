using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws lines on the canvas: each path adds its segments, with their colours, after a clear.
/// </summary>
public class CanvasLineRenderer : MaskableGraphic
{
	public struct Segment
	{
		public Vector3 from;
		public Vector3 to;
		public Color color;
	}

	public List<Segment> segments = new List<Segment>();
	public float alpha = 1f;

	public void ClearLine()
	{
		segments.Clear();
	}

	public void AddLine(Vector3[] points, Color lineColor)
	{
		for (int i = 1; i < points.Length; i++)
			segments.Add(new Segment { from = points[i - 1], to = points[i], color = lineColor });
	}

	public void SetAlpha(float value)
	{
		alpha = value;
		color = new Color(color.r, color.g, color.b, value);
	}
}
