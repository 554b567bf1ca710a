// Stand-ins for the OS screen recorder (ReplayKit) and the native share sheet: they log what they were asked.
using System;
using UnityEngine;

public static class ReplayManager
{
    public static void ShowUI(RectTransform anchor, Action onClosed)
    {
        Debug.Log("Screen recording: no recording to show");
        onClosed?.Invoke();
    }

    public static void StopRecording() { Debug.Log("Screen recording stopped"); }
}

public static class NativeShare
{
    public static void Share(string subject, string body)
    {
        Debug.Log("Share sheet: " + subject + " | " + body);
    }
}
