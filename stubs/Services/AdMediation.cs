// Stand-in for the ad mediation SDK: no ad is ever available. A rewarded video reports not watched (the close
// callback runs, the result callback never does); an interstitial closes at once. Reward amounts are the
// defaults given, as no remote configuration is reachable.
using System;
using UnityEngine;

public static class AdMediation
{
    public static int GetRewardAmount(string placement, int defaultAmount) { return defaultAmount; }

    public static void ShowRewardedVideo(Action<string, int> onResult, Action onClosed, string placement, string rewardName, int amount)
    {
        Debug.Log("Ads: no rewarded video available for " + placement);
        EngineHost.Later(0f, onClosed);
    }

    public static bool ShowInterstitial(Action onClosed)
    {
        Debug.Log("Ads: no interstitial available");
        onClosed();
        return false;
    }
}
