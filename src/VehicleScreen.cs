using UnityEngine;

/// <summary>
/// The vehicle page: a link names a vehicle by its product id.
/// </summary>
public class VehicleScreen : MonoBehaviour
{
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterHandler("vehicle", id => Debug.Log("Deep link to vehicle " + id));
	}
}
