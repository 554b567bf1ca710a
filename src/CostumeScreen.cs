using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The costume page: the equipped costume, and links that name a costume by its product id.
/// </summary>
public class CostumeScreen : MonoBehaviour
{
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterHandler("costume", id => Debug.Log("Deep link to costume " + id));
	}

	public void RefreshData()
	{
		transform.Find("Name").GetComponent<Text>().text = CostumeInfoSet.instance.data[GameData.GetCostume(GameData.GetDriver())].label;
	}
}
