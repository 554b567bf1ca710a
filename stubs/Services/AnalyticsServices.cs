// Stand-ins for the analytics and attribution SDKs: GameAnalytics (GameAnalyticsSDK), the Google Analytics v4
// plugin (GoogleAnalyticsV4), legacy Unity Analytics (UnityEngine.Analytics) and AppsFlyer (DraranorAppsFlyer).
// Each records every event in one in-memory log, AnalyticsLog.events, and writes it with Debug.Log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AnalyticsLog
{
    public static readonly List<string> events = new List<string>();

    internal static void Record(string line)
    {
        events.Add(line);
        Debug.Log("[analytics] " + line);
    }

    internal static string Format<T>(IEnumerable<KeyValuePair<string, T>> values)
    {
        return values == null ? "{}" : "{" + string.Join(", ", values.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Undefined = 0, Source = 1, Sink = 2 }

    /// <summary>
    /// Unlike the GameAnalytics SDK, which sends resource events to its servers, this only adds a
    /// line to the local log.
    /// </summary>
    public static class GameAnalytics
    {
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            AnalyticsLog.Record("GameAnalytics " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
        }
    }
}

/// <summary>The Google Analytics plugin's component: getInstance finds the one in the scene, or null.</summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    static GoogleAnalyticsV4 instance;

    void Awake() { instance = this; }

    public static GoogleAnalyticsV4 getInstance() { return instance; }

    public void DispatchHits() { AnalyticsLog.Record("GoogleAnalytics dispatch"); }
    public void LogEvent(string category, string action, string label, long value) { AnalyticsLog.Record("GoogleAnalytics " + category + " " + action + " " + label + " " + value); }
    public void LogException(string description, bool isFatal) { AnalyticsLog.Record("GoogleAnalytics exception " + isFatal + " " + description); }
    public void LogSocial(string network, string action, string target) { AnalyticsLog.Record("GoogleAnalytics social " + network + " " + action + " " + target); }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    /// <summary>
    /// Every call only logs and returns Ok. Unity's legacy Analytics sends the event and can return
    /// other results, such as when analytics is disabled or not initialized.
    /// </summary>
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, null); }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            AnalyticsLog.Record("UnityAnalytics " + customEventName + " " + AnalyticsLog.Format(eventData));
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult FlushEvents() { AnalyticsLog.Record("UnityAnalytics flush"); return AnalyticsResult.Ok; }
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            AnalyticsLog.Record("UnityAnalytics transaction " + productId + " " + amount + " " + currency);
            return AnalyticsResult.Ok;
        }
    }
}

/// <summary>The AppsFlyer attribution SDK, as the game's wrapper names it.</summary>
public static class DraranorAppsFlyer
{
    public static void Event(string eventName, Dictionary<string, string> values) { AnalyticsLog.Record("AppsFlyer " + eventName + " " + AnalyticsLog.Format(values)); }
    public static void PurchaseEvent(string productId, string currency, string revenue, string quantity) { AnalyticsLog.Record("AppsFlyer purchase " + productId + " " + currency + " " + revenue + " " + quantity); }
}
