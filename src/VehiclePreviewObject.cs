/*
 * Pooled preview that builds a vehicle model under itself when skinned, with abilities and gravity
 * off, and destroys it on release. The pivot controls interaction and the rest angle.
 */
using UnityEngine;

public class VehiclePreviewObject : ItemPreviewObject
{
	GameObject vehicle;
	Pivot pivot;


	public override void Initialize()
	{
		pivot = GetComponent<Pivot>();
	}


	public override void Skin(int index)
	{
		GameObject vehiclePrefab = VehicleInfoSet.instance.data[index].LoadPrefab();

		vehicle = Instantiate(vehiclePrefab, transform);
		vehicle.transform.localPosition = Vector3.zero;
		vehicle.GetComponentInChildren<VehicleAbilityManager>().enabled = false;

		foreach (MeshRenderer mr in vehicle.GetComponentsInChildren<MeshRenderer>()) {
			mr.gameObject.layer = gameObject.layer;
		}

		vehicle.GetComponent<Vehicle>().SetGravity(false);
	}


	public void SetInteractible(bool on)
	{
		pivot.interactable = on;

		// Turning interaction off also sends the pivot back to rest.
		if (!on) pivot.Rest();
	}

	public void SetRestAngle(float angle)
	{
		pivot.restAngle.y = angle;
	}

	protected override void OnReleased()
	{
		if (vehicle != null)
			DestroyImmediate(vehicle.gameObject);
	}
}
