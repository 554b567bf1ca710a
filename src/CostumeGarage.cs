using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The costume half of the garage: its panel names the costume the driver wears.
/// </summary>
public class CostumeGarage : MonoBehaviour
{
	Text costumeName;

	public void Setup()
	{
		costumeName = transform.Get<Text>("Panel/Text");
	}

	void OnEnable()
	{
		if (costumeName == null)
			Setup();
		costumeName.text = CostumeInfoSet.instance.data[GameData.GetCostume(GameData.GetDriver())].label;
	}
}
