using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Daily missions: three are assigned at a time from the missions table, the run's stats count
/// towards them at the end of each round, and finishing all three earns a rank-up reward. The state
/// is saved in PlayerPrefs.
/// </summary>
public static class MissionsSystem
{
	/// <summary>
	/// A completed mission or rank-up waiting to be shown; onComplete grants its reward.
	/// </summary>
	public class CompletionStubContainer
	{
		public string desc;
		public Action onComplete;
	}

	[Serializable]
	class Mission
	{
		public string id;
		public string name;
		public string description;
		public string stat;
		public float target;
		public string icon;
		public int coins;
	}

	[Serializable]
	class MissionTable
	{
		public Mission[] missions;
		public int rankUpCoins;
	}

	[Serializable]
	class State
	{
		public List<string> active = new List<string>();
		public List<float> progress = new List<float>();
		public long assigned;
		public string offeredReward;
		public bool rewardOwed;
		public bool rankUpPending;
		public int rank;
		public List<string> pendingCompletes = new List<string>();
	}

	const string StateKey = "missions";
	const int ActiveCount = 3;

	public static event Action onProcess;
	public static event Action onRewardOffered;
	public static event Action onRewardOwed;
	public static event Action onRewardOwedAwarded;
	public static event Action onChangedMissionsConfig;
	public static event Action<CompletionStubContainer> onRankUpNotification;
	public static event Action<CompletionStubContainer> onMissionCompleteNotification;

	static MissionTable table;
	static State state;

	static MissionTable Table
	{
		get
		{
			if (table == null)
				table = JsonUtility.FromJson<MissionTable>(Resources.Load<TextAsset>(Global.ResourceRoot + "/Missions").text);
			return table;
		}
	}

	static State Current
	{
		get
		{
			if (state == null)
			{
				string json = PlayerPrefs.GetString(StateKey, string.Empty);
				state = string.IsNullOrEmpty(json) ? new State() : JsonUtility.FromJson<State>(json);
			}
			return state;
		}
	}

	static Mission Find(string id)
	{
		return Array.Find(Table.missions, m => m.id == id);
	}

	static bool Complete(int i)
	{
		return Current.progress[i] >= Find(Current.active[i]).target;
	}

	static void Raise(Action e)
	{
		if (e != null)
			e();
	}

	/// <summary>
	/// Missions open once the player has finished a first run.
	/// </summary>
	public static bool Allowed()
	{
		return GameData.GetFlag(GameData.GameFlag.FirstRunComplete);
	}

	public static bool HasHadMissionsAssignedBefore()
	{
		return Current.assigned != 0;
	}

	public static TimeSpan GetTimeSinceAssignedMissionsLast()
	{
		return DateTime.UtcNow - new DateTime(Current.assigned, DateTimeKind.Utc);
	}

	public static bool RewardOwed()
	{
		return Current.rewardOwed;
	}

	public static int GetAssignedMissionsRemaining()
	{
		int remaining = 0;
		for (int i = 0; i < Current.active.Count; i++)
			if (!Complete(i))
				remaining++;
		return remaining;
	}

	/// <summary>
	/// Assigns a new set of missions, the next ones in the table after those of the last rank.
	/// </summary>
	public static void RefreshActiveMissions(bool force)
	{
		if (!force && Current.active.Count > 0)
			return;

		Current.active.Clear();
		Current.progress.Clear();
		for (int i = 0; i < ActiveCount && i < Table.missions.Length; i++)
		{
			Current.active.Add(Table.missions[(Current.rank * ActiveCount + i) % Table.missions.Length].id);
			Current.progress.Add(0f);
		}
		Current.assigned = DateTime.UtcNow.Ticks;
		Raise(onProcess);
	}

	public static void CancelAllMissions()
	{
		Current.active.Clear();
		Current.progress.Clear();
		Current.pendingCompletes.Clear();
		Raise(onProcess);
	}

	/// <summary>
	/// The reward on offer for finishing this set, by its key.
	/// </summary>
	public static void SetOfferedReward(string rewardKey)
	{
		Current.offeredReward = rewardKey;
		Raise(onRewardOffered);
	}

	public static void Save()
	{
		PlayerPrefs.SetString(StateKey, JsonUtility.ToJson(Current));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// The round is over: its stats count towards the missions not yet complete.
	/// </summary>
	public static void EndRound()
	{
		bool completedNow = false;
		for (int i = 0; i < Current.active.Count; i++)
		{
			if (Complete(i))
				continue;
			Current.progress[i] += RunStat(Find(Current.active[i]).stat);
			if (Complete(i))
			{
				Current.pendingCompletes.Add(Current.active[i]);
				completedNow = true;
			}
		}

		// Only the round that finishes the set owes its reward, once.
		if (completedNow && GetAssignedMissionsRemaining() == 0 && !Current.rewardOwed)
		{
			Current.rewardOwed = true;
			Current.rankUpPending = true;
			Raise(onRewardOwed);
		}

		Save();
		Raise(onProcess);
	}

	static float RunStat(string stat)
	{
		switch (stat)
		{
			case "distance": return GameData.travelledDistance;
			case "coins": return GameData.coinsCollected;
			case "flips": return GameData.carFlips;
			case "trees": return GameData.treesHit;
			case "thrown": return GameData.thrownDistance;
			default: return 1f;
		}
	}

	/// <summary>
	/// Each mission completed since the last call: a notification that grants its coins.
	/// </summary>
	public static void DoPendingMissionCompletes()
	{
		foreach (string id in Current.pendingCompletes.ToArray())
		{
			Mission mission = Find(id);
			if (onMissionCompleteNotification != null)
				onMissionCompleteNotification(new CompletionStubContainer { desc = mission.name, onComplete = () => BrakesMissions.AddMissionCoins(mission.coins) });
		}
		Current.pendingCompletes.Clear();
		Save();
	}

	/// <summary>
	/// A set finished: a rank-up notification that grants the owed reward.
	/// </summary>
	public static void DoPendingRankUps()
	{
		if (!Current.rankUpPending)
			return;

		Current.rankUpPending = false;
		Save();
		if (onRankUpNotification != null)
			onRankUpNotification(new CompletionStubContainer
			{
				desc = "Rank " + (Current.rank + 2),
				onComplete = () =>
				{
					Current.rank++;
					Current.rewardOwed = false;
					BrakesMissions.AddMissionCoins(Table.rankUpCoins);
					Save();
					Raise(onRewardOwedAwarded);
				}
			});
	}

	/// <summary>
	/// Fills a list of the active missions: allocate gets their count, then fill gets each one's id,
	/// name, description, progress (0 to 1), rewards and icon.
	/// </summary>
	public static void CreateAchievementStubs(Action<int> allocate, Action<string, string, string, float, string[], int[], string> fill)
	{
		allocate(Current.active.Count);
		for (int i = 0; i < Current.active.Count; i++)
		{
			Mission mission = Find(Current.active[i]);
			fill(mission.id, mission.name, mission.description, Mathf.Clamp01(Current.progress[i] / mission.target), new[] { "coins" }, new[] { mission.coins }, mission.icon);
		}
	}
}
