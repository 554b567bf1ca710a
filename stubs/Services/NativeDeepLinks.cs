// Stand-in for the OS side of deep links: no link is pending unless the host (or a test) opens one.
using System.Collections.Generic;
using UnityEngine;

public static class NativeDeepLinks
{
    static readonly Queue<string> pending = new Queue<string>();

    /// <summary>The host opens the game with a link.</summary>
    public static void Open(string url) { Debug.Log("OS: opened with " + url); pending.Enqueue(url); }

    public static string TakePendingLink() { return pending.Count > 0 ? pending.Dequeue() : null; }
}
