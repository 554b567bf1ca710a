using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A road segment on the map through its child points, filled from its start to a fraction of its
/// length: the filled part draws in the travelled colour, the rest in the upcoming one.
/// </summary>
public class FilledPath2D : MonoBehaviour
{
	public float fill;

	Vector3[] Points()
	{
		Vector3[] points = new Vector3[transform.childCount];
		for (int i = 0; i < points.Length; i++)
			points[i] = transform.GetChild(i).position;
		return points;
	}

	float Length(Vector3[] points)
	{
		float length = 0f;
		for (int i = 1; i < points.Length; i++)
			length += Vector3.Distance(points[i - 1], points[i]);
		return length;
	}

	/// <summary>
	/// The world point at a fraction of the path's length, and the direction of the path there.
	/// </summary>
	Vector3 At(float t, out Vector3 direction, List<Vector3> passed)
	{
		Vector3[] points = Points();
		float remaining = Mathf.Clamp01(t) * Length(points);
		passed.Add(points[0]);
		direction = points.Length > 1 ? points[1] - points[0] : Vector3.right;
		for (int i = 1; i < points.Length; i++)
		{
			float step = Vector3.Distance(points[i - 1], points[i]);
			direction = points[i] - points[i - 1];
			if (remaining <= step)
				return step <= 0f ? points[i] : Vector3.Lerp(points[i - 1], points[i], remaining / step);
			remaining -= step;
			passed.Add(points[i]);
		}
		return points[points.Length - 1];
	}

	public Vector3 GetLinePositionAt(float t)
	{
		Vector3 direction;
		return At(t, out direction, new List<Vector3>());
	}

	public Vector3 endPosition
	{
		get { return GetLinePositionAt(fill); }
	}

	public Vector3 endDirection
	{
		get
		{
			Vector3 direction;
			At(fill, out direction, new List<Vector3>());
			return direction;
		}
	}

	public void SetFill(float value)
	{
		fill = Mathf.Clamp01(value);

		Vector3 direction;
		List<Vector3> travelled = new List<Vector3>();
		Vector3 end = At(fill, out direction, travelled);
		travelled.Add(end);

		List<Vector3> upcoming = new List<Vector3> { end };
		Vector3[] points = Points();
		for (int i = travelled.Count - 1; i < points.Length; i++)
			upcoming.Add(points[i]);

		CanvasLineRenderer line = WorldMap.instance.lineRenderer;
		line.AddLine(travelled.ToArray(), WorldMap.instance.travelledPathColor);
		line.AddLine(upcoming.ToArray(), WorldMap.instance.upcomingPathColor);
	}
}
