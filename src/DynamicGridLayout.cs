using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Will programatically determine the size of child elements by dividing the
/// current rect of the attached class class by the "constraintCount" specified
/// in Unity's Grid Layout Group
/// </summary>
[RequireComponent(typeof(GridLayoutGroup))]
[ExecuteInEditMode]
public class DynamicGridLayout : MonoBehaviour
{
    //Assign this is you would like to use variables below   
    public bool flipOrientation;
    bool lastPreference;

    RectTransform parent;
    Rect lastParentRect;
    int lastElementCount;
    GridLayoutGroup grid;

    //used if flip orientation is on.
    [Header("Used if Flip Orientation is true")]
    public GridLayoutGroup.Constraint portraitConstraint;
    public int portraitCellCount;
    public GridLayoutGroup.Constraint landscapeConstraint;
    public int landscapeCellCount;
    GridLayoutGroup.Constraint lastConstraint;

    void Awake()
    {
        parent = this.transform as RectTransform;
        // Child count is captured once here; children added later do not change the cell size
        // math.
        lastElementCount = parent.childCount;
        grid = GetComponent<GridLayoutGroup>();
    }

    /// <summary>
    /// Only updates if the parent rect has changed
    /// </summary>
    void Update()
    {
        // Recomputes only when the rect changes, so orientation changes without a resize are not
        // picked up.
        if (parent.rect != lastParentRect)
        {
            UpdateOrientation();

            lastParentRect = parent.rect;
        }
    }

    void UpdateOrientation()
    {
        if (flipOrientation)
        {
            bool portraitOrientation = Screen.width < Screen.height;

            grid.constraint = portraitOrientation ? portraitConstraint : landscapeConstraint;
            grid.constraintCount = portraitOrientation ? portraitCellCount : landscapeCellCount;
        }

        int cellColumnCount = grid.constraintCount;
        int cellRowCount = grid.constraintCount;
        if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
        {
            // Rounded up, so a partial last row counts: for example 7 elements in 3 columns gives
            // 3 rows, and fewer elements than columns gives 1.
            cellRowCount = (lastElementCount + cellColumnCount - 1) / cellColumnCount;
        }
        else if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount)
        {
            cellColumnCount = (lastElementCount + cellRowCount - 1) / cellRowCount;
        }

        // Cells split the rect evenly, with no spacing or padding subtracted.
        grid.cellSize = new Vector2(parent.rect.width / cellColumnCount, parent.rect.height / cellRowCount);
    }
}
