/*
 * Animates a UI layout group's padding and spacing between two preset targets, one small step per
 * frame. Play, Toggle, Reverse and Trigger only set the open flag and clear the rested flag;
 * Update then moves every value toward the target for that flag and rebuilds the layout until
 * nothing changes. When open is true the goal is from, otherwise it is to. The nested wrapper lets
 * the same code drive grid, horizontal and vertical layout groups.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UILayoutGroupTween : MonoBehaviour {

  private RectTransform rectTransform;
  private SpacedLayoutGroup layout;

  [Serializable]
  public struct LayoutGroupTarget {
    public RectOffset padding;
    public Vector2 spacing;
  }

  public LayoutGroupTarget from;
  public LayoutGroupTarget to;
  public float speed;
  public bool open;
  public bool fromIsInitial;

  /// <summary>
  /// Set once every value matches the target, so Update does no work and skips the layout rebuild
  /// until a state change clears it.
  /// </summary>
  private bool rested;
  // The padding's unrounded value, so steps under a pixel add up.
  private Vector4 padding;

  private void Awake() {
    rectTransform = transform as RectTransform;

    // The group on this object must be a GridLayoutGroup or a HorizontalOrVerticalLayoutGroup, or
    // reading or writing spacing fails.
    layout = new SpacedLayoutGroup(GetComponent<LayoutGroup>());

    if (fromIsInitial)
      from = new LayoutGroupTarget { padding = layout.padding, spacing = layout.spacing };

    // Snaps to the current state's target with no animation, so the group starts at rest.
    layout.padding = open ? from.padding : to.padding;
    layout.spacing = open ? from.spacing : to.spacing;
    padding = new Vector4(layout.padding.left, layout.padding.right, layout.padding.top, layout.padding.bottom);

    LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
  }

  public void Play() {
    open = true;
    rested = false;
  }

  public void Toggle() {
    open = !open;
    rested = false;
  }

  public void Reverse() {
    open = false;
    rested = false;
  }

  public void Trigger(bool forward) {
    if (forward) Play();
    else Reverse();
  }

  private void Update() {
    if (rested)
      return;

    // Assumed at rest unless one of the checks below still has to move something.
    rested = true;

    var target = open ? this.from : this.to;

    if (layout.padding.left != target.padding.left || layout.padding.right != target.padding.right
        || layout.padding.top != target.padding.top || layout.padding.bottom != target.padding.bottom) {

      var to = new Vector4(target.padding.left, target.padding.right, target.padding.top, target.padding.bottom);
      // Steps the float copy rather than the integer RectOffset. With speed 60 and a 0.016 s frame
      // the step is 0.96, so 10 becomes 10.96 and not 10.
      var next = padding = Vector4.MoveTowards(padding, to, speed * Time.deltaTime);
      // The casts truncate. In the example above the group keeps 10 until the float copy reaches
      // 11.
      layout.padding = new RectOffset((int)next.x, (int)next.y, (int)next.z, (int)next.w);

      rested = false;
    }

    if (layout.spacing != target.spacing) {
      layout.spacing = Vector2.MoveTowards(layout.spacing, target.spacing, speed * Time.deltaTime);

      rested = false;
    }

    if (!rested)
      LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
  }

  // A tiny wrapper to cover the GridLayout spacing special case
  private class SpacedLayoutGroup {

    private LayoutGroup layout;

    private HorizontalOrVerticalLayoutGroup xyLayout;
    private bool isHorizontal;

    private GridLayoutGroup gridLayout;
    private bool isGrid;

    public SpacedLayoutGroup(LayoutGroup group) {
      layout = group;

      isGrid = layout is GridLayoutGroup;

      if (isGrid) {
        gridLayout = layout as GridLayoutGroup;
      } else {
        xyLayout = layout as HorizontalOrVerticalLayoutGroup;
        isHorizontal = layout is HorizontalLayoutGroup;
      }
    }

    public RectOffset padding {
      get { return layout.padding; }
      set { layout.padding = value; }
    }

    public Vector2 spacing {
      get {
        // A horizontal group reports its spacing in x and a vertical group reports it in y.
        return isGrid
          ? gridLayout.spacing
          : isHorizontal
            ? new Vector2(xyLayout.spacing, 0f)
            : new Vector2(0f, xyLayout.spacing);
      }
      set {
        if (isGrid) {
          gridLayout.spacing = value;
        } else {
          // Keeps only the component on the group's axis. A vertical group given (5, 12) gets
          // spacing 12.
          xyLayout.spacing = value[isHorizontal ? 0 : 1];
        }
      }
    }
  }
}
