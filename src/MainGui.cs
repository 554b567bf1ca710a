/*
 * Routes AdColony and PubServices SDK events into an on-screen log, a header status line and ad
 * state flags, and keeps a stack of menus for back navigation. The static methods PushCurrentMenu,
 * PopCurrentMenu, AddLog, SetStatus and SetStatusError only enqueue work. Update runs that work
 * each frame on the main thread, and OnGUI draws whatever MenuWrapper currently holds. Awake must
 * run first: it sets the shared instance, creates the MenuWrapper that the queued actions use, and
 * subscribes the SDK handlers. Most handlers write to Debug.Log at once and defer the rest to the
 * queue.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AdColonyPubServices;


public class MainGui : MonoBehaviour
{
    /// <summary>
    /// Every UI change goes through this queue and runs when Update drains it, not inside the SDK
    /// callback that requested it. SDK callbacks can come on other threads, so the queue is a
    /// concurrent one.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentQueue<Action> _updateOnMainThreadActions = new System.Collections.Concurrent.ConcurrentQueue<Action>();
    /// <summary>
    /// Created in Awake before any queued action can run, because Update only drains the queue
    /// after Awake has finished.
    /// </summary>
    private static MenuWrapper _menuWrapper;
    /// <summary>
    /// Holds only menus pushed on top of the main menu, never the main menu itself. Its Count is
    /// therefore the number of levels the back button can undo.
    /// </summary>
    private static readonly Stack<MenuBase> _menus = new Stack<MenuBase>();
    /// <summary>
    /// The whole log as one string, with one line per entry. It stays null until the first
    /// non-empty line arrives.
    /// </summary>
    private static string _log;

    // Singleton
    private static MainGui _instance;

    /// <summary>
    /// Assigned in Awake, so it returns null before then.
    /// </summary>
    public static MainGui SharedInstance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// The push and the switch happen in the same queued action, so the stack top and the menu on
    /// screen stay in step. The switch unloads the previous menu and loads this one.
    /// </summary>
    public static void PushCurrentMenu(MenuBase menu)
    {
        _updateOnMainThreadActions.Enqueue(() =>
            {
                _menus.Push(menu);
                _menuWrapper.SetCurrentMenu(menu);
            });
    }

    /// <summary>
    /// When the pop empties the stack, null is passed on and MenuWrapper turns it into its main
    /// menu. Otherwise the new top becomes current again and is loaded once more.
    /// </summary>
    public static void PopCurrentMenu()
    {
        _updateOnMainThreadActions.Enqueue(() =>
            {
                _menus.Pop();
                if (_menus.Count() == 0)
                {
                    _menuWrapper.SetCurrentMenu(null);
                }
                else
                {
                    _menuWrapper.SetCurrentMenu(_menus.Peek());
                }
            });
    }

    /// <summary>
    /// Read directly, not queued, so it counts only the pushes and pops that Update has already
    /// drained, not ones still waiting.
    /// </summary>
    public static int NavigationHierarchySize()
    {
        return _menus.Count();
    }

    /// <summary>
    /// Null or empty lines are dropped, and each kept line gets a trailing newline. For example,
    /// calls with "a" and then "b" leave the log as "a\nb\n".
    /// </summary>
    public static void AddLog(string line)
    {
        _updateOnMainThreadActions.Enqueue(() =>
            {
                if (!string.IsNullOrEmpty(line))
                {
                    _log += line + "\n";
                }
            });
    }

    public static string GetLog()
    {
        return _log;
    }

    /// <summary>
    /// The text ends up in HeaderMenu.status through MenuWrapper.
    /// </summary>
    public static void SetStatus(string status)
    {
        _updateOnMainThreadActions.Enqueue(() =>
            {
                _menuWrapper.SetStatus(status);
            });
    }

    /// <summary>
    /// Stored in HeaderMenu.statusError through MenuWrapper, beside the status.
    /// </summary>
    public static void SetStatusError(string statusError)
    {
        _updateOnMainThreadActions.Enqueue(() =>
            {
                _menuWrapper.SetStatusError(statusError);
            });
    }

    private void Awake()
    {
        // If another instance awakes, it simply overwrites the singleton.
        _instance = this;

        // Must exist before the first queued action runs. The initial status below is only queued,
        // so it reaches the header on the first Update.
        _menuWrapper = new MenuWrapper();

        // Status (right after adapter initialized)
        SetStatus(PubServices.IsServiceAvailable() ? "Available" : "Unavailable");

        // PubServices OnServiceAvailabilityChanged
        PubServices.OnServiceAvailabilityChanged += (PubServicesStatus status, string error) =>
        {
            // AddLog and SetStatus enqueue again from inside this action. Update dequeues until
            // the queue is empty, so they still run in the same frame.
            _updateOnMainThreadActions.Enqueue(() =>
                {
                    AddLog("OnServiceAvailabilityChanged received");
                    SetStatus(status.ToString());
                    SetStatusError(error);
                });
        };

        // PubServices OnOverlayVisibilityChanged
        PubServices.OnOverlayVisibilityChanged += () =>
        {
            _updateOnMainThreadActions.Enqueue(() =>
                {
                    // IsOverlayVisible is queried when the action runs, not when the event fired,
                    // so it reports the state at that frame.
                    AddLog("OnOverlayVisibilityChanged " + (PubServices.IsOverlayVisible() ? "shown" : "closed"));
                });
        };

        // AdColonyPubServices.OnGrantDigitalProductItem
        PubServices.OnGrantDigitalProductItem += (PubServicesDigitalItem digitalItem) =>
        {
            // Debug.Log runs at once inside the callback, while the on-screen log entry waits for
            // the next Update.
            Debug.Log("callback: OnGrantDigitalProductItem");
            _updateOnMainThreadActions.Enqueue(() =>
                {
                    // UserParams is encoded as JSON so the parameters fit as text in the single
                    // log line.
                    AddLog(string.Format("OnGrantDigitalProductItem: ProductId: {0}, {1}, {2}, {3}, UserParams: {4}", digitalItem.ProductId, digitalItem.Quantity, digitalItem.Name, digitalItem.ProductDescription, AdColonyJson.Encode(digitalItem.UserParams)));
                });
        };

        // AdColonyPubServices.OnInAppPurchaseReward
        PubServices.OnInAppPurchaseReward += (string productId, int inGameCurrencyBonus) =>
        {
            Debug.Log("callback: OnInAppPurchaseReward");
            _updateOnMainThreadActions.Enqueue(() =>
                {
                    AddLog("OnInAppPurchaseReward: " + productId + ", bonus: " + inGameCurrencyBonus);
                });
        };

        // AdColonyPubServices.OnInAppPurchaseRewardFailed
        PubServices.OnInAppPurchaseRewardFailed += (string productId, string error) =>
        {
            Debug.Log("callback: OnInAppPurchaseRewardFailed");
            _updateOnMainThreadActions.Enqueue(() =>
                {
                    AddLog("OnInAppPurchaseRewardFailed: " + productId + ", error: " + error);
                });
        };

        // AdColonyPubServices.OnStatsUpdated
        PubServices.OnStatsUpdated += () =>
        {
            Debug.Log("callback: OnStatsUpdated");
            _updateOnMainThreadActions.Enqueue(() =>
                {
                    AddLog("OnStatsUpdated");
                });
        };

        // IV event handling
        AdColony.OnVideoStarted = () =>
        {
            Debug.Log("callback: OnVideoStarted");
            _updateOnMainThreadActions.Enqueue(() =>
            {
                // IsAdShowing is set here and cleared by OnVideoFinished, OnVideoFinishedWithInfo
                // or OnV4VCResult, whichever arrives.
                ApplicationManager.SharedInstance.IsAdShowing = true;
                AddLog("OnVideoStarted");
            });
        };

        AdColony.OnVideoFinished = (bool ad_shown) =>
        {
            Debug.Log("callback: OnVideoFinished");
            _updateOnMainThreadActions.Enqueue(() =>
            {
                ApplicationManager.SharedInstance.IsAdShowing = false;
                AddLog(string.Format("OnVideoFinished ({0})", ad_shown));
            });
        };

        AdColony.OnVideoFinishedWithInfo = (AdColonyAd ad_shown) =>
        {
            Debug.Log("callback: OnVideoFinishedWithInfo");
            _updateOnMainThreadActions.Enqueue(() =>
            {
                ApplicationManager.SharedInstance.IsAdShowing = false;
                // Here ad_shown is the AdColonyAd object, and its toString text is what gets
                // logged.
                AddLog(string.Format("OnVideoFinishedWithInfo ({0})", ad_shown.toString()));
            });
        };

        // V4VC event handling
        AdColony.OnV4VCResult = (bool success, string name, int amount) =>
        {
            Debug.Log("callback: OnV4VCResult");
            _updateOnMainThreadActions.Enqueue(() =>
            {
                ApplicationManager.SharedInstance.IsAdShowing = false;
                AddLog(string.Format("OnV4VCResult ({0}) - {1}, amount: {2}", success, name, amount));
            });
        };

        // AdAvailability event handling
        AdColony.OnAdAvailabilityChange = (bool available, string zone_id) =>
        {
            Debug.Log("callback: OnAdAvailabilityChange");
            _updateOnMainThreadActions.Enqueue(() =>
            {
                // Every change for any zone overwrites this one flag, so it reflects the last zone
                // reported, not all zones.
                ApplicationManager.SharedInstance.IsAdAvailable = available;
                AddLog(string.Format("OnAdAvailabilityChange ({0}) {1}", available, zone_id));
            });
        };
    }

    private void Update()
    {
        Action action;
        // TryDequeue keeps going until the queue is empty, so everything queued from any thread
        // before then runs this frame, in enqueue order.
        while (_updateOnMainThreadActions.TryDequeue(out action))
        {
            action();
        }
    }

    private void OnGUI()
    {
        // Any exception from menu drawing is logged and swallowed, so OnGUI keeps running on later
        // frames.
        try
        {
            _menuWrapper.OnGuiCustom();
        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
        }
    }
}
