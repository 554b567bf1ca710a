using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The costume page: the equipped costume; a link naming a costume by its product id opens the
/// garage's costumes.
/// </summary>
public class CostumeScreen : MonoBehaviour
{
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterHandler("costume", id =>
		{
			if (CostumeInfoSet.instance.GetIndex(id) >= 0)
				GameManager.instance.LoadCostumeSelectionScene(false);
		});
	}

	public void RefreshData()
	{
		transform.Find("Name").GetComponent<Text>().text = CostumeInfoSet.instance.data[GameData.GetCostume(GameData.GetDriver())].label;
	}
}
