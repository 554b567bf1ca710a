// Stand-in for the banner ad SDK: no banner is ever shown.
using UnityEngine;

public static class BannerAd
{
    public static void ShowBanner() { Debug.Log("Ads: no banner available"); }
    public static void RemoveBanner() { Debug.Log("Ads: banner removed"); }
}
