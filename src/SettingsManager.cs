/*
 * Keeps two on/off notification settings in PlayerPrefs and runs its queued actions in order on
 * each Update.
 */
using UnityEngine;
using UnityEngine.UI;
using AdColonyPubServices;
using System;
using System.Collections;
using System.Collections.Generic;

public class SettingsManager : MonoBehaviour
{
    private readonly Queue<Action> _updateOnMainThreadActions = new Queue<Action>();

    public bool NotificationToasts {
        get {
            // A missing key defaults to 1, so both settings read as on until they are first set.
            return PlayerPrefs.GetInt("notification_toasts", 1) == 1;
        }

        set {
            // Stored as 1 or 0 and saved at once, so the value persists without any further call.
            PlayerPrefs.SetInt("notification_toasts", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public bool NotificationModals {
        get {
            return PlayerPrefs.GetInt("notification_modals", 1) == 1;
        }

        set {
            PlayerPrefs.SetInt("notification_modals", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    private void Update()
    {
        while (_updateOnMainThreadActions.Count > 0)
        {
            _updateOnMainThreadActions.Dequeue()();
        }
    }
}
