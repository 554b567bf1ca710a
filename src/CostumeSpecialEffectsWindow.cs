/*
 * Shows exactly one crash-effect panel and preview and one object-trail preview, matching the
 * chosen CrashEffect.Effect and ObjectTrail.Trail values. Children are found by the names of enum
 * values starting at 1, so array slot i belongs to enum value i + 1. UpdateState may arrive before
 * Awake; its values are held in lastCE and lastOT and applied when Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CostumeSpecialEffectsWindow : MonoBehaviour {

    CrashEffect.Effect lastCE;
    ObjectTrail.Trail lastOT;

    GameObject[] CEPanels;
    GameObject[] CEPreviews;
    GameObject[] OTPreviews;

    bool bInited;

    void Awake()
    {
        Transform CE = GameObject.Find("CrashEffectsPreview").transform;
        CEPreviews = new GameObject[CE.childCount];
        CEPanels = new GameObject[CE.childCount];
        for (int i = 0; i < CE.childCount; i++)
        {
            // Each preview child must be named after the enum value i + 1 and have a same-named
            // child under this window; if any is missing, Find returns null and reading
            // .gameObject throws.
            string CEName = ((CrashEffect.Effect)(i + 1)).ToString();
            CEPreviews[i] = CE.Find(CEName).gameObject;
            CEPanels[i] = transform.Find(CEName).gameObject;
        }
        Transform OT = GameObject.Find("ObjectTrailPreview").transform;
        OTPreviews = new GameObject[OT.childCount];
        for (int i = 0; i < OT.childCount; i++)
        {
            string OTName = ((ObjectTrail.Trail)(i + 1)).ToString();
            OTPreviews[i] = OT.Find(OTName).gameObject;
        }

        SetCrashEffect(lastCE);
        SetObjectTrail(lastOT);
        bInited = true;
    }

    void SetCrashEffect(CrashEffect.Effect CE)
    {
        for (int i = 0; i < CEPreviews.Length; i++)
        {
            // Effect value 3 activates slot 2 and deactivates the rest; value 0, or a value with
            // no child, hides them all.
            bool activate = (i == ((int)CE - 1));
            CEPanels[i].SetActive(activate);
            CEPreviews[i].SetActive(activate);
        }
        lastCE = CE;
    }

    void SetObjectTrail(ObjectTrail.Trail OT)
    {
        for (int i = 0; i < OTPreviews.Length; i++)
        {
            bool activate = (i == ((int)OT - 1));
            OTPreviews[i].SetActive(activate);
        }
        lastOT = OT;
    }

    public void UpdateState(CrashEffect.Effect CE, ObjectTrail.Trail OT)
    {
        // Before Awake the arrays are still null, so the values are only remembered for Awake to
        // apply.
        if (!bInited)
        {
            lastCE = CE;
            lastOT = OT;
            return;
        }

        // After initialization, a slot is only touched when its value changes.
        if (CE != lastCE)
            SetCrashEffect(CE);
        if (OT != lastOT)
            SetObjectTrail(OT);
    }
}
