/*
 * Shows a popup of four purchasable powerups the player can equip before play, or jump to the
 * in-app shop to buy more. Show builds the rows once, then activates the object, and OnEnable
 * locks the world map and refreshes every row's count. Use equips the powerup when stock remains,
 * and Shop fades into the IAP shop opened at the matching product. Done reports the equipped
 * powerups to analytics, raises onClose, and plays the panel and dimmer tweens in reverse,
 * deactivating the object when the panel tween stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PowerupSelectPopup : MonoBehaviour {
	public event Action onClose;
	/// <summary>
	/// Order is shared by index with ids in Setup, the child names under Panel/Items, and
	/// GetPowerupTotal.
	/// </summary>
	public static Vehicle.Ability[] powerupList = new Vehicle.Ability[] {
			Vehicle.Ability.LMG,
			Vehicle.Ability.Missiles,
			Vehicle.Ability.Shield,
			Vehicle.Ability.Armor
	};
	private bool setup = false;
	private GameObject obj;
	private TweenScale tweenScale;
	private TweenColor dimmer;

	private PowerupDisplay[] powerups;
	private bool[] equipped;

	/// <summary>
	/// Show calls this before activation because OnEnable reads powerups.
	/// </summary>
	private void Setup() {
		if (setup) {
			return;
		}

		obj = transform.gameObject;

		equipped = new bool[powerupList.Length];

		powerups = new PowerupDisplay[powerupList.Length];
		Transform powerupsRoot = transform.Find("Panel/Items");
		// Product ids run parallel to powerupList, so ids[i] belongs to powerupList[i].
		string[] ids = new string[] {
				"fb.mguns.2",
				"fb.rockets.1",
				"fb.shield.1",
				"fb.armor.1"
		};
		for (int i = 0; i < powerups.Length; i++) {
			// Copying i gives each lambda its own index instead of the loop's final value.
			int index = i;
			powerups[i] = new PowerupDisplay(powerupsRoot.Find(powerupList[i].ToString()), powerupList[index],
				() => EquipPowerup(index),
				() => {
					IAPShopScreen.openToProduct = ids[index];
					// The screen switches inside the fade-out callback, so it happens while the
					// screen is faded out.
					Fader.instance.FadeOut(0.1f, false, () => {
						Fader.instance.FadeIn(0.1f, false);
						HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop);
					});
				}
			);
		}

		transform.Get<Button>("Panel/Done").Set(Exit);

		tweenScale = transform.Get<TweenScale>("Panel");
		dimmer = transform.Get<TweenColor>("Dimmer");

		setup = true;
	}

	public void Show() {
		Setup();

		gameObject.SetActive(true);
	}

	void OnEnable() {
		if (WorldMap.onLockedState != null) {
			WorldMap.onLockedState(true);
		}

		for (int i = 0; i < powerups.Length; i++) {
			powerups[i].Fill(GetPowerupTotal(i));
		}
	}

	void OnDisable() {
		if (WorldMap.onLockedState != null) {
			WorldMap.onLockedState(false);
		}
	}

	/// <summary>
	/// An IAP-ready ability is excluded from the count, e.g. 3 armor with armor already ready
	/// returns 2; unmatched abilities stay at -1.
	/// </summary>
	private int GetPowerupTotal(int index) {
		int total = -1;
		Vehicle.Ability ability = powerupList[index];
		switch (ability) {
		case Vehicle.Ability.Armor:
			total = GameData.GetTotalArmorCount();
			break;
		case Vehicle.Ability.Shield:
			total = GameData.GetTotalShieldCount();
			break;
		case Vehicle.Ability.LMG:
			total = GameData.GetTotalLMGCount();
			break;
		case Vehicle.Ability.Missiles:
			total = GameData.GetTotalRocketCount();
			break;
		}

		if (GameManager.instance.playerVehicle.abilityManager.IsIAPReady(ability)) {
			total--;
		}

		return total;
	}

	private void EquipPowerup(int index) {
		int total = GetPowerupTotal(index);

		if (total <= 0) {
			return;
		}

		GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(powerupList[index]);
		// After equipping, the ability is IAP-ready, so the row shows one fewer.
		powerups[index].Fill(total - 1);
		equipped[index] = true;
	}

	public void Exit() {
		// equipped stays null until Setup has run.
		if (equipped != null) {
			string powerups = string.Empty;
			for (int i = 0; i < equipped.Length; i++) {
				if (equipped[i])
					powerups += powerupList[i];

				equipped[i] = false;
			}
			Analytics.PowerupMenu(powerups);
		}

		if (onClose != null) {
			onClose();
		}

		Action onEnd = null;
		// onEnd starts as null so the lambda can unsubscribe itself, which keeps handlers from
		// piling up across closes.
		onEnd = () => {
			gameObject.SetActive(false);
			tweenScale.onTweenStop -= onEnd;
		};
		tweenScale.onTweenStop += onEnd;
		tweenScale.ReverseAndPlay();

		dimmer.ReverseAndPlay();
	}

	private struct PowerupDisplay {
		private GameObject[] stateObjs;
		private Text countLabel;
		private Action onEquip;
		private Vehicle.Ability type;

		public PowerupDisplay(Transform root, Vehicle.Ability type, Action onEquip, Action onShop) {
			this.stateObjs = root.Find("Options").gameObject.GetChildren(true);
			this.countLabel = root.Get<Text>("Icon/Count/Text");
			this.type = type;
			this.onEquip = onEquip;

			root.Get<Button>("Options/Use").Set(OnEquip);
			root.Get<Button>("Options/Shop").Set(() => onShop());
		}

		public void Fill(int count) {
			// Selects the Options child to show: 2 for already ready, 1 for in stock, 0 for none.
			int i = GameManager.instance.playerVehicle.abilityManager.IsIAPReady(type) ? 2 : (count > 0 ? 1 : 0);
			stateObjs.EnableOnly(i);
			countLabel.Set("x" + count);
		}

		private void OnEquip() {
			onEquip();
			stateObjs.EnableOnly(2);
		}
	}
}
