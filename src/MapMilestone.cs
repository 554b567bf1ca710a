using System;

/// <summary>
/// A reward on the road at a distance: coins, power-ups, or an item by its product id.
/// </summary>
[Serializable]
public class MapMilestone
{
	/// <summary>
	/// In the order of the map's milestone marker templates.
	/// </summary>
	public enum Type
	{
		Coins,
		Costume,
		Vehicle,
		Armor,
		Shields,
		LMG,
		Rockets
	}

	public string value;
	public Type type;
	public float unlockDistance;

	public MapMilestone()
	{
	}

	public MapMilestone(string value, Type type, float unlockDistance)
	{
		this.value = value;
		this.type = type;
		this.unlockDistance = unlockDistance;
	}
}
