using UnityEngine;

/// <summary>
/// The player's vehicle: the parts the screens use.
/// </summary>
public class Vehicle : MonoBehaviour
{
	/// <summary>
	/// Power-ups. The first four index the ability arrays (Missiles, Shield, Armor, LMG); None is
	/// negative so that it is skipped where abilities are counted.
	/// </summary>
	public enum Ability
	{
		None = -1,
		Missiles,
		Shield,
		Armor,
		LMG,
		Money
	}
}
