/*
 * Fills a pack diorama with models of the pack's products. Skin looks up each product ID among the
 * vehicle infos, then among the costume infos. It spawns a kinematic vehicle or a pooled costume
 * preview and parents it into the first empty item slot.
 */
using System;
using UnityEngine;


public class PackPreviewObject : MonoBehaviour
{
	public GameObject diorama;
	public Transform[] itemSlots;

	public void Skin(PurchasePacks.Pack pack)
	{
		for (int i = 0; i < pack.productIDs.Length; i++) {
			// A product ID that matches neither list is skipped.
			VehicleInfo vehicleInfo = Array.Find(VehicleInfoSet.instance.data, (VehicleInfo x) => x.id == pack.productIDs[i]);
			if (vehicleInfo != null) { 
				AssignSkinToSlot(SpawnVehicleForDiorama(vehicleInfo.index));
				continue;
			}

			CostumeItemInfo costumeInfo = Array.Find(CostumeInfoSet.instance.data, (CostumeItemInfo x) => x.GetId() == pack.productIDs[i]);
			if (costumeInfo != null) {
				AssignSkinToSlot(SpawnCostumeForDiorama(costumeInfo.index));
				continue;
			}
		}
	}


	Transform SpawnVehicleForDiorama(int id) {
		// The index field of the info that Skin found is used here as the array position.
		GameObject vehicle = VehicleInfoSet.instance.data[id].LoadPrefab();

		GameObject vehicle_object = Instantiate(vehicle, transform);
		vehicle_object.transform.localPosition = Vector3.zero;

		vehicle_object.GetComponentInChildren<Rigidbody>().isKinematic = true;
		vehicle_object.GetComponentInChildren<Rigidbody>().interpolation = RigidbodyInterpolation.None;
		vehicle_object.GetComponentInChildren<VehicleAbilityManager>().enabled = false;

		foreach (MeshRenderer mr in vehicle_object.GetComponentsInChildren<MeshRenderer>()) {
			mr.gameObject.layer = gameObject.layer;
		}

		// Every rigidbody in the copy is made kinematic, not just the first, and the renderers
		// above take this object's layer.
		foreach (Rigidbody rBody in vehicle_object.GetComponentsInChildren<Rigidbody>()) {
			rBody.isKinematic = true;
		}

		return vehicle_object.transform;
	}


	Transform SpawnCostumeForDiorama(int id) {
		CostumeItemInfo info = CostumeInfoSet.instance.data[id];
		// A driver value of 0 selects the male costume pool; any other value selects the female
		// one.
		ItemPreviewSystem.ItemType type = info.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume;

		ItemPreviewObject item = ItemPreviewSystem.instance.GetPreviewObject(type, id);

		item.GetComponent<Pivot>().enabled = false;

		return item.transform;
	}


	void AssignSkinToSlot(Transform xf)
	{
		// Slots fill in order; if every slot already has a child, the item stays where it was
		// spawned.
		for(int i = 0; i < itemSlots.Length; i++)
		{
			//If no one is in the slot, give them a spot:
			if (itemSlots[i].childCount == 0) {
				xf.SetParent(itemSlots[i]);

                xf.localPosition = Vector3.zero;
                xf.localRotation = Quaternion.identity;
                xf.localScale    = Vector3.one;

                return;
			}
		}
	}

	protected void OnReleased() {
		if (diorama != null)
			DestroyImmediate(diorama.gameObject);
	}
}
