/*
 * Reports game events to several analytics backends: GameAnalytics resource flows, Google
 * Analytics v4 events, Unity Analytics custom events, and an AppsFlyer wrapper. Most public
 * methods follow one pattern: log to Google Analytics when an instance exists, send a Unity custom
 * event, and often send an AppsFlyer event built from a string dictionary. Resource methods turn
 * amounts into item-id labels and pass them through GainResource or SpendResource. Three groups of
 * static state are shared: per-run coin and distance accumulators that report in round chunks and
 * are drained by Flush, lists of already-reported IAP bonus indices saved in PlayerPrefs, and
 * screen-timing fields updated by OpenScreen and the pause callback.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Gs;
using System;
using System.Collections.Generic;

public static class Analytics
{
    /// <summary>
    /// Records a GameAnalytics Source flow, meaning the player gained amount of currency. itemType
    /// and itemId are the grouping labels that later appear in the resource reports.
    /// </summary>
    static public void GainResource(string currency, int amount, string itemType, string itemId)
    {
		GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
            GameAnalyticsSDK.GAResourceFlowType.Source, 
            currency, 
            amount, 
            itemType,
            itemId);
    }

    /// <summary>
    /// The Sink counterpart of GainResource: the same arguments, but the flow type records the
    /// amount as spent instead of gained.
    /// </summary>
    static public void SpendResource(string currency, int amount, string itemType, string itemId)
    {
		GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
            GameAnalyticsSDK.GAResourceFlowType.Sink,
            currency,
            amount,
            itemType,
            itemId);
    }

    /// <summary>
    /// Bonus-car indices whose coin bonus has already been reported. It stays null until the first
    /// call loads it from PlayerPrefs. After that it mirrors the saved comma-separated list.
    /// </summary>
    private static List<int> ownedIAPBonusCars = null;
    /// <summary>
    /// Reports an IAP car's coin bonus at most once per idx. The set of reported indices is saved,
    /// so the same idx stays suppressed across sessions.
    /// </summary>
    static public void ApplyIAPBonusCar(int idx, int coins)
    {
        // Lazy load: the saved list is read only on the first call in a session, and the in-memory
        // list is used after that.
        if (ownedIAPBonusCars == null)
        {
            ownedIAPBonusCars = InitIdxList("analytics.iap-bonus-car");
        }

        // Duplicate idx: nothing is reported and nothing is saved.
        if (ownedIAPBonusCars.Contains(idx)) 
        { 
            return; 
        }

        // Index 51 is reported under its own item id, IAPBonusMonty. Every other index shares
        // IAPBonusCar. For example, idx 51 with 500 coins gives a Coins source of 500 labelled
        // IAPBonusMonty.
        GainResource("Coins", coins, "IAP", (idx == 51 ? "IAPBonusMonty" : "IAPBonusCar") );
        // The index is added only after the event is sent. The whole list is then rewritten to
        // PlayerPrefs, so the saved set always matches memory.
        ownedIAPBonusCars.Add(idx);

        SaveIdxList("analytics.iap-bonus-car", ownedIAPBonusCars);
    }

    /// <summary>
    /// Costume counterpart of ownedIAPBonusCars. It is kept under its own PlayerPrefs key, so car
    /// and costume indices never collide.
    /// </summary>
    private static List<int> ownedIAPBonusCostumes = null;
    /// <summary>
    /// Same once-per-index rule as ApplyIAPBonusCar. All costumes share the single item id
    /// IAPBonusCostume.
    /// </summary>
    static public void ApplyIAPBonusCostume(int idx, int coins)
    {
        if (ownedIAPBonusCostumes == null)
        {
            ownedIAPBonusCostumes = InitIdxList("analytics.iap-bonus-costume");
        }

        if (ownedIAPBonusCostumes.Contains(idx)) 
        { 
            return; 
        }

        GainResource("Coins", coins, "IAP", "IAPBonusCostume");
        ownedIAPBonusCostumes.Add(idx);

        SaveIdxList("analytics.iap-bonus-costume", ownedIAPBonusCostumes);
    }

    // Helper methods - Begin

    private static string[] GetList(string key)
    {
        // A missing key comes back as the empty-string default. Both that case and a stored empty
        // string are then treated as "no list".
        string saveString = PlayerPrefs.GetString(key, string.Empty);

        if (string.IsNullOrEmpty(saveString)) 
        { 
            return null; 
        }

        // The stored format is plain comma-joined text, so the entries themselves must not contain
        // commas.
        return saveString.Split(',');
    }

    private static void SetList(string key, string[] list)
    {
        // A null list leaves the existing saved value untouched. An empty array would be stored as
        // an empty string, which GetList later reads back as null.
        if (list == null) 
        { 
            return; 
        }

        PlayerPrefs.SetString(key, string.Join(",", list));
    }

    /// <summary>
    /// Builds the in-memory index list for a PlayerPrefs key. With no saved data it returns an
    /// empty list. Otherwise each comma-separated entry is parsed as an int, so a non-numeric entry
    /// makes Convert.ToInt32 throw.
    /// </summary>
    private static List<int> InitIdxList(string key)
    {
        string[] list = GetList(key);
        if (list == null)
        {
            // No saved list, so create a new one
            return new List<int>(1);
        }

        return new List<int>( Array.ConvertAll(list, item => Convert.ToInt32(item) ) );
    }

    /// <summary>
    /// Turns the ints into strings and hands them to SetList. For example, [3, 51] is stored as
    /// "3,51". An empty list is stored as an empty string, which reads back as a new empty list.
    /// </summary>
    private static void SaveIdxList(string key, List<int> list)
    {
        string[] savedValueList = new string[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            savedValueList[i] = list[i].ToString();
        }

        SetList(key, savedValueList);
    }

    /// <summary>
    /// value arrives as text and must parse as an int. A non-numeric string throws. A null string
    /// converts to 0, which falls into the Milestone50 bucket.
    /// </summary>
    static public void MilestoneCoins(string value)
    {
        int coins = Convert.ToInt32(value);

        //
        // Observed values are: 50, 75, 100
        //
        string campaign = "Milestone200";
        // The checks run from the widest bound to the narrowest, so the last match wins. For
        // example, 60 passes the 150 test but fails the 75 and 50 tests and stays Milestone150. 75
        // ends as Milestone75. Anything above 150 keeps Milestone200.
        if (coins <= 150) { campaign = "Milestone150"; }
        if (coins <= 75) { campaign = "Milestone75"; }
        if (coins <= 50) { campaign = "Milestone50"; }

        GainResource("Coins", coins, "Milestone", campaign);
    }

    static public void MissionCoins(int val)
    {
        // Integer division by 50, clamped to the range 1..3. For example, 40→0→1 gives
        // MissionCoin50, 120→2 gives MissionCoin100, and 400→8→3 gives MissionCoin150. The
        // reported amount is still the raw val.
        int series = Mathf.Clamp(val / 50, 1, 3);
        string campaign = string.Empty;

        switch (series)
        {
            case 1:	campaign = "MissionCoin50";		 break;
            case 2:	campaign = "MissionCoin100";	 break;
            case 3:	campaign = "MissionCoin150";	 break;
            default:
                break;
        }

        GainResource("Coins", val, "Missions", campaign);
    }

    static public void MissionMiles(int val)
    {
        //
        // Observed values are: 1000, 1500, 2000
        //
        string campaign  = "MissionDistance2000";
        // Same last-match-wins ordering as MilestoneCoins. For example, 1200 becomes
        // MissionDistance1500, 1000 or less becomes MissionDistance1000, and anything above 1500
        // stays MissionDistance2000. The resource is reported as Distance, not Coins.
        if (val <= 1500) { campaign = "MissionDistance1500";  }
        if (val <= 1000) { campaign = "MissionDistance1000";  }

        GainResource("Distance", val, "Missions", campaign);
    }

    /// <summary>
    /// Records a fixed 200-coin spend for a prize spin. The campaign label is picked by level
    /// index.
    /// </summary>
    static public void PrizeCollected(int levelIdx)
    {
        string[] campaignArray = new string[]
        {
            "PrizeFields",		// 0
            "PrizeWastes",		// 1
            "PrizeOutback",		// 2
            "PrizeFrosty",		// 3
            "PrizeFreedom",		// 4
            "PrizeDusty",		// 5
            "PrizeFuji",		// 6
            "PrizeMagic",		// 7
            "PrizeIndy",		// 8
            "PrizeHorror",		// 9
            "PrizeRetro",		// 10
            "PrizeSeasonal"		// 11

            // Note - try to keep these descriptive. They are used for tracking
        };

        // The index is clamped to the array bounds. A negative index is labelled PrizeFields, and
        // 11 or above is labelled PrizeSeasonal, so no index can go out of range.
        SpendResource("Coins", 200, "PrizeSpin", campaignArray[ Mathf.Clamp(levelIdx, 0, 11) ]);
    }

    /// <summary>
    /// Maps a purchased shop item to a resource type and item id, then reports item.value as a
    /// gain. Only the listed value and type combinations produce an event.
    /// </summary>
    static public void IAPResource(ShopItemDataSet.ShopItemData item)
    {
        string itemId = string.Empty;
        string itemType = string.Empty;

        // Coins and miles are handled by their own cases. The default branch handles only the five
        // powerup types and leaves both labels empty for any other type.
        switch (item.type)
        {
            case ShopItemDataSet.ShopItemData.ConsumableType.COINS:
                //
                // Observed values are: 
                //      400, 1200, 2000, 8000
                //
                switch (item.value)
                {
                    // A coin value outside the four listed amounts leaves itemId empty, so the
                    // final check skips the event entirely.
                    case 400: itemId = "CoinPack400";    break;
                    case 1200: itemId = "CoinPack1200";  break;
                    case 2000: itemId = "CoinPack2000";  break;
                    case 8000: itemId = "CoinPack8000";  break;
                    default:                                                  break;
                }
                itemType = "Coins";
                break;

            case ShopItemDataSet.ShopItemData.ConsumableType.MILES:
                //
                // Observed values are: 
                //      25Km, 75Km, 150Km, 225Km, 400Km
                //
                switch (item.value)
                {
                    // Miles values are matched in whole units, so 25000 here is the 25Km pack. An
                    // unlisted value leaves itemId empty and reports nothing.
                    case 25000: itemId =  "DistanceBoost25000";     break;
                    case 75000: itemId =  "DistanceBoost75000";     break;
                    case 150000: itemId =  "DistanceBoost150000";   break;
                    case 225000: itemId =  "DistanceBoost225000";   break;
                    case 400000: itemId =  "DistanceBoost400000";   break;
                    default:                                                  break;
                }
                itemType = "Distance";
                break;

            default: // Powerups
                if (item.type == ShopItemDataSet.ShopItemData.ConsumableType.SHIELD
                    || item.type == ShopItemDataSet.ShopItemData.ConsumableType.ARMOR
                    || item.type == ShopItemDataSet.ShopItemData.ConsumableType.LMG
                    || item.type == ShopItemDataSet.ShopItemData.ConsumableType.ROCKETS
                    || item.type == ShopItemDataSet.ShopItemData.ConsumableType.PACK)
                {
                    string typeName = string.Empty;

                    // ROCKETS is reported under the name Missile and PACK under the name Multi.
                    // The other three types use their own names.
                    switch (item.type)
                    {
                        default:
                            break;
                        case ShopItemDataSet.ShopItemData.ConsumableType.LMG:
                            typeName = "LMG";  
                            break;
                        case ShopItemDataSet.ShopItemData.ConsumableType.ROCKETS:
                            typeName = "Missile";   
                            break;
                        case ShopItemDataSet.ShopItemData.ConsumableType.SHIELD:
                            typeName = "Shield";  
                            break;
                        case ShopItemDataSet.ShopItemData.ConsumableType.ARMOR:
                            typeName = "Armor";    
                            break;
                        case ShopItemDataSet.ShopItemData.ConsumableType.PACK:
                            typeName = "Multi";    
                            break;
        

                    }

                    //
                    // Observed values are: 
                    //      5 or 16
                    //
                    switch (item.value)
                    {
                        // The id combines the type name and the pack size. For example, ROCKETS
                        // with value 16 becomes MissilePack16 under itemType Powerup, with an
                        // amount of 16.
                        case 5: itemId = typeName + "Pack5";  break;
                        case 16: itemId = typeName + "Pack16";  break;

                        default:    break;
                    }

                    itemType = "Powerup";
                }
                break;
        }
        
        // Both labels must be set. A matched type with an unmatched value produces no event.
        if (!string.IsNullOrEmpty(itemType) && !string.IsNullOrEmpty(itemId))
        {
            GainResource(itemType, item.value, "IAP", itemId);
        }
    }

    /// <summary>
    /// Reports one powerup picked up on track. The enum is mapped to the same names as the shop
    /// packs, so LMG, Missile, Shield and Armor line up with IAPResource.
    /// </summary>
    static public void TrackPowerup(Vehicle.Ability ability)
    {
        // Only non-negative ability values are reported. An ability outside the four mapped cases
        // is still reported, with the bare item id Track.
        if (ability >= 0)
        {
            string typeName = string.Empty;

            switch (ability)
            {
                default:
                    break;
                case Vehicle.Ability.LMG:
                    typeName = "LMG";
                    break;
                case Vehicle.Ability.Missiles:
                    typeName = "Missile";
                    break;
                case Vehicle.Ability.Shield:
                    typeName = "Shield";
                    break;
                case Vehicle.Ability.Armor:
                    typeName = "Armor";
                    break;
            }

            GainResource("Powerup", 1, "CoreGameplay", "Track" + typeName);
        }
    }

    /// <summary>
    /// Unreported non-doubled coins carried between AddCoinsForRun calls. After each call it holds
    /// at most 10.
    /// </summary>
    private static int trackCoins = 0;
    /// <summary>
    /// The same carry for coins earned with the doubler. It is kept apart so the two sources get
    /// separate item ids.
    /// </summary>
    private static int trackCoinsDoubled = 0;

    /// <summary>
    /// Batches per-run coin gains so GameAnalytics gets multiples of 10 rather than one event per
    /// pickup. For example, a total of 23 reports 20 and keeps 3. A total of exactly 10 stays
    /// pending, because the test is strictly greater than.
    /// </summary>
    static public void AddCoinsForRun(int value, bool doubled)
    {
        if (doubled)
        {
            trackCoinsDoubled += value;
            if (trackCoinsDoubled > 10)
            {
                // Integer division and modulo split the total into whole tens to report and a
                // remainder to keep. For example, 47 reports 40 and keeps 7.
                int coins = trackCoinsDoubled / 10;
                trackCoinsDoubled %= 10;
                GainResource("Coins", coins * 10, "CoreGameplay", "TrackCoinDoubler");
            }
        }
        else
        {
            trackCoins += value;
            if (trackCoins > 10)
            {
                int coins = trackCoins / 10;
                trackCoins %= 10;
                GainResource("Coins", coins * 10, "CoreGameplay", "TrackCoin");
            }
        }
    }

    /// <summary>
    /// Drains both coin carries regardless of size, so a GainResource call with amount 0 is still
    /// made when nothing is pending. Coins below the batching threshold only reach the reports
    /// through here.
    /// </summary>
    static public void FlushAggregatedCoins()
    {
        GainResource("Coins", trackCoins, "CoreGameplay", "TrackCoin");
        GainResource("Coins", trackCoinsDoubled, "CoreGameplay", "TrackCoinDoubler");

        trackCoins = trackCoinsDoubled = 0;
    }

    /// <summary>
    /// Unreported non-doubled distance carried between AddDistanceForRun calls. Between calls it
    /// stays at or below 1000, and after FlushAggregatedDistance it drops below 50.
    /// </summary>
    private static int distance = 0;
    private static int distanceDoubled = 0;

    /// <summary>
    /// Works like AddCoinsForRun but in chunks of 1000. For example, a total of 2350 reports 2000
    /// as DistanceOrganic and keeps 350. Doubled distance is labelled DistanceDoubler.
    /// </summary>
    static public void AddDistanceForRun(int value, bool doubled)
    {
        if (doubled)
        {
            distanceDoubled += value;
            if (distanceDoubled > 1000)
            {
                int miles = distanceDoubled / 1000;
                distanceDoubled %= 1000;
                GainResource("Distance", miles * 1000, "CoreGameplay", "DistanceDoubler");
            }
        }
        else
        {
            distance += value;
            if (distance > 1000)
            {
                int miles = distance / 1000;
                distance %= 1000;
                GainResource("Distance", miles * 1000, "CoreGameplay", "DistanceOrganic");
            }
        }
    }

    static public void FlushAggregatedDistance()
    {
        // Only whole multiples of 50 are reported. For example, 730 reports 700, and a pending 40
        // reports 0.
        GainResource("Distance", distance - distance % 50, "CoreGameplay", "DistanceOrganic");
        GainResource("Distance", distanceDoubled - distanceDoubled % 50, "CoreGameplay", "DistanceDoubler");

        // Each carry keeps just the part below 50 that was not reported, so it rolls into the next
        // run's total.
        distance %= 50;
        distanceDoubled %= 50;
    }

    /// <summary>
    /// Pushes pending Google Analytics hits and Unity events, then drains the coin and distance
    /// carries. Those carries go through GainResource, so they reach GameAnalytics, not the two
    /// backends flushed first.
    /// </summary>
    static public void Flush()
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();

        if (instance != null)
        {
            instance.DispatchHits();
        }

        UnityEngine.Analytics.Analytics.FlushEvents();

        FlushAggregatedCoins();
        FlushAggregatedDistance();
    }



    /// <summary>
    /// Reports an exception to Google Analytics using its full ToString text. Any failure is caught
    /// and dropped, including a null exception, so callers inside error handling never get a second
    /// exception from here.
    /// </summary>
    static public void LogException(System.Exception exception, bool isFatal)
    {
        try
        {
            GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();

            if (instance != null)
            {
                instance.LogException(exception.ToString(), isFatal);
            }
        }
        catch (System.Exception) { }
    }

    /// <summary>
    /// When the device reports reachability, the outcome of the ping test decides Online or
    /// Offline, and the event is logged from its callback. Without reachability, Offline is logged
    /// at once and no ping is made.
    /// </summary>
    static public void LogOnline()
    {
        if (DraranorConnectivity.Reachable())
        {
            DraranorConnectivity.PingTest((bool connected) =>
                                        {
                                            _LogOnline(connected ? "Online" : "Offline");
                                        });
        }
        else
        {
            _LogOnline("Offline");
        }

    }

    /// <summary>
    /// Sends the same Online or Offline text to Google Analytics and to Unity Analytics.
    /// </summary>
    static private void _LogOnline(string msg)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("LogOnline", msg, string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
            "LogOnline",
            new Dictionary<string, object>
            {
                { "value", msg },
            }
        );
    }

    /// <summary>
    /// Logs a startup snapshot. Google Analytics gets values bucketed into coarse text labels,
    /// while Unity Analytics gets the raw numbers. AppsFlyer gets only the save age.
    /// </summary>
    static public void LogStartup( DateTime saveFileCreationDate,
                                                            int mapDistance,
                                                            int coinsInBank,
                                                            int costumesOwned,
                                                            int vehiclesOwned)
    {
        // Whole days divided by 7 with integer division. For example, 20 days gives 2 weeks, and a
        // save less than a week old gives 0.
        int saveAgeInWeeks = (DateTime.UtcNow - saveFileCreationDate).Days / 7;

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Startup", "saveAgeInWeeks",      saveAgeInWeeks.ToString() + " weeks",                                         0);
            // Each count is floored to its bucket and the zeros are appended as text. For example,
            // 350 coins gives "300 coins", 4500 gives "4000m", and 37 costumes gives "30%". Values
            // below the first bucket map to the 0 label.
            instance.LogEvent("Startup", "coinsInBank",            coinsInBank < 100 ? "0 coins" : (coinsInBank / 100).ToString() + "00 coins",             0);
            instance.LogEvent("Startup", "mapDistance",             mapDistance < 1000 ? "0m" : (mapDistance / 1000).ToString() + "000m",               0);
            instance.LogEvent("Startup", "costumesOwned",        costumesOwned < 10 ? "0%" : (costumesOwned / 10).ToString() + "0%",                           0);
            instance.LogEvent("Startup", "vehiclesOwned",          vehiclesOwned < 10 ? "0%" : (vehiclesOwned / 10).ToString() + "0%",                             0);
            // These flags are queried again for the Unity event below rather than cached, so each
            // backend reads them at its own moment.
            instance.LogEvent("Startup", "iapAnything",               GameData.HasInAppPurchasedAnything() ? "yes" : "no",                              0);
            instance.LogEvent("Startup", "adsPurchased",             GameData.HasPaidToRemoveAds() ? "yes" : "no",                                           0);
            instance.LogEvent("Startup", "coinDoublerPurchased",     GameData.HasCoinDoubler() ? "yes" : "no",                                             0);
            instance.LogEvent("Startup", "distanceDoublerPurchased", GameData.HasDistanceDoubler() ? "yes" : "no",                                         0);
            instance.LogEvent("Startup", "failyMileClubPurchased",     IAPShopScreen.GetUsersFlyerMilesTier().ToString() ,     0);
        }

        // The Unity keys ending in % still carry the raw owned counts, not percentages.
        UnityEngine.Analytics.Analytics.CustomEvent(
            "Startup",
            new Dictionary<string, object>
            {
                { "saveAgeInWeeks", saveAgeInWeeks },
                { "coinsInBank", coinsInBank },
                { "mapDistance", mapDistance },
                { "costumesOwned%", costumesOwned },
                { "vehiclesOwned%", vehiclesOwned },
                { "iapAnything", GameData.HasInAppPurchasedAnything() },
                { "adsPurchased", GameData.HasPaidToRemoveAds() },
                { "coinDoublerPurchased", GameData.HasCoinDoubler() },
                { "distanceDoublerPurchased", GameData.HasDistanceDoubler() },
                { "failyMileClubPurchased", IAPShopScreen.GetUsersFlyerMilesTier() }
            }
        );
        
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("saveAgeInWeeks", saveAgeInWeeks.ToString());
        DraranorAppsFlyer.Event("Startup", eventValues);
    }

    // for the LAST open adtype screen track "timeSpent"
    static private DateTime       lastScreenTime;
    /// <summary>
    /// Name of the screen currently being timed. Null means no screen is being timed, and the pause
    /// handler is then re-registered on the next OpenScreen.
    /// </summary>
    static private string         lastScreen;
    /// <summary>
    /// UTC time the app was paused. It is read back on resume to work out how long the pause
    /// lasted.
    /// </summary>
    static private DateTime       pauseTime;
    /// <summary>
    /// Pause callback that removes paused time from the current screen. On pause it records the
    /// time. On resume it moves lastScreenTime forward by the paused span, so the later timeSpent
    /// counts only foreground time.
    /// </summary>
    static private void LastScreenPauseStatusChecker(bool pauseStatus)
    {
        if (pauseStatus)
        {
            pauseTime = DateTime.UtcNow;
        }
        else
        {
            lastScreenTime += DateTime.UtcNow - pauseTime;
        }
    }

    /// <summary>
    /// Times how long the previous screen was open and reports it when a different screen opens.
    /// The new screen then becomes the one being timed.
    /// </summary>
    static public void OpenScreen(string screenName)
    {
        if (lastScreen == null)
        {
            // Removing the handler before adding it keeps a single subscription, even though this
            // branch runs again every time lastScreen is reset to null.
            GameManager.onApplicationPause -= LastScreenPauseStatusChecker;
            GameManager.onApplicationPause += LastScreenPauseStatusChecker;
        }

        // The timing is reported only when a screen is already tracked and the compare call
        // returns false for the incoming name.
        if (lastScreen != null && DraranorString.Compare(lastScreen, screenName) == false)
        {
            TimeSpan delta = DateTime.UtcNow - lastScreenTime;

            // Switches within 0.25 s are not reported, and lastScreen is left as it was. The
            // earlier screen keeps timing, and the new name is not tracked.
            if (delta.TotalSeconds > 0.25)
            {
                GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();

                int timeSpent = (int)delta.TotalSeconds;
                if (instance != null)
                {
                    // The Google Analytics label is floored to tens of seconds. For example, 37 s
                    // gives "30 seconds", and anything under 10 gives "0 seconds". Unity gets the
                    // whole seconds.
                    instance.LogEvent("Screen", "timeSpent", timeSpent < 10 ? "0 seconds" : (timeSpent / 10).ToString() + "0 seconds", 0);
                }

                UnityEngine.Analytics.Analytics.CustomEvent(
                    "Screen",
                    new Dictionary<string, object>
                    {
                        { "timeSpent", (int)delta.TotalSeconds },
                    }
                );

                // Clearing lastScreen lets the block below start timing the new screen. The next
                // call will also re-register the pause handler.
                lastScreen = null;
            }
        }

        // This runs on the first call and after a reported switch. Timing starts now for
        // screenName.
        if (lastScreen == null)
        {
            lastScreen = screenName;
            lastScreenTime = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Sends the same zone and result pair to all three backends under the event name Ad.
    /// </summary>
    static public void AdvertisingEvent(string zone, string result)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Ad", zone, result, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
            "Ad",
            new Dictionary<string, object>
            {
                { "zone", zone },
                { "result", result },
            }
        );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("zone", zone);
        eventValues.Add("result", result);
        DraranorAppsFlyer.Event("Ad", eventValues);
    }

    /// <summary>
    /// AppsFlyer gets a dedicated event with no parameters. Unity shares the AdWatched event with
    /// interstitials and tells them apart with the type key.
    /// </summary>
    static public void RewardAdSuccess()
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        DraranorAppsFlyer.Event("Reward_Ad_watched", eventValues);

        UnityEngine.Analytics.Analytics.CustomEvent(
            "AdWatched",
            new Dictionary<string, object>
            {
                { "type", "reward" },
            }
        );
    }

    /// <summary>
    /// Interstitial counterpart of RewardAdSuccess. It differs only in the AppsFlyer event name and
    /// the Unity type value.
    /// </summary>
    static public void InterstitialAdSuccess()
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        DraranorAppsFlyer.Event("Interstitial_Ad_watched", eventValues);

        UnityEngine.Analytics.Analytics.CustomEvent(
            "AdWatched",
            new Dictionary<string, object>
            {
                { "type", "interstitial" },
            }
        );
    }

    /// <summary>
    /// Sends one IAP action and product pair to Unity, Google Analytics and AppsFlyer, all under
    /// the name IAP.
    /// </summary>
    static public void IAPEvent(string action, string product)
    {
        UnityEngine.Analytics.Analytics.CustomEvent(
            "IAP",
            new Dictionary<string, object>
            {
                { "action", action },
                { "product", product },
            }
        );
        
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("IAP", action, product, 0);
        }

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("product", product);
        eventValues.Add("action", action);
        DraranorAppsFlyer.Event("IAP", eventValues);
    }

    /// <summary>
    /// Same shape as IAPEvent, used for products bought with coins. The event name CoinsForProduct
    /// keeps these apart from real-money purchases.
    /// </summary>
    static public void CoinsForProductEvent(string action, string product)
    {
        UnityEngine.Analytics.Analytics.CustomEvent(
            "CoinsForProduct",
            new Dictionary<string, object>
            {
                { "action", action },
                { "product", product },
            }
        );

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("CoinsForProduct", action, product, 0);
        }

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("product", product);
        eventValues.Add("action", action);
        DraranorAppsFlyer.Event("CoinsForProduct", eventValues);
    }

    /// <summary>
    /// Reports a store purchase to Unity Analytics and AppsFlyer. amount is divided by
    /// 1000000000000 before being sent to either one.
    /// </summary>
    static public void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
    {
        // The division is done in decimal, so fractional results are kept rather than truncated.
        UnityEngine.Analytics.Analytics.Transaction(
            productId: productId,
            amount: amount/1000000000000,
            currency: currency,
            receiptPurchaseData: receiptPurchaseData,
            signature: signature);

        // AppsFlyer takes the scaled price as a string, and the quantity is always "1".
        DraranorAppsFlyer.PurchaseEvent(productId, currency, Convert.ToString(amount / 1000000000000), Convert.ToString(1));
    }

    /// <summary>
    /// index must be valid for the vehicle data list. The id is read from it once per backend.
    /// </summary>
    static public void VehicleSelected(int index)
    {
        string id = VehicleInfoSet.instance.data[index].id;

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Vehicle", "Selected", id, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
            "VehicleSelected",
            new Dictionary<string, object>
            {
                { "id", id },
            }
        );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("vehicleId", VehicleInfoSet.instance.data[index].id);
        DraranorAppsFlyer.Event("VehicleSelected", eventValues);
    }

    /// <summary>
    /// Costume counterpart of VehicleSelected. The id comes from GetId() on the costume entry.
    /// </summary>
    static public void CostumeSelected(int index)
    {
        string id = CostumeInfoSet.instance.data[index].GetId();

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Costume", "Selected", id, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "CostumeSelected",
           new Dictionary<string, object>
           {
                { "id", id },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("costumeId", CostumeInfoSet.instance.data[index].GetId());
        DraranorAppsFlyer.Event("CostumeSelected", eventValues);
    }

    /// <summary>
    /// Google Analytics receives a social interaction with an empty target. AppsFlyer instead
    /// receives an event named after the network, with the action as a key whose value is empty.
    /// </summary>
    static public void SocialEvent(string network, string action)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogSocial(network, action, string.Empty);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "SocialEvent",
           new Dictionary<string, object>
           {
                { "network", network },
                { "action", action },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add(action, string.Empty);
        DraranorAppsFlyer.Event(network, eventValues);
    }

    /// <summary>
    /// Reports the end of a run. travelled is floored to whole hundreds for Google Analytics and
    /// AppsFlyer, while Unity gets whole units. It then also logs the theme and the screen
    /// orientation in use.
    /// </summary>
    static public void GameOver(float travelled, bool bGhostRun = false)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            // travelled × 0.01 is floored, formatted with at least two digits, and given a "00m"
            // suffix. For example, 1234.5 gives "1200m", and 250 gives "0200m".
            instance.LogEvent("Game", bGhostRun ? "GameOverGhost" : "GameOver", Mathf.FloorToInt(travelled * 0.01f).ToString("D2") + "00m", 0);
        }

        // The same payload goes to the three Unity event names GameOver, GameOverV2 and
        // GameOverV3.
        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameOver",
           new Dictionary<string, object>
           {
                { "type", bGhostRun ? "Ghost" : "Normal" },
                { "travelled", Mathf.FloorToInt(travelled) },
           }
        );
        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameOverV2",
           new Dictionary<string, object>
           {
                { "type", bGhostRun ? "Ghost" : "Normal" },
                { "travelled", Mathf.FloorToInt(travelled) },
           }
        );
        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameOverV3",
           new Dictionary<string, object>
           {
                { "type", bGhostRun ? "Ghost" : "Normal" },
                { "travelled", Mathf.FloorToInt(travelled) },
           }
        );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add(bGhostRun ? "GameOverGhost" : "GameOver", Mathf.FloorToInt(travelled*0.01f).ToString("D2") + "00m");
        DraranorAppsFlyer.Event("Game", eventValues);

        // The theme label is Ghost for ghost runs and Game otherwise.
        ThemeUsed(bGhostRun);

        ScreenOrientation();
    }

    /// <summary>
    /// Uses the same distance bucketing and the same three Unity event names as GameOver, with the
    /// type NewBestDistance. No theme or orientation event is sent.
    /// </summary>
    static public void NewBest(float travelled)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Game", "NewBestDistance", Mathf.FloorToInt(travelled * 0.01f).ToString("D2") + "00m", 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameOver",
           new Dictionary<string, object>
           {
                { "type", "NewBestDistance" },
                { "travelled", Mathf.FloorToInt(travelled) },
           }
        );
        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameOverV2",
           new Dictionary<string, object>
           {
                { "type", "NewBestDistance" },
                { "travelled", Mathf.FloorToInt(travelled) },
           }
        );
        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameOverV3",
           new Dictionary<string, object>
           {
                { "type", "NewBestDistance" },
                { "travelled", Mathf.FloorToInt(travelled) },
           }
        );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("NewBestDistance", Mathf.FloorToInt(travelled * 0.01f).ToString("D2") + "00m");
        DraranorAppsFlyer.Event( "Game", eventValues);
    }

    /// <summary>
    /// A quit is logged with theme and orientation just like a game over, but with no distance and
    /// a single Unity event.
    /// </summary>
    static public void GameQuit(bool bGhostRun = false)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Game", bGhostRun ? "QuitGhost" : "Quit", string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameQuit",
           new Dictionary<string, object>
           {
                { "type", bGhostRun ? "Ghost" : "Normal" },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add( bGhostRun ? "QuitGhost" : "Quit", string.Empty );
        DraranorAppsFlyer.Event( "Game" , eventValues );

        ThemeUsed(bGhostRun);

        ScreenOrientation();
    }

    /// <summary>
    /// Only GameOver and GameOverV2 get the Replay type here; no GameOverV3 event is sent.
    /// </summary>
    static public void GameReplay()
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Game", "Replay", string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameOver",
           new Dictionary<string, object>
           {
                { "type", "Replay" },
           }
        );
        UnityEngine.Analytics.Analytics.CustomEvent(
           "GameOverV2",
           new Dictionary<string, object>
           {
                { "type", "Replay" },
           }
        );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Replay", string.Empty);
        DraranorAppsFlyer.Event("Game" , eventValues );

        // Passing bReplay makes ThemeUsed report Replay instead of Game.
        ThemeUsed(false, true);

        ScreenOrientation();
    }

    /// <summary>
    /// Sends the coin count for a run as text to Google Analytics and as a number to Unity. Nothing
    /// goes to GameAnalytics.
    /// </summary>
    static public void CoinsCollectedInRun(int coins)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("CoinsCollected", "PerRun", coins.ToString(), 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "CoinsCollected",
           new Dictionary<string, object>
           {
                { "value", coins },
                { "type", "PerRun" },
           }
       );
    }

    /// <summary>
    /// Reports the currently selected theme. When both flags are set, Ghost takes priority over
    /// Replay.
    /// </summary>
    static private void ThemeUsed(bool bGhostRun = false, bool bReplay = false)
    {
        // The current theme entry must be a BrakesThemeInfo. Otherwise the as-cast yields null and
        // the themeUIname reads below throw.
        BrakesThemeInfo info = ThemeInfoSet.instance.data[ThemeInfo.currentIndex] as BrakesThemeInfo;

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            // Google Analytics labels a plain run Game, while the Unity event below uses Normal
            // for the same case.
            instance.LogEvent("ThemeUsed", info.themeUIname, bGhostRun ? "Ghost" : bReplay ? "Replay" : "Game", 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "ThemeUsed",
           new Dictionary<string, object>
           {
                { "theme", info.themeUIname },
                { "type", bGhostRun ? "Ghost" : bReplay ? "Replay" : "Normal" },
           }
       );
    }

    static public void VehicleCrash(string section, Vector3 position)
    {
        // The whole-number x goes into the upper 32 bits and y into the lower 32; y is masked to
        // its 32 bits, so a negative y does not fill the upper bits and hide x.
        long combinedLocation = (((long)position.x) << 32) | ((long)position.y & 0xFFFFFFFFL);
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            // The packed position is sent as the numeric value of the Google Analytics event.
            // AppsFlyer receives only the section.
            instance.LogEvent("VehicleCrash", "Section", section, combinedLocation);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "VehicleCrash",
           new Dictionary<string, object>
           {
                { "section", section },
                { "position", combinedLocation },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("section", section);
        DraranorAppsFlyer.Event("VehicleCrash", eventValues);
    }

    /// <summary>
    /// Reads the orientation from the GameManager singleton, so that instance must exist when a
    /// game ends.
    /// </summary>
    static private void ScreenOrientation()
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("OrientationUsed", GameManager.instance.orientation.ToString(), string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "OrientationUsed",
           new Dictionary<string, object>
           {
                { "value", GameManager.instance.orientation.ToString() },
           }
       );
    }

    static public void PresentCollected(int value)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            // The label joins a prefix and the value. For example, 25 becomes "Coins_25".
            instance.LogEvent("Present", "Collected", "Coins_" + value, 0);
        }

        // The Unity key is ammount, spelled as shown here. A dashboard query must use the same
        // spelling.
        UnityEngine.Analytics.Analytics.CustomEvent(
           "PresentCollected",
           new Dictionary<string, object>
           {
                { "currency", "coins" },
                { "ammount", value },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Collected", "Coins_" + value);
        DraranorAppsFlyer.Event("Present", eventValues);
    }

    /// <summary>
    /// Reports a prize vehicle. The Google Analytics value is Equipped or empty, while Unity and
    /// AppsFlyer get the bool as the text True or False.
    /// </summary>
    static public void PrizeAwarded(int index, bool Equipped)
    {
        string vehicleId = VehicleInfoSet.instance.data[index].id;

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Prize_v2", vehicleId, Equipped ? "Equipped" : string.Empty, 0);
        }


        UnityEngine.Analytics.Analytics.CustomEvent(
           "PrizeVehicle_v2",
           new Dictionary<string, object>
           {
                { "vehicleId", vehicleId },
                { "Equipped", Equipped.ToString() },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Equipped", Equipped.ToString());
        eventValues.Add("vehicleId", VehicleInfoSet.instance.data[index].id);
        DraranorAppsFlyer.Event( "Prize_v2",  eventValues);
    }

    /// <summary>
    /// Costume version of PrizeAwarded. The Unity event name here is PrizeCostume, while Google
    /// Analytics and AppsFlyer use PrizeCostume_v2.
    /// </summary>
    static public void PrizeCostumeAwarded(int index, bool Equipped)
    {
        string costumeId = CostumeInfoSet.instance.data[index].GetId();

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("PrizeCostume_v2", costumeId, Equipped ? "Equipped" : string.Empty, 0);
        }


        UnityEngine.Analytics.Analytics.CustomEvent(
           "PrizeCostume",
           new Dictionary<string, object>
           {
                { "costumeId", costumeId },
                { "Equipped", Equipped.ToString() },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Equipped", Equipped.ToString());
        eventValues.Add("costumeId", CostumeInfoSet.instance.data[index].GetId());
        DraranorAppsFlyer.Event("PrizeCostume_v2", eventValues);
    }

    /// <summary>
    /// Reports a vehicle trial offer. In the Google Analytics action, adSupported takes priority,
    /// so an ad-backed trial logs Advert whether or not it was accepted.
    /// </summary>
    static public void FreeTrial(int index, bool accepted, bool adSupported = false)
    {
        string trialId = VehicleInfoSet.instance.data[index].id;

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("Trial", adSupported ? "Advert" : accepted ? "Accepted" : "Passed", trialId, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "Trial",
           new Dictionary<string, object>
           {
                { "vehicleId", trialId },
                { "adSupported", adSupported },
                { "accepted", accepted },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("AdSupported", adSupported ? "true" : "false");
        // AppsFlyer gets either an Accepted key or a Passed key, never both. The AdSupported flag
        // is sent separately.
        if (accepted )
            eventValues.Add("Accepted", "true");
        else
            eventValues.Add("Passed", "true" );

        eventValues.Add("vehicleId", VehicleInfoSet.instance.data[index].id);
        DraranorAppsFlyer.Event("Trial",  eventValues);
    }

    /// <summary>
    /// Sends a cross-promotion answer for the named game. AppsFlyer gets the result as a key set to
    /// "true" rather than as a value.
    /// </summary>
    static public void xPromoResponded(bool accepted, string GameNameStr)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("xPromo", GameNameStr, accepted ? "Accepted" : "Declined", 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
           "xPromo",
           new Dictionary<string, object>
           {
                { "game", GameNameStr },
                { "result", accepted ? "Accepted" : "Declined" },
           }
       );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Game", GameNameStr);
        eventValues.Add(accepted ? "Accepted" : "Declined", "true");
        DraranorAppsFlyer.Event("xPromo", eventValues);
    }

    /// <summary>
    /// Same shape as xPromoResponded for a named banner. Unity reuses the game key to hold the
    /// banner name.
    /// </summary>
    static public void DraranorScreenBanner(string bannerName,bool accepted = true)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("DraranorScreenBanner", bannerName, accepted ? "Accepted" : "Declined", 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "DraranorScreenBanner",
               new Dictionary<string, object>
               {
                { "game", bannerName },
                { "result", accepted ? "Accepted" : "Declined" },
               }
           );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Banner", bannerName);
        eventValues.Add(accepted ? "Accepted" : "Declined", "true");
        DraranorAppsFlyer.Event("DraranorScreenBanner", eventValues);
    }

    /// <summary>
    /// AppsFlyer receives this under GameOverBanner, the same name GameOverBanner uses. A display
    /// is told apart from an answer because it has no Accepted or Declined key.
    /// </summary>
    static public void GameOverBannerDisplayed(string bannerName)
    {

        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("GameOverBanner_shown", bannerName, string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "GameOverBanner_shown",
               new Dictionary<string, object>
               {
                { "banner", bannerName },
               }
           );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Banner", bannerName);
        DraranorAppsFlyer.Event("GameOverBanner", eventValues);
    }

    /// <summary>
    /// Reports the player's answer to a game-over banner. The result is the Google Analytics value
    /// and the Unity result, and it is an AppsFlyer key.
    /// </summary>
    static public void GameOverBanner(string bannerName, bool accepted = true)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("GameOverBanner", bannerName, accepted ? "Accepted" : "Declined", 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "GameOverBanner",
               new Dictionary<string, object>
               {
                { "banner", bannerName },
                { "result", accepted ? "Accepted" : "Declined" },
               }
           );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Banner", bannerName);
        eventValues.Add(accepted ? "Accepted" : "Declined", "true");
        DraranorAppsFlyer.Event("GameOverBanner", eventValues);
    }

    /// <summary>
    /// A revive prompt has no name, so the result itself is the Google Analytics action.
    /// </summary>
    static public void RevivePopup(bool accepted = true)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("RevivePopup", accepted ? "Accepted" : "Declined", string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "RevivePopup",
               new Dictionary<string, object>
               {
                    { "result", accepted ? "Accepted" : "Declined" },
               }
           );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add(accepted ? "Accepted" : "Declined", "true");
        DraranorAppsFlyer.Event("RevivePopup", eventValues);
    }

    /// <summary>
    /// Reports an answer to a notification offer. Unity stores the name under offer, while
    /// AppsFlyer stores it under Banner.
    /// </summary>
    static public void NotificationOffer(string bannerName, bool accepted = true)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("NotificationOffer", bannerName, accepted ? "Accepted" : "Declined", 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "NotificationOffer",
               new Dictionary<string, object>
               {
                { "offer", bannerName },
                { "result", accepted ? "Accepted" : "Declined" },
               }
           );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("Banner", bannerName);
        eventValues.Add(accepted ? "Accepted" : "Declined", "true");
        DraranorAppsFlyer.Event("NotificationOffer", eventValues);
    }

    /// <summary>
    /// stored selects reshare rather than new for Google Analytics and Unity. The AppsFlyer event
    /// carries no parameters.
    /// </summary>
    static public void SharedReplay(bool stored)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("ReplayShared", stored ? "reshare" : "new", string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "ReplayShared",
               new Dictionary<string, object>
               {
                { "type", stored ? "reshare" : "new" },
               }
           );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        DraranorAppsFlyer.Event("ReplayShared", eventValues);
    }

    /// <summary>
    /// Google Analytics gets accepted or declined plus a detail label. Unity folds everything into
    /// one result: Challenged or Watched when accepted, Rejected otherwise.
    /// </summary>
    static public void ReplayChallenge(bool accepted, bool challenged = false)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("ReplayChallenge", accepted ? "accepted" : "declined", accepted ? (challenged ? "Challenged" : "Watched") : string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "ReplayChallenge",
               new Dictionary<string, object>
               {
                { "result", accepted ? (challenged ? "Challenged" : "Watched") : "Rejected" },
               }
           );

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        DraranorAppsFlyer.Event("ReplayChallenge", eventValues);
    }

    /// <summary>
    /// Sent only to Google Analytics and Unity, with no AppsFlyer event. The same holds for the two
    /// unlocked-all reports that follow.
    /// </summary>
    static public void UnlockTheme(string themeID)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("UnlockTheme", themeID, string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "UnlockTheme",
               new Dictionary<string, object>
               {
                    { "ID", themeID },
               }
           );
    }

    static public void UnlockedAllVehiclesInTheme(string themeID)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("UnlockedAllVehicles", "Theme", themeID, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "UnlockedAllVehicles",
               new Dictionary<string, object>
               {
                    { "Theme", themeID },
               }
           );
    }

    static public void UnlockedAllCostumesInTheme(string themeID)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("UnlockedAllCostumes", "Theme", themeID, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "UnlockedAllCostumes",
               new Dictionary<string, object>
               {
                    { "Theme", themeID },
               }
           );
    }


    /// <summary>
    /// Google Analytics records Equipped only when accepted. Unity records the bool under the key
    /// Equiped, spelled as shown.
    /// </summary>
    static public void CompletedMapMilestone(string tag, bool accepted)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("CompletedMapMilestone", tag, accepted ? "Equipped": string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "CompletedMapMilestone",
               new Dictionary<string, object>
               {
                    { "Reward", tag },
                   { "Equiped",  accepted},
               }
           );
    }

    /// <summary>
    /// usedPowerups is passed through unchanged as a single label. Any list format comes from the
    /// caller.
    /// </summary>
    static public void PowerupMenu(string usedPowerups)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("PowerupMenu", "Equipped", usedPowerups, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "PowerupMenu",
               new Dictionary<string, object>
               {
                    { "Equipped", usedPowerups},
               }
           );
    }

	static public void StartMenuButton(string location)
	{
		GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
		if (instance != null)
		{
			instance.LogEvent("StartMenuButton", location, string.Empty, 0);
		}
	
		UnityEngine.Analytics.Analytics.CustomEvent("StartMenuButton",
			                                        new Dictionary<string, object>
			                                        {
				                                        { "location", location },
			                                        });
	}

    /// <summary>
    /// The Unity event carries no parameters, and Google Analytics gets empty action and label. The
    /// two mission events that follow work the same way.
    /// </summary>
    static public void RequestedNewMissions()
	{
		GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
		if (instance != null)
		{
			instance.LogEvent("RequestedNewMissions", string.Empty, string.Empty, 0);
		}

        UnityEngine.Analytics.Analytics.CustomEvent("RequestedNewMissions");
    }

    static public void CompletedAssignedMissions()
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("CompletedAssignedMissions", string.Empty, string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent("CompletedAssignedMissions");
    }

    static public void ClaimedRewardForMissions()
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("ClaimedRewardForMissions", string.Empty, string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent("ClaimedRewardForMissions");
    }

    /// <summary>
    /// Google Analytics gets "offer (label)" as the action and the seconds as the numeric value.
    /// Unity also gets a joined key. For example, offer daily with accepted true gives
    /// "daily__accepted".
    /// </summary>
    static public void PopupOfferDismissed(string offer, string label, bool accepted, int timeInSeconds)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("PopupOfferDismissed", string.Format("{0} ({1})", offer, label), accepted ? "accepted" : "declined", timeInSeconds);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
               "PopupOfferDismissed",
               new Dictionary<string, object>
               {
                   { "result", accepted ? "accepted" : "declined" },
                   { "label", label },
                   { "offer", offer },
                   { "timeInSeconds", timeInSeconds },
                   { "offer_and_result", offer + "__" + (accepted ? "accepted" : "declined") },
               }
           );
    }

    /// <summary>
    /// Map screens go through the same timing as other screens. The prefix keeps their names apart,
    /// so "world" is timed as "mapscreen-world".
    /// </summary>
    static public void OpenMapScreen(string name)
    {
        OpenScreen("mapscreen-" + name);
    }

    /// <summary>
    /// Sends the pressed button's name to Google Analytics as the action and to Unity under value.
    /// </summary>
    static public void MapOptionButton(string button)
    {
        GoogleAnalyticsV4 instance = GoogleAnalyticsV4.getInstance();
        if (instance != null)
        {
            instance.LogEvent("MapOption", button, string.Empty, 0);
        }

        UnityEngine.Analytics.Analytics.CustomEvent(
            "MapOption",
            new Dictionary<string, object>
            {
                { "value", button },
            }
        );
    }
}
