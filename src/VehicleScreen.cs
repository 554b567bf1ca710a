using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The vehicle page: the equipped vehicle, and links that name a vehicle by its product id.
/// </summary>
public class VehicleScreen : MonoBehaviour
{
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterHandler("vehicle", id => Debug.Log("Deep link to vehicle " + id));
	}

	public void RefreshData()
	{
		transform.Find("Name").GetComponent<Text>().text = VehicleInfoSet.instance.data[GameData.GetVehicle()].label;
	}
}
