using UnityEngine;

/// <summary>
/// Daily missions: rounds played count towards them.
/// </summary>
public static class MissionsSystem
{
	const string RoundsKey = "missions.rounds";

	/// <summary>
	/// Missions open once the player has finished a first run.
	/// </summary>
	public static bool Allowed()
	{
		return GameData.GetFlag(GameData.GameFlag.FirstRunComplete);
	}

	public static int roundsPlayed
	{
		get { return PlayerPrefs.GetInt(RoundsKey, 0); }
	}

	public static void EndRound()
	{
		PlayerPrefs.SetInt(RoundsKey, roundsPlayed + 1);
		PlayerPrefs.Save();
	}
}
