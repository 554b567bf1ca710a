/*
 * Lifts UI transforms out of their layout onto this object, so they show above a dimmer, and later
 * puts them back where they were. AddElement records each transform's original parent and sibling
 * index, keyed by the transform. It then turns off layout groups up the old parent chain and
 * reparents the transform. RemoveElement and ClearElements restore those records. Every static
 * method goes through the instance set in OnEnable, so one must be enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HighlightElement : MonoBehaviour
{
    public struct Element
    {
        public Transform item;
        public Transform parent;
        public int siblingIdx;
    }

    static HighlightElement instance;

    Transform xForm;
    GameObject dimmer;

    /// <summary>
    /// Maps each lifted transform to where it came from.
    /// </summary>
    Dictionary<Transform, Element> elements = new Dictionary<Transform, Element>(1);

    private void Awake() {
        xForm = this.transform;
        dimmer = transform.Find("Dimmer").gameObject;
    }

    private void OnEnable() {
        instance = this;
    }

    private void OnDisable() {
        // Only clears the static reference if it still points here, so another enabled instance
        // keeps its reference.
        if (instance == this)
            instance = null;
    }

    public static void AddElement(Transform target) {
        Element newElement = new Element() { item = target, parent = target.parent, siblingIdx = target.GetSiblingIndex() };

        // Dictionary.Add throws on a transform that is already lifted, and it does so before any
        // reparenting happens.
        instance.elements.Add(target, newElement);

        // Disables the layout groups so the remaining siblings are not re-laid out while this item
        // is away.
        ToggleLayoutComponents(newElement.parent, false);

        target.SetParent(instance.xForm);

        // The dimmer switches on only with the first lifted element.
        if (instance.elements.Count == 1)
            instance.dimmer.SetActive(true);
    }

    /// <summary>
    /// Walks from target up to the root. It sets every HorizontalLayoutGroup and
    /// VerticalLayoutGroup on the way to value.
    /// </summary>
    public static void ToggleLayoutComponents(Transform target, bool value) {
        var hLayout = target.GetComponent<HorizontalLayoutGroup>();
        if (hLayout != null)
            hLayout.enabled = value;

        var vLayout = target.GetComponent<VerticalLayoutGroup>();
        if (vLayout != null)
            vLayout.enabled = value;

        if (target.parent != null)
            ToggleLayoutComponents(target.parent, value);
    }

    public static void RemoveElement(Transform target) {
        // Restores the old parent before the sibling index, since the index refers to the old
        // parent's children.
        if (instance.elements.TryGetValue(target, out Element element)) {
            target.SetParent(element.parent);
            target.SetSiblingIndex(element.siblingIdx);

            ToggleLayoutComponents(element.parent, true);

            instance.elements.Remove(target);
        }

        // Runs even when target was never lifted, so an unknown target still hides the dimmer once
        // nothing is lifted.
        if (instance.elements.Count == 0)
            instance.dimmer.SetActive(false);
    }

    public static void ClearElements() {
        foreach (var element in instance.elements) {
            element.Value.item.SetParent(element.Value.parent);
            element.Value.item.SetSiblingIndex(element.Value.siblingIdx);

            ToggleLayoutComponents(element.Value.parent, true);
        }
        // Cleared once after the loop, because removing entries inside the foreach would throw.
        instance.elements.Clear();

        instance.dimmer.SetActive(false);
    }
}
