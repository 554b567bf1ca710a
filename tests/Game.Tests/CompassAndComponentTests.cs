/*
 * Boots the game through GameTest to check the compass wrapper, then builds lone components on
 * hand-made hierarchies and asserts what each shows. Product grants go through the wrapper's
 * static callback and are read back from GameData and the HUD, including after a restart and
 * reload. Several tests use Inactive so that inspector fields are set before the component wakes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The compass wrapper as the game starts it, and the components no screen holds, each built as a
/// scene would hold it.
/// </summary>
public class CompassAndComponentTests : GameTest
{
	[Fact]
	public void TheCompassWrapperIsSetUpAtBootAndHandlesGrantedProducts()
	{
		// FirstRunComplete is saved before Boot, so the game starts as a returning player.
		Save(GameData.GameFlag.FirstRunComplete);
		Boot();
		Assert.NotNull(Global.instance.GetComponent<DraranorCompass>());
		// The wrapper's StartRound handler is found on the game-started event by searching the
		// delegate's invocation list by method name.
		Assert.Contains(GameManager.onGameStarted.GetInvocationList(), d => d.Method.Name == "StartRound");

		DraranorCompass.onGrantDigitalProductItem("coins", 100);
		Assert.Equal(100, GameData.GetTotalCoinCount());
		Assert.Equal("100", TextAt("Canvas/CommonScreen/Coins"));
		// Restart drops engine and static state but keeps the save folder, so reloading GameData
		// shows that the 100 coins reached the save.
		Restart();
		GameData.Load();
		Assert.Equal(100, GameData.GetTotalCoinCount());

		// A second Boot is needed because Restart tore down the wrapper and the HUD.
		Boot();
		DraranorCompass.onGrantDigitalProductItem("fb.vehicle.tank", 1);
		Assert.True(GameData.GetVehicleAvailable(6));
		EngineHost.Seconds(1f);
		Assert.True(Shown("Canvas/GaragePanel/VehicleGarage"));

		DraranorCompass.onGrantDigitalProductItem("fb.costume.knight", 1);
		Assert.True(GameData.GetCostumeAvailable(5));
		EngineHost.Seconds(1f);
		Assert.True(Shown("Canvas/GaragePanel/CostumeGarage"));

		// An unknown product id changes nothing: the total stays at 100 and nothing is logged as
		// an error.
		DraranorCompass.onGrantDigitalProductItem("fb.nothing", 1);
		Assert.Equal(100, GameData.GetTotalCoinCount());
		NoErrors();
	}

	[Fact]
	public void CoinBlingFliesFromItsPlaceAndShowsTheNewTotal()
	{
		Save();
		Boot();
		var bling = Play.Make("Canvas/Present", typeof(AE_CoinBling)).GetComponent<AE_CoinBling>();
		bling.blingPos = Play.Make("Canvas/Present/Spot").transform;
		bling.blingPos.position = new Vector3(200, 100, 0);
		GameData.AddPresentCoins(20);
		bling.BlingCoins();
		// The flying coin is the newest child of CoinBlinger, so any earlier children do not
		// matter.
		var flying = GameObject.Find("Canvas/CoinBlinger").transform.GetChildren().Last();
		Assert.Equal("+20", flying.GetComponentInChildren<Text>().text);
		Assert.Equal(new Vector3(200, 100, 0), flying.position);
		Assert.Equal("PresentAwardMedium", AudioManager.instance.GetComponent<AudioSource>().clip.name);
		EngineHost.Seconds(1f);
		// A second later the coin has been destroyed, which Unity's overloaded == reports as null,
		// and the HUD shows the 20 present coins.
		Assert.True(flying == null);
		Assert.Equal("20", TextAt("Canvas/CommonScreen/Coins"));
	}

	[Fact]
	public void LeaderboardEntryShowsAReplaysMetadata()
	{
		foreach (string part in new[] { "Name", "Rank", "Distance" })
			Play.Make("Row/" + part, typeof(Text));
		Play.Make("Row/SocialButton", typeof(Button));
		// The row starts inactive, so Setup itself must activate it.
		var row = Inactive<LeaderboardEntry>("Row");
		row.Setup(new ReplayMetaData { name = "Ann", distance = 1234.4f, rank = 3 });
		Assert.True(row.gameObject.activeSelf);
		// A distance of 1234.4 shows as 1234m, dropping the fraction, and rank 3 gets a leading #.
		Assert.Equal(new[] { "Ann", "#3", "1234m" }, new[] { row.nameText.text, row.rankText.text, row.distanceText.text });
	}

	[Fact]
	public void PlayerCostumeDressesTheDollButNotItsHead()
	{
		Save();
		Play.Start();
		foreach (string part in new[] { "Doll/Top", "Doll/Legs", "Doll/Head/Face" })
			Play.Make(part, typeof(MeshFilter));
		var doll = Play.Make("Doll", typeof(PlayerCostume)).GetComponent<PlayerCostume>();
		var parts = doll.GetComponentsInChildren<MeshFilter>();

		doll.SetCostume(2);
		// Face keeps no mesh, and the null-conditional turns that into a null name, so the head is
		// left undressed.
		Assert.Equal(new[] { "cowboy.top", "cowboy.legs", null }, parts.Select(p => p.sharedMesh?.name));
		doll.SetCostume(CostumeInfoSet.instance.data[4]);
		Assert.Equal("astronaut.legs", parts[1].sharedMesh.name);

		// A prefab instance passed to SetCostume is destroyed within a frame after its meshes are
		// used, while the Resources asset stays loadable.
		var given = CostumeInfoSet.instance.data[7].LoadPrefab();
		doll.SetCostume(given);
		Assert.Equal("witch.top", parts[0].sharedMesh.name);
		EngineHost.Frame();
		Assert.True(given == null);
		Assert.True(Resources.Load<GameObject>(Global.ResourceRoot + "/Costumes/witch") != null);
	}

	[Fact]
	public void SpecialEffectsWindowShowsTheChosenEffectAndTrail()
	{
		foreach (string effect in new[] { "Confetti", "Fireworks", "Ghost" })
		{
			Play.Make("CrashEffectsPreview/" + effect);
			Play.Make("Window/" + effect);
		}
		foreach (string trail in new[] { "Sparkles", "Rainbow", "Smoke" })
			Play.Make("ObjectTrailPreview/" + trail);
		var window = Inactive<CostumeSpecialEffectsWindow>("Window");
		window.UpdateState(CrashEffect.Effect.Fireworks, ObjectTrail.Trail.Smoke);
		window.gameObject.SetActive(true);
		// This local helper hides the base Shown and lists the names of the active direct children
		// under root.
		string[] Shown(string root) => GameObject.Find(root).transform.GetChildren().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
		Assert.Equal(new[] { "Fireworks" }, Shown("Window"));
		Assert.Equal(new[] { "Fireworks" }, Shown("CrashEffectsPreview"));
		Assert.Equal(new[] { "Smoke" }, Shown("ObjectTrailPreview"));

		// Effect None hides every effect in both the window and the preview, but the trail choice
		// still applies.
		window.UpdateState(CrashEffect.Effect.None, ObjectTrail.Trail.Sparkles);
		Assert.Empty(Shown("Window"));
		Assert.Empty(Shown("CrashEffectsPreview"));
		Assert.Equal(new[] { "Sparkles" }, Shown("ObjectTrailPreview"));
	}
}
