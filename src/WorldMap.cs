/*
 * Drives the scrolling world map screen. On opening it lays out each location node, its road
 * progress, labels and milestone markers from the saved applied distance. It then either fades the
 * map in or animates newly travelled distance along the road, stopping for location, milestone and
 * gift popups. Taps on a node or the Extras button open the location menu through a focus
 * coroutine that pans and zooms the scroll view and later restores it. The state field, fadingIn
 * and focusingOnMap together gate input, and onLockedState reports the locked state to listeners.
 * Setup must run before any other member touches the cached scene references, and Retain, OpenMap
 * and CloseMap share a retain counter.
 */
using RALNOREN.Extensions;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This class is the object in scene that represents everything we understand about the world map.
/// </summary>
public class WorldMap : MonoBehaviour
{
	/// <summary>
	/// Cost in coins to unlock a gift.
	/// </summary>
	public const int PRIZE_COST = 200;

	/// <summary>
	/// Is the map being displayed.
	/// </summary>
	public static bool open = false;

	public static bool firstLoad = true;

	/// <summary>
	/// State object, because we'll need locking behavior.
	/// </summary>
	State state = State.Free;

	/// <summary>
	/// All the locations as data objects.
	/// </summary>
	ThemeMapDatabase.MapLocation[] locations;

	/// <summary>
	/// Onlock state delegate
	/// </summary>
	public static Action<bool> onLockedState;

	/// <summary>
	/// Have the integrated IAP vehicles and costumes been applied? (See ApplyDistanceUpdate())
	/// </summary>
	bool madeIAPProgress = false;

	/// <summary>
	/// Background scrolling texture.
	/// </summary>
	RawImage backgroundImage;

	/// <summary>
	/// All the map locations as MonoBehavior objects, in the scene.
	/// </summary>
	UIMapLocation[] mapLocations;

	/// <summary>
	/// Index of the currently selected map location.
	/// </summary>
	int currentLocationIndex = -1;

	/// <summary>
	/// Index of the farthest map location that has been unlocked.
	/// </summary>
	int farthestUnlockedLocationIndex = -1;

	/// <summary>
	/// The scroll view of the world map that we scroll by dragging.
	/// </summary>
	ScrollRect scrollview;

	/// <summary>
	/// This is the visual representation of the end of our progression road.
	/// </summary>
	Transform lineEndCap;

	/// <summary>
	/// This is the directional pin that will travel alone the road representing progress.
	/// </summary>
	GameObject statsTicker;

	/// <summary>
	/// This is a 3D object mask that we use to prevent the stats ticker from being rendered outside the bounds of the window + chrome.
	/// </summary>
	Mask statsTickerMask;

	/// <summary>
	/// Seconds one road segment takes to animate in ShowSessionProgress, whatever the segment's
	/// length. A skip multiplies speed by ten, so 0.5 seconds becomes 0.05.
	/// </summary>
	public float distanceAnimationDuration = 0.5f;
	/// <summary>
	/// Filled once by Setup with ThemeInfo.currentIndex; it stays -1 until then.
	/// </summary>
	public int themeOnOpen = -1;

	public AnimationCurve platePopInCurve;
	/// <summary>
	/// Sampled over normalised time 0 to 1 while zooming toward a node. LerpUnclamped is used with
	/// it, so curve values above 1 overshoot the target position and zoom.
	/// </summary>
	public AnimationCurve focusSnapCurve;
	/// <summary>
	/// Sampled over normalised time 0 to 1 while returning the scroll view to its position and
	/// scale from before the focus.
	/// </summary>
	public AnimationCurve focusRestoreCurve;
	public AnimationCurve slowInSlowOutCurve;

	/// <summary>
	/// Progress bar shown only while ShowSessionProgress runs. Its fill follows the current
	/// segment's animation time, not the total distance.
	/// </summary>
	GameObject progressDisplayObj;
	Image progressDisplayFill;
	Text progressDisplayText;
	Button progressSkipBtn;
	GameObject scrollBarParentObj;

	PostcardPopup unlockPostcard;
	/// <summary>
	/// Cleared before the nodes' progressions are set again, both when the map is laid out and on
	/// every frame of the progress animation.
	/// </summary>
	[NonSerialized] public CanvasLineRenderer lineRenderer;
	public Color travelledPathColor;
	public Color upcomingPathColor;
	public Color lockedPathColor;

	/// <summary>
	/// Hidden while the map fades in, then shown just before the nodes scale in.
	/// </summary>
	[NonSerialized] public Transform locationPins;
	/// <summary>
	/// Holds the BG image transform. Its position is the screen target the progress marker is
	/// focused onto when the distance animation begins.
	/// </summary>
	public Transform focusTarget;
	UIMapLocationMenu locationMenu;
	MilestonePopup milestonePopup;
	/// <summary>
	/// Row i holds the markers for milestones between location i and location i + 1. The outer
	/// length comes from GetFinalLevelIndex, so the last location has no row.
	/// </summary>
	MilestoneMarker[][] locationMilestones;
	Transform milestoneMarkerRoot = null;
	/// <summary>
	/// Children of the Milestones root, indexed by the integer value of a milestone's type when
	/// markers are instantiated.
	/// </summary>
	Transform[] milestoneMarkerTemplates = null;
	ItemPopup itemPopup;
	GiftPopup giftPopup;
	/// <summary>
	/// Static flag that swallows BACK. It is set after a BACK press is handled and while the item
	/// popup or location menu is open, and cleared only when BACK is released.
	/// </summary>
	static bool BtnHack;
	bool setup = false;
	/// <summary>
	/// Starts true so node taps are ignored until WaitToFadeLogo has finished its intro.
	/// </summary>
	bool fadingIn = true;

	/// <summary>
	/// Resolved through GameManager on each access, not cached here.
	/// </summary>
	public static WorldMap instance {
		get {
			return GameManager.instance.worldMap;
		}
	}

	/// <summary>
	/// Listeners are told true only for TransitionLocked and false for Free.
	/// </summary>
	void SetState(State state)
	{
		this.state = state;

		if(onLockedState != null) {
			onLockedState(state == State.TransitionLocked);
		}
	}
	/// <summary>
	/// Node that gets selected and scrolled to when the map fades in. OpenMap resets it to -1 or to
	/// the requested location, and CreateInitialState fills it from the current theme or falls back
	/// to 0.
	/// </summary>
	static int lastLocationIdx = -1;
	public void RefreshLocationMenu()
	{
		if(locationMenu.gameObject.activeSelf){
			locationMenu.Refresh();
		}
	}
	/// <summary>
	/// Returns -1 while the location menu is hidden.
	/// </summary>
	public int GetLocationPostcardThemeIdx()
	{
		if(locationMenu.gameObject.activeSelf)
		{
			return locationMenu.themeIdx;
		}
		return -1;
	}
	//------------------------------------------------------------------------//
	// UNITY STUFF
	//------------------------------------------------------------------------//
	void Awake()
	{
		Setup();
	}

	/// <summary>
	/// Subscribes to store updates and asks for prices again on every enable. OnDisable removes the
	/// subscription.
	/// </summary>
	void OnEnable()
	{
		open = true;
		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;

		InitializePricing();
		RefreshExtrasButton();
	}

	/// <summary>
	/// Queued preview images and background texture updates run only when no focus animation is
	/// running or pending and the location menu is not animating.
	/// </summary>
	void Update()
	{
		if(
			!transitioning &&
			newFocusTarget == Vector3.zero &&
			newFocusNode == Vector3.zero &&
			!locationMenu.IsTransitioning()
		) {
			if(imageFillRequests.Count > 0) {
				// Pop takes the most recently pushed request, so the last tiles requested fill
				// first, and only one request runs per frame.
				imageFillRequests.Pop().Invoke();
			}

			UpdateBackgroundImage();
		}

		if(itemPopup.active) {
			itemPopup.Update();
			BtnHack = true;
		}

		if(locationMenu.gameObject.activeSelf) {
			BtnHack = true;
		}
		// BACK closes the topmost popup in this order: postcard, milestone, gift. With none of
		// them open it speeds up the progress animation. Setting BtnHack afterwards means one
		// press is handled once, not on every frame the button stays down.
		if(Gamepad.GetButtonDown(Gamepad.Button.BACK) && !PopupDialog.anInstanceIsActive && !itemPopup.active && !BtnHack) {
			if(unlockPostcard.active) {
				unlockPostcard.Hide();
			} else if(milestonePopup.active) {
				milestonePopup.OnDonePressed();
			} else if(giftPopup.active){
				giftPopup.OnDonePressed();
			}else{
				SkipProgress();
			}
			BtnHack = true;

		}
		// Releasing BACK is the only place the swallow flag is cleared.
		if(Gamepad.GetButtonUp(Gamepad.Button.BACK)) {
			BtnHack=false;
		}
	}

	float lastTextureSizeChange = 0f;
	int lastWidth = -1;
	int lastHeight = -1;

	/// <summary>
	/// Recomputes the wanted texture size on first use and then at most once every 0.2 seconds. The
	/// render texture is fetched every idle frame with the cached size.
	/// </summary>
	private void UpdateBackgroundImage()
	{
		// NOTE: This is the most wasteful implementation of this.
		// I should be using a temp for the frame buffer creation and RT resizing
		// Only update the texture when needed.
		// We need to redo the texture when
		// 1. We have never created one before
		// 2. We activate the world map
		// (So these are both covered)
		// 3. We find ourselves using much more than the single background texture
		//    because of resizes.  Then we should clean up and switch to a
		//    smaller texture.

		if((lastWidth == -1 && lastHeight == -1) || (Time.time - lastTextureSizeChange) > 0.2f)
		{
			// Calculate the size of the texture we should have given the
			// scale and screensize it occupies.
			Vector2 dimensions = Vector3.zero;
			// GetWorldCorners returns bottom-left, top-left, top-right and bottom-right, so
			// corners 2 and 0 span the full width and height. The span is then multiplied by the
			// canvas scale.
			Vector3[] corners = new Vector3[4];
			backgroundImage.rectTransform.GetWorldCorners(corners);
			dimensions.x = corners[2].x - corners[0].x;
			dimensions.y = corners[2].y - corners[0].y;
			Vector2 scale = new Vector2(backgroundImage.canvas.transform.localScale.x, backgroundImage.canvas.transform.localScale.y);
			Vector2 finalSize = new Vector2(dimensions.x * scale.x, dimensions.y * scale.y);

			// systemMemorySize is in megabytes, and it picks the largest allowed texture side.
			// Example: 1536 MB gives a cap of 2048.
			int systemMemory = SystemInfo.systemMemorySize;
			int maxSize = 0;
			if(systemMemory <= 512) {
				maxSize = 512;
			} else if(systemMemory <= 1024) {
				maxSize = 1024;
			} else if(systemMemory <= 2048) {
				maxSize = 2048;
			} else {
				maxSize = 4096;
			}

			// Each axis is clamped on its own, so the aspect ratio can change. Example: a 3000 by
			// 1500 area with a 2048 cap becomes 2048 by 1500.
			int realHeight = Mathf.Min(maxSize, (int)finalSize.y);
			int realWidth = Mathf.Min(maxSize, (int)finalSize.x);
			lastWidth = realWidth;
			lastHeight = realHeight;
			lastTextureSizeChange = Time.time;
		}

		backgroundImage.texture = WorldMapRig.instance.GetRenderTexture(lastWidth, lastHeight);
	}

	/// <summary>
	/// Runs when the map object is deactivated, including from Play's fade callback and CloseMap.
	/// </summary>
	void OnDisable()
	{
		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
		open = false;

		// If the map is disabled in the middle of a focus, the scroll view is snapped back to its
		// position and scale from before the focus, so it does not reopen zoomed in.
		if(focusingOnMap) {
			ResetAfterFocus();
		}

		locationMenu.Hide();
	}

