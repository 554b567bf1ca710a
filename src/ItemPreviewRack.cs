/*
 * Slides a camera rig along a row of preview items and spawns the items on demand. Initialize
 * takes two callbacks: one gives the focused position in item units, and the other produces the
 * item Transform for an index. Each Update smooth-damps the rig toward that position and spawns
 * missing items around the rounded index when it changes. It then scales every child by its
 * distance from the rig, while fillMask records which indices already hold an item.
 */
using System;

using UnityEngine;

public class ItemPreviewRack : MonoBehaviour
{
    public Transform cameraRig;

    private float itemSpacing;
    public float itemEdgeOffset;
    public float positionalElasticity;
    public AnimationCurve adjacentItemScaleCurve;

    private Func<float> onPositionRequest;
    private Func<int, Transform> onItemRequest;

    int lastIndex = -1;
    private float velocity;

    public void Initialize(Func<float> onPositionRequest, Func<int, Transform> onItemRequest)
    {
        // This runs before initialized is set, so the first Initialize clears nothing; later calls
        // release the existing items and reset fillMask and lastIndex.
        ClearItems();

        this.onPositionRequest = onPositionRequest;
        this.onItemRequest = onItemRequest;

        cam = cameraRig.GetComponentInChildren<Camera>(true);
        initialized = true;

        GetItemSpacing();
    }

    private BitMask fillMask;
    private bool initialized;

    private Camera cam;

    private void ClearItems()
    {
        if (!initialized)
        {
            return;
        }

        // Counts down so the indices stay valid if Release detaches or destroys the child.
        for (int i = transform.childCount; i > 0; i--)
        {
            Transform child = transform.GetChild(i - 1);
            ItemPreviewObject iPO = child.GetComponent<ItemPreviewObject>();
            if (iPO != null)
            {
                iPO.Release();
            }
        }

        fillMask = new BitMask();
        lastIndex = -1;
    }

    private void GetItemSpacing()
    {
        // The viewport depth is the rig's negated z, so the width is measured at that distance
        // from the camera.
        float x1 = cam.ViewportToWorldPoint(new Vector3(0f, 0.5f, -cameraRig.position.z)).x;
        float x2 = cam.ViewportToWorldPoint(new Vector3(1f, 0.5f, -cameraRig.position.z)).x;

        // Half the visible width plus itemEdgeOffset, so a 10-unit-wide view with an offset of 2
        // gives a spacing of 6.
        itemSpacing = (x2 - x1 + itemEdgeOffset) / 2;

        Update();
    }

    public void SetItemFocus(int index)
    {
        posX = transform.position.x + itemSpacing * index;
        // Zeroing velocity keeps SmoothDamp from carrying momentum from the earlier motion after
        // the jump.
        velocity = 0f;
        Update();
    }

    private float posX
    {
        get
        {
            return cameraRig.position.x;
        }
        set
        {
            Vector3 pos = cameraRig.position;
            pos.x = value;
            cameraRig.position = pos;
        }
    }

    void Update()
    {
        if (!initialized)
        {
            return;
        }

        float targetPos = onPositionRequest.Invoke();
        // The target x is the rack origin plus position times spacing, and positionalElasticity is
        // the smoothing time.
        posX = Mathf.SmoothDamp(posX, transform.position.x + targetPos*itemSpacing, ref velocity, positionalElasticity);

        // Spawning runs only when the rounded index changes; for example, position 2.4 rounds to 2
        // and requests items 1 to 3.
        int index = Mathf.RoundToInt(targetPos);
        if (lastIndex != index)
        {
            CheckItemSpawns(index);
            lastIndex = index;
        }

        UpdateItems();
    }

    private void UpdateItems()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            // Scale is read from the curve at the distance in item units, so the item under the
            // rig samples 0 and its neighbours about 1.
            child.localScale = Vector3.one * adjacentItemScaleCurve.Evaluate(Mathf.Abs(posX - child.position.x)/itemSpacing);
        }
    }

    private void CheckItemSpawns(int index)
    {
        // At index 0 the lower bound clamps, so only items 0 and 1 are requested.
        int indexMin = Mathf.Max(index - 1, 0);
        int indexMax = index + 1;

        for (int i = indexMin; i < indexMax+1; i++)
        {
            if (fillMask.Has(i))
            {
                continue;
            }

            Transform target = onItemRequest.Invoke(i);
            if (target != null)
            {
                target.parent = transform;
                target.localPosition = new Vector3(i*itemSpacing, 0f);
                // Only returned items are marked, so an index whose callback gave null is
                // requested again on later index changes.
                fillMask.Set(i, true);
            }
        }
    }

    public bool IsInitialized()
    {
        return initialized;
    }
}
