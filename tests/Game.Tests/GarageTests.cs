/*
 * Drives the vehicle and costume garage through the entry point the game itself uses, and checks
 * what the garage shows and saves. Each test starts from OpenGarage. It writes a returning
 * player's save with a chosen distance and 120 coins, boots, and asks GameManager for the vehicle
 * selection scene. Bookmarks reads the Animator of each visible set bookmark. The tests cover the
 * tabs, the home button, a deep link, listing order, which vehicles may be equipped, how bookmarks
 * light up, and the preview rack's spacing and camera.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The garage, opened where the game opens it (GameManager.LoadVehicleSelectionScene and
/// LoadCostumeSelectionScene).
/// </summary>
public class GarageTests : GameTest
{
	const string Panel = "Canvas/GaragePanel";
	const string Vehicles = Panel + "/VehicleGarage";

	/// <summary>
	/// Both run flags mark the save as a returning player's. Setting the applied total equal to the
	/// driven distance leaves no gap for the map to animate. SetPresentCollected keeps the daily
	/// present from being due. The save is written before Boot, because the boot reads it, and the
	/// one-second wait lets the garage finish opening.
	/// </summary>
	static void OpenGarage(float distance)
	{
		Save(GameData.GameFlag.FirstRunComplete, GameData.GameFlag.SecondRunComplete);
		// The cast drops any fraction, so a distance of 1500.7 is rewarded as 1500 while the
		// applied total keeps 1500.7.
		GameData.AddDistanceFromReward((int)distance);
		GameData.SetAppliedDistanceTotal(distance);
		// These 120 coins are the value the first test expects on the garage's coin counter.
		GameData.AddPresentCoins(120);
		GameData.SetPresentCollected();
		GameData.Save();
		Boot();
		GameManager.instance.LoadVehicleSelectionScene(false, true);
		EngineHost.Seconds(1f);
	}

	/// <summary>
	/// Only active children are returned, in child order, so the index used by the tests is the
	/// position among visible bookmarks.
	/// </summary>
	static Animator[] Bookmarks()
	{
		return GameObject.Find(Vehicles + "/Bookmarks").transform.GetChildren().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Animator>()).ToArray();
	}

	/// <summary>
	/// The vehicle garage opens first, so its own tab button is hidden and the costume tab is
	/// shown; switching tabs swaps which one is hidden. Home returns to the Start screen with the
	/// frontend camera back and the banner removed.
	/// </summary>
	[Fact]
	public void GarageTabsCoinsAndHomeWork()
	{
		OpenGarage(0);
		Assert.Equal("120", TextAt(Panel + "/Main/Coins/Text"));
		Assert.False(Shown(Panel + "/Main/Screens/Vehicles"));
		Assert.True(Shown(Panel + "/Main/Screens/Costumes"));
		Assert.True(Logged("Ads: no banner available"));
		Assert.False(Shown("Cutscene/FrontendCamera"));

		Click(Panel + "/Main/Screens/Costumes");
		Assert.False(Shown(Vehicles));
		Assert.Equal("Driver", TextAt(Panel + "/CostumeGarage/Panel/Text"));
		Assert.True(Shown(Panel + "/Main/Screens/Vehicles"));

		Click(Panel + "/Main/Screens/Home");
		Assert.Equal(HUDManager.Screen.Start, HUDManager.instance.GetCurrentScreen());
		Assert.True(Shown("Cutscene/FrontendCamera"));
		Assert.False(Shown(Panel));
		Assert.True(Logged("Ads: banner removed"));

		// A vehicle deep link reopens the garage focused on the linked vehicle even from the Start
		// screen, and one frame is enough for the link to be handled.
		NativeDeepLinks.Open("failybrakes://vehicle/fb.vehicle.pickup");
		EngineHost.Frame();
		Assert.Equal("Pickup", TextAt(Vehicles + "/Item/Text"));
		NoErrors();
	}

	/// <summary>
	/// At 1500 distance the list runs in set and tier order and has three bookmarks, the first lit.
	/// Equip changes the saved vehicle only for owned entries: Tractor leaves vehicle 0 in place,
	/// while Buggy sets 3 and is reported to analytics.
	/// </summary>
	[Fact]
	public void VehiclesAreListedBySetAndTierWithBookmarksAndOnlyOwnedOnesEquip()
	{
		OpenGarage(1500);
		var garage = Find<VehicleGarage>(Vehicles);
		Assert.Equal(new[] { "Hatchback", "Tractor", "Limo", "Pickup", "Buggy", "Monster Truck", "Hearse" }, garage.garageVehicles.Select(v => v.label));
		Assert.Equal("Hatchback", TextAt(Vehicles + "/Item/Text"));
		Assert.Equal(3, Bookmarks().Length);
		Assert.Equal(new[] { true, false, false }, Bookmarks().Select(a => a.GetBool("Active")));
		Assert.True(Shown(Vehicles + "/Actions/Play"));

		// Moves focus one entry along garageVehicles; the test expects the step to succeed.
		Assert.True(garage.TryIndexCycle(1));
		Assert.Equal("Tractor", TextAt(Vehicles + "/Item/Text"));
		Click(Vehicles + "/Actions/Equip");
		Assert.Equal(0, GameData.GetVehicle());

		// The second bookmark jumps to the first vehicle of its set, Buggy, which is fifth in the
		// list, and only that bookmark's Active flag is set.
		EngineHost.Click(Bookmarks()[1].GetComponent<Button>());
		Assert.Equal("Buggy", TextAt(Vehicles + "/Item/Text"));
		Assert.Equal(new[] { false, true, false }, Bookmarks().Select(a => a.GetBool("Active")));
		Click(Vehicles + "/Actions/Equip");
		Assert.Equal(3, GameData.GetVehicle());
		Assert.True(Shown(Vehicles + "/Actions/Play"));
		Assert.Contains("UnityAnalytics VehicleSelected {id=fb.vehicle.buggy}", AnalyticsLog.events);

		Assert.True(garage.TryIndexCycle(1));
		Assert.Equal("Monster Truck", TextAt(Vehicles + "/Item/Text"));
		// Play is hidden while an unowned vehicle such as Monster Truck is focused; stepping back
		// to Buggy brings it back, and it starts a game.
		Assert.False(Shown(Vehicles + "/Actions/Play"));
		Click(Vehicles + "/Actions/Equip");
		Assert.Equal(3, GameData.GetVehicle());
		garage.TryIndexCycle(-1);
		Assert.True(Click(Vehicles + "/Actions/Play"));
		EngineHost.Seconds(1f);
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
		NoErrors();
	}

	/// <summary>
	/// With vehicle 5 unlocked and no distance driven, only two bookmarks are active, and the
	/// second one still leads to its own set's vehicle, Snowmobile, and is the one that lights.
	/// </summary>
	[Fact]
	public void ABookmarkLightsForItsSetAlsoWithASetSkipped()
	{
		GameData.Load();
		GameData.SetVehicleUnlocked(5);
		GameData.Save();
		OpenGarage(0);
		Assert.Equal(2, Bookmarks().Length);
		EngineHost.Click(Bookmarks()[1].GetComponent<Button>());
		Assert.Equal("Snowmobile", TextAt(Vehicles + "/Item/Text"));
		Assert.Equal(new[] { false, true }, Bookmarks().Select(a => a.GetBool("Active")));
	}

	/// <summary>
	/// Two previews exist around the first vehicle, and their physics are stilled: gravity is off
	/// and the ability manager is disabled.
	/// </summary>
	[Fact]
	public void TheRackShowsPreviewsAroundTheFocusedVehicle()
	{
		OpenGarage(1500);
		var rack = GameObject.Find("GarageRack").transform;
		var shown = rack.GetComponentsInChildren<VehiclePreviewObject>();
		Assert.Equal(2, shown.Length);
		var vehicle = shown[0].GetComponentInChildren<Vehicle>();
		Assert.False(vehicle.GetComponent<Rigidbody>().useGravity);
		Assert.False(vehicle.GetComponentInChildren<VehicleAbilityManager>().enabled);

		// Moving the rack to x 5 makes the camera check include the rack's own offset. After two
		// steps the focus is index 2, four previews sit evenly spaced from local x 0, and the
		// camera rig is centred on the focused one: 5 + 2 × spacing.
		rack.position = new Vector3(5f, 0f, 0f);
		var garage = Find<VehicleGarage>(Vehicles);
		garage.TryIndexCycle(1);
		garage.TryIndexCycle(1);
		EngineHost.Seconds(1f);
		Assert.Equal(4, rack.GetComponentsInChildren<VehiclePreviewObject>().Length);
		float[] xs = rack.GetComponentsInChildren<VehiclePreviewObject>().Select(t => t.transform.localPosition.x).OrderBy(x => x).ToArray();
		float spacing = xs[1] - xs[0];
		Assert.True(spacing > 0f);
		Assert.Equal(new[] { 0f, spacing, 2 * spacing, 3 * spacing }, xs);
		Assert.Equal(5f + 2 * spacing, GameObject.Find("GarageRack/CameraRig").transform.position.x, 1);
	}
}
