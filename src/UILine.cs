/*
 * Stretches and rotates this RectTransform into a line segment between two ends, in edit mode as
 * well as play mode. Each end is the matching target's anchoredPosition, or the matching fixed
 * point when that target slot is empty. Update recomputes the segment every frame, so it follows
 * targets that move.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILine : MonoBehaviour {

  public RectTransform[] targets;
  public Vector2[] points;

  public RectTransform startTarget {
    get { return targets[0]; }
    set { targets[0] = value; }
  }

  public RectTransform endTarget {
    get { return targets[1]; }
    set { targets[1] = value; }
  }

  public Vector2 startPoint {
    get { return points[0]; }
    set { points[0] = value; }
  }

  public Vector2 endPoint {
    get { return points[1]; }
    set { points[1] = value; }
  }

  private RectTransform rect;

  private void Awake() {
    rect = transform as RectTransform;
  }

  private void Update() {
    if (targets == null) {
      // Grows either array to two slots and keeps the entries it already has, so the index 0 and 1
      // accessors below never go out of range.
      targets = new RectTransform[2];
    } else if (targets.Length < 2) {
      var newTargets = new RectTransform[2];
      System.Array.Copy(targets, newTargets, targets.Length);
      targets = newTargets;
    }

    if (points == null) {
      points = new Vector2[2];
    } else if (points.Length < 2) {
      var newPoints = new Vector2[2];
      System.Array.Copy(points, newPoints, points.Length);
      points = newPoints;
    }

    Vector2 start = targets[0] == null ? points[0] : targets[0].anchoredPosition;
    Vector2 end = targets[1] == null ? points[1] : targets[1].anchoredPosition;

    Vector2 distance = end - start;
    // Points local up along the segment, so the rect's height runs from start to end.
    transform.up = distance.normalized;

    // Centres the rect between the ends and sets its height to their distance. Start (0,0) and end
    // (0,100) give position (0,50), height 100 and up (0,1).
    rect.anchoredPosition = (start + end) / 2f;
    rect.sizeDelta = new Vector2(rect.sizeDelta.x, distance.magnitude);
  }
}
