/*
 * Shows the one child object that matches the static selectedAbility, or none for None. Other code
 * can change the static field at any time, so Update compares it with the value last drawn and
 * redraws on a change.
 */
using UnityEngine;

public class SpecialWindow : MonoBehaviour
{
	public static Vehicle.Ability selectedAbility = Vehicle.Ability.None;

	#region Private
	/// <summary>
	/// Ability last drawn by Refresh; compared each frame to catch changes.
	/// </summary>
	Vehicle.Ability lastAbility;
	GameObject money;
	GameObject missiles;
	GameObject shield;
	GameObject lmg;
	GameObject armor;
	#endregion

	#region Private methods
	void Awake()
	{
		money = transform.Find("Money").gameObject;
		missiles = transform.Find("Missiles").gameObject;
		shield = transform.Find("Shield").gameObject;
		lmg = transform.Find("LMG").gameObject;
		armor = transform.Find("Armor").gameObject;
	}
	void OnEnable()
	{
		Refresh();
	}

	void Refresh()
	{
		// Hides all first so at most one stays visible.
		money.SetActive(false);
		missiles.SetActive(false);
		shield.SetActive(false);
		lmg.SetActive(false);
		armor.SetActive(false);

		switch (selectedAbility)
		{
			case Vehicle.Ability.None:
				break;
			case Vehicle.Ability.Money:
				money.SetActive(true);
				break;
			case Vehicle.Ability.Missiles:
				missiles.SetActive(true);
				break;
			case Vehicle.Ability.Shield:
				shield.SetActive(true);
				break;
			case Vehicle.Ability.LMG:
				lmg.SetActive(true);
				break;
			case Vehicle.Ability.Armor:
				armor.SetActive(true);
				break;
		}

		lastAbility = selectedAbility;
	}

	void Update()
	{
		if (selectedAbility != lastAbility)
		{
			Refresh();
		}
	}
	#endregion
}
