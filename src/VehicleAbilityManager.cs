using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The vehicle's power-ups: the bought ones armed for the next run.
/// </summary>
public class VehicleAbilityManager : MonoBehaviour
{
	HashSet<Vehicle.Ability> iapReady = new HashSet<Vehicle.Ability>();

	/// <summary>
	/// True when a bought power-up of this kind is armed for the next run.
	/// </summary>
	public bool IsIAPReady(Vehicle.Ability ability)
	{
		return iapReady.Contains(ability);
	}

	/// <summary>
	/// Arms a bought power-up for the next run.
	/// </summary>
	public void SetIAPItemDuration(Vehicle.Ability ability)
	{
		iapReady.Add(ability);
	}
}
