/*
 * Turns this transform toward the target, or toward the target's position plus offset, on enable
 * and again each LateUpdate; it does nothing without a target.
 */
using UnityEngine;

public class Lookat : MonoBehaviour
{
	public Transform target;
	public bool useOffset = false;
	public Vector3 offset;

	private Transform xForm;

	void Awake() {
		xForm = transform;
	}

	void OnEnable() {
		if(target != null) {
			if(useOffset){
				xForm.LookAt (target.position + offset);
			}else{
				xForm.LookAt(target);
			}
		}

	}
	
	void LateUpdate () 
	{
		if(target == null)
			return;

		if(useOffset){
			xForm.LookAt (target.position + offset);
		}else{
			xForm.LookAt(target);
		}
	}
}
