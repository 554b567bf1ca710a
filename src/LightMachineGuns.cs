/*
 * Fires mounted machine guns in turn while the LMG ability is on. AttachGunToMount spawns a gun at
 * each mount and hangs the mount under the base object. Ability events start firing, and ability
 * or cliff events stop it. Update shows the base and enables the guns on first use, then fires one
 * gun per fireDelay window.
 */
using System.Collections.Generic;
using UnityEngine;


public class LightMachineGuns : MonoBehaviour
{
	public GameObject gunPrefab;

	[System.NonSerialized]
	public GameObject baseObject;
	
	[System.NonSerialized]
	public ObjectPool casingPool;

	List<MachineGun> gunList = new List<MachineGun>();

	public LayerMask bulletTravelMask;

	public float fireDelay = 0.125f;
	public float fireEffectsDuration = 0.1f;
	public float fireRange = 100f;

	private bool firing = false;
	private float fireTimer;
	private int gunIndex;
	/// <summary>
	/// A value of -1 means no gun has fired in the current window, so the next Update fires.
	/// </summary>
	private int lastGunIndex = -1;


	void Awake()
	{
		baseObject = transform.Find("LMG_Base").gameObject;
		casingPool = GetComponent<ObjectPool>();
	}

	public void AttachGunToMount(Transform mount)
	{
		GameObject gun = Instantiate(gunPrefab, mount.position, mount.rotation);
		gun.transform.parent = mount;

		// attached to base for easy animation
		gun.GetComponent<AE_DisableObject>().theObject = baseObject;

		// keep track of all MachineGuns this object has created
		gunList.Add(gun.GetComponent<MachineGun>());

		mount.parent = baseObject.transform;
	}

	void OnEnable()
	{
		VehicleAbilityManager.onPickupStatusChanged += ToggleLMGs;
		Vehicle.onVehicleCliffed += DisableLMGs;
	}


	void OnDisable()
	{
		VehicleAbilityManager.onPickupStatusChanged -= ToggleLMGs;
		Vehicle.onVehicleCliffed -= DisableLMGs; 
	}

	void ToggleLMGs(Vehicle.Ability type, bool isOn)
	{
		if (type != Vehicle.Ability.LMG)
			return;

		if (isOn) {
			firing = true;
		}
		else {
			DisableLMGs();
		}
	}


	void DisableLMGs()
	{
		if (!firing)
			return;

		foreach (MachineGun gun in gunList)
			gun.Disable();

		gunIndex = 0;
		lastGunIndex = -1;
		fireTimer = 0f;
		firing = false;
	}


	void Update()
	{
		if (firing) {
			if (!baseObject.activeSelf) {
				baseObject.SetActive(true);

				foreach(MachineGun gun in gunList)
					gun.Enable();
			}

			if (fireTimer < fireDelay) {
				// Each window fires the current gun once; lastGunIndex blocks repeat shots until
				// the window ends.
				if (gunIndex != lastGunIndex) {
					gunList[gunIndex].Fire();
					lastGunIndex = gunIndex;
				}

				fireTimer += Time.deltaTime;
			}
			else {
				if (gunList.Count > 1) {
					// Guns take turns in order, e.g. with three guns 0, 1, 2, 0. A single gun
					// instead resets lastGunIndex so that it fires again in the next window.
					gunIndex = (gunIndex < gunList.Count - 1) ? gunIndex + 1 : 0;
				}
				else {
					lastGunIndex = -1;
				}

				fireTimer = 0f;
			}
		}
	}
}