	/// <summary>
	/// Shop type 0 means a vehicle and any other value means a costume. An owned item is equipped
	/// at once and the menu refreshed; an item not yet owned opens the preview popup.
	/// </summary>
	public void OnSelectItem(int shopType, int index)
	{
		if(shopType == 0) {

			VehicleInfo vehicle = VehicleInfoSet.instance.data[index];

			if(GameData.GetVehicleAvailable(vehicle.index)) {
				GameData.SetVehicle(vehicle.index);
				locationMenu.Refresh();
				Analytics.MapOptionButton("vehicleselect-quick");
			} else {
				OnViewItem(shopType, index);
			}

		} else {

			CostumeItemInfo costume = CostumeInfoSet.instance.data[index];

			if(GameData.GetCostumeAvailable(costume.index)) {
				GameData.SetDriver(costume.driver);
				GameData.SetCostume(costume.driver, costume.index);
				locationMenu.Refresh();
				Analytics.MapOptionButton("costumeselect-quick");
			} else {
				OnViewItem(shopType, index);
			}
		}
	}

	/// <summary>
	/// Opens the rotating preview with the store price, or null when none is known, and reports the
	/// locked state. The ItemPopup close callback set in Setup reports it unlocked again.
	/// </summary>
	public void OnViewItem(int shopType, int index)
	{
		if(shopType == 0) {

			VehicleInfo vehicle = VehicleInfoSet.instance.data[index];
				
			itemPopup.Show(vehicle, GetPrice(vehicle.id));
			Analytics.MapOptionButton("vehiclepreview");

		} else {

			CostumeItemInfo costume = CostumeInfoSet.instance.data[index];
				
			itemPopup.Show(costume, GetPrice(costume.GetId()));
			Analytics.MapOptionButton("costumepreview");
		}

		if(onLockedState != null) {
			onLockedState(true);
		}
	}

	/// <summary>
	/// The theme is set before the fade starts. The fade callback then hides the menu, deactivates
	/// the map and starts the game.
	/// </summary>
	void Play(ThemeMapDatabase.MapLocation location)
	{
		SetLocation(location);
		Fader.instance.FadeOut(0.25f, true, () =>
		{
			locationMenu.Hide();
			gameObject.SetActive(false);
			GameManager.TriggerGameStart();
		});
		Analytics.MapOptionButton("play");
	}

	/// <summary>
	/// Returns without any feedback when the player holds fewer than PRIZE_COST coins.
	/// </summary>
	void Prize(ThemeMapDatabase.MapLocation location)
	{
		if(GameData.GetTotalCoinCount() < PRIZE_COST) {
			return;
		}

		SetLocation(location);
		HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		Analytics.MapOptionButton("prize");
	}

	/// <summary>
	/// Makes the location's theme current and then saves the resulting current index as the
	/// player's theme preference.
	/// </summary>
	static void SetLocation(ThemeMapDatabase.MapLocation location)
	{
		Analytics.MapOptionButton("changedlocation-" + (location == null ? "parts.unknown" : location.theme.themeUIname));

		// Analytics has already logged the null case above; from here a null location falls back
		// to the first database entry.
		if(location == null) {
			location = ThemeMapDatabase.instance.content[0];
		}

		var theme = location.theme;

		// Matches by reference against the theme list to find the index that SetTheme expects.
		int idx = Array.FindIndex(ThemeInfoSet.instance.data, (data) => data == theme);

		ThemeInfo.SetTheme(idx);
		ThemeInfo.SetThemePreference(ThemeInfo.currentIndex);
	}

	//------------------------------------------------------------------------//
	// PLAYING AREA LOGIC
	//------------------------------------------------------------------------//
	bool inputBlocked {
		// Node and Extras taps check this and are ignored while fading in, while focusing, or
		// while the state is TransitionLocked.
		get {
			return fadingIn || focusingOnMap || state == State.TransitionLocked;
		}
	}

	/// <summary>
	/// Runs once; later calls return at once. Awake calls it, and so do CreateInitialState and
	/// OpenMap, because Awake only runs once the object has been active. The children are found by
	/// fixed paths, so renaming them in the scene breaks this method.
	/// </summary>
	void Setup()
	{
		if(setup) {
			return;
		}

		themeOnOpen = ThemeInfo.currentIndex;

		locations = ThemeMapDatabase.instance.GetAllValidLocations();
		scrollview = transform.Get<ScrollRect>("Area");
		scrollBarParentObj = transform.Find("Scrollbar").gameObject;
		backgroundImage = transform.Get<RawImage>("Area/Viewport/Content/GuidePlate");
		locationPins = scrollview.content.Find("LocationPins");

		locationMenu = transform.Get<UIMapLocationMenu>("LocationMenu");
		// The location menu receives the play, prize, select, preview and image request callbacks
		// from this class.
		locationMenu.Initialize(Play, Prize, OnSelectItem, OnViewItem, CreateImageFillRequest, ClearImageFillRequests);

		unlockPostcard = new PostcardPopup(transform.Find("UnlockPopup"));
		unlockPostcard.transform.Get<Button>("Panel/Close").Set(unlockPostcard.Hide);

		// Closing the item popup reports the map unlocked again, and its buy button starts a store
		// transaction for the shown product.
		itemPopup = new ItemPopup(transform.Find("ItemPopup"), () =>
		{
			if(onLockedState != null) {
				onLockedState(false);
			}
		}, (string item) =>
		{
			StartTransaction(item);
		});

		mapLocations = scrollview.content.GetComponentsInChildren<UIMapLocation>();

		// The tap hint on the first node shows only while total travelled distance is below 1.
		mapLocations.First().transform.Find("TapHint").gameObject.SetActive(GameData.GetTravelledDistanceTotal() < 1f);

		// One row per gap between consecutive locations.
		locationMilestones = new MilestoneMarker[ThemeMapDatabase.instance.GetFinalLevelIndex()][];

		milestoneMarkerRoot = scrollview.content.Find("Milestones");
		milestoneMarkerTemplates = milestoneMarkerRoot.GetChildren();
		milestonePopup = new MilestonePopup(transform.Find("MilestonePopup"));

		// The loop counter is copied into index so each node's tap callback keeps its own value
		// and not the loop's final one.
		for(int i = 0; i < mapLocations.Length; i++) {
			int index = i;

			mapLocations[i].Initialize(() =>
			{
				if(inputBlocked) {
					return;
				}

				OpenMapLocation(index);
			});

			// Milestones are grouped by the unlock distances of this location and the next. The
			// last location has no next one, so it gets no row.
			if(i < mapLocations.Length - 1) {
				MapMilestone[] milestones = MapMilestoneInfoSet.instance.GetMilestonesInRange(locations[i].unlockDistance, locations[i + 1].unlockDistance);
				locationMilestones[i] = new MilestoneMarker[milestones.Length];

				for(int j = 0; j < milestones.Length; j++) {
					// The template is picked by the milestone type's integer value and
					// instantiated under the milestone root.
					locationMilestones[i][j] = new MilestoneMarker(Instantiate(milestoneMarkerTemplates[(int)milestones[j].type], milestoneMarkerRoot), milestones[j]);
				}
			}
		}

		giftPopup = new GiftPopup(transform.Find("GiftPopup"));

		lineEndCap = scrollview.content.Find("LineEndCap");
		lineRenderer = scrollview.content.Find("LineRenderer").GetComponent<CanvasLineRenderer>();

		extrasBtn = scrollview.content.Get<Button>("Extras");
		extrasBtn.onClick.AddListener(() =>
		{
			if(inputBlocked) {
				return;
			}

			OpenMapLocation(-1);
		});
		
		statsTicker = scrollview.content.Find("TickerContainer").gameObject;
		// A null path looks the component up on the ticker object itself.
		statsTickerMask = statsTicker.Get<Mask>(null);

		var bg = transform.Get<Image>("BG");
		focusTarget = bg.transform;

		// The 3D rig clears to the same colour as the UI background.
		WorldMapRig.instance.SetBackgroundColor(bg.color);

		progressDisplayObj = transform.Find("Progress").gameObject;
		progressDisplayFill = transform.Get<Image>("Progress/Fill");
		progressDisplayText = transform.Get<Text>("Progress/Text");
		progressSkipBtn = transform.Get<Button>("Progress/Skip");
		progressSkipBtn.onClick.AddListener(SkipProgress);

		// Starts the progress marker at its default scale of 3; the focus coroutine shrinks it
		// while zoomed in.
		SetCurrentScaleMarker(DEFAULT_MARKER_SCALE);

		setup = true;
	}

	/// <summary>
	/// Builds a sprite from image bytes stored in Resources as a TextAsset. The pivot is at the
	/// bottom-left corner.
	/// </summary>
	Sprite GetLogoSprite()
	{
		TextAsset logoFileTextAsset = Resources.Load<TextAsset>(Global.ResourceRoot + "/Map/Images/Faily_Logo_color.png");
		byte[] logoFileData = logoFileTextAsset.bytes;
		Texture2D logoTexture = new Texture2D(2, 2);
		logoTexture.LoadRawTextureData(logoFileData);
		// LoadImage decodes the bytes and resizes the texture to the image's size, replacing the 2
		// by 2 size given at creation.
		logoTexture.LoadImage(logoFileData);

		var rect = new Rect(0, 0, logoTexture.width, logoTexture.height);
		var pivot = Vector2.zero;

		return Sprite.Create(logoTexture, rect, pivot);
	}
	const float DEFAULT_MARKER_SCALE = 3f;

	/// <summary>
	/// Lays out the map from the applied distance and then starts the fade-in coroutine, which
	/// calls onComplete at its end. If the map is already active, none of this runs: onComplete is
	/// called at once and the current layout is kept.
	/// </summary>
	void CreateInitialState(Action onComplete = null)
	{
		if (gameObject.activeSelf)
		{
			if(onComplete != null)
				onComplete();
			return;
		}

		// Scrolling stays off until WaitToFadeLogo finishes.
		ToggleScrollEnable(false);

		// Make sure we're active so we can access the sprite components.
		gameObject.SetActive(true);
		Setup();

		// The applied distance is used here, so distance travelled but not yet animated is not
		// shown until ShowSessionProgress plays it.
		var totalDistance = GameData.GetAppliedDistanceTotal();

		var lastTheme = ThemeInfo.current as BrakesThemeInfo;

		farthestUnlockedLocationIndex = -1;
		lineRenderer.ClearLine();

		for(int i = 0; i < mapLocations.Length; i++) {
			var thisNode = mapLocations[i];

			int actualThemeIdx = i;
			// A seasonal theme may replace the location. In that case its vehicles and costumes
			// are looked up by the replacement's index in the full content array.
			var heavenThemeCorrectedLocation = Seasons.ApplyThemeHijack(locations[i]);
			if(heavenThemeCorrectedLocation != locations[i])
			{
				actualThemeIdx = Array.FindIndex(ThemeMapDatabase.instance.content, (ThemeMapDatabase.MapLocation data) => data == heavenThemeCorrectedLocation);
			}


			// farthestUnlockedLocationIndex is only assigned further down in the same pass, so the
			// farthest node itself stays unlocked and every node after it is locked.
			thisNode.SetLocked(farthestUnlockedLocationIndex != -1);

			if(farthestUnlockedLocationIndex == -1) 
			{
				VehicleInfo[] vehicles = VehicleInfoSet.instance.GetThemeLocationVehicles(actualThemeIdx);
				CostumeItemInfo[] costumes = CostumeInfoSet.instance.GetThemeLocationCostumes(actualThemeIdx);
				// The label counts owned vehicles plus owned costumes for the location, shown as
				// owned over total.
				int totalUnlocked = Array.FindAll(vehicles, (VehicleInfo vehicle) => GameData.GetVehicleAvailable(vehicle.index)).Length
										+ Array.FindAll(costumes, (CostumeItemInfo costume) => GameData.GetCostumeAvailable(costume.index)).Length;
				thisNode.SetLabel(totalUnlocked + "/" + (vehicles.Length + costumes.Length));

				if(i < mapLocations.Length - 1) {
					float nextLocationDistance = locations[i + 1].unlockDistance;
					if(totalDistance < nextLocationDistance) {
						thisNode.SetProgression(GetRoadProgression(i, totalDistance));

						// Example with unlock distances 0, 500 and 1200 and a total of 700: node 0
						// is full because 700 is at least 500. For node 1, 700 is less than 1200,
						// so its progression is (700 - 500) / 700, about 0.29, the marker goes
						// there, and node 2 reads 500 to go.
						SetCurrentPositionMarker(thisNode.progressionLine.endPosition, thisNode.progressionLine.endDirection);
						farthestUnlockedLocationIndex = i;

						mapLocations[i + 1].SetLabel(Translation.Format("mapscreen.mtogo", Mathf.FloorToInt(nextLocationDistance - totalDistance)));
					} else {
						thisNode.SetProgression(1f);
					}

				} else {
					// The last node is reached, so it becomes the farthest and no end cap is
					// shown.
					farthestUnlockedLocationIndex = i;
					lineEndCap.gameObject.SetActive(false);
				}

				// The first unlocked node whose theme name matches the current theme becomes the
				// node to focus, unless OpenMap already chose one.
				if(lastLocationIdx == -1 && locations[i].theme.name == lastTheme.name) {
					lastLocationIdx = i;
				}

			} else if(i < mapLocations.Length - 1) {
				thisNode.SetProgression(0f);
			}

			if(i < mapLocations.Length - 1) {
				// Only milestones still ahead of the total distance are moved onto the road.
				// Passed ones keep their old position and RefreshMilestones hides them.
				for(int j = 0; j < locationMilestones[i].Length; j++) {
					var stone = locationMilestones[i][j];
					if(totalDistance < stone.data.unlockDistance) {

						var progression = GetRoadProgression(i, stone.data.unlockDistance);
						var position = mapLocations[i].progressionLine.GetLinePositionAt(progression);
						stone.SetPosition(position);
					}
				}
			}

			// Runs for every node; RefreshMilestones itself skips the last one.
			RefreshMilestones(totalDistance, i);
		}

		if(lastLocationIdx == -1) {
			lastLocationIdx = 0;
		}

		StartCoroutine(WaitToFadeLogo(onComplete));
	}

