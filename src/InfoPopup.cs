/*
 * Wraps a PopupDialog found on a given root, setting its Dialog/Message text before showing it and
 * passing the result callback through.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class InfoPopup
{
    private PopupDialog popup;
    private Text messageTxt;

    public InfoPopup(Transform root)
    {
        popup = root.GetComponent<PopupDialog>();
        messageTxt = root.Find("Dialog/Message").GetComponent<Text>();
    }

    public void Show(string message, Action<int> onResult=null)
    {
        messageTxt.text = message;
        popup.Show(onResult);
    }
}
