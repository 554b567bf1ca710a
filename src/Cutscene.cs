using UnityEngine;

/// <summary>
/// The front end's camera, off while a garage shows its own.
/// </summary>
public class Cutscene : MonoBehaviour
{
	public static Cutscene instance;

	public GameObject frontendCamera;

	void Awake()
	{
		instance = this;
	}
}
