/*
 * Static entry points for a compass service: availability, a pending-reward count, overlays,
 * notifications, round markers and stats. As shown, availability returns false, the reward count 0
 * and GetStats null, and ApplySessionStats forwards to its event. An instance runs queued actions
 * on Unity's main thread in Update.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;


public class DraranorCompass : MonoBehaviour 
{
	public enum NotificationType
	{
		None,
		Toast,
		Modal
	}
	
    //////////////////////////////////////////////

    public static System.Action<bool> onShowHideCompassUI;
    public static System.Action<string, int> onGrantDigitalProductItem;

    public static System.Action onApplySessionStats;

    public static void Init (
        string AppVersion,
        string AdColonyAppId,
		string[] AdColonyZone,
		string initParams
    ) {


    }

    void OnDisable()
    {

    }


	/// <summary>
	/// Starts at count 0, with a maximum count of 32.
	/// </summary>
	private static Semaphore semRequest = new Semaphore(0, 32);
	private readonly static Queue<Action> UpdateOnMainThreadActions = new Queue<Action>();

    void Update ()
	{
        // Waits with zero timeout, so Update never blocks; each frame runs at most one action, and
        // only when the semaphore has a count to take.
        if (semRequest.WaitOne(0))
		{
			// The queue is locked because other threads may enqueue while this thread dequeues.
			lock (UpdateOnMainThreadActions)
			{
				UpdateOnMainThreadActions.Dequeue().Invoke();
			}
		}
    }

	//////////////////////////////////////////////

	public static bool isServiceAvailable() 
	{
		return false;
	}

	public static int GetPendingRewards()
	{
		return 0;
	}

	public static void ShowOverlay()
	{

	}

	public static void SetNotificationsAllowed(NotificationType values)
	{

	}

	/// <summary>
	/// Each round starts with notifications set to None.
	/// </summary>
	public static void StartRound()
	{
		SetNotificationsAllowed(NotificationType.None);
	}

	public static void EndRound()
	{
	}

	public static void IncrementStat(string name, int value)
	{
		// A zero increment returns before doing anything.
		if (value == 0) return;
		
	}

	public static void SetStat(string name, int value)
	{
		
	}

    public static Dictionary<string, long> GetStats()
    {
        return null;
    }

	public static void ApplySessionStats()
	{
		// Raises the event only when something is subscribed, so with no listeners the call does
		// nothing.
		if (onApplySessionStats != null) {
			onApplySessionStats();
		}
    }

}
