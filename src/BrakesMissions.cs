using System;

/// <summary>
/// The game's side of the missions: the coins they award.
/// </summary>
public static class BrakesMissions
{
	public static event Action<int> onAddMissionCoins;

	public static void AddMissionCoins(int coins)
	{
		GameData.AddMissionCoins(coins);
		GameData.Save();
		Analytics.MissionCoins(coins);
		if (onAddMissionCoins != null)
			onAddMissionCoins(coins);
	}
}
