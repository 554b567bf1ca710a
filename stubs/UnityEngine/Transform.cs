// Stand-in for the Unity engine's Transform and RectTransform: the hierarchy, Find, sibling order, and
// local/world position, rotation and scale with real math. RectTransform derives its rect from its anchors.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;

        public Transform parent { get { return parentValue; } set { SetParent(value); } }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public bool hasChanged { get; set; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            for (var t = p; t != null; t = t.parentValue) if (t == this) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentValue != null) parentValue.children.Remove(this);
            if (parentValue != null && p == null) gameObject.sceneHandle = parentValue.root.gameObject.sceneHandle;
            parentValue = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (!wasActive && isActive) EngineHost.Activate(gameObject);
            else if (wasActive && !isActive) EngineHost.Deactivate(gameObject);
        }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part == "..") { t = t.parentValue; if (t == null) return null; continue; }
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentValue) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

        /// <summary>
        /// A transform without a parent always gives 0 in this stub, whereas Unity gives its
        /// position among the root objects of its scene.
        /// </summary>
        public int GetSiblingIndex() { return parentValue == null ? 0 : parentValue.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            // Root objects are not reordered in this stub, whereas Unity changes their order among
            // the root objects of the scene.
            if (parentValue == null) return;
            var list = parentValue.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; hasChanged = true; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; hasChanged = true; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return localRotationValue.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); } }

        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localRotationValue * Vector3.Scale(localScaleValue, p) + localPositionValue;
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotationValue) * (local - localPositionValue);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }
        public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation(dir, worldUp);
        }
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotationValue * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }

        // Copies the local placement (and a RectTransform's layout) of one transform onto another: Instantiate.
        internal static void CopyLocal(Transform from, Transform to)
        {
            to.localPositionValue = from.localPositionValue;
            to.localRotationValue = from.localRotationValue;
            to.localScaleValue = from.localScaleValue;
            if (from is RectTransform a && to is RectTransform b)
            {
                b.anchorMinValue = a.anchorMinValue; b.anchorMaxValue = a.anchorMaxValue;
                b.pivotValue = a.pivotValue; b.sizeDeltaValue = a.sizeDeltaValue;
            }
        }

        // Swaps this transform for a RectTransform on the same object, as Unity does when a UI component is added.
        internal void ReplaceWith(Transform replacement)
        {
            replacement.gameObject = gameObject;
            CopyLocal(this, replacement);
            replacement.parentValue = parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(this)] = replacement;
            foreach (var c in children) { c.parentValue = replacement; replacement.children.Add(c); }
            gameObject.components[0] = replacement;
            destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        internal Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f);
        internal Vector2 pivotValue = new Vector2(0.5f, 0.5f), sizeDeltaValue = new Vector2(100, 100);

        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        public Vector2 anchorMin { get { return anchorMinValue; } set { var p = anchoredPosition; anchorMinValue = value; anchoredPosition = p; } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { var p = anchoredPosition; anchorMaxValue = value; anchoredPosition = p; } }
        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }

        Rect ParentRect()
        {
            if (parent is RectTransform p) return p.rect;
            return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
        }

        // Where anchoredPosition (0,0) puts the pivot, in the parent's local space.
        Vector2 AnchorReference()
        {
            var pr = ParentRect();
            var min = pr.min + Vector2.Scale(pr.size, anchorMinValue);
            var max = pr.min + Vector2.Scale(pr.size, anchorMaxValue);
            return min + Vector2.Scale(max - min, pivotValue);
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference(); }
            set { var r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect();
                var size = Vector2.Scale(pr.size, anchorMaxValue - anchorMinValue) + sizeDeltaValue;
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue); }
            set { var d = value - offsetMin; sizeDeltaValue -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivotValue); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
            set { var d = value - offsetMax; sizeDeltaValue += d; anchoredPosition += Vector2.Scale(d, pivotValue); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect();
            int i = (int)axis;
            var sd = sizeDeltaValue;
            sd[i] = size - pr.size[i] * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDeltaValue = sd;
        }

        /// <summary>
        /// An array with fewer than four elements throws IndexOutOfRangeException here, whereas
        /// Unity logs an error and leaves the array unchanged.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
    }
}
