/*
 * Rotates this UI needle each frame by the player vehicle's speed.
 */
using UnityEngine;

public class SpeedoNeedle : MonoBehaviour
{
	private RectTransform imageRect;

	public float baseVelocity;
	public float peakVelocity;
	public float needleMin;
	public float needleMax;

	void Awake()
	{
		imageRect = GetComponent<RectTransform>();
	}

	void NormaliseNeedleAngle()
	{
		Rigidbody rBody = GameManager.instance.playerVehicle.rBody;

		// With needleMin 120, needleMax -120, base 0 and peak 50, a speed of 25 gives 120 + 25 ×
		// -240 / 50 = 0.
		float angle = needleMin + ((rBody.velocity.magnitude - baseVelocity) * (needleMax - needleMin)) / (peakVelocity - baseVelocity);
		// needleMax is the lower bound here, so it must not exceed needleMin.
		angle = Mathf.Clamp(angle, needleMax, needleMin);
		imageRect.localEulerAngles = new Vector3(0, 0, angle);
	}

	void Update()
	{
		if(GameManager.instance.playerVehicle == null)
			return;

		NormaliseNeedleAngle();   
	}

}
