// The scenes, as the Unity editor would hold them: each object the code looks up, its components, and the
// inspector fields the code reads. No art: sprites and sounds are the engine stand-in's blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Play
{
	public static readonly string[] screenNames = { "VehicleTrialScreen", "PresentCollectScreen", "GiftCollectScreen", "StartScreen", "HomeScreen", "GameScreen", "PauseScreen", "CrashScreen", "GameOverScreen", "PrizeScreen", "SettingsScreen", "CreditsScreen", "DraranorScreen", "ScreenshotScreen", "PlayGamesScreen", "ReviveStartScreen", "MissionsScreen", "IAPShopScreen", "ShopPanel", "PowerupSelectScreen" };

	/// <summary>
	/// This is the body of the partial that Play.Start calls before LoadScene(0). The splash clip
	/// and every prefab are registered before either scene is registered, so all of them exist
	/// before scene 0 loads.
	/// </summary>
	static partial void RegisterScenes()
	{
		EngineHost.RegisterResource(Global.ResourceRoot + "/SplashAudio", new AudioClip { name = "SplashAudio" });
		// This reads VehicleInfoSet.instance and CostumeInfoSet.instance, so both sets must hold
		// their data before Start runs.
		RegisterPrefabs();
		EngineHost.RegisterScene(0, "Splash", BuildSplash);
		// Index 1 is the value BuildSplash writes into Splash.nextScene.
		EngineHost.RegisterScene(1, "Game", BuildGame);
	}

	/// <summary>
	/// Scene 0: the boot splash. Its clip ends with the LoadNextScene event.
	/// </summary>
	static void BuildSplash()
	{
		// The child comes first, and Make creates "Splash" bare on the way. The next line finds
		// that object and only adds components to it. Most builders below use this pattern:
		// children first, then the parent with its components.
		Make("Splash/LoadingBar", typeof(Image));
		var splash = Make("Splash", typeof(Splash), typeof(Animator), typeof(AudioSource));
		splash.GetComponent<Splash>().nextScene = 1;
		// The clip lasts 4 seconds and carries the LoadNextScene event on the Splash object's
		// Animator.
		EngineHost.AddClip(splash.GetComponent<Animator>(), "Splash", 4f, "LoadNextScene");
	}

	/// <summary>
	/// Scene 1: the main canvas with the HUD and its screens, and the game's objects.
	/// </summary>
	static readonly string[] abilityIcons = { "None", "Missiles", "Shield", "Armor", "LMG", "Money", "Confetti", "Fireworks", "Ghost" };

	/// <summary>
	/// The order matters. The vehicle exists before GameManager.playerVehicle is set. Every screen
	/// under Canvas is built and then deactivated by the screenNames loop before HUDManager is
	/// added to Canvas.
	/// </summary>
	static void BuildGame()
	{
		var vehicle = Make("Vehicle", typeof(Rigidbody), typeof(BoxCollider));
		vehicle.layer = LayerMask.NameToLayer("Vehicle");
		// Abilities is made before the Vehicle component is added, so that child already exists
		// when Vehicle is attached.
		Make("Vehicle/Abilities", typeof(VehicleAbilityManager));
		vehicle.AddComponent<Vehicle>();
		var game = Make("GameManager", typeof(GameManager)).GetComponent<GameManager>();
		game.playerVehicle = vehicle.GetComponent<Vehicle>();
		game.mainLight = Make("MainLight", typeof(Light)).GetComponent<Light>();
		BuildWorldMapRig();
		BuildItemPreviewSystem();

		var canvas = Make("Canvas", typeof(Canvas), typeof(CanvasGroup));
		BuildStartScreen();
		BuildHomeScreen();
		BuildDraranorScreen();
		BuildGameOverScreen();
		Make("Canvas/PrizeScreen/Icon", typeof(Image));
		Make("Canvas/PrizeScreen/Name", typeof(Text));
		Make("Canvas/PrizeScreen/Done", typeof(Button));
		Make("Canvas/PrizeScreen", typeof(PrizeScreen));
		// The needle is made with its component; the next line then looks it up again by the same
		// path.
		Make("Canvas/GameScreen/Speedo/Needle", typeof(SpeedoNeedle));
		var needle = EngineHost.Find("Canvas/GameScreen/Speedo/Needle").GetComponent<SpeedoNeedle>();
		// Base velocity 0 pairs with needleMin 120, and peak velocity 50 pairs with needleMax
		// -120. The larger angle goes with the lower speed.
		needle.baseVelocity = 0f;
		needle.peakVelocity = 50f;
		needle.needleMin = 120f;
		needle.needleMax = -120f;
		foreach (string screen in screenNames)
			Make("Canvas/" + screen).SetActive(false);
		// HUDManager is added only after every screen in screenNames exists and is inactive.
		Make("Canvas", typeof(HUDManager));

		// CommonScreen is not in screenNames, so it stays active beside whichever screen is shown.
		Make("Canvas/CommonScreen/Distance", typeof(Text));
		Make("Canvas/CommonScreen/EffectUI");
		Make("Canvas/CommonScreen", typeof(CommonScreen));
		Make("Canvas/Fader", typeof(Image), typeof(CanvasGroup), typeof(Fader));

		var audio = Make("AudioManager", typeof(AudioSource));
		Make("AudioManager/Ambience", typeof(AudioSource));
		// AudioManager.Awake takes the AudioSource with GetComponent. That source is added by the
		// Make call above, before this AddComponent.
		var audioManager = audio.AddComponent<AudioManager>();
		audioManager.ambience = audio.transform.Find("Ambience").gameObject;
		// One clip per SoundType name, in declaration order, loaded from Sounds/<name>. That makes
		// each index match PlaySoundEffect's (int)type lookup; for example, UI_WooshIn is index 1
		// and comes from Sounds/UI_WooshIn. Resources.Load returns null for a missing resource.
		audioManager.soundEffects = Array.ConvertAll(Enum.GetNames(typeof(AudioManager.SoundType)), n => Resources.Load<AudioClip>("Sounds/" + n));

		Make("Canvas/CommonScreen/Coins", typeof(Text));
		Make("Canvas/Highlight/Dimmer").SetActive(false);
		Make("Canvas/Highlight", typeof(HighlightElement));
		Make("Canvas/CoinBlinger/Bling/Text", typeof(Text));
		// canvasRect is the Canvas object's own RectTransform.
		Make("Canvas/CoinBlinger", typeof(CoinBlinger)).GetComponent<CoinBlinger>().canvasRect = (RectTransform)canvas.transform;
		BuildDialog("Canvas/DynamicDialog");
		// AllPacksScreen.GoToPack looks for PackScreen among Canvas's children with
		// includeInactive true. It can only find it that way, because BuildPackScreen leaves
		// PackScreen inactive.
		Make("Canvas/AllPacksScreen", typeof(AllPacksScreen));
		BuildPackScreen();
		BuildWorldMap();
		// This lookup runs after BuildWorldMap has added the WorldMap component.
		game.worldMap = EngineHost.Find("Canvas/WorldMap").GetComponent<WorldMap>();
		game.garage = BuildGarage();
		Make("GoogleAnalytics", typeof(GoogleAnalyticsV4));
	}

	/// <summary>
	/// The placeholder models: a prefab per vehicle, and per costume the meshes it puts on the doll.
	/// </summary>
	static void RegisterPrefabs()
	{
		// Each vehicle gets a free-standing prefab named by its id, registered under
		// Vehicles/<id>. The prefab carries a Rigidbody, a Vehicle, a Body mesh child and an
		// Abilities child.
		foreach (VehicleInfo info in VehicleInfoSet.instance.data)
		{
			var prefab = new GameObject(info.id, typeof(Rigidbody), typeof(Vehicle));
			Child(prefab, "Body", typeof(MeshFilter), typeof(MeshRenderer));
			Child(prefab, "Abilities", typeof(VehicleAbilityManager));
			EngineHost.RegisterPrefab(Global.ResourceRoot + "/Vehicles/" + info.id, prefab);
		}
		foreach (CostumeItemInfo info in CostumeInfoSet.instance.data)
		{
			// The costume object has only a transform. Its Top and Legs meshes are named after the
			// costume ID, so a costume with ID X yields meshes named X.top and X.legs.
			var prefab = new GameObject(info.GetCostumeID());
			Child(prefab, "Top", typeof(MeshFilter)).GetComponent<MeshFilter>().mesh.name = info.GetCostumeID() + ".top";
			Child(prefab, "Legs", typeof(MeshFilter)).GetComponent<MeshFilter>().mesh.name = info.GetCostumeID() + ".legs";
			EngineHost.RegisterPrefab(Global.ResourceRoot + "/Costumes/" + info.GetCostumeID(), prefab);
		}
	}

	/// <summary>
	/// Unlike Make, this always creates a new object with no lookup by name and adds no
	/// RectTransform. SetParent with false keeps the child's local position at the origin of the
	/// parent.
	/// </summary>
	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		var child = new GameObject(name, components);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	/// <summary>
	/// A PopupDialog whose option buttons close it with their result, as the inspector wires them.
	/// </summary>
	static PopupDialog Popup(string path, params string[] options)
	{
		var popup = Make(path, typeof(PopupDialog)).GetComponent<PopupDialog>();
		for (int i = 0; i < options.Length; i++)
		{
			// Copying i gives each listener its own index. A lambda capturing the loop variable
			// would see only its final value. With options "No" and "Retry", No closes with 0 and
			// Retry with 1.
			int result = i;
			Make(path + "/Dialog/Options/" + options[i], typeof(Button)).GetComponent<Button>().onClick.AddListener(() => popup.Close(result));
		}
		// The popup is deactivated only after its buttons are wired, so Find and Show skip it
		// until it is opened.
		popup.gameObject.SetActive(false);
		return popup;
	}

	/// <summary>
	/// This makes a bare dialog with Title, Message, Icon, Mission and one Option button with its
	/// Text, then deactivates the root. No PopupDialog is added and no button is wired. Option is
	/// made after its Text child, so Make finds Option and only adds the Button.
	/// </summary>
	static void BuildDialog(string root)
	{
		foreach (string text in new[] { "Title", "Message", "Options/Option/Text" })
			Make(root + "/Dialog/" + text, typeof(Text));
		Make(root + "/Dialog/Icon", typeof(Image));
		Make(root + "/Dialog/Mission");
		Make(root + "/Dialog/Options/Option", typeof(Button));
		Make(root).SetActive(false);
	}

	static void BuildGameOverScreen()
	{
		const string root = "Canvas/GameOverScreen";
		Make(root + "/Distances/Last", typeof(Text));
		Make(root + "/Distances/Best", typeof(Text));
		Make(root + "/Distances/BestDistanceReward");
		string[] row = { "Leaderboard", "Share", "Replay", "GhostChallenge", "Restart" };
		for (int i = 0; i < row.Length; i++)
			Make(root + "/BottomRowButtons/" + row[i], typeof(Button)).transform.localPosition = new Vector3(-400 + i * 200, -400, 0);
		foreach (string image in new[] { "GPGLeaderboard", "GPGSignIn", "Image" })
			Make(root + "/BottomRowButtons/Leaderboard/" + image);
		Make(root + "/Fader");
		Make(root + "/Present/Text", typeof(Text));
		BuildDialog(root + "/PopupOfferDialog");
		BuildDialog(root + "/MissionCompletePopup");
		// Timer is made first. BuildDialog then reuses ReviveDialog/Dialog and deactivates the
		// root.
		Make(root + "/ReviveDialog/Dialog/Timer", typeof(Text));
		BuildDialog(root + "/ReviveDialog");
		Popup(root + "/RetryGhostPopup", "No", "Retry");
		Make(root + "/TransactionStatus/Text", typeof(Text));
		Make(root + "/TransactionStatus").SetActive(false);
		foreach (string text in new[] { "Name", "Description", "Reward" })
			Make(root + "/Missions/Item/" + text, typeof(Text));
		Make(root + "/Missions/Item/Progress", typeof(Image));
		Make(root + "/Missions/Item/Icon", typeof(Image));
		Make(root + "/Missions/Item/Complete");
		Make(root + "/Missions/Item", typeof(MissionStub));
		Make(root + "/Missions/Note/Text", typeof(Text));
		var share = Popup(root + "/ShareMenu", "ReplayKit", "ToLeaderboards", "ShareReplay");
		// Close is wired to Dismiss, while the three options from Popup close the menu with
		// results 0, 1 and 2.
		Make(root + "/ShareMenu/Dialog/Close", typeof(Button)).GetComponent<Button>().onClick.AddListener(share.Dismiss);
		Make(root + "/ShareFeedback/Dialog/Text", typeof(Text));
		// With no options the loop in Popup runs zero times, so this only adds PopupDialog and
		// deactivates the object.
		Popup(root + "/ShareFeedback");
		var screen = Make(root, typeof(CanvasGroup), typeof(Animator), typeof(GameOverScreen));
		// The 0.5-second FadeIn clip carries the onFadeInOver event on GameOverScreen's Animator.
		EngineHost.AddClip(screen.GetComponent<Animator>(), "FadeIn", 0.5f, "onFadeInOver");
		var gameOver = screen.GetComponent<GameOverScreen>();
		// Linear(0, 0, 1, 1) returns its input: at time 0.25 the value is 0.25.
		gameOver.buttonScaleInCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		gameOver.buttonScaleOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	}

	/// <summary>
	/// The garage panel over the HUD, the rack its vehicles turn on, and the front end's camera.
	/// </summary>
	static GarageManager BuildGarage()
	{
		Make("Cutscene/FrontendCamera", typeof(Camera));
		// frontendCamera is the camera's GameObject, found after the camera is made.
		Make("Cutscene", typeof(Cutscene)).GetComponent<Cutscene>().frontendCamera = EngineHost.Find("Cutscene/FrontendCamera");
		Make("GarageRack/CameraRig/Camera", typeof(Camera));
		var rack = Make("GarageRack", typeof(ItemPreviewRack)).GetComponent<ItemPreviewRack>();
		// CameraRig is a direct child, made with its Camera on the line above.
		rack.cameraRig = rack.transform.Find("CameraRig");
		rack.cameraRig.position = new Vector3(0f, 1f, -10f);
		rack.itemEdgeOffset = 2f;
		rack.positionalElasticity = 0.1f;
		// The curve runs from 1 at time 0 to 0.6 at time 1, so at time 0.5 it gives 0.8.
		rack.adjacentItemScaleCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.6f);

		const string root = "Canvas/GaragePanel";
		foreach (string screen in new[] { "Home", "Vehicles", "Costumes" })
			Make(root + "/Main/Screens/" + screen, typeof(Button));
		Make(root + "/Main/Coins/Text", typeof(Text));
		const string vehicles = root + "/VehicleGarage";
		Make(vehicles + "/Actions/Equip", typeof(Button));
		Make(vehicles + "/Actions/Play", typeof(Button));
		Make(vehicles + "/Item/Text", typeof(Text));
		Make(vehicles + "/Item/Icon", typeof(Image));
		Make(vehicles + "/Inspection/Inspect", typeof(Button));
		Make(vehicles + "/Inspection/Back", typeof(Button)).SetActive(false);
		Make(vehicles + "/Bookmarks/Tab/BG/Icon", typeof(Image));
		Make(vehicles + "/Bookmarks/Tab/BG/Text", typeof(Text));
		Make(vehicles + "/Bookmarks/Tab/BG", typeof(Image));
		var tab = Make(vehicles + "/Bookmarks/Tab", typeof(Button), typeof(Animator));
		// The tab is inactive, so a Find or click through Bookmarks/Tab fails until something
		// activates it or copies it.
		tab.SetActive(false);
		var garage = Make(vehicles, typeof(VehicleGarage)).GetComponent<VehicleGarage>();
		garage.dragInput = Make(vehicles + "/Drag", typeof(SnapListController)).GetComponent<SnapListController>();
		garage.previewRack = rack;
		garage.cameraRig = rack.cameraRig.gameObject;
		garage.bookmarkRootObj = EngineHost.Find(vehicles + "/Bookmarks").transform;
		garage.bookmarkTabObj = tab.GetComponent<Button>();
		garage.scrollFocus = Make(vehicles + "/Bookmarks", typeof(ScrollRect), typeof(ScrollItemFocus)).GetComponent<ScrollItemFocus>();
		Make(root + "/CostumeGarage/Panel/Text", typeof(Text));
		var manager = Make(root, typeof(GarageManager)).GetComponent<GarageManager>();
		manager.vehicleGarage = garage;
		manager.costumeGarage = Make(root + "/CostumeGarage", typeof(CostumeGarage)).GetComponent<CostumeGarage>();
		// Resources.Load returns null if no sprite is registered under Icons/ExtraSet.
		manager.extraSetIcon = Resources.Load<Sprite>("Icons/ExtraSet");
		manager.extraSetColor = Color.gray;
		// GaragePanel is not in screenNames, so it is deactivated here instead.
		manager.gameObject.SetActive(false);
		return manager;
	}

	static void BuildHomeScreen()
	{
		const string root = "Canvas/HomeScreen";
		Make(root + "/UpdateLock/version", typeof(Text));
		Make(root + "/UpdateLock", typeof(Button)).SetActive(false);
		Make(root + "/Main/Missions/Counter/Text", typeof(Text));
		Make(root + "/Main/Missions/Prize");
		Make(root + "/Main/Missions/New");
		Make(root + "/Main/Missions", typeof(Button), typeof(MissionButton));
		Make(root + "/Main/NotificationArea/ScreenDimmer", typeof(Button));
		Make(root + "/Main/NotificationArea/List/Item/Text", typeof(Text));
		Make(root + "/Main/NotificationArea/List/Item", typeof(Button));
		Make(root + "/Main/NotificationArea", typeof(CanvasGroup), typeof(NotificationArea)).SetActive(false);
		Make(root + "/Main/NotificationsButton/Counter/text", typeof(Text));
		Make(root + "/Main/NotificationsButton", typeof(Button));
		Make(root + "/Main/SettingsButton", typeof(Button));
		Make(root + "/Main/IAPShopButton", typeof(Button));
		Make(root + "/TransactionStatus/Text", typeof(Text));
		Make(root + "/TransactionStatus").SetActive(false);
		Make(root, typeof(HomeScreen));
	}

	static void BuildWorldMapRig()
	{
		Make("WorldMapRig/Camera", typeof(Camera));
		// One plate per ThemeMapDatabase content entry: three entries give Plate0, Plate1 and
		// Plate2.
		for (int i = 0; i < ThemeMapDatabase.instance.content.Length; i++)
			Make("WorldMapRig/Plates/MapTileMesh/Plate" + i, typeof(MeshFilter), typeof(MeshRenderer));
		Make("WorldMapRig", typeof(WorldMapRig));
	}

	static void BuildItemPreviewSystem()
	{
		const string root = "ItemPreviewSystem";
		Make(root + "/RenderPosition/Camera", typeof(Camera));
		foreach (string doll in new[] { "MaleCostume", "FemaleCostume" })
		{
			foreach (string part in new[] { "Doll/Top", "Doll/Legs", "Doll/Head/Face" })
				Make(root + "/Pool/" + doll + "/" + part, typeof(MeshFilter), typeof(MeshRenderer));
			// PlayerCostume is added after Top, Legs and Head/Face exist under Doll.
			Make(root + "/Pool/" + doll + "/Doll", typeof(PlayerCostume));
			Make(root + "/Pool/" + doll, typeof(Pivot), typeof(CostumePreviewObject));
		}
		Make(root + "/Pool/Vehicle", typeof(Pivot), typeof(VehiclePreviewObject));
		foreach (string light in new[] { "Back", "Fill", "Key" })
			Make(root + "/LightingRig/" + light, typeof(Light));
		Make(root, typeof(ItemPreviewSystem));
	}

	static void BuildWorldMap()
	{
		const string root = "Canvas/WorldMap";
		const string content = root + "/Area/Viewport/Content";
		var area = Make(root + "/Area", typeof(ScrollRect)).GetComponent<ScrollRect>();
		area.viewport = (RectTransform)Make(root + "/Area/Viewport").transform;
		// The viewport and content are made here and given to the ScrollRect. Content gets a fixed
		// size of 1920 by 1080.
		area.content = (RectTransform)Make(content).transform;
		area.content.sizeDelta = new Vector2(1920, 1080);
		Make(content + "/GuidePlate", typeof(RawImage));
		Make(content + "/LocationPins");
		var road = ThemeMapDatabase.instance.GetAllValidLocations();
		for (int i = 0; i < road.Length; i++)
		{
			// Pins are named by location id. Make reuses a child of that name, so two locations
			// with one id would share and reposition a single pin.
			string pin = content + "/" + road[i].id;
			Make(pin + "/Icon/Completion", typeof(Text));
			Make(pin + "/Icon", typeof(Image), typeof(Button), typeof(TweenScale));
			// Even pins sit at x -100 and odd pins at x 100, and y rises by 150 per pin. Pin 0 is
			// at (-100, -300), pin 1 at (100, -150) and pin 2 at (-100, 0).
			Make(pin).transform.localPosition = new Vector3(i % 2 == 0 ? -100 : 100, -300 + i * 150, 0);
			if (i == 0)
				Make(pin + "/TapHint");
			// Only pins with a successor get a Progression path, so the last pin has none.
			if (i < road.Length - 1)
			{
				Make(pin + "/Progression/Start");
				// End is offset from its pin to the next pin's spot, since Progression sits at the
				// pin's origin. From pin 0, (-100, -300) + (200, 150) gives (100, -150), which is
				// pin 1.
				Make(pin + "/Progression/End").transform.localPosition = new Vector3(i % 2 == 0 ? 200 : -200, 150, 0);
				Make(pin + "/Progression", typeof(FilledPath2D));
			}
			Make(pin, typeof(UIMapLocation)).GetComponent<UIMapLocation>().themeMapLocation = road[i].id;
		}
		// One Milestones child per MapMilestone.Type name, each holding a Locked marker.
		foreach (string type in Enum.GetNames(typeof(MapMilestone.Type)))
			Make(content + "/Milestones/" + type + "/Locked");
		Make(content + "/LineEndCap");
		Make(content + "/LineRenderer", typeof(CanvasLineRenderer));
		Make(content + "/Extras", typeof(Button));
		Make(content + "/TickerContainer", typeof(Mask));
		Make(root + "/Scrollbar");
		BuildLocationMenu(root + "/LocationMenu");

		foreach (string part in new[] { "Panel/Photo/Icon", "Panel/Photo/Frame/Image" })
			Make(root + "/UnlockPopup/" + part, typeof(Image));
		foreach (string part in new[] { "Panel/Name/Value", "Panel/Name/Note" })
			Make(root + "/UnlockPopup/" + part, typeof(Text));
		Make(root + "/UnlockPopup/Panel/Close", typeof(Button));
		Make(root + "/UnlockPopup").SetActive(false);

		Make(root + "/ItemPopup/Dialog/ImageField/Image", typeof(RawImage), typeof(EventTrigger));
		Make(root + "/ItemPopup/Dialog/Options/Buy/Text", typeof(Text));
		Make(root + "/ItemPopup/Dialog/Options/Buy", typeof(Button));
		Make(root + "/ItemPopup/Dialog/Options/Equip", typeof(Button));
		Make(root + "/ItemPopup/Dialog/Close", typeof(Button));
		Make(root + "/ItemPopup/ScreenDimmer", typeof(Button));
		Make(root + "/ItemPopup/Dialog/Panel/Text", typeof(Text));
		// The SpecialAbility markers are bare objects named after abilityIcons, with "None" first.
		foreach (string ability in abilityIcons)
			Make(root + "/ItemPopup/Dialog/SpecialAbility/" + ability);
		Make(root + "/ItemPopup", typeof(PopupDialog)).SetActive(false);

		BuildRewardPopup(root + "/MilestonePopup", "Image");
		BuildRewardPopup(root + "/GiftPopup", "Coins", "Miles");
		// Make also finds inactive objects, because it searches with GetRootGameObjects and
		// Transform.Find, not Play.Find. So this Header lands inside the GiftPopup that
		// BuildRewardPopup has already deactivated.
		Make(root + "/GiftPopup/Panel/Header", typeof(Text));

		Make(root + "/BG", typeof(Image));
		Make(root + "/Progress/Fill", typeof(Image));
		Make(root + "/Progress/Text", typeof(Text));
		Make(root + "/Progress/Skip", typeof(Button));
		Make(root + "/Progress").SetActive(false);

		var map = Make(root, typeof(WorldMap)).GetComponent<WorldMap>();
		// The chained assignment stores one AnimationCurve object in all three fields, so editing
		// one changes all three.
		map.platePopInCurve = map.focusSnapCurve = map.focusRestoreCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		map.travelledPathColor = Color.white;
		map.upcomingPathColor = Color.gray;
		map.lockedPathColor = Color.black;
	}

	/// <summary>
	/// A milestone or gift popup: its panel pops in with a scale tween.
	/// </summary>
	static void BuildRewardPopup(string root, params string[] frames)
	{
		// Each name in frames becomes an Image under Panel/Frame. MilestonePopup passes "Image",
		// and GiftPopup passes "Coins" and "Miles".
		foreach (string frame in frames)
			Make(root + "/Panel/Frame/" + frame, typeof(Image));
		foreach (string power in new[] { "Armor", "Shield", "LMG", "Missile" })
			Make(root + "/Panel/Frame/" + power, typeof(Image));
		Make(root + "/Panel/Name", typeof(Text));
		Make(root + "/Panel/Options/Equip", typeof(Button));
		Make(root + "/Panel/Options/Done", typeof(Button));
		// The panel scales in from zero; the popup's root is then left inactive.
		PopIn(root + "/Panel");
		Make(root).SetActive(false);
	}

	/// <summary>
	/// A panel that scales up from nothing each time it is shown.
	/// </summary>
	static void PopIn(string path)
	{
		var pop = Make(path, typeof(TweenScale)).GetComponent<TweenScale>();
		// Only the start value and timing are set; the scale it tweens to is left at TweenScale's
		// default.
		pop.from = Vector3.zero;
		pop.duration = 0.2f;
		pop.playOnAwake = true;
	}

	static void BuildLocationMenu(string root)
	{
		Make(root + "/Dimmer", typeof(Button));
		Make(root + "/PinArea/Name", typeof(Text));
		Make(root + "/PinArea/Target");
		Make(root + "/Postcard/Stamp/Icon", typeof(Image));
		Make(root + "/Postcard/Name/Value", typeof(Text));
		Make(root + "/Postcard/Name/Note", typeof(Text));
		Make(root + "/Postcard/PhotoLayout/Photo/Frame/Image", typeof(Image));

		string view = root + "/Items/Scrollview";
		string tile = view + "/Viewport/Content/Tile";
		Make(tile + "/Icon", typeof(Image), typeof(TweenScale));
		foreach (string mark in new[] { "Locked", "Selected", "Loading", "Free", "Special", "Secret" })
			Make(tile + "/" + mark);
		Make(tile + "/View", typeof(Button));
		foreach (string ability in abilityIcons)
			Make(tile + "/SpecialAbility/" + ability);
		Make(tile, typeof(Button));
		var scroll = Make(view, typeof(ScrollRect)).GetComponent<ScrollRect>();
		scroll.viewport = (RectTransform)EngineHost.Find(view + "/Viewport").transform;
		scroll.content = (RectTransform)Make(view + "/Viewport/Content", typeof(GridLayoutGroup), typeof(CanvasGroup)).transform;
		// Only the constraint mode is set on the grid; the column count keeps its default.
		scroll.content.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		scroll.verticalScrollbar = Make(view + "/Scrollbar", typeof(Scrollbar)).GetComponent<Scrollbar>();

		string options = root + "/Items/Options";
		foreach (string slot in new[] { "LMG", "Missiles", "Shield", "Armor", "Empty", "Add" })
			Make(options + "/PlayEquip/Powerups/" + slot);
		Make(options + "/PlayEquip/Powerups", typeof(Button));
		Make(options + "/PlayEquip/Play", typeof(Button));
		Make(options + "/Prize/Price/Text", typeof(Text));
		Make(options + "/Prize", typeof(Image), typeof(Button), typeof(TweenScale));
		Make(options + "/AdOp/Price/Text", typeof(Text));
		Make(options + "/AdOp", typeof(Button), typeof(TweenScale));
		Make(options + "/Complete");
		Make(options + "/Pack", typeof(Button));
		foreach (string tab in new[] { "Vehicles", "Costumes", "Stamps" })
		{
			Make(root + "/Items/Tabs/" + tab + "/Selected");
			Make(root + "/Items/Tabs/" + tab, typeof(Button));
		}

		string popup = root + "/PowerupSelectPopup";
		// Each item is named by the Vehicle.Ability value's name, as string concatenation gives
		// it.
		foreach (Vehicle.Ability power in PowerupSelectPopup.powerupList)
		{
			string item = popup + "/Panel/Items/" + power;
			Make(item + "/Options/Shop", typeof(Button));
			Make(item + "/Options/Use", typeof(Button));
			Make(item + "/Options/Equipped");
			Make(item + "/Icon/Count/Text", typeof(Text));
		}
		Make(popup + "/Panel/Done", typeof(Button));
		PopIn(popup + "/Panel");
		var dim = Make(popup + "/Dimmer", typeof(Image), typeof(TweenColor)).GetComponent<TweenColor>();
		dim.from = Color.clear;
		// The dimmer fades from clear to black at half alpha over 0.2 seconds.
		dim.to = new Color(0f, 0f, 0f, 0.5f);
		dim.duration = 0.2f;
		dim.playOnAwake = true;
		Make(popup, typeof(PowerupSelectPopup)).SetActive(false);

		// The results are Close 0, BuyCoins 1 and WatchAd 2.
		Popup(root + "/InsufficientCoinsDialog", "Close", "BuyCoins", "WatchAd");

		var menu = Make(root, typeof(CanvasGroup), typeof(Animator), typeof(UIMapLocationMenu));
		var animator = menu.GetComponent<Animator>();
		// Open runs for 0.3 seconds and ends with OpenAnimationFinished; Close runs for 0.3
		// seconds and ends with Hide. Both are on the menu's Animator.
		EngineHost.AddClip(animator, "Open", 0.3f, "OpenAnimationFinished");
		EngineHost.AddClip(animator, "Close", 0.3f, "Hide");
		menu.SetActive(false);
	}

	static void BuildPackScreen()
	{
		const string root = "Canvas/PackScreen";
		Make(root + "/Back", typeof(Button));
		Make(root + "/Buy/BG/Text", typeof(Text));
		Make(root + "/Buy", typeof(Button));
		Make(root + "/Savings", typeof(Text));
		Make(root + "/Header/Text", typeof(Text));
		Make(root + "/BG", typeof(Image));
		Make(root + "/TransactionStatus/Text", typeof(Text));
		string item = root + "/Items/Viewport/Content/Item";
		Make(item + "/ItemRender", typeof(Image));
		Make(item + "/Icon", typeof(Image));
		Make(item + "/Name", typeof(Text));
		foreach (string ability in abilityIcons)
			Make(item + "/SpecialAbility/Icons/" + ability);
		Make(item + "/BonusCoins/Text", typeof(Text));
		Make(item + "/Border", typeof(Image));
		Make(item + "/BG", typeof(Image));
		var tab = Make(item, typeof(Button), typeof(PackScreenItem)).GetComponent<PackScreenItem>();
		((RectTransform)tab.transform).sizeDelta = new Vector2(300, 400);
		((RectTransform)EngineHost.Find(root + "/Items/Viewport").transform).sizeDelta = new Vector2(1600, 600);
		// One sprite per PackScreen.PackItem.Type name in declaration order, loaded from
		// Icons/<name>. Index n of itemTypes matches the nth type.
		tab.itemTypes = Array.ConvertAll(Enum.GetNames(typeof(PackScreen.PackItem.Type)), n => Resources.Load<Sprite>("Icons/" + n));
		var scroll = Make(root + "/Items", typeof(ScrollRect)).GetComponent<ScrollRect>();
		scroll.viewport = (RectTransform)EngineHost.Find(root + "/Items/Viewport").transform;
		scroll.content = (RectTransform)Make(root + "/Items/Viewport/Content", typeof(GridLayoutGroup)).transform;
		// PackScreen is left inactive. AllPacksScreen reaches it with an includeInactive search
		// and calls Setup.
		Make(root, typeof(CanvasGroup), typeof(PackScreen)).SetActive(false);
	}

	static void BuildStartScreen()
	{
		const string root = "Canvas/StartScreen";
		Make(root + "/Splash/Present/Text", typeof(Text));
		Make(root + "/Landing/Play", typeof(Image), typeof(Button));
		Make(root + "/Landing/NotificationArea/List/Item/Text", typeof(Text));
		Make(root + "/Landing/NotificationArea/List/Item", typeof(Button));
		Make(root + "/Landing/NotificationArea", typeof(CanvasGroup), typeof(NotificationArea));
		Make(root + "/Landing/ButtonRow/Customization", typeof(Button));
		Make(root + "/Landing/ButtonRow/Start/Empty", typeof(Image), typeof(Button), typeof(TweenColor));
		Make(root + "/Landing/ButtonRow/Start/Empty/Icon", typeof(Image));
		Make(root + "/Landing/ButtonRow/Start/Add", typeof(Button));
		// Start/Play exists only as the parent of the inactive TutorialHand and has no Button.
		Make(root + "/Landing/ButtonRow/Start/Play/TutorialHand").SetActive(false);
		Make(root + "/Landing", typeof(LandingScreen));
		Make(root + "/Challenge/Panel/Close", typeof(Button));
		Make(root + "/Challenge/Panel").SetActive(false);
		var challenge = Make(root + "/Challenge", typeof(ChallengeScreen));
		// The challenge screen is wired by reference and its panel starts inactive.
		Make(root, typeof(StartScreen)).GetComponent<StartScreen>().challengeScreen = challenge.GetComponent<ChallengeScreen>();
	}

	static void BuildDraranorScreen()
	{
		const string root = "Canvas/DraranorScreen";
		Make(root + "/Back", typeof(Button));
		foreach (string game in new[] { "CS", "SI", "FB", "FR", "FT", "FS" })
			Make(root + "/Landscape/Scroll View/Viewport/Content/" + game, typeof(Image), typeof(Button));
		Make(root + "/Landscape/Twitter", typeof(Button));
		Make(root + "/Landscape/Facebook", typeof(Button));
		Make(root, typeof(DraranorScreen));
	}

	/// <summary>
	/// Run handles the engine-level commands and forwards every other word here. For screen and
	/// drive, Run has already echoed the argument with Peek, which throws on an empty queue.
	/// </summary>
	static partial void RunGameCommand(string command, Queue<string> queue, TextWriter output)
	{
		switch (command)
		{
			case "crash":
				Crash();
				break;
			case "drive":
				// InvariantCulture makes "12.5" parse as 12.5 whatever the machine's locale.
				Drive(float.Parse(queue.Dequeue(), System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "screen":
				// Enum.Parse is case-sensitive here, unlike Key's, so the name must match a
				// HUDManager.Screen member exactly. One frame then runs so the switch takes
				// effect.
				HUDManager.instance.GoToScreen((HUDManager.Screen)Enum.Parse(typeof(HUDManager.Screen), queue.Dequeue()));
				EngineHost.Frame();
				break;
			default:
				// An unknown word consumes no argument, so the next token is read as a command.
				output.WriteLine("unknown command: " + command);
				break;
		}
	}

	/// <summary>
	/// The physics engine drives the player's vehicle forward this far at a steady speed, a step each
	/// frame, with its rigidbody's velocity set meanwhile.
	/// </summary>
	public static void Drive(float metres)
	{
		// Each frame moves the vehicle speed * fixedDeltaTime, and the last step is cut to what is
		// left. With fixedDeltaTime 0.02, a step is 0.5 metres, and drive 1.2 moves 0.5, 0.5 and
		// 0.2 across three frames.
		const float speed = 25f;
		Vehicle vehicle = GameManager.instance.playerVehicle;
		// The position is moved directly; the velocity is set only so code reading rBody.velocity
		// sees the speed while driving.
		vehicle.rBody.velocity = vehicle.transform.forward * speed;
		// Zero or negative metres runs no frame, though the velocity is still set and then
		// cleared.
		for (float left = metres; left > 0f; left -= speed * Time.fixedDeltaTime)
		{
			vehicle.transform.position += vehicle.transform.forward * Mathf.Min(left, speed * Time.fixedDeltaTime);
			EngineHost.Frame();
		}
		// The velocity is cleared after the last step, so the vehicle is at rest when the next
		// command runs.
		vehicle.rBody.velocity = Vector3.zero;
	}

	/// <summary>
	/// The player's vehicle hits something: the physics engine's collision message.
	/// </summary>
	public static void Crash()
	{
		// Make finds the Obstacle root on a later crash and adds one more BoxCollider to it.
		// GetComponent returns the first one.
		var obstacle = Make("Obstacle", typeof(BoxCollider)).GetComponent<Collider>();
		// DontRequireReceiver lets the message go unanswered without an error when no
		// OnCollisionEnter method receives it.
		GameManager.instance.playerVehicle.SendMessage("OnCollisionEnter", new Collision { collider = obstacle }, SendMessageOptions.DontRequireReceiver);
		EngineHost.Frame();
	}
}
