using UnityEngine;

/// <summary>
/// Turns a preview model by dragging across the screen while interactable; otherwise it eases back
/// to its rest angle.
/// </summary>
public class Pivot : MonoBehaviour
{
	public bool interactable;
	public Vector3 restAngle;
	public float degreesPerPixel = 0.5f;
	public float restSpeed = 5f;

	Vector3 lastMouse;

	public void Rest()
	{
		transform.localEulerAngles = restAngle;
	}

	void Update()
	{
		if (interactable && Input.GetMouseButton(0))
		{
			if (!Input.GetMouseButtonDown(0))
				transform.Rotate(0f, (lastMouse.x - Input.mousePosition.x) * degreesPerPixel, 0f);
			lastMouse = Input.mousePosition;
		}
		else if (!interactable)
		{
			transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.Euler(restAngle), Time.deltaTime * restSpeed);
		}
	}
}
