/*
 * Pushes a vehicle with a force along the negated average of this mesh's world-space normals. Only
 * the volume the vehicle entered most recently, tracked by sibling index in a shared static,
 * applies the force, and at most once per physics step.
 */
using UnityEngine;

public class LoopStickingVolume : MonoBehaviour
{
	public static int currentForceMeshIndex = -1;

	Rigidbody carRB;

	int siblingIndex;

	bool processedStay = false;

	Vector3 normalAverage = new Vector3();

	void Awake()
	{
		siblingIndex = transform.GetSiblingIndex();

		var normals = GetComponent<MeshFilter>().mesh.normals;
		foreach(var normal in normals)
		{
			normalAverage -= transform.TransformDirection(normal);
		}
		// Averaging every vertex normal and then normalizing gives a unit direction, so the push
		// is always 10000.
		normalAverage /= normals.Length;
		normalAverage.Normalize();
	}

	void OnTriggerEnter(Collider col)
	{
		if(col.gameObject.layer != LayerMask.NameToLayer("Vehicle"))
			return;

		carRB = col.GetComponentInParent<Rigidbody>();
		currentForceMeshIndex = siblingIndex;
	}

	void OnTriggerStay(Collider col) 
	{
		if(col.gameObject.layer != LayerMask.NameToLayer("Vehicle"))
			return;

		if(currentForceMeshIndex != siblingIndex)
			return;

		if(processedStay)
			return;

		carRB.AddForce(normalAverage * 10000);
		processedStay = true;
	}

	void FixedUpdate() 
	{
		processedStay = false;
	}
}
