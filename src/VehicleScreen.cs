using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The vehicle page: the equipped vehicle; a link naming a vehicle by its product id opens the
/// garage on it.
/// </summary>
public class VehicleScreen : MonoBehaviour
{
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterHandler("vehicle", id =>
		{
			int index = VehicleInfoSet.instance.GetIndex(id);
			if (index < 0)
				return;
			VehicleGarage.showThisVehicle = index;
			GameManager.instance.LoadVehicleSelectionScene(false, false);
		});
	}

	public void RefreshData()
	{
		transform.Find("Name").GetComponent<Text>().text = VehicleInfoSet.instance.data[GameData.GetVehicle()].label;
	}
}
