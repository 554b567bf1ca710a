/*
 * Checks the world map's location menu and everything reached from it: item tiles and their marks,
 * the item popup, buying, playing, the coin prize, the insufficient-coins dialog, power-ups,
 * packs, the back key and the pools behind item previews. OpenMenu builds a returning player's
 * save with a chosen distance, coins, theme preference and, optionally, patched power-up counts.
 * It then boots and taps through to the map with the preferred location's menu open. Tiles and On
 * read the active item tiles and the marks on them.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The location menu, its shop, the prize, the power-ups, packs and item previews.
/// </summary>
public class MenuTests : GameTest
{
	const string Map = "Canvas/WorldMap";
	const string Menu = Map + "/LocationMenu";
	const string Options = Menu + "/Items/Options";

	/// <summary>
	/// A returning player with this much road driven and these coins, on the map with the menu of
	/// the preferred location open.
	/// </summary>
	static void OpenMenu(float distance, int coins = 0, int theme = 0, string powerups = null)
	{
		// Both run flags are set, and SetPresentCollected below keeps a daily present from
		// covering the menu.
		Save(GameData.GameFlag.FirstRunComplete, GameData.GameFlag.SecondRunComplete);
		GameData.AddDistanceFromReward((int)distance);
		GameData.SetAppliedDistanceTotal(distance);
		GameData.AddPresentCoins(coins);
		GameData.SetPresentCollected();
		GameData.Save();
		// Power-up counts are set by editing the saved JSON text, replacing "armor":0 with the
		// given text; passing "armor":2 gives two armor. This has to run after Save and before
		// Boot, and it changes nothing if the saved text has no such entry.
		if (powerups != null)
			PlayerPrefs.SetString("gamedata", PlayerPrefs.GetString("gamedata").Replace("\"armor\":0", powerups));
		ThemeInfo.SetThemePreference(theme);
		Boot();
		EngineHost.Tap();
		// Five seconds cover the Start tap, the fade and the menu opening, which the assert then
		// confirms.
		EngineHost.Seconds(5f);
		Assert.True(Shown(Menu));
	}

	static Transform[] Tiles()
	{
		// The grid's first child is skipped and inactive tiles are dropped, so index 0 is the
		// first item tile.
		return GameObject.Find(Menu + "/Items/Scrollview/Viewport/Content").transform.GetChildren().Skip(1).Where(t => t.gameObject.activeSelf).ToArray();
	}

	static bool On(Transform tile, string mark)
	{
		// Throws if the tile has no child at the path; otherwise returns whether that mark is
		// active.
		return tile.Find(mark).gameObject.activeSelf;
	}

	[Fact]
	public void MenuListsTheLocationsItemsByTabWithRenderedIconsAndMarks()
	{
		OpenMenu(1500);
		var tiles = Tiles();
		Assert.Equal(3, tiles.Length);
		Assert.Equal(new[] { true, false, false }, tiles.Select(t => On(t, "Selected")));
		Assert.Equal(new[] { false, true, true }, tiles.Select(t => On(t, "Locked")));
		Assert.Equal(new[] { true, false, false }, tiles.Select(t => On(t, "Free")));
		Assert.Equal(new[] { false, false, true }, tiles.Select(t => On(t, "Secret")));
		Assert.True(On(tiles[1], "SpecialAbility/Money"));
		Assert.False(On(tiles[1], "SpecialAbility/Shield"));
		Assert.True(tiles.All(t => t.Get<Image>("Icon").enabled && t.Get<Image>("Icon").sprite != null));
		Assert.Equal(3, Find<GridLayoutGroup>(Menu + "/Items/Scrollview/Viewport/Content").constraintCount);

		// Rendered icons are cached as PNG files. Overwriting this one with an 8×8 image and
		// sending a low-memory event shows that the in-memory sprite is dropped and that
		// CreateItemSprite then reloads it from the file.
		string cached = Path.Combine(Application.temporaryCachePath, "itemPreviews", "Vehicle_1_256.png");
		Assert.True(File.Exists(cached));
		var swap = new Texture2D(8, 8);
		File.WriteAllBytes(cached, swap.EncodeToPNG());
		EngineHost.LowMemory();
		Assert.Null(ItemPreviewSystem.instance.TryGetSprite(ItemPreviewSystem.ItemType.Vehicle, 1, 256));
		Assert.Equal(8, ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, 1, 256).texture.width);

		Click(Menu + "/Items/Tabs/Costumes");
		Assert.Equal(2, Tiles().Length);
		// Widening the screen to 2340×1080 raises the grid to four columns after one frame.
		EngineHost.SetScreen(2340, 1080);
		EngineHost.Frame();
		Assert.Equal(4, Find<GridLayoutGroup>(Menu + "/Items/Scrollview/Viewport/Content").constraintCount);

		Click(Menu + "/Dimmer");
		EngineHost.Seconds(0.5f);
		Assert.False(Shown(Menu));
		NoErrors();
	}

	[Fact]
	public void SelectingEquipsAndViewingOffersBuyOrEquip()
	{
		OpenMenu(1500, theme: 1);
		Click(Menu + "/Items/Tabs/Costumes");
		EngineHost.Click(Tiles()[0].GetComponent<Button>());
		Assert.Equal(2, GameData.GetCostume(GameData.GetDriver()));

		EngineHost.Click(Tiles()[1].Get<Button>("View"));
		EngineHost.Seconds(0.5f);
		Assert.Equal("Pilot", TextAt(Map + "/ItemPopup/Dialog/Panel/Text"));
		Assert.False(Shown(Map + "/ItemPopup/Dialog/Options/Buy"));
		Assert.False(Shown(Map + "/ItemPopup/Dialog/Options/Equip"));
		Click(Map + "/ItemPopup/Dialog/Close");

		Click(Menu + "/Items/Tabs/Vehicles");
		// Tapping a vehicle tile opens its popup, where Monster Truck shows the shield ability.
		EngineHost.Click(Tiles()[1].GetComponent<Button>());
		EngineHost.Seconds(0.5f);
		Assert.Equal("Monster Truck", TextAt(Map + "/ItemPopup/Dialog/Panel/Text"));
		Assert.True(Shown(Map + "/ItemPopup/Dialog/SpecialAbility/Shield"));
		// The popup's private rotation field is read by reflection. A 100 px leftward drag should
		// turn it by 100 to 110 degrees. Taking the difference modulo 360 hides wrap-around: a
		// turn from 350 to 95 gives (95 − 350 + 360) % 360 = 105.
		var popup = typeof(WorldMap).GetField("itemPopup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameManager.instance.worldMap);
		var rotation = popup.GetType().GetField("rotation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		float before = (float)rotation.GetValue(popup);
		EngineHost.Drag(GameObject.Find(Map + "/ItemPopup/Dialog/ImageField/Image"), new Vector2(500, 300), new Vector2(400, 300));
		Assert.InRange(((float)rotation.GetValue(popup) - before + 360f) % 360f, 100f, 110f);
		Click(Map + "/ItemPopup/ScreenDimmer");

		// Viewing the owned first tile offers Equip, which sets vehicle 3 and closes the popup.
		EngineHost.Click(Tiles()[0].Get<Button>("View"));
		EngineHost.Seconds(0.5f);
		Assert.True(Click(Map + "/ItemPopup/Dialog/Options/Equip"));
		Assert.Equal(3, GameData.GetVehicle());
		Assert.False(Shown(Map + "/ItemPopup"));
		NoErrors();
	}

	[Fact]
	public void BuyingAnItemIsRefusedByTheStore()
	{
		OpenMenu(0);
		EngineHost.Click(Tiles()[1].GetComponent<Button>());
		EngineHost.Seconds(0.5f);
		Assert.Equal("Pickup", TextAt(Map + "/ItemPopup/Dialog/Panel/Text"));
		Assert.Equal("$1.99", TextAt(Map + "/ItemPopup/Dialog/Options/Buy/Text"));
		Click(Map + "/ItemPopup/Dialog/Options/Buy");
		Assert.Equal("Purchasing...", TextAt("Canvas/HomeScreen/TransactionStatus/Text"));
		EngineHost.Seconds(1f);
		Assert.Equal("Purchase failed", TextAt("Canvas/HomeScreen/TransactionStatus/Text"));
		Assert.False(GameData.GetVehicleAvailable(1));
	}

	[Fact]
	public void PlayStartsAGameInTheLocationsTheme()
	{
		OpenMenu(1500, theme: 1);
		Assert.True(Click(Options + "/PlayEquip/Play"));
		EngineHost.Seconds(0.5f);
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(1, ThemeInfo.currentIndex);
		Assert.False(Shown(Map));
		Assert.True(GameManager.instance.playerVehicle.gameObject.activeSelf);
	}

	[Fact]
	public void ThePrizeSpendsItsCoinsOnASecretItemOfTheLocation()
	{
		OpenMenu(0, 250);
		Assert.True(Shown("Canvas/Highlight/Prize"));
		Assert.True(Click("Canvas/Highlight/Prize"));
		Assert.Equal(HUDManager.Screen.Prize, HUDManager.instance.GetCurrentScreen());
		Assert.Equal("Tractor", TextAt("Canvas/PrizeScreen/Name"));
		Assert.NotNull(Find<Image>("Canvas/PrizeScreen/Icon").sprite);
		Assert.Equal(50, GameData.GetTotalCoinCount());
		Assert.True(GameData.GetVehicleAvailable(2));
		Assert.True(GameData.GetFlag(GameData.GameFlag.FirstPrize));
		Click("Canvas/PrizeScreen/Done");
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());
	}

	[Fact]
	public void TooFewCoinsOffersTheShopAndAnAdGivesNothingWhenNoneIsAvailable()
	{
		OpenMenu(0, 100);
		Assert.Equal("40", TextAt(Options + "/AdOp/Price/Text"));
		Assert.True(Click(Options + "/Prize"));
		Assert.True(Shown(Menu + "/InsufficientCoinsDialog"));
		Assert.True(Click(Menu + "/InsufficientCoinsDialog/Dialog/Options/WatchAd"));
		EngineHost.Frames(2);
		Assert.Equal(100, GameData.GetTotalCoinCount());
		Assert.True(Find<CanvasGroup>(Menu).interactable);

		Click(Options + "/Prize");
		Click(Menu + "/InsufficientCoinsDialog/Dialog/Options/BuyCoins");
		EngineHost.Seconds(0.6f);
		Assert.Equal(HUDManager.Screen.IAPShop, HUDManager.instance.GetCurrentScreen());
		Assert.Equal("fb.coinpack.1", IAPShopScreen.openToProduct);
	}

	[Fact]
	public void PowerupsAreEquippedFromTheSavedCountsAndReported()
	{
		OpenMenu(0, powerups: "\"armor\":2");
		const string popup = Menu + "/PowerupSelectPopup";
		Assert.True(Click(Options + "/PlayEquip/Powerups"));
		Assert.Equal("x2", TextAt(popup + "/Panel/Items/Armor/Icon/Count/Text"));
		Assert.Equal("x0", TextAt(popup + "/Panel/Items/LMG/Icon/Count/Text"));
		Assert.True(Shown(popup + "/Panel/Items/LMG/Options/Shop"));

		Click(popup + "/Panel/Items/Armor/Options/Use");
		Assert.Equal("x1", TextAt(popup + "/Panel/Items/Armor/Icon/Count/Text"));
		Assert.True(Shown(popup + "/Panel/Items/Armor/Options/Equipped"));
		Assert.True(GameManager.instance.playerVehicle.abilityManager.IsIAPReady(Vehicle.Ability.Armor));
		Assert.False(Click(popup + "/Panel/Items/LMG/Options/Use"));
		Assert.False(GameManager.instance.playerVehicle.abilityManager.IsIAPReady(Vehicle.Ability.LMG));

		Click(popup + "/Panel/Done");
		Assert.Contains("UnityAnalytics PowerupMenu {Equipped=Armor}", AnalyticsLog.events);
		Assert.True(Shown(popup));
		EngineHost.Seconds(0.3f);
		Assert.False(Shown(popup));
		Assert.True(Shown(Options + "/PlayEquip/Powerups/Armor"));
		Assert.False(Shown(Options + "/PlayEquip/Powerups/Empty"));

		Click(Options + "/PlayEquip/Powerups");
		// Shop on an empty power-up opens the shop at that power-up's product.
		Click(popup + "/Panel/Items/LMG/Options/Shop");
		EngineHost.Seconds(0.3f);
		Assert.Equal(HUDManager.Screen.IAPShop, HUDManager.instance.GetCurrentScreen());
		Assert.Equal("fb.mguns.2", IAPShopScreen.openToProduct);
	}

	[Fact]
	public void APackShowsItsContentsPriceAndSavingsAndBuyingIsRefused()
	{
		OpenMenu(0);
		Assert.True(Click(Options + "/Pack"));
		const string pack = "Canvas/PackScreen";
		Assert.Equal("Starter pack", TextAt(pack + "/Header/Text"));
		var items = GameObject.Find(pack + "/Items/Viewport/Content").transform.GetChildren().Where(t => t.gameObject.activeSelf).ToArray();
		Assert.Equal(new[] { "Pickup", "Limo", "Superstar" }, items.Select(t => t.Get<Text>("Name").text));
		Assert.True(items[0].Find("SpecialAbility/Icons/Money").gameObject.activeSelf);
		Assert.Equal("+300", items[2].Get<Text>("BonusCoins/Text").text);
		EngineHost.Frames(2);
		Assert.Equal("$4.99", TextAt(pack + "/Buy/BG/Text"));
		Assert.Equal("Save 37%", TextAt(pack + "/Savings"));
		Assert.Equal(new Vector2(300, 584), Find<GridLayoutGroup>(pack + "/Items/Viewport/Content").cellSize);

		Click(pack + "/Buy");
		Assert.Equal("Purchasing...", TextAt(pack + "/TransactionStatus/Text"));
		EngineHost.Seconds(1f);
		Assert.Equal("Purchase failed", TextAt(pack + "/TransactionStatus/Text"));
		Assert.False(GameData.GetVehicleAvailable(8));

		EngineHost.SetScreen(1080, 1920);
		EngineHost.Frames(2);
		Assert.Equal(new Vector2(1584, 400), Find<GridLayoutGroup>(pack + "/Items/Viewport/Content").cellSize);

		Click(pack + "/Back");
		EngineHost.Seconds(4f);
		Assert.False(Shown(pack));
		Assert.Equal("Faily Fields", TextAt(Menu + "/PinArea/Name"));
	}

	[Fact]
	public void BackOnAPackClosesOnlyThePackAndBackAtTheMapsRootLeavesForTheOS()
	{
		OpenMenu(0);
		Click(Options + "/Pack");
		Play.Key("BACK");
		Assert.False(Shown("Canvas/PackScreen"));
		Assert.False(Logged("android.intent.category.HOME"));

		EngineHost.Seconds(4f);
		Play.Key("BACK");
		EngineHost.Seconds(1f);
		Assert.False(Shown(Menu));
		Assert.False(Logged("android.intent.category.HOME"));
		Play.Key("BACK");
		Assert.True(Logged("android.intent.category.HOME"));
	}

	[Fact]
	public void APackWithEverythingOwnedSaysSo()
	{
		GameData.Load();
		GameData.SetVehicleUnlocked(8);
		GameData.SetVehicleUnlocked(1);
		GameData.SetCostumeUnlocked(9);
		GameData.Save();
		OpenMenu(0);
		Click(Options + "/Pack");
		EngineHost.Frames(2);
		Assert.Equal("You already own this pack", TextAt("Canvas/PackScreen/TransactionStatus/Text"));
		Assert.False(Shown("Canvas/PackScreen/Buy"));
	}

	[Fact]
	public void PreviewsComeFromReusedPoolsAndDioramasFillTheirSlots()
	{
		OpenMenu(0);
		var system = ItemPreviewSystem.instance;
		var pool = GameObject.Find("ItemPreviewSystem/Pool").transform;
		var first = system.GetPreviewObject(ItemPreviewSystem.ItemType.FemaleCostume, 7);
		int pooled = pool.childCount;
		Assert.Equal("witch.top", first.GetComponentInChildren<MeshFilter>().sharedMesh.name);
		first.Release();
		var again = system.GetPreviewObject(ItemPreviewSystem.ItemType.FemaleCostume, 3);
		Assert.Same(first, again);
		Assert.Equal(pooled, pool.childCount);
		Assert.Equal("pilot.top", again.GetComponentInChildren<MeshFilter>().sharedMesh.name);
		Assert.Null(again.transform.Find("Doll/Head/Face").GetComponent<MeshFilter>().sharedMesh);

		// A diorama built on the spot fills its three slots from the starter pack: limo, a costume
		// preview, then pickup, each vehicle with a kinematic rigidbody.
		var diorama = Play.Make("Diorama", typeof(PackPreviewObject)).GetComponent<PackPreviewObject>();
		diorama.itemSlots = new[] { Play.Make("Diorama/Slot0").transform, Play.Make("Diorama/Slot1").transform, Play.Make("Diorama/Slot2").transform };
		diorama.Skin(PurchasePacks.GetPackFromPackProductID("fb.pack.starter"));
		Assert.Equal("fb.vehicle.limo(Clone)", diorama.itemSlots[0].GetChild(0).name);
		Assert.True(diorama.itemSlots[0].GetComponentInChildren<Rigidbody>().isKinematic);
		Assert.NotNull(diorama.itemSlots[1].GetComponentInChildren<CostumePreviewObject>());
		Assert.Equal("fb.vehicle.pickup(Clone)", diorama.itemSlots[2].GetChild(0).name);
		NoErrors();
	}
}
