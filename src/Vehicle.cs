using System;
using UnityEngine;

/// <summary>
/// The player's vehicle: the parts the screens use. The driving itself is the physics engine's.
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

	public static event Action onVehicleCrashed;
	public static event Action onVehicleCliffed;

	public bool crashed;

	/// <summary>
	/// This run replays a recorded one.
	/// </summary>
	public bool bGhost;
	public Rigidbody rBody;
	public VehicleAbilityManager abilityManager;

	void Awake()
	{
		rBody = GetComponent<Rigidbody>();
		abilityManager = GetComponentInChildren<VehicleAbilityManager>();
	}

	public void SetGravity(bool on)
	{
		foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>())
			body.useGravity = on;
	}

	/// <summary>
	/// A new run: the vehicle is whole again.
	/// </summary>
	public void ResetForRun()
	{
		crashed = false;
	}

	/// <summary>
	/// Anything the vehicle hits ends the run once.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		if (crashed)
			return;

		crashed = true;
		if (onVehicleCrashed != null)
			onVehicleCrashed();
	}

	/// <summary>
	/// A trigger tagged Cliff marks the edge of the road.
	/// </summary>
	void OnTriggerEnter(Collider col)
	{
		if (crashed || !col.CompareTag("Cliff"))
			return;

		crashed = true;
		if (onVehicleCliffed != null)
			onVehicleCliffed();
	}
}