	/// <summary>
	/// A marker is visible only while distance lies between its segment's start and its own unlock
	/// distance, both ends included. Example with a segment starting at 500 and a milestone at 800:
	/// 600 shows it, while 400 and 900 hide it.
	/// </summary>
	void RefreshMilestones(float distance, int index)
	{
		if(index < mapLocations.Length - 1) {
			for(int j = 0; j < locationMilestones[index].Length; j++) {
				var stone = locationMilestones[index][j];
				if(distance > stone.data.unlockDistance) 
				{
					stone.SetActive(false);
				}
				else if(distance < locations[index].unlockDistance)
				{
					stone.SetActive(false);
				}
				else
				{
					stone.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Plays the intro. It reports the locked state, waits out any pack screen, selects and scrolls
	/// to the chosen node, fades in, scales the nodes in, fades the road in, then shows markers and
	/// the end cap and enables scrolling. onComplete runs before fadingIn is cleared, so input is
	/// still blocked while it starts.
	/// </summary>
	IEnumerator WaitToFadeLogo(Action onComplete)
	{
		fadingIn = true;

		if(onLockedState != null) {
			onLockedState(true);
		}

		float time = Time.time;

		// One frame passes so the layout made this frame is in place before the pack screen check.
		yield return null;

		if(PackScreen.activeInstance) {
			yield return Fader.instance.FadeIn(0.25f, true);

			while(PackScreen.activeInstance) {
				yield return null;
			}

			Fader.instance.SetFadeLevel(1f);
		}

		// lastLocationIdx is at least 0 by now, because CreateInitialState falls back to 0.
		SetSelectedMapLocationIndex(lastLocationIdx);
		ScrollToMapLocation(lastLocationIdx);

		// The road, milestones, end cap and pins are hidden so they can appear in stages after the
		// fade.
		lineRenderer.gameObject.SetActive(false);
		milestoneMarkerRoot.gameObject.SetActive(false);
		lineEndCap.gameObject.SetActive(false);
		locationPins.gameObject.SetActive(false);

		scrollBarParentObj.SetActive(false);

		yield return Fader.instance.FadeIn(0.25f, true);

		locationPins.gameObject.SetActive(true);

		// Each node gets the selected index, so the chosen node can scale in differently from the
		// rest.
		for(int i = 0; i < mapLocations.Length; i++) {
			mapLocations[i].ScaleIn(currentLocationIndex);
		}

		while(true) {
			bool exit = true;

			for(int i = 0; i < mapLocations.Length; i++) {
				if(!mapLocations[i].finishedScaling) {
					exit = false;
					break;
				}
			}

			if(exit) {
				break;
			}

			// The ten-second limit counts from the start of the coroutine, so time spent waiting
			// on the pack screen uses it up.
			if(Time.time - time > 10f) {
				break;
			}

			yield return null;
		}

		// The road fades from alpha 0 to 1 at three units per second, so it takes about a third of
		// a second.
		lineRenderer.SetAlpha(0f);
		lineRenderer.gameObject.SetActive(true);

		float t = 0f;

		while(t < 1f) {
			lineRenderer.SetAlpha(t);
			t += Time.deltaTime * 3f;
			yield return null;
		}

		lineRenderer.SetAlpha(1f);

		milestoneMarkerRoot.gameObject.SetActive(true);

		// The end cap shows only when the farthest unlocked node is before the last theme.
		lineEndCap.gameObject.SetActive(farthestUnlockedLocationIndex < ThemeMapDatabase.instance.GetLastTheme());

		ToggleScrollEnable(true);
		scrollBarParentObj.SetActive(true);

		if(onLockedState != null) {
			onLockedState(false);
		}

		if(onComplete != null) {
			onComplete();
		}

		fadingIn = false;
	}

	/// <summary>
	/// Returns the fraction of the road from node nodeIndex to the next node that distance covers,
	/// clamped to 0..1. Example: 500 to 1200 with a distance of 850 gives 0.5. nodeIndex + 1 must
	/// be a valid location.
	/// </summary>
	float GetRoadProgression(int nodeIndex, float distance)
	{
		var startDistance = locations[nodeIndex].unlockDistance;
		var endDistance = locations[nodeIndex + 1].unlockDistance;
		// Two locations with equal unlock distances would make this a division by zero.
		var raw = (distance - startDistance) / (endDistance - startDistance);
		return Mathf.Clamp01(raw);
	}

	/// <summary>
	/// Locks the map, lays it out and then plays the travelled distance. Node interaction and
	/// scrolling are switched off here and switched back on at the end of ShowSessionProgress.
	/// </summary>
	public void ShowDistanceUpdate(Action onComplete)
	{
		SetState(State.TransitionLocked);

		// When the map is already active the callback runs at once, so ShowSessionProgress starts
		// before the lines below run.
		CreateInitialState(() =>
		{
			StartCoroutine(ShowSessionProgress(onComplete));
		});

		// Covers the case where the map was already active, because WaitToFadeLogo would otherwise
		// enable scrolling.
		ToggleScrollEnable(false);

		for(int i = 0; i < mapLocations.Length; i++) {
			mapLocations[i].EnableInteraction(false);
		}
	}

	/// <summary>
	/// Only speeds the animation up tenfold. Popups along the way still wait for the player.
	/// </summary>
	void SkipProgress()
	{
		bSkippedProgress = true;
	}

	bool bSkippedProgress = false;
	/// <summary>
	/// Animates from the applied distance to the travelled distance one road segment at a time. It
	/// stops for milestone popups as they are crossed and, at each newly reached location, for a
	/// postcard plus its free vehicle and costume. It then commits the distance with
	/// ApplyDistanceUpdate, restores interaction and calls onComplete.
	/// </summary>
	IEnumerator ShowSessionProgress(Action onComplete)
	{
		SetState(State.TransitionLocked);

		progressDisplayObj.SetActive(true);
		progressDisplayFill.fillAmount = 0f;
		progressDisplayText.text = string.Empty;
		bSkippedProgress = false;

		// The first animation frame zooms onto the marker instead of sliding the map.
		bool focusMe = true;

		var originalDistance = GameData.GetAppliedDistanceTotal();
		var totalDistance = GameData.GetTravelledDistanceTotal();

		var currentDistance = originalDistance;

		// FindIndex returns -1 when no location lies beyond the distance, so subtracting one gives
		// -2 once the distance is past the last location. Both indices are corrected for that case.
		int locationIndex = Array.FindIndex(locations, (data) => data.unlockDistance > currentDistance) - 1;
		if(locationIndex < 0)
			locationIndex = ThemeMapDatabase.instance.GetFinalLevelIndex();
		int finalLocationIndex = Array.FindIndex(locations, (data) => data.unlockDistance > totalDistance) - 1;
		if(finalLocationIndex < 0)
			finalLocationIndex = ThemeMapDatabase.instance.GetFinalLevelIndex();
		MapMilestone nextMilestone = MapMilestoneInfoSet.instance.GetNextMilestone(currentDistance);

		// Loops through each segment from the current location up to and including the final one.
		// The final location's own segment is animated only up to totalDistance.
		while(locationIndex <= finalLocationIndex) {
			bool hasNextNode = locationIndex + 1 < locations.Length;
			var mapNode = mapLocations[locationIndex];
			var targetNode = hasNextNode ? mapLocations[locationIndex + 1] : null;

			int targetIndex = locationIndex + 1;

			if(locationIndex + 1 < locations.Length) {
				float nextLocationDistance = locations[locationIndex + 1].unlockDistance;

				var startDistance = currentDistance;

				// A segment ends at the next location or at the travelled total, whichever comes
				// first.
				var endDistance = Mathf.Min(totalDistance, nextLocationDistance);

				float startProgression = GetRoadProgression(locationIndex, startDistance);
				float endProgression = GetRoadProgression(locationIndex, endDistance);

				float t = 0f;
				while(t < 1f) {
					float speedMod = bSkippedProgress ? 10f : 1f;

					// Example: with a duration of 0.5 and 60 frames a second, t rises by about
					// 0.033 each frame, or by 0.33 once skipped.
					t = Mathf.Clamp01(t + (Time.deltaTime * speedMod * (1f / distanceAnimationDuration)));
					float currentProgression = Mathf.Lerp(startProgression, endProgression, t);

					lineRenderer.ClearLine();
					// The line was cleared, so every segment is set again each frame: full behind,
					// animated at the current segment, empty ahead.
					for(int j = 0; j < mapLocations.Length - 1; j++) {

						var thisNode = mapLocations[j];

						if(j == locationIndex) {
							mapNode.SetProgression(currentProgression);

						} else if(j < locationIndex) {
							thisNode.SetProgression(1f);
						} else {
							thisNode.SetProgression(0f);
						}
					}

					var position = mapNode.progressionLine.endPosition;
					var direction = mapNode.progressionLine.endDirection;

					// The focus stays zoomed in after this, for the whole animation, until
					// ReleaseFocus runs after the loop.
					if(focusMe) {
						focusMe = false;
						SetCurrentPositionMarker(position, direction);
						FocusOnLocation(position, focusTarget.position, 2.5f);

						// transitioning turns false once the zoom-in completes and the coroutine
						// starts holding the focus.
						while(transitioning) {
							yield return null;
						}

					} else {
						// This is measured before the cap moves to the new point. Shifting the
						// scroll view by it keeps the marker at the same place on screen while the
						// map slides beneath it.
						var displacementDelta = lineEndCap.position - position;

						SetCurrentPositionMarker(position, direction);

						// Hack to scroll in scroll rect - move the scroll rect so the lineEndCap is always in the center
						scrollview.transform.position += displacementDelta;
					}

					currentDistance = Mathf.Lerp(startDistance, endDistance, t);

					// At most one milestone is handled per frame. The animation pauses until the
					// popup closes, and then the next milestone is looked up from the current
					// distance.
					if(nextMilestone != null && currentDistance >= nextMilestone.unlockDistance) {
						yield return StartCoroutine(ShowMilestoneUnlock(nextMilestone));
						nextMilestone = MapMilestoneInfoSet.instance.GetNextMilestone(currentDistance);
						RefreshMilestones(currentDistance, locationIndex);
					}

					// Example: the next location at 1200 with a current distance of 1150.4 shows
					// 49 to go.
					int toGo = Mathf.FloorToInt(nextLocationDistance - currentDistance);

					targetNode.SetLabel(Translation.Format("mapscreen.mtogo", toGo));

					// The bar shows progress through this segment, so it refills from zero at each
					// new location.
					progressDisplayFill.fillAmount = t;
					progressDisplayText.text = Translation.Format("mapscreen.mtogo", toGo);

					yield return null;
				}
			}

			// Only locations before the final one count as newly reached. The final location is
			// where the travelled distance ends.
			if(locationIndex < finalLocationIndex) {

				yield return StartCoroutine(ShowLocationUnlock(locations[locationIndex + 1]));

				// The free rewards are the first vehicle and the first costume listed for the
				// newly reached location. Their milestones use -1 as the unlock distance.
				string freeVehicleID = VehicleInfoSet.instance.GetThemeLocationVehicles(locationIndex + 1).First().id;
				var vehicleMilestone = new MapMilestone(freeVehicleID, MapMilestone.Type.Vehicle, -1);
				yield return StartCoroutine(ShowMilestoneUnlock(vehicleMilestone));

				string freeCostumeID = CostumeInfoSet.instance.GetThemeLocationCostumes(locationIndex + 1).First().GetId();
				var costumeMilestone = new MapMilestone(freeCostumeID, MapMilestone.Type.Costume, -1);
				yield return StartCoroutine(ShowMilestoneUnlock(costumeMilestone));

				// The markers of the newly entered segment lose their locked overlay.
				if(locationIndex + 1 < locationMilestones.Length) {
					for(int i = 0; i < locationMilestones[locationIndex + 1].Length; i++) {
						var stone = locationMilestones[locationIndex + 1][i];
						stone.SetLocked(false);
					}
				}

				if(hasNextNode) {

					if(targetNode != null) {
						// The new node is unlocked and selected, and its to-go label is cleared.
						targetNode.SetLocked(false, true);

						SetSelectedMapLocationIndex(targetIndex);
						targetNode.SetLabel(null);
					}

					// Normally this is applied on the map main screen itself
					// Since we don't end up going into the actual themes that
					// we unlock and that mthat is where normal themes unlock
					// vehicles and costumes, this here is here to compensate.
					if(!madeIAPProgress)
					{
						// Uses the final location's theme, not the one just reached.
						var theme = locations[finalLocationIndex].theme;

						int idx = Array.FindIndex(ThemeInfoSet.instance.data, (data) => data == theme);

						ThemeInfo.SetTheme(idx);
						ThemeInfo.SetThemePreference(idx);
					}
				}

			}

			// Moves to the next segment and refreshes its markers. RefreshMilestones ignores an
			// index past the last gap.
			locationIndex++;
			RefreshMilestones(currentDistance, locationIndex);
		}

		// A short pause before the focus is released and the map zooms back out.
		yield return new WaitForSeconds(0.25f);

		// This only ends the focus hold; the restore animation runs on in the focus coroutine
		// without being awaited.
		ReleaseFocus();
		yield return null;

		progressDisplayObj.SetActive(false);

		// Commits the travelled distance as applied, so the next layout starts from here.
		ThemeMapDatabase.ApplyDistanceUpdate();

		for(int i = 0; i < mapLocations.Length; i++) {
			mapLocations[i].EnableInteraction(true);
		}

		SetState(State.Free);

		ToggleScrollEnable(true);

		if(onComplete != null) {
			onComplete();
		}
	}

	/// <summary>
	/// Plays a sound, asks the postcard to show once its assets load, and yields each frame for as
	/// long as the postcard reports itself active.
	/// </summary>
	IEnumerator ShowLocationUnlock(ThemeMapDatabase.MapLocation location)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);

		unlockPostcard.Show(location);

		while(unlockPostcard.active) {
			yield return null;
		}
	}

	/// <summary>
	/// Yields each frame for as long as the milestone popup reports itself active. It closes
	/// through its Done or Equip buttons or BACK in Update.
	/// </summary>
	IEnumerator ShowMilestoneUnlock(MapMilestone data)
	{
		milestonePopup.Fill(data);

		while(milestonePopup.active) {
			yield return null;
		}
	}

	/// <summary>
	/// The gift popup calls onComplete with the chosen gift type when it is closed or when no gift
	/// is chosen.
	/// </summary>
	void ShowGiftPopup(GiftPopup.Mode mode, Action<GiftPopup.GiftType> onComplete)
	{
		giftPopup.Show(mode, onComplete);
	}

	/// <summary>
	/// openLocation is -1 for none, otherwise a node index. The callbacks are wrapped so that the
	/// gift popups run after the map is laid out and before the requested location opens.
	/// </summary>
	public void OpenMap(int openLocation = -1)
	{
		Analytics.OpenMapScreen("main");
		if(!setup)
		{
			Setup();
		}

		SetState(State.Free);

		lastLocationIdx = -1;

		// An index past the node count is read as an index into the full content array, undone
		// from any seasonal replacement and mapped back to a node index, which can be -1.
		if(openLocation != -1 && openLocation >= mapLocations.Length)
		{
			var locationToCheck = Seasons.ReverseThemeHijack(ThemeMapDatabase.instance.content[openLocation]);
			openLocation = Array.FindIndex(locations, (ThemeMapDatabase.MapLocation data) => data == locationToCheck);
		}

		Action cachedFunc = null;
		// When a location is requested it becomes the node scrolled to on fade-in, and its menu
		// opens once the layout finishes.
		if(openLocation != -1)
		{
			lastLocationIdx = openLocation;
			cachedFunc = () => { OpenMapLocation(openLocation); };
		}

		// A little hack to not show popups amount on retain (probably too late to open popups in another way)
		if (retain < 1)
		{

			// Each ChainGiftPopup wraps the action built so far, so the popup added last shows
			// first: seasonal, then secret, then daily, then the requested location. Gifts are
			// offered only after at least one run.
			if(GameManager.totalRuns > 0)
			{
				if (GameData.TimeToNextPresent() <= TimeSpan.Zero)
				{
					cachedFunc = ChainGiftPopup(GiftPopup.Mode.DAILY_GIFT, cachedFunc);
				}

				if(SpecialPrize.GetCollectedPrize())
				{
					cachedFunc = ChainGiftPopup(GiftPopup.Mode.SECRET_PRIZE, cachedFunc);
				}

				if(SeasonsBase.usingPresents)
				{
					if(GameData.EligibleForPresentForSeason()) {
						cachedFunc = ChainGiftPopup(GiftPopup.Mode.SEASONAL_GIFT, cachedFunc);
					}
				}
			}

			// There is a distance animation only when travelled distance exceeds applied distance
			// and the applied distance has not reached the furthest location.
			if(GameData.GetTravelledDistanceTotal() > GameData.GetAppliedDistanceTotal() && GameData.GetAppliedDistanceTotal() < ThemeMapDatabase.instance.GetFurthestDistance()) {
				ShowDistanceUpdate(cachedFunc);
			} else {
				CreateInitialState(cachedFunc);
			}
		}

		// Each Retain call makes one OpenMap skip the layout and popups. The counter never goes
		// below zero.
		retain--;
		if(retain < 0)
		{
			retain = 0;
		}
	}

	int retain = 0;
	/// <summary>
	/// Returns an action that shows one gift popup and then runs lastAction. A miles gift first
	/// plays ShowDistanceUpdate, which calls lastAction once the animation finishes.
	/// </summary>
	Action ChainGiftPopup(GiftPopup.Mode mode, Action lastAction)
	{
		var newFunc = new Action(() =>
		{
			ShowGiftPopup(mode, (GiftPopup.GiftType type) =>
			{
				if(type == GiftPopup.GiftType.MILES)
				{
					ShowDistanceUpdate(lastAction);
				}
				else if(lastAction != null)
				{
					lastAction();
				}
			});
		});

		return newFunc;
	}

	public bool isAtRootUI
	{
		get
		{
			// Any open menu, dialog, focus animation or locked transition, or an inactive map,
			// means the map is not at its root UI.
			var inSomeOtherUi = !active || locationMenu.gameObject.activeSelf || PopupDialog.anInstanceIsActive || transitioning || state == State.TransitionLocked;
			return !inSomeOtherUi;
		}
	}

	/// <summary>
	/// While retained, CloseMap does nothing, and the next OpenMap uses up one retain without
	/// laying the map out.
	/// </summary>
	public void Retain()
	{
		retain++;
	}

	/// <summary>
	/// Does not close the map while any retain is outstanding.
	/// </summary>
	public void CloseMap()
	{
		if(retain == 0)
		{
			gameObject.SetActive(false);
		}
	}

	public bool active { get { return gameObject.activeSelf; } }
	Button extrasBtn;

	/// <summary>
	/// Location -1 asks for the items outside every map location. The Extras button shows only when
	/// there is at least one such vehicle or costume.
	/// </summary>
	void RefreshExtrasButton()
	{
		VehicleInfo[] vehicles = VehicleInfoSet.instance.GetThemeLocationVehicles(-1);
		CostumeItemInfo[] costumes = CostumeInfoSet.instance.GetThemeLocationCostumes(-1);

		extrasBtn.gameObject.SetActive(vehicles.Length + costumes.Length > 0);
	}

	void ScrollToMapLocation(int index)
	{
		// A negative index is ignored.
		if(index >= 0) {
			ScrollToPosition(mapLocations[index].transform.position);
		}
	}

	/// <summary>
	/// Scrolls vertically only. The target and the content corners are in world space, so the
	/// result holds at the current scale.
	/// </summary>
	void ScrollToPosition(Vector3 position)
	{
		var content = scrollview.content;
		var corners = new Vector3[4];
		content.GetWorldCorners(corners);
		var corners2 = new Vector3[4];
		scrollview.viewport.GetWorldCorners(corners2);
		// Corner 1 minus corner 0 is the left edge, top minus bottom, which gives the world-space
		// height.
		var height = (corners[1] - corners[0]).y;
		var height2 = (corners2[1] - corners2[0]).y;
		var base_y = corners[0].y;
		var area_y = position.y;
		area_y -= base_y;
		// Maps the target's height on the content to the scroll value that centres it: the
		// viewport's centre travels from half its height to the content height less that. Example:
		// when the viewport is half the content height, a point at 0.75 gives (0.75 - 0.25) × 2,
		// which is 1, the top.
		var normalized = (area_y - height2 / 2f) / (height - height2);
		scrollview.verticalNormalizedPosition = Mathf.Clamp(normalized, 0f, 1f);
	}

	void ToggleScrollEnable(bool on, bool clamped = false)
	{
		// Disabling the ScrollRect component stops dragging.
		scrollview.enabled = on;
	}

	/// <summary>
	/// The mask is enabled only while the ticker is shown: it is turned off before the ticker hides
	/// and on after the ticker shows.
	/// </summary>
	void ToggleStatsTicker(bool on)
	{
		if(!on) {
			statsTickerMask.enabled = on;
		}

		statsTicker.SetActive(on);

		if(on) {
			statsTickerMask.enabled = on;
		}
	}
	/// <summary>
	/// Deselects the previous node, if any, before selecting the new one. index must be a valid
	/// node index.
	/// </summary>
	void SetSelectedMapLocationIndex(int index)
	{
		if(currentLocationIndex != -1) {
			mapLocations[currentLocationIndex].SetSelected(false);
		}

		currentLocationIndex = index;
		mapLocations[currentLocationIndex].SetSelected(true);
	}

	/// <summary>
	/// index -1 opens the Extras items, and any other value opens that node's location. The method
	/// focuses on the pin and opens the location menu with the matching vehicles and costumes.
	/// </summary>
	void OpenMapLocation(int index)
	{
		// While the map is locked, only the node just past the farthest unlocked one can be
		// opened.
		if(state == State.TransitionLocked && index != farthestUnlockedLocationIndex + 1) {
			return;
		}

		// Only unlocked nodes become selected; locked ones still open their menu.
		if(index != -1 && index <= farthestUnlockedLocationIndex) {
			SetSelectedMapLocationIndex(index);
		}

		// Image requests left from the previous menu are dropped before the new menu queues its
		// own.
		imageFillRequests.Clear();

		int location = -1;
		bool locked = false;

		ThemeMapDatabase.MapLocation theLocation = null;
		if(index >= 0)
		{
            theLocation = Seasons.ApplyThemeHijack(locations[index]);
			location = (theLocation != locations[index]) ? Array.FindIndex(ThemeMapDatabase.instance.content, (ThemeMapDatabase.MapLocation data) => data == theLocation) : index;
			// Locked status uses the travelled distance, so a location reached but not yet
			// animated counts as unlocked.
			locked = GameData.GetTravelledDistanceTotal() < locations[index].unlockDistance;
		}
			

		var vehicles = VehicleInfoSet.instance.GetThemeLocationVehicles(location);
		var costumes = CostumeInfoSet.instance.GetThemeLocationCostumes(location);

		// A locked node's menu still shows its items, with the locked flag and the play allowance
		// passed separately.
		Vector3 pinPos = index == -1 ? extrasBtn.transform.position : mapLocations[index].pinPosition;

		// Example: a pin at (300, 900) and a window point at (300, 500) pan the map down by 400
		// world units while zooming in.
		FocusOnLocation(pinPos, locationMenu.pinCenterWindowPosition, 2f);
		locationMenu.Show(theLocation, vehicles, costumes, locked, state == State.Free, location);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
	}

	bool focusingOnMap;
	bool lockForFocus;
	bool transitioning;
	float newFocusZoom;
	Vector3 originalScrollViewPosition = Vector3.zero;
	/// <summary>
	/// Vector3.zero in both target fields means there is no pending focus request.
	/// </summary>
	Vector3 newFocusTarget = Vector3.zero;
	Vector3 newFocusNode = Vector3.zero;

	/// <summary>
	/// Lets a held focus move on, either to a queued target or to the restore animation.
	/// </summary>
	public void ReleaseFocus()
	{
		lockForFocus = false;
	}

	/// <summary>
	/// A focus that is already running gets the new target queued and its hold released, so it
	/// moves on to the new target without a second coroutine starting.
	/// </summary>
	void FocusOnLocation(Vector3 nodePos, Vector3 pinTarget, float zoom)
	{
		if(focusingOnMap)
		{
			newFocusNode = nodePos;
			newFocusTarget = pinTarget;
			newFocusZoom = zoom;
			ReleaseFocus();
        }
		else
		{
			StartCoroutine(_FocusOnLocation(nodePos, pinTarget, zoom));
		}
    }

	/// <summary>
	/// Converts a world distance into a time rate, clamped between 0.25 and 1, so one move takes 1
	/// to 4 seconds. Example: 700 units gives 0.5, or 2 seconds; 100 units gives 1 second.
	/// </summary>
	static float GetSpeed(float dist)
	{
		return Mathf.Clamp(350f / dist, 0.25f, 1f);
	}

	/// <summary>
	/// Loops through zoom-in, hold, and restore or retarget. Each pass consumes the pending target,
	/// zooms onto it, waits for ReleaseFocus, and then either starts another pass for a newly
	/// queued target or animates back to the position captured at the start.
	/// </summary>
	IEnumerator _FocusOnLocation(Vector3 nodePos, Vector3 pinTarget, float zoom)
	{
		scrollBarParentObj.SetActive(false);
		ToggleStatsTicker(false);
		ToggleScrollEnable(false);
		focusingOnMap = true;

		// One frame passes before the original position is captured.
		yield return null;
		originalScrollViewPosition = scrollview.transform.position;

		newFocusNode = nodePos;
		newFocusTarget = pinTarget;
		newFocusZoom = zoom;

		float currentZoom = 1f;

		do
		{
			transitioning = true;

			lockForFocus = true;

			newFocusZoom = 2f;

			var disp = newFocusTarget - newFocusNode;
			var originalPos = scrollview.transform.position;
			// With the current zoom at 1 and a target zoom of 2, scaling the view pushes the node
			// out by its offset from the scroll view's position. This term subtracts that offset
			// so the node still lands on the target.
			var dispfudge = (originalPos - newFocusNode) * (newFocusZoom - currentZoom);
			var targetPos = originalPos + disp + dispfudge;
			var targetZoom = newFocusZoom;

			// Example: a pan of 1400 units gives a speed of 0.25, so the zoom takes 4 seconds.
			float speed = GetSpeed(disp.magnitude);

			// The pending fields are cleared so that a later request can be detected during the
			// hold or restore.
			newFocusTarget = Vector3.zero;
			newFocusNode = Vector3.zero;
			newFocusZoom = 0f;

			float t = 0f;
			var startingZoom = currentZoom;
			while(t < 1f)
			{
				float v = focusSnapCurve.Evaluate(t);
				scrollview.transform.position = Vector3.LerpUnclamped(originalPos, targetPos, v);
				currentZoom = Mathf.LerpUnclamped(startingZoom, targetZoom, v);
				scrollview.transform.localScale = new Vector3(currentZoom, currentZoom, currentZoom);

				// The marker scale goes from 3 down to 2 during the zoom-in and back to 3 during
				// the restore.
				SetCurrentScaleMarker(DEFAULT_MARKER_SCALE - Mathf.Lerp(0f, 1f, v));

				t += Time.deltaTime * speed;

				yield return null;
			}

			transitioning = false;

			// Holds the zoomed view until ReleaseFocus or a new FocusOnLocation clears
			// lockForFocus.
			while(lockForFocus)
			{
				yield return null;
			}

			transitioning = true;

			// A new target queued during the hold starts another pass from the current zoom,
			// without restoring first.
			if(newFocusTarget != Vector3.zero && newFocusNode != Vector3.zero)
			{
				continue;
			}

			var currentPos = scrollview.transform.position;
			t = 0f;
			startingZoom = currentZoom;
			// The restore speed comes from the distance back to the original position.
			speed = GetSpeed((currentPos - originalScrollViewPosition).magnitude);
			while(t < 1f)
			{
				float v = focusRestoreCurve.Evaluate(t);
				scrollview.transform.position = Vector3.LerpUnclamped(currentPos, originalScrollViewPosition, v);
				currentZoom = Mathf.Lerp(startingZoom, 1f, v);
				scrollview.transform.localScale = new Vector3(currentZoom, currentZoom, currentZoom);

				SetCurrentScaleMarker(DEFAULT_MARKER_SCALE - Mathf.Lerp(1f, 0f, v));

				// The rate is multiplied by the zoom at the start of the restore, so coming back
				// from zoom 2 runs twice as fast.
				t += Time.deltaTime * startingZoom * speed;

				// A request queued mid-restore stops the restore, and the do-while loop starts a
				// new zoom from wherever the view now is.
				if(newFocusTarget != Vector3.zero && newFocusNode != Vector3.zero)
				{
					break;
				}

				yield return null;
			}
		}
		while(newFocusTarget != Vector3.zero && newFocusNode != Vector3.zero);

		// ResetAfterFocus then snaps the exact original position and scale 1 into place.
		SetCurrentScaleMarker(DEFAULT_MARKER_SCALE);

		ResetAfterFocus();
	}

	/// <summary>
	/// Also called from OnDisable. It clears every focus flag and turns scrolling, the scroll bar
	/// and the ticker back on.
	/// </summary>
	void ResetAfterFocus()
	{
		scrollview.transform.position = originalScrollViewPosition;
		scrollview.transform.localScale = Vector3.one;
		focusingOnMap = false;
		lockForFocus = false;
		transitioning = false;

		scrollBarParentObj.SetActive(true);
		ToggleStatsTicker(true);
		ToggleScrollEnable(true);
	}

	/// <summary>
	/// Queues a preview render for Update to process. A secret item gets secretItemMaterial as its
	/// override material.
	/// </summary>
	void CreateImageFillRequest(int index, ItemPreviewSystem.ItemType type, bool secretShader, Action<Sprite> onComplete)
	{
		imageFillRequests.Push(new ImageFillRequest(onComplete, type, index, secretShader ? secretItemMaterial : null));
	}

	void ClearImageFillRequests()
	{
		imageFillRequests.Clear();
	}

	public Material secretItemMaterial;
	Stack<ImageFillRequest> imageFillRequests = new Stack<ImageFillRequest>();

	/// <summary>
	/// One queued preview render: the item type, its index, an optional override material, and the
	/// callback that receives the finished sprite.
	/// </summary>
	struct ImageFillRequest
	{
		Action<Sprite> onComplete;
		ItemPreviewSystem.ItemType type;
		int index;
		Material material;

		public ImageFillRequest(Action<Sprite> onComplete, ItemPreviewSystem.ItemType type, int index, Material overrideMaterial = null)
		{
			this.onComplete = onComplete;
			this.type = type;
			this.index = index;
			material = overrideMaterial;
		}

		public void Invoke()
		{
			// An override material renders a fresh preview in it; the sprite cache holds plain renders only.
			onComplete(material != null
				? ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.instance.GetPreviewObject(type, index, material), UIMapLocationMenu.SHOP_TILE_RENDER_SIZE)
				: ItemPreviewSystem.instance.CreateItemSprite(type, index, UIMapLocationMenu.SHOP_TILE_RENDER_SIZE));
		}
	}

	/// <summary>
	/// When we return to the map from a run that resulted in a purchase
	/// </summary>
	public void ShowDistanceFromPurchase(float purchaseDistance, GameObject sender)
	{
		// Fades out and hides the sender, then plays the purchase's distance. When that ends, it
		// fades out again, closes the map unless it is retained, shows the sender again and fades
		// back in.
		Fader.instance.FadeOut(0.25f, true, () =>
		{
			if (sender != null)
				sender.SetActive(false);

			Action action = () =>
			{
				Fader.instance.FadeOut(0.25f, true, () =>
				{
					WorldMap.instance.CloseMap();
					if (sender != null)
						sender.SetActive(true);

					Fader.instance.FadeIn(0.25f, true);
				});
			};

			// made this into a method so we could recall with a func pointer instead of a lamda
			ShowDistanceFromPurchase(purchaseDistance, action);
		});
	}

	/// <summary>
	/// Locks the map, lays it out and plays the session progress like ShowDistanceUpdate. It also
	/// sets madeIAPProgress, so ShowSessionProgress does not switch the theme to the final location
	/// reached.
	/// </summary>
	public void ShowDistanceFromPurchase(float purchaseDistance, Action onComplete = null)
	{
		SetState(State.TransitionLocked);

		float fromDistance = GameData.GetTravelledDistanceTotal() - purchaseDistance;

		CreateInitialState(() =>
		{
			StartCoroutine(ShowSessionProgress(onComplete));
		});

		ToggleScrollEnable(false);
		madeIAPProgress = true;

		for(int i = 0; i < mapLocations.Length; i++) {
			mapLocations[i].EnableInteraction(false);
		}
	}

	#region Current Progression Markers

	/// <summary>
	/// Moves the end cap to the given point and mirrors it when the road heads left. Flipping is
	/// chosen by the sign of direction.x only.
	/// </summary>
	public void SetCurrentPositionMarker(Vector3 position, Vector3 direction)
	{
		lineEndCap.position = position;
		markerFacingRight = direction.x > 0;
		SetCurrentScaleMarker(markerScale);
	}
	float markerScale = 1f;
	bool markerFacingRight = true;

	/// <summary>
	/// Example: a scale of 3 facing left gives a local scale of (-3, 3, 3).
	/// </summary>
	public void SetCurrentScaleMarker(float scale)
	{
		markerScale = scale;
		lineEndCap.localScale = new Vector3(markerScale * (markerFacingRight ? 1f : -1f), markerScale, markerScale);
	}

	#endregion

	#region IAP

	/// <summary>
	/// Clears the cached prices and requests store prices for every vehicle id followed by every
	/// costume id. The results fill the id-to-price map as they arrive.
	/// </summary>
	void InitializePricing()
	{
		if(prices == null) {
			prices = new Dictionary<string, string>();
		}

		prices.Clear();

		var vehicles = VehicleInfoSet.instance.data;
		var costumes = CostumeInfoSet.instance.data;

		string[] ids = new string[vehicles.Length + costumes.Length];

		for(int i = 0; i < vehicles.Length; i++) {
			ids[i] = vehicles[i].id;
		}

		for(int i = 0; i < costumes.Length; i++) {
			ids[vehicles.Length + i] = costumes[i].GetId();
		}

		StoreManager.GetStoreProducts(ids, (products) =>
		{
			// Unity's null check is true for a destroyed object, so a late store reply does
			// nothing after the map is gone.
			if(this == null) {
				return;
			}

			foreach(var p in products) {
				prices[p.Key] = p.Value.price;
			}

			if(onPricesUpdated != null) {
				onPricesUpdated();
			}
		});
	}

	/// <summary>
	/// Returns null for an unknown id or before any prices have arrived; ItemPopup then hides its
	/// Buy button.
	/// </summary>
	string GetPrice(string id)
	{
		string price;
		if(prices != null && prices.TryGetValue(id, out price)) {
			return price;
		}

		return null;
	}

	/// <summary>
	/// The product is remembered so that updates for other products are ignored.
	/// </summary>
	void StartTransaction(string product)
	{
		this.product = product;
		StoreManager.RequestProductPayment(product);
	}

	/// <summary>
	/// Purchasing leaves the product pending. Purchased equips the matching costume or vehicle,
	/// refreshes the menu and hides the popup a second later. Any other state clears the pending
	/// product without further action.
	/// </summary>
	void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
	{
		if(productIdentifier != this.product) {
			return;
		}

		if(state == StoreManager.SKPaymentTransactionState.Purchasing) {
			return;
		}

		// Both lookups run, so an id matching a costume and a vehicle would equip both.
		if(state == StoreManager.SKPaymentTransactionState.Purchased) {

			var costume = CostumeInfoSet.instance.GetCostume(productIdentifier);

			if(costume != null) {
				GameData.SetCostume(costume.driver, costume.index);
			}

			var vehicle = VehicleInfoSet.instance.GetData(productIdentifier);

			if(vehicle != null) {
				GameData.SetVehicle(vehicle.index);
			}

			locationMenu.Refresh(true);
			itemPopup.HideOptions();

			Global.After(new WaitForSeconds(1f), () =>
			{
				itemPopup.Hide();
			});
		}

		product = null;
	}

	string product;
	Dictionary<string, string> prices;
	Action onPricesUpdated;

	#endregion

	/// <summary>
	/// Postcard for a newly unlocked location. It becomes active only after the location's assets
	/// finish loading.
	/// </summary>
	private class PostcardPopup : FilledGraphicItem
	{
		public PostcardPopup(Transform root) : base(root)
		{
			AddGraphic(root.Get<Image>("Panel/Photo/Icon"));
			AddGraphic(root.Get<Text>("Panel/Name/Value"));
			AddGraphic(root.Get<Text>("Panel/Name/Note"));
			AddGraphic(root.Get<Image>("Panel/Photo/Frame/Image"));

			root.Get<Button>("Panel/Close").Set(Hide);
		}

		/// <summary>
		/// The theme unlock is logged to analytics before the assets load.
		/// </summary>
		public void Show(ThemeMapDatabase.MapLocation location)
		{
			Analytics.UnlockTheme(location.theme.themeUIname);

			location.LoadAssetsAsync(() =>
			{
				FillGraphics(location.iconSprite, location.name, location.tagline, location.photoSprite);
				SetActive(true);
			});
		}

		public void Hide()
		{
			SetActive(false);
		}
	}

	/// <summary>
	/// Shows one milestone reward with an optional Equip button. Closing it by Equip or Done logs
	/// completion, with a flag for whether it was equipped.
	/// </summary>
	private class MilestonePopup : FilledGraphicItem
	{
		GameObject equipBtnObj;
		Action onEquipAction;

		Image image;
		Sprite coinSprite;
		Image armorImage, shieldImage, lmgImage, missileImage;

		string analyticsTag = string.Empty;

		public MilestonePopup(Transform root) : base(root)
		{
			image = root.Get<Image>("Panel/Frame/Image");
			coinSprite = image.sprite;

			AddGraphic(image);
			AddGraphic(root.Get<Text>("Panel/Name"));

			equipBtnObj = root.Find("Panel/Options/Equip").gameObject;
			equipBtnObj.Get<Button>(null).Set(OnEquipPressed);

			root.Get<Button>("Panel/Options/Done").Set(OnDonePressed);

			armorImage = root.Get<Image>("Panel/Frame/Armor");

			shieldImage = root.Get<Image>("Panel/Frame/Shield");

			lmgImage = root.Get<Image>("Panel/Frame/LMG");

			missileImage = root.Get<Image>("Panel/Frame/Missile");
		}

		/// <summary>
		/// Fill picks the sprite, text, tint, equip action and analytics tag by type. Coin and
		/// power-up rewards log their analytics here when the popup is filled.
		/// </summary>
		public void Fill(MapMilestone data)
		{
			// NOTE: perform root transform hack in lieu of animated/animator backgrounds
			transform.Find("Panel").localScale = Vector3.zero;

			Sprite image = null;
			string text = null;
			onEquipAction = null;
			// A type with no case leaves the image and text null and hides the Equip button.
			switch(data.type)
			{
				case MapMilestone.Type.Coins:
					image = coinSprite;
					text = Translation.Format("mapscreen.milestone.coins", data.value);
					this.image.color = Color.white;
					analyticsTag = "coins." + data.value;
					Analytics.MilestoneCoins(data.value);
					break;
				case MapMilestone.Type.Costume:
					var costume = CostumeInfoSet.instance.GetData(data.value);
					var type = costume.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume;
					image = ItemPreviewSystem.instance.CreateItemSprite(type, costume.index, 512);
					text = costume.label;
					this.image.color = Color.white;
					onEquipAction = () =>
					{
						GameData.SetDriver(costume.driver);
						GameData.SetCostume(costume.driver, costume.index);
					};
					analyticsTag = "costume." + costume.GetCostumeID();
					break;
				case MapMilestone.Type.Vehicle:
					var vehicle = VehicleInfoSet.instance.GetData(data.value);
					image = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, vehicle.index, 512);
					text = vehicle.label;
					this.image.color = Color.white;
					onEquipAction = () =>
					{
						GameData.SetVehicle(vehicle.index);
					};
					analyticsTag = "vehicle." + vehicle.id;
					break;
				case MapMilestone.Type.Armor:
					image = armorImage.sprite;
					this.image.color = armorImage.color;
					text = Translation.Format("mapscreen.milestone.armor", data.value);
					onEquipAction = () =>
					{
						GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Armor);
					};
					analyticsTag = "armors." + data.value;
					Analytics.GainResource("Powerup", Convert.ToInt32(data.value), "Milestone", "MilestoneArmor");
					break;
				case MapMilestone.Type.Shields:
					image = shieldImage.sprite;
					this.image.color = shieldImage.color;
					text = Translation.Format("mapscreen.milestone.shield", data.value);
					onEquipAction = () =>
					{
						GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Shield);
					};
					analyticsTag = "shields." + data.value;
					Analytics.GainResource("Powerup", Convert.ToInt32(data.value), "Milestone", "MilestoneShield");
					break;
				case MapMilestone.Type.LMG:
					image = lmgImage.sprite;
					this.image.color = lmgImage.color;
					text = Translation.Format("mapscreen.milestone.lmg", data.value);
					onEquipAction = () =>
					{
						GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.LMG);
					};
					analyticsTag = "lmgs." + data.value;
					Analytics.GainResource("Powerup", Convert.ToInt32(data.value), "Milestone", "MilestoneLMG");
					break;
				case MapMilestone.Type.Rockets:
					image = missileImage.sprite;
					this.image.color = missileImage.color;
					text = Translation.Format("mapscreen.milestone.missiles", data.value);
					onEquipAction = () =>
					{
						GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Missiles);
					};
					analyticsTag = "rockets." + data.value;
					Analytics.GainResource("Powerup", Convert.ToInt32(data.value), "Milestone", "MilestoneRocket");
					break;
			}

			FillGraphics(image, text);

			// Equip shows only for types that set an action: costume, vehicle and the four
			// power-ups.
			equipBtnObj.SetActive(onEquipAction != null);

			SetActive(true);
		}

		/// <summary>
		/// Runs the equip action, then hides the popup and logs the milestone as equipped.
		/// </summary>
		private void OnEquipPressed()
		{
			onEquipAction();
			equipBtnObj.SetActive(false);
			Analytics.CompletedMapMilestone(analyticsTag, true);
			SetActive(false);
		}

		/// <summary>
		/// Closes without equipping and logs the milestone as not equipped. Update calls this for
		/// BACK.
		/// </summary>
		public void OnDonePressed()
		{
			SetActive(false);
			Analytics.CompletedMapMilestone(analyticsTag, false);
		}
	}

	/// <summary>
	/// Value type, but each copy refers to the same scene objects, so calls through a copy from the
	/// array still change the marker itself.
	/// </summary>
	private struct MilestoneMarker
	{
		public MapMilestone data;
		public GameObject gameObject;
		Transform root;

		GameObject lockedObj;

		/// <summary>
		/// The marker is activated on creation. Its Locked child is looked up once and cached.
		/// </summary>
		public MilestoneMarker(Transform root, MapMilestone data)
		{
			this.root = root;
			gameObject = root.gameObject;

			lockedObj = root.Find("Locked").gameObject;
			gameObject.SetActive(true);
			this.data = data;
		}

		public void SetPosition(Vector3 position)
		{
			this.root.position = position;
		}

		public void SetLocked(bool locked)
		{
			lockedObj.SetActive(locked);
		}

		public void SetActive(bool on)
		{
			gameObject.SetActive(on);
		}
	}

	/// <summary>
	/// Preview dialog that renders a slowly spinning vehicle or costume into a render texture.
	/// Dragging spins it with momentum, and Buy and Equip appear depending on ownership and price.
	/// </summary>
	private class ItemPopup
	{
		RawImage image;
		RenderTexture target;

		Func<ItemPreviewObject> GetItem;
		ItemPreviewSystem.ItemCamera cam;

		float rotation;

		PopupDialog popup;
		Button buyBtn;
		Button equipBtn;
		Button closeBtn;
		Text buyTxt;
		Text label;
		Action onClosed;
		string productid;
		Action<string> buyFunc;

		Vector2 dragBegin;
		bool dragging = false;
		float dragVel;
		float dragVelVel;
		Transform specialAbilityNoteRoot;

		VehicleInfo vehicleSelected;
		CostumeItemInfo costumeSelected;

		/// <summary>
		/// The drag callbacks are added to the EventTrigger already on the image. The render
		/// texture is sized once from the image's on-screen size.
		/// </summary>
		public ItemPopup(Transform root, Action onClosed, Action<string> buyFunc)
		{
			image = root.Get<RawImage>("Dialog/ImageField/Image");

			var evTrigger = image.GetComponent<EventTrigger>();

			var beginDragEntry = new EventTrigger.Entry();
			beginDragEntry.eventID = EventTriggerType.BeginDrag;
			beginDragEntry.callback.AddListener((data) => { OnDragBeginDelegate((PointerEventData)data); });
			evTrigger.triggers.Add(beginDragEntry);

			var dragEntry = new EventTrigger.Entry();
			dragEntry.eventID = EventTriggerType.Drag;
			dragEntry.callback.AddListener((data) => { OnDragDelegate((PointerEventData)data); });
			evTrigger.triggers.Add(dragEntry);

			var endDragEntry = new EventTrigger.Entry();
			endDragEntry.eventID = EventTriggerType.EndDrag;
			endDragEntry.callback.AddListener((data) => { OnDragEndDelegate((PointerEventData)data); });
			evTrigger.triggers.Add(endDragEntry);

			buyBtn = root.Get<Button>("Dialog/Options/Buy");
			buyBtn.onClick.AddListener(OnBuyPressed);
			buyTxt = buyBtn.Get<Text>("Text");

			equipBtn = root.Get<Button>("Dialog/Options/Equip");
			equipBtn.onClick.AddListener(OnEquipPressed);

			closeBtn = root.Get<Button>("Dialog/Close");
			closeBtn.onClick.AddListener(OnClosePressed);

			var dimmer = root.Get<Button>("ScreenDimmer");
			dimmer.onClick.AddListener(OnClosePressed);

			label = root.Get<Text>("Dialog/Panel/Text");

			popup = root.Get<PopupDialog>(null);

			this.onClosed = onClosed;
			this.buyFunc = buyFunc;

			// The preview camera uses a 35 degree frustum and three lights.
			cam = new ItemPreviewSystem.ItemCamera();
			cam.frustum = 35f;
			cam.lightsNum = 3;

			Vector2 dimensions = Vector3.zero;
			Vector3[] corners = new Vector3[4];
			image.rectTransform.GetWorldCorners(corners);
			dimensions.x = corners[2].x - corners[0].x;
			dimensions.y = corners[2].y - corners[0].y;
			Vector2 scale = new Vector2(image.canvas.transform.localScale.x, image.canvas.transform.localScale.y);
			Vector2 finalSize = new Vector2(dimensions.x * scale.x, dimensions.y * scale.y);

			int systemMemory = SystemInfo.systemMemorySize;
			int maxSize = 0;
			if(systemMemory <= 512) {
				maxSize = 512;
			} else if(systemMemory <= 1024) {
				maxSize = 1024;
			} else if(systemMemory <= 2048) {
				maxSize = 2048;
			} else {
				maxSize = 4096;
			}

			// Only width is checked against the cap, and height is scaled by the same ratio so the
			// aspect holds. Example: 3000 by 1500 with a 2048 cap becomes 2048 by 1024.
			float realWidth = finalSize.x;
			float realHeight = finalSize.y;
			if(realWidth > maxSize)
			{
				var ratio = maxSize / realWidth;
				realHeight = realHeight * ratio;
				realWidth = maxSize;
			}


			cam.heightMod = (int)realHeight;
			cam.widthMod = (int)realWidth;
			// A temporary 16-bit depth ARGB32 texture. Hide calls Release on it.
			target = RenderTexture.GetTemporary(cam.widthMod, cam.heightMod, 16, RenderTextureFormat.ARGB32);

			specialAbilityNoteRoot = root.Find("Dialog/SpecialAbility");
		}

		public void OnDragBeginDelegate(PointerEventData data)
		{
			dragBegin = data.position;
			dragging = true;
		}

		/// <summary>
		/// Each drag event adds the horizontal pixels moved since the last event to the rotation in
		/// degrees, so dragging left increases it.
		/// </summary>
		public void OnDragDelegate(PointerEventData data)
		{
			dragVel = dragBegin.x - data.position.x;
			rotation += dragVel;

			dragBegin = data.position;
			dragVelVel = 0f;
		}

		public void OnDragEndDelegate(PointerEventData data)
		{
			dragging = false;
		}

		/// <summary>
		/// Previews a vehicle with a camera closer than the costume preview and notes its special
		/// ability.
		/// </summary>
		public void Show(VehicleInfo vehicle, string price)
		{
			GetItem = () => ItemPreviewSystem.instance.GetPreviewObject(ItemPreviewSystem.ItemType.Vehicle, vehicle.index);

			// tighten up to the vehicle a bit more
			cam.offset = new Vector3(0f, 2.5f, -8f);
			// targetOffset raises the point the camera looks at by one unit above the vehicle's
			// origin.
			cam.targetOffset = new Vector3(0f, 1f, 0f);

			label.text = vehicle.label;

			bool unlocked = GameData.GetVehicleAvailable(vehicle.index);
			bool equipped = GameData.GetVehicle() == vehicle.index;

			Show(vehicle.id, price, unlocked, equipped);

			vehicleSelected = vehicle;
			costumeSelected = null;


			specialAbilityNoteRoot.EnableOnlyChild(vehicle.specialAbility.ToString());
		}

		public void Show(CostumeItemInfo costume, string price)
		{
			GetItem = () => ItemPreviewSystem.instance.GetPreviewObject(costume.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume, costume.index);

			// dynamic camera stuff to better compensate for drivers on devices that are tall and spindly

			var screenDims = new Vector2(Screen.width, Screen.height);
			// Lifts the camera target less on wider screens. Width over height is clamped to
			// 1.333..2.333, so the height goes from 1.25 down to 1.0. Example: 16:9 gives t =
			// 0.444 and a height of about 1.14.
			var ratio = screenDims.x / screenDims.y;
			var t = Mathf.Max(0f, Mathf.Min(2.333f, ratio) - 1.333f);
			var height = 1.25f + (-0.25f) * t;

			cam.offset = new Vector3(0f, 1f + height, -6f);
			cam.targetOffset = new Vector3(0f, height, 0f);

			label.text = costume.label;

			bool unlocked = GameData.GetCostumeAvailable(costume.index);
			bool equipped = GameData.GetCostume(GameData.GetDriver()) == costume.index;

			Show(costume.GetId(), price, unlocked, equipped);
			vehicleSelected = null;
			costumeSelected = costume;

			specialAbilityNoteRoot.EnableOnlyChild(costume.specialAbility.ToString());
		}

		/// <summary>
		/// Resets the spin to 180 degrees with no momentum. Buy shows only for locked items with a
		/// known price, and Equip only for owned items not already equipped.
		/// </summary>
		private void Show(string id, string price, bool unlocked, bool equipped)
		{
			dragVel = dragVelVel = 0f;
			rotation = 180f;

			productid = id;

			buyBtn.gameObject.SetActive(!unlocked && price != null);
			buyTxt.text = price != null ? price : string.Empty;
			equipBtn.gameObject.SetActive(unlocked && !equipped);

			closeBtn.gameObject.SetActive(true);

			popup.Show();
			// The close handler is added on each show and removed again in OnClose.
			popup.onClosed += OnClose;
		}

		/// <summary>
		/// Renders the current item each frame; the map's Update calls it while the popup is
		/// active. With no preview object it does nothing.
		/// </summary>
		public void Update()
		{
			ItemPreviewObject obj = GetItem();

			if(obj != null) {
				if(!dragging) {
					if(dragVel != 0f) {
						// Dividing by deltaTime and then multiplying by it cancels, so each frame
						// adds the remaining drag value. SmoothDamp shrinks that value toward zero
						// over about half a second.
						float impulseVel = dragVel / Time.deltaTime;
						rotation += impulseVel * Time.deltaTime;

						dragVel = Mathf.SmoothDamp(dragVel, 0f, ref dragVelVel, 0.5f);

						if(Mathf.Abs(dragVel) < 0.1f) {
							dragVel = 0f;
						}
					}

					// When not dragged, the item also turns at 30 degrees per second.
					rotation += Time.deltaTime * 30f;
				}

				// Wraps into 0..360 by one turn per frame, which covers the per-frame changes made
				// here.
				if(rotation > 360f) {
					rotation -= 360f;
				}

				if(rotation < 0f) {
					rotation += 360f;
				}

				// The rotation is applied only for this render and then put back, so the object's
				// own rotation is unchanged outside it.
				var rotationOld = obj.gameObject.transform.rotation;
				obj.gameObject.transform.rotation = Quaternion.AngleAxis(rotation, Vector3.up);
				ItemPreviewSystem.instance.RenderToRenderTexture(obj.gameObject, cam, target, 512, 0f);
				obj.gameObject.transform.rotation = rotationOld;
				image.texture = target;
			}
		}

		public bool active { get { return popup.isActiveAndEnabled; } }

		public void HideOptions()
		{
			buyBtn.gameObject.SetActive(false);
			equipBtn.gameObject.SetActive(false);
		}

		/// <summary>
		/// Dismisses the dialog, releases the render texture's memory and logs a return to the
		/// location menu.
		/// </summary>
		public void Hide()
		{
			popup.Dismiss();
			target.Release();
			Analytics.OpenMapScreen("locationmenu");
		}

		/// <summary>
		/// Runs the map's close callback, which reports the map unlocked, and unsubscribes itself.
		/// </summary>
		void OnClose(int idx)
		{
			if(onClosed != null) {
				onClosed();
			}

			popup.onClosed -= OnClose;
		}

		/// <summary>
		/// Show sets only one of vehicleSelected and costumeSelected, so one branch runs and the
		/// menu refreshes.
		/// </summary>
		void OnEquipPressed()
		{
			Hide();

			if(vehicleSelected)
			{
				GameData.SetVehicle(vehicleSelected.index);
				WorldMap.instance.locationMenu.Refresh(true);
				Analytics.MapOptionButton("vehicleselect");
			}

			if(costumeSelected)
			{
				GameData.SetCostume(costumeSelected.driver, costumeSelected.index);
				GameData.SetDriver(costumeSelected.driver);
				WorldMap.instance.locationMenu.Refresh(true);
				Analytics.MapOptionButton("costumeselect");
			}

			
		}

		void OnBuyPressed()
		{
			if(buyFunc != null) {
				buyFunc(productid);
			}
		}

		void OnClosePressed()
		{
			Hide();
		}
	}

	/// <summary>
	/// Gift dialog for daily, secret and seasonal rewards. Show picks one prize from a pool and
	/// displays it, and both Done and Equip grant it before reporting its type to the caller.
	/// </summary>
	private class GiftPopup : FilledGraphicItem {
		public enum GiftType
		{
			NONE,
			COINS,
			MILES,
			VEHICLE,
			COSTUME
		}

		public enum Mode
		{
			NONE,
			DAILY_GIFT,
			SECRET_PRIZE,
			SEASONAL_GIFT
		}

		GameObject equipBtnObj;
		Action onEquipAction;

		Image image;
		Sprite coinSprite, milesSprite;
		Image armorImage, shieldImage, lmgImage, missileImage;

		bool allVehiclesCollected = false;
		bool allCostumesCollected = false;

		string analyticsTag = string.Empty;

		Action<GiftType> onComplete;
		GiftType type = GiftType.NONE;
		int idx = -1;
		Action applyGift;

		static List<int> prizePool = new List<int>();

		public GiftPopup(Transform root) : base(root)
		{
			image = root.Get<Image>("Panel/Frame/Coins");
			coinSprite = image.sprite;

			milesSprite = root.Get<Image>("Panel/Frame/Miles").sprite;

			AddGraphic(image);
			AddGraphic(root.Get<Text>("Panel/Name"));
			AddGraphic(root.Get<Text>("Panel/Header"));

			equipBtnObj = root.Find("Panel/Options/Equip").gameObject;
			equipBtnObj.Get<Button>(null).Set(OnEquipPressed);

			root.Get<Button>("Panel/Options/Done").Set(OnDonePressed);

			armorImage = root.Get<Image>("Panel/Frame/Armor");

			shieldImage = root.Get<Image>("Panel/Frame/Shield");

			lmgImage = root.Get<Image>("Panel/Frame/LMG");

			missileImage = root.Get<Image>("Panel/Frame/Missile");
		}

		// NOTE: This might not do what it is supposed to and only for use on very specific circumstances
		static void _Init(ref GiftType type, ref int idx, Func<VehicleInfo, int, bool> isVehicleValid, Func<CostumeItemInfo, int, bool> isCostumeValid, int[] coinRewards = null, int[] milesRewards = null)
		{
			prizePool.Clear();

			int coinCount = 0;
			if(coinRewards != null) {
				for(int i = 0; i < coinRewards.Length; i++) {
					prizePool.Add(coinRewards[i]);
				}

				coinCount = coinRewards.Length;
			}

			int milesCount = 0;
			if(milesRewards != null) {
				for(int i = 0; i < milesRewards.Length; i++) {
					prizePool.Add(milesRewards[i]);
				}

				milesCount = milesRewards.Length;
			}

			int vehicleCount = 0;
			var vehicleData = VehicleInfoSet.instance.data;
			if(isVehicleValid != null) {
				for(int i = 0; i < vehicleData.Length; i++) {
					if(isVehicleValid(vehicleData[i], i)) {
						prizePool.Add(i);
						vehicleCount++;
					}
				}
			}

			int costumeCount = 0;
			var costumeData = CostumeInfoSet.instance.data;
			if(isCostumeValid != null) {
				for(int i = 0; i < costumeData.Length; i++) {
					if(isCostumeValid(costumeData[i], i)) {
						prizePool.Add(i);
						costumeCount++;
					}
				}
			}

			// An empty pool becomes a single PRIZE_COST coin reward, so there is always something
			// to pick.
			if(prizePool.Count == 0) {
				coinCount = 1;
				prizePool.Add(PRIZE_COST);
			}

			// The integer Range excludes its maximum, so any pool slot can be picked.
			idx = UnityEngine.Random.Range(0, prizePool.Count);
			// Coin and mile entries hold amounts, so idx becomes the amount; vehicle and costume
			// entries hold the item's index.
			if(idx < coinCount) {
				type = GiftType.COINS;
				idx = prizePool[idx];
			} else {
				idx -= coinCount;

				if(idx < milesCount) {
					type = GiftType.MILES;
					// Coin and mile entries hold amounts, so idx becomes the amount. Vehicle and
					// costume entries hold the item's index.
					idx = prizePool[idx + coinCount];
				} else {
					idx -= milesCount;

					if(idx < vehicleCount) {
						type = GiftType.VEHICLE;
						idx = prizePool[idx + coinCount + milesCount];
					} else {
						idx -= vehicleCount;

						if(idx < costumeCount) {
							type = GiftType.COSTUME;
							idx = prizePool[idx + coinCount + milesCount + vehicleCount];
						} else {
							type = GiftType.NONE;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports the map locked, chooses a prize for the mode and fills the popup. If no gift is
		/// chosen, onComplete gets NONE and nothing is shown.
		/// </summary>
		public void Show(Mode mode, Action<GiftType> onComplete)
		{
			if(WorldMap.onLockedState != null) {
				WorldMap.onLockedState(true);
			}

			this.onComplete = onComplete;

			// NOTE: perform root transform hack in lieu of animated/animator backgrounds
			transform.Find("Panel").localScale = Vector3.zero;

			Sprite image = null;
			string text = null;
			onEquipAction = null;

			// Cleared before each choice, so the secret mode with no secret IDs ends as NONE.
			type = GiftType.NONE;
			idx = -1;

			string header = string.Empty;

			switch (mode)
			{
				// The first daily present gives 200 coins. After that a roll gives 100 coins below
				// 0.6, 150 below 0.9 and 200 otherwise.
				case Mode.DAILY_GIFT:
					header = Translation.Get("mapscreen.gift.daily");
					int reward;
					if(!GameData.GetFlag(GameData.GameFlag.FirstPresent)) {
						GameData.SetFlag(GameData.GameFlag.FirstPresent);
						reward = 200;
					} else {
						float rand = UnityEngine.Random.value;
						if(rand < 0.6f) {
							reward = 100;
						} else if(rand < 0.9f) {
							reward = 150;
						} else {
							reward = 200;
						}
					}
                    var giftCoinRewards = new int[] { reward };
					var giftMilesRewards = new int[0];
					_Init(ref type, ref idx, null, null, giftCoinRewards, giftMilesRewards);
					// The present is recorded and saved when it is chosen; the coins are added
					// only when the popup is closed.
					GameData.SetPresentCollected();
					GameData.Save(false);
					break;
				// Draws from the current theme's secret vehicles and costumes that are not yet
				// available. If every one is owned, the empty pool falls back to 200 coins.
				case Mode.SECRET_PRIZE:
					header = Translation.Get("mapscreen.gift.secret");
					int thisThemeIdx = ThemeMapDatabase.instance.GetMapIndex(ThemeInfo.current);
                    int secretsCount = ThemeMapDatabase.instance.content[thisThemeIdx].secretIDs.Length;
					if(secretsCount > 0)
					{
						var secretVehicles = ThemeMapDatabase.instance.GetSecretVehiclesInTheme(thisThemeIdx);
						// Secret items are matched by index against the theme's secret lists, and
						// owned items are left out.
						Func<VehicleInfo, int, bool> SecretVehicleTest = (VehicleInfo info, int i) =>
						{
							if(GameData.GetVehicleAvailable(i))
							{
								return false;
							}

							for (int j = 0; j < secretVehicles.Length; j++)
							{
								if(secretVehicles[j].index == i)
								{
									return true;
								}
							}

							return false;
						};

						var secretCostumes = ThemeMapDatabase.instance.GetSecretCostumesInTheme(thisThemeIdx);
						Func<CostumeItemInfo, int, bool> SecretCostumeTest = (CostumeItemInfo info, int i) =>
						{
							if(GameData.GetCostumeAvailable(i))
							{
								return false;
							}

							for (int j = 0; j < secretCostumes.Length; j++)
							{
								if(secretCostumes[j].index == i)
								{
									return true;
								}
							}

							return false;
						};

						_Init(ref type, ref idx, SecretVehicleTest, SecretCostumeTest);
					}
					break;
				// With the ChristmasGifts season active, the reward follows how many seasonal
				// presents have been collected in a row. Otherwise it draws from premium items not
				// yet owned.
				case Mode.SEASONAL_GIFT:
					header = Translation.Get("mapscreen.gift.free");
					if(SeasonsBase.Get("ChristmasGifts").active)
					{
						int streakState = GameData.GetPresentsForSeasonCollectedStreak();
						// At a streak of five or more the case ends here, so nothing is recorded
						// as collected and no gift is shown.
						if(streakState >= 5)
							break;

						Func<VehicleInfo, int, bool> vehicleTest = null;
						Func<CostumeItemInfo, int, bool> costumeTest = null;
						int[] coinRewards = null;

						// Items from sets past the last unlocked theme are left out of the
						// seasonal pools.
						int maxSet = ThemeMapDatabase.instance.GetIndexOfLastUnlockedTheme();

						// Streak 0 gives 100 coins and streak 1 gives 200. Streak 2 adds eligible
						// costumes to a 200-coin entry, streak 3 offers costumes or vehicles, and
						// streak 4 offers two vehicles matched by id.
						switch(streakState)
						{
							case 0:
								// 100 coins
								coinRewards = new int[] { 100 };
								break;
							case 1:
								coinRewards = new int[] { 200 };
								break;
							case 2:

								coinRewards = new int[] { 200 };

								// Costume if they don't have one
								costumeTest = (CostumeItemInfo info, int i) =>
								{
									// A costume qualifies only if it is within the unlocked sets,
									// is not index 0 or 1, is not purchased, is not the current
									// driver's costume and has no special ability.
									if(info.set > maxSet || i == 0 || i == 1 || GameData.GetCostumePurchased(i) || GameData.GetCostume(GameData.GetDriver()) == i || CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None)
									{
										return false;
									}

									return true;
								};
								break;
							case 3:

								// Costume if they don't have one
								costumeTest = (CostumeItemInfo info, int i) =>
								{
									if(info.set > maxSet || i == 0 || i == 1 || GameData.GetCostumePurchased(i) || GameData.GetCostume(GameData.GetDriver()) == i || CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None)
									{
										return false;
									}

									return true;
								};

								// Vehicle if they don't have one
								vehicleTest = (VehicleInfo info, int i) =>
								{
									// A vehicle qualifies only if it is within the unlocked sets,
									// is not available, is not equipped, is not index 0 and is not
									// special.
									if(info.set > maxSet || (GameData.GetVehicleAvailable(i) || i == GameData.GetVehicle() || i == 0))
									{
										return false;
									}

									return !(info.special);
								};
								break;
							case 4:
								vehicleTest = (VehicleInfo info, int i) =>
								{
									if(info.set > maxSet || (GameData.GetVehicleAvailable(i) || i == GameData.GetVehicle() || i == 0))
									{
										return false;
									}

									// Only the two vehicles with these ids can be drawn, and only
									// if they pass the checks above.
									return DraranorString.Compare(info.id, "car.hornet3")
												   || DraranorString.Compare(info.id, "bike.apeh6");
								};
								break;
						}

						_Init(ref type, ref idx, vehicleTest, costumeTest, coinRewards, null);
					}
					else
					{
						// Outside the season, any premium vehicle not owned or equipped, or any
						// costume passing the same costume checks with no set limit, can be drawn.
						Func<VehicleInfo, int, bool> premiumVehicleTest = (VehicleInfo info, int i) =>
						{
							if(GameData.GetVehicleAvailable(i) || i == GameData.GetVehicle() || !info.premium || i == 0)
							{
								return false;
							}
							return true;
						};

						Func<CostumeItemInfo, int, bool> premiumCostumeTest = (CostumeItemInfo info, int i) =>
						{
							if(i == 0 || i == 1 || GameData.GetCostumePurchased(i) || GameData.GetCostume(GameData.GetDriver()) == i || CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None)
							{
								return false;
							}

							return true;
						};

						_Init(ref type, ref idx, premiumVehicleTest, premiumCostumeTest);
					}

					// Recorded and saved even when the seasonal pool fell back to coins.
					GameData.SetPresentForSeasonCollected();
					GameData.Save(false);
					break;
			}

			// A NONE result calls onComplete straight away and shows no popup.
			if(type == GiftType.NONE) {
				if(onComplete != null) {
					onComplete(type);
				}
				return;
			}

			// For vehicles and costumes idx is an index into the item data; for coins and miles it
			// is the amount shown and granted.
			switch(type)
			{
				case GiftType.COINS:
					image = coinSprite;
					text = Translation.Format("mapscreen.gift.coins", idx);
					this.image.color = Color.white;
					analyticsTag = "coins." + idx;

					// Coins are granted only when the popup closes, through OnDonePressed or
					// OnEquipPressed.
					applyGift = () => {

						GameData.AddPresentCoins(idx);

						CoinBlinger.instance.SpawnBling(Vector3.zero, idx);
						GameData.Save(false);
						Analytics.GainResource("Coins", idx, "DailyReward", "OtherCoin");
					};

					break;
				case GiftType.MILES:
					image = milesSprite;
					text = Translation.Format("mapscreen.gift.miles", idx);
					this.image.color = Color.white;
					analyticsTag = "miles." + idx;

					// Adds reward distance. ChainGiftPopup then plays ShowDistanceUpdate to
					// animate it.
					applyGift = () => {
						GameData.AddDistanceFromReward(idx);
						GameData.Save(false);
						Analytics.GainResource("Distance", idx, "DailyReward", "OtherDistance");
					};

					break;
				case GiftType.VEHICLE:
					var vehicle = VehicleInfoSet.instance.GetData(idx);
					image = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, vehicle.index, 512);
					text = vehicle.label;
					this.image.color = Color.white;
					onEquipAction = () =>
					{
						GameData.SetVehicle(vehicle.index);
					};
					// Unlocks the item; equipping happens separately through the Equip button's
					// action.
					applyGift = () => {
						GameData.SetVehicleUnlocked(vehicle.index);
						GameData.Save(false);
					};
					analyticsTag = "vehicle." + vehicle.id;
					break;
				case GiftType.COSTUME:
					var costume = CostumeInfoSet.instance.GetData(idx);
					var cType = costume.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume;
					image = ItemPreviewSystem.instance.CreateItemSprite(cType, costume.index, 512);
					text = costume.label;
					this.image.color = Color.white;
					onEquipAction = () =>
					{
						GameData.SetDriver(costume.driver);
						GameData.SetCostume(costume.driver, costume.index);
					};
					applyGift = () => {
						GameData.SetCostumeUnlocked(costume.index);
						GameData.Save(false);
					};
					analyticsTag = "costume." + costume.GetCostumeID();
					break;
			}

			FillGraphics(image, text, header);

			equipBtnObj.SetActive(onEquipAction != null);

			SetActive(true);
		}

		/// <summary>
		/// Grants the gift before equipping it, so the item is unlocked by the time it is set, then
		/// reports the map unlocked and returns the gift type.
		/// </summary>
		private void OnEquipPressed()
		{
			equipBtnObj.SetActive(false);
			SetActive(false);
			Analytics.CompletedMapMilestone(analyticsTag, true);

			// Left over from the last gift shown if this one set none.
			if(applyGift != null) {
				applyGift();
			}

			if(onEquipAction != null) {
				onEquipAction();
			}

			if(WorldMap.onLockedState != null) {
				WorldMap.onLockedState(false);
			}

			if(onComplete != null) {
				onComplete(type);
			}
		}

		/// <summary>
		/// Done also grants the gift; it differs from Equip only in not equipping the item.
		/// </summary>
		public void OnDonePressed()
		{
			SetActive(false);
			Analytics.CompletedMapMilestone(analyticsTag, false);

			if(applyGift != null) {
				applyGift();
			}

			if(WorldMap.onLockedState != null) {
				WorldMap.onLockedState(false);
			}

			if (onComplete != null) {
				onComplete(type);
			}
		}
	}

	/// <summary>
	/// TransitionLocked is held during the distance animations and reported through onLockedState;
	/// Free is the normal browsing state.
	/// </summary>
	enum State
	{
		Free,
		TransitionLocked
	}
}
