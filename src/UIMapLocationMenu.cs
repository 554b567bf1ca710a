/*
 * Drives the world-map location popup. It shows a location's name or postcard; play, prize, pack
 * and reward-ad options; and a scrolling grid of vehicle or costume tiles. Initialize must run
 * first to look up child objects by path and store the callbacks. Show then sets up the panel for
 * a location and starts a coroutine that warms and blanks the tile pool, waits for
 * OpenAnimationFinished, and fills tiles one per frame. Tiles come from a pool that only grows,
 * cloned from a hidden template by GetItem and wrapped in StoreTile structs. Icons come from
 * ItemPreviewSystem's cache or arrive later through the icon request callback. The coin total
 * gates the prize button, and a rewarded ad can add coins and refresh that state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using static DraranorMessages;

public class UIMapLocationMenu : MonoBehaviour
{
    /// <summary>
    /// Negative means not yet computed; the getter fills it on first read and keeps the value from
    /// then on.
    /// </summary>
    private static int _SHOP_TILE_RENDER_SIZE = -1;
    /// <summary>
    /// The render size of store tiles, dependent on this device's memory.
    /// Would like to avoid a crash due to running out of memory.
    /// </summary>
    public static int SHOP_TILE_RENDER_SIZE
    {
        get
        {
            if (_SHOP_TILE_RENDER_SIZE < 0)
            {
                // systemMemorySize is in megabytes, so a 768 MB device falls in the middle band
                // and gets 128, while a 2048 MB device gets 256.
                int memSize = SystemInfo.systemMemorySize;
                if (memSize <= 512) _SHOP_TILE_RENDER_SIZE =  64; // Sorry, old phones. GL!
                else if (memSize <= 1024) _SHOP_TILE_RENDER_SIZE = 128; // This fixes the crash for 256x256x40 tiles
                else _SHOP_TILE_RENDER_SIZE = 256; // For the rest
            }
            return _SHOP_TILE_RENDER_SIZE;
        }
    }

    private Animator animator;

    // Grid
    private List<StoreTile> storeTiles;

    private Transform storeContentRoot;
    private Transform storeItemTemplate;
    private GridLayoutGroup itemsLayout;
    /// <summary>
    /// Called only when ItemPreviewSystem has no cached sprite; arguments are the catalog index,
    /// item type, secret flag and a callback that receives the sprite.
    /// </summary>
    private System.Action<int, ItemPreviewSystem.ItemType, bool, System.Action<Sprite>> onStoreIconFillRequest;
    /// <summary>
    /// Invoked before tiles are respawned and again when the menu hides.
    /// </summary>
    private System.Action onClearImageFillRequests;
    /// <summary>
    /// Both this and onViewItem receive the current shopState and the catalog index of the tapped
    /// item, not its grid slot.
    /// </summary>
    private System.Action<int, int> onSelectItem;
    private System.Action<int, int> onViewItem;

    // Tabs
    private GameObject[] shopTabsSelected;

    // Options
    private VehicleInfo[] vehicles;
    private CostumeItemInfo[] costumes;
    private Button playBtn;
    private Button prizeBtn;
    private GameObject completeObj;

    // State
    private bool locationLocked;

    private CanvasGroup cg;
    protected ScrollRect itemScrollview;

    /// <summary>
    /// May be null; Show then shows the unknown-place name and hides both the prize button and the
    /// complete marker.
    /// </summary>
    private ThemeMapDatabase.MapLocation location;
    private Text locationNameTxt;
    public Vector3 pinCenterWindowPosition;
    /// <summary>
    /// Map index of the shown location's theme, or 0 for a null location; ShowPack uses it to pick
    /// the theme pack.
    /// </summary>
    public int themeIdx { get; private set; }
    private GameObject playPanelObj;
    private ActivePowerupDisplay powerupDisplay;
    private PowerupSelectPopup powerupSelectPopup;
    private PostcardPanel postcardPanel;
    private GameObject optionsObj;
    private CanvasGroup itemsGroup;
    private GameObject pinAreaObj;

    /// <summary>
    /// Set once WarmTiles has built the pool, so later opens skip the warming frames.
    /// </summary>
    private bool tilesWarmed;

    public System.Action onHide;
    /// <summary>
    /// True from Show until OpenAnimationFinished; WaitToFadeInShop holds back the tile fill until
    /// it clears.
    /// </summary>
    private bool opening;

    // Used
    private int shopState = -1;

    // Earn Coins Button
    private GameObject earnCoinsBtnObj;
    private Text earnCoinsBtnTxt;

    // Prize
    private System.Action<ThemeMapDatabase.MapLocation> onShowPrize;
    private PopupDialog insufficientCoinsPopup;

    /// <summary>
    /// Must run once before Show. Every child is found by name or path, so renamed children break
    /// these lookups rather than later calls.
    /// </summary>
    public void Initialize(System.Action<ThemeMapDatabase.MapLocation> onPlay, System.Action<ThemeMapDatabase.MapLocation> onPrize,  // Callbacks
                           System.Action<int, int> onSelectItem, System.Action<int, int> onViewItem, // Shop callbacks
                           System.Action<int, ItemPreviewSystem.ItemType, bool, System.Action<Sprite>> onStoreIconRequest, System.Action onClearImageFillRequests) // Item icon information
    {
        animator = GetComponent<Animator>();

        cg = transform.Get<CanvasGroup>();

        // Get common
        var dimmer = transform.Get<Button>("Dimmer");
        // The dimmer closes through the animated path, the same one the back button uses in
        // Update.
        dimmer.onClick.AddListener(HideWithSfx);

        // Part Area
        var pinArea = transform.Find("PinArea");
        pinAreaObj = pinArea.gameObject;
        locationNameTxt = pinArea.Get<Text>("Name");
        pinCenterWindowPosition = pinArea.Find("Target").position;

        postcardPanel = new PostcardPanel(transform.Find("Postcard"));

        // Shop
        var itemsObj = transform.Find("Items");
        playPanelObj = itemsObj.gameObject;
        itemScrollview = playPanelObj.Get<ScrollRect>("Scrollview");
        storeContentRoot = itemScrollview.content;
        itemsLayout = storeContentRoot.Get<GridLayoutGroup>();
        itemsGroup = itemsLayout.Get<CanvasGroup>();
        // The first child of the content root is the tile template; it stays hidden and is only
        // cloned, so it never becomes a pool entry.
        storeItemTemplate = storeContentRoot.GetChild(0);
        storeItemTemplate.gameObject.SetActive(false);

        // Options
        var optionsObj = itemsObj.Find("Options");
        this.optionsObj = optionsObj.gameObject;

        powerupSelectPopup = transform.Get<PowerupSelectPopup>("PowerupSelectPopup");

        powerupDisplay = new ActivePowerupDisplay(optionsObj.Find("PlayEquip/Powerups"), powerupSelectPopup.Show);
        // Building a delegate from a struct method boxes a copy, but every field of
        // ActivePowerupDisplay is a reference, so the copy refreshes the same objects.
        powerupSelectPopup.onClose += powerupDisplay.Refresh;

        playBtn = optionsObj.Get<Button>("PlayEquip/Play");
        // The lambda reads the location field at click time, so it plays whatever location Show
        // set last.
        playBtn.onClick.Set(() => onPlay(location));

        // Prize
        onShowPrize = onPrize;

        prizeBtn = optionsObj.Get<Button>("Prize");
        prizeBtn.onClick.Set(() =>
        {
            // The onLockedState(true) here is undone by onLockedState(false) when the
            // insufficient-coins popup returns.
            if(GameData.GetTotalCoinCount() < WorldMap.PRIZE_COST)
            {
                if(WorldMap.onLockedState != null) WorldMap.onLockedState(true);
                ShowInsufficientCoinsPopup();
            }
            else
            {
                onShowPrize(location);
            }
        });
        insufficientCoinsPopup = transform.Get<PopupDialog>("InsufficientCoinsDialog");

        earnCoinsBtnObj = optionsObj.Find("AdOp").gameObject;
        earnCoinsBtnObj.Get<Button>().onClick.Set(ShowRewardAd);
        earnCoinsBtnTxt = earnCoinsBtnObj.Get<Text>("Price/Text");
        // 40 is the fallback amount passed to AdMediation; Show reads the amount again on each
        // open.
        earnCoinsBtnTxt.text = AdMediation.GetRewardAmount("DefaultRewardedVideo", 40).ToString();

        completeObj = optionsObj.Find("Complete").gameObject;
        optionsObj.Get<Button>("Pack").onClick.Set(ShowPack);

        var tabsParent = itemsObj.Find("Tabs");
        shopTabsSelected = new GameObject[tabsParent.childCount];
        for (int i = 0; i < tabsParent.childCount; i++)
        {
            // index copies i because a C# for-loop variable is shared across iterations; capturing
            // i directly would give every button the final count.
            int index = i;
            Button btn = tabsParent.GetChild(index).Get<Button>();
            btn.onClick.Set(() => ShowStore(index));
            // shopTabsSelected is indexed by tab number, and ShowStore turns on only the chosen
            // tab's marker.
            shopTabsSelected[index] = btn.transform.Find("Selected").gameObject;
        }

        // Vars
        location = null;

        storeTiles = new List<StoreTile>();

        this.onStoreIconFillRequest = onStoreIconRequest;
        this.onClearImageFillRequests = onClearImageFillRequests;
        this.onSelectItem = onSelectItem;
        this.onViewItem = onViewItem;
    }

    /// <summary>
    /// Displays the menu with a specific location.
    /// </summary>
    public void Show(ThemeMapDatabase.MapLocation location, VehicleInfo[] vehicles, CostumeItemInfo[] costumes, bool locked, bool transitionsAllowed, int idx)
    {
        // Cleared only by OpenAnimationFinished; until then WaitToFadeInShop keeps the grid blank.
        opening = true;
        this.vehicles = vehicles;
        this.costumes = costumes;

        this.location = location;
        this.locationLocked = locked;
        
        // A locked location hides the options and pin area and makes the grid non-interactive; the
        // postcard shows instead of the name text.
        optionsObj.SetActive(!locked);
        itemsGroup.interactable = !locked;
        pinAreaObj.SetActive(!locked);

        if (locked)
        {
            postcardPanel.Show(location);  // Postcard shows pin area name if not locked
        }
        else
        {
            postcardPanel.SetActive(false);
            locationNameTxt.text = location != null ? location.name : Translation.Get("map.partsunknown");
        }

        // Play needs transitions to be allowed and the location to be unlocked.
        playBtn.gameObject.SetActive(transitionsAllowed && !locationLocked);

        earnCoinsBtnTxt.text = AdMediation.GetRewardAmount("DefaultRewardedVideo", 40).ToString();

        if (location != null)
        {
            OnPrizeOptionsUpdated();

            int theme = ThemeMapDatabase.instance.GetMapIndex(location.theme);
            // Eligible while any costume or car for this theme can still be won; once none are
            // left, the complete marker shows instead of the prize button.
            bool prizeEligible = GameData.GetEligiblePrizeCostumes(theme).Length + GameData.GetEligiblePrizeCars(theme).Length > 0;

            prizeBtn.gameObject.SetActive(transitionsAllowed && !locationLocked && prizeEligible);
            completeObj.SetActive(!locationLocked && !prizeEligible);
        }
        else
        {
            prizeBtn.gameObject.SetActive(false);
            completeObj.SetActive(false);
        }

        themeIdx = location != null ? ThemeMapDatabase.instance.GetMapIndex(location.theme) : 0;
        powerupDisplay.Refresh();

        // Started on Global because this object can still be inactive here, and Unity refuses to
        // start a coroutine on an inactive object.
        Global.instance.StartCoroutine(WaitToFadeInShop());

        // Show
        gameObject.SetActive(true);

        Analytics.OpenMapScreen("locationmenu");
    }

    private void OnPrizeOptionsUpdated()
    {
        // Only one of the two buttons is animated: the prize tween plays when coins cover
        // PRIZE_COST, otherwise the earn-coins tween plays. Also runs after an ad reward so it
        // follows the new total.
        bool priceMet = GameData.GetTotalCoinCount() >= WorldMap.PRIZE_COST;
        if (priceMet) // Satisfied, get the prize!
        {
            prizeBtn.Get<BaseTween>().Play();
            earnCoinsBtnObj.Get<BaseTween>().Stop();
        }
        else // Don't have enough, get coins instead!
        {
            prizeBtn.Get<BaseTween>().Stop();
            earnCoinsBtnObj.Get<BaseTween>().Play();
        }

        var prizeBtnPriceTxt = prizeBtn.Get<Text>("Price/Text");
        prizeBtnPriceTxt.text = WorldMap.PRIZE_COST.ToString();
        var prizeBtnImg = prizeBtn.GetComponent<Image>();
        // The button colour switches between two fixed hex colours depending on whether the price
        // is met.
        prizeBtnImg.color = priceMet ? GetColorFromHex("FF7900") : GetColorFromHex("805E40");
    }

    /// <summary>
    /// Continually updates the slots of a data source with a set of data.
    /// </summary>
    void OnFillGraphicTiles(object[] data, System.Action<object> onIteration)
    {
        // Do data grid updates
        for (int i = 0; i < Mathf.Max(data.Length, storeTiles.Count); i++)
        {
            // GetItem runs for every index, so the pool grows to data.Length. Indexes past the
            // data only hide surplus tiles, and onIteration receives the data item but not the
            // tile.
            var tile = GetItem(i);
            if (i < data.Length)
            {
                onIteration(data[i]);
            }
            else
            {
                tile.SetActive(false);
            }
        }
    }

    /// <summary>
    /// With refresh false, only the tab and its marker change; WaitToFadeInShop uses this because
    /// it runs RefreshAsync itself. Otherwise the grid refills at once and the select sound plays.
    /// </summary>
    private void ShowStore(int itemType, bool refresh = true)
    {
        if(itemType == 2) return; // Disable for now, NO stamps ;P
        shopState = itemType;
        shopTabsSelected.EnableOnly(itemType);
        if (refresh)
        {
            Refresh();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        }
    }

    public void Update()
    {
        // parent, constraint count
        var screenRatio = Screen.width / (float)Screen.height;
        // iPhone is: 1.7791666666666666666666666666667

        int columnCount;
        // A 16:9 screen gives about 1.78 and keeps 3 columns; a 19.5:9 screen gives about 2.17 and
        // gets 4.
        if(screenRatio < 1.8f)
        {
            columnCount = 3;
        }
        else
        {
            columnCount = 4;
        }

        // The layout is rebuilt only when the column count changes; itemsLayout is still null
        // before Initialize.
        if (itemsLayout != null && columnCount != itemsLayout.constraintCount)
        {
            itemsLayout.constraintCount = columnCount;
            LayoutRebuilder.MarkLayoutForRebuild(itemsLayout.Get<RectTransform>());
        }
        
        // Back closes the powerup popup first if it is open, otherwise the whole menu, and is
        // ignored while any PopupDialog is active.
        if(Gamepad.GetButtonDown(Gamepad.Button.BACK) && !PopupDialog.anInstanceIsActive)
        {
            if (powerupSelectPopup.gameObject.activeSelf) powerupSelectPopup.Exit();
            else HideWithSfx();
        }
    }

    /// <summary>
    /// As a coroutine, each in-range tile costs one frame; Refresh drains it in a single call
    /// instead. With respawnTiles true, tiles reset to loading and icons are requested; with false,
    /// only overlays change and current icons stay.
    /// </summary>
    private IEnumerator RefreshAsync(bool respawnTiles = true)
    {
        if(respawnTiles) onClearImageFillRequests();
        // Based on state
        bool isVehicle = shopState == 0;

        // Set global layout changes
        float itemWidth = itemsLayout.cellSize.x;
        // Cell width is kept and the height follows the tab: a 200-wide cell becomes 150 tall for
        // vehicles and 250 for costumes.
        itemsLayout.cellSize = new Vector2(itemWidth, isVehicle ? itemWidth * 0.75f : (itemWidth * 1.25f));

        int setLength = isVehicle ? vehicles.Length : costumes.Length;
        // selected is a catalog index, compared with each item's own index below.
        int selected = isVehicle ? GameData.GetVehicle() : GameData.GetCostume(GameData.GetDriver());

        // Optimized tile refresh
        for (int i = 0; i < Mathf.Max(setLength, storeTiles.Count); i++)
        {
            var shopTile = GetItem(i);
            if (i < setLength)
            {
                int index = isVehicle ? vehicles[i].index : costumes[i].index;
                // For a locked location, available is false for every tile, so each tile's locked
                // overlay turns on.
                bool available = !locationLocked && (isVehicle ? GameData.GetVehicleAvailable(index) : GameData.GetCostumeAvailable(index));
                bool special = isVehicle ? vehicles[i].special : costumes[i].specialAbility != CrashEffect.Effect.None;
                string specialAbilityString = isVehicle ? vehicles[i].specialAbility.ToString() : costumes[i].specialAbility.ToString();
                bool secret = isVehicle ? vehicles[i].available_secret : false;
                // NOTE: Behaviour is somewhat special: We don't hint unavailability if this location is locked since you can't actually buy (for prize).

                bool free = i == 0;

                // The first slot is marked free whatever item it holds. Fill also hides the icon
                // and shows the loading marker, while Set keeps the current icon.
                if(respawnTiles)
                {
                    shopTile.Fill(
                        index == selected,
                        available,
                        special,
                        secret,
                        free,
                        specialAbilityString,
                        locationLocked
                        );
                }
                else
                {
                    shopTile.Set(
                        index == selected,
                        available,
                        special,
                        secret,
                        free,
                        specialAbilityString,
                        locationLocked
                        );
                }

                if(respawnTiles)
                {
                    // Try to find a pre-rendered version. Otherwise, ask for the next frame of rendering. (request)
                    ItemPreviewSystem.ItemType itemType = isVehicle ? ItemPreviewSystem.ItemType.Vehicle : (ItemPreviewSystem.ItemType)costumes[i].driver;
                    // Costume tiles use the driver value cast to an ItemType, and the render size
                    // comes from the memory-based SHOP_TILE_RENDER_SIZE.
                    var sprite = ItemPreviewSystem.instance.TryGetSprite(itemType, index, SHOP_TILE_RENDER_SIZE);
                    bool doHack = isVehicle && (index == 169);
                    if (sprite != null)
                    {
                        // Assign directly if already rendered
                        shopTile.SetIconSprite(sprite, available, locationLocked, doHack);
                    }
                    else
                    {
                        // The callback may fire after this loop has moved on; the lambda captures
                        // this iteration's tile and flags, and StoreTile copies share the same
                        // scene objects.
                        onStoreIconFillRequest(index, itemType, secret, sprite => shopTile.SetIconSprite(sprite, available, locationLocked, doHack));
                    }
                }

                // ASync
                yield return null;
            }
            else
            {
                // Tiles past the list are hidden in this pass, while in-range tiles are only
                // activated in the final pass after everything is set.
                shopTile.SetActive(false);
            }
        }

        // EVEN MORE ASync
        yield return null;

        // Show correct amount of tiles
        for (int i = 0; i < Mathf.Max(setLength, storeTiles.Count); i++)
        {
            // Activation waits for the fill pass and one extra frame; tiles past setLength were
            // already hidden above.
            var shopTile = GetItem(i);
            if (i < setLength)
            {
                shopTile.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Loops MoveNext until the enumerator ends, so every yield returns at once and the whole
    /// refresh finishes inside this call; this holds because RefreshAsync only yields null.
    /// </summary>
    public void Refresh(bool respawnTiles = true)
    {
        IEnumerator refresher = RefreshAsync(respawnTiles);
        while (refresher.MoveNext()) {}
    }

    private IEnumerator WarmTiles()
    {
        // Only on the first open, creates enough hidden tiles for the longer of the two lists, one
        // per frame; later, longer lists grow the pool through GetItem.
        if(!tilesWarmed)
        {
            int setLength = Mathf.Max(vehicles.Length, costumes.Length);
            for (int i = 0; i < (setLength); i++)
            {
                var shopTile = GetItem(i);
                shopTile.SetActive(false);

                yield return null;
            }

            tilesWarmed = true;
        }
    }

    private void BlankTiles()
    {
        // Blanking uses the vehicle cell size, matching tab 0, which WaitToFadeInShop selects
        // next.
        bool isVehicle = true; // hardcoded for that transition animation
        // Show all tiles in the display
        int setLength = isVehicle ? vehicles.Length : costumes.Length;
        int selected = isVehicle ? GameData.GetVehicle() : GameData.GetCostume(GameData.GetDriver());

        float itemWidth = itemsLayout.cellSize.x;
        itemsLayout.cellSize = new Vector2(itemWidth, isVehicle ? itemWidth * 0.75f : (itemWidth * 1.25f));

        for (int i = 0; i < Mathf.Max(setLength, storeTiles.Count); i++)
        {
            var shopTile = GetItem(i);
            if (i < setLength)
            {
                // A blank tile shows only its loading marker until RefreshAsync fills it.
                shopTile.SetBlank();
                shopTile.SetActive(true);
            }
            else
            {
                shopTile.SetActive(false);
            }
        }
    }
    
    private void ShowPack()
    {
        // Records this theme in PackScreen.lastTheme before switching to its pack, then turns off
        // the world map object.
        PackScreen.lastTheme = themeIdx;
        AllPacksScreen.instance.GoToPack(ThemeMapDatabase.instance.content[themeIdx].themePackID);
        GameManager.instance.worldMap.gameObject.SetActive(false);
        
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
    }

    #region Shop transition (bleh)
    /// <summary>
    /// After one frame and pool warming, tiles are blanked, the list scrolls to the top with
    /// scrolling disabled, and the fill waits for the open animation. Tab 0 is then filled one tile
    /// per frame.
    /// </summary>
    private IEnumerator WaitToFadeInShop()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
        yield return null;
        yield return WarmTiles();

        BlankTiles();

        // Both the scrollbar and the normalized position are set to 1, the top of the list.
        itemScrollview.verticalScrollbar.value = 1f;
        itemScrollview.verticalNormalizedPosition = 1f;
        itemScrollview.enabled = false;

        while (opening) yield return null; // Let animation end

        ShowStore(0, false);
        yield return RefreshAsync(true);
        itemScrollview.enabled = true;

        // Half a second after filling, at most one highlight is added: to the prize button if
        // coins cover it and the first prize flag is unset, otherwise to play until the second-run
        // flag is set.
        yield return new WaitForSeconds(0.5f);

        // Give highlights
        if(!GameData.GetFlag(GameData.GameFlag.FirstPrize) && GameData.GetTotalCoinCount() >= WorldMap.PRIZE_COST) // Prize highlight
        {
            HighlightElement.AddElement(prizeBtn.transform);
        }
        else if(!GameData.GetFlag(GameData.GameFlag.SecondRunComplete)) // Play highlight
        {
            HighlightElement.AddElement(playBtn.transform);
        }
    }

    /// <summary>
    /// Precondition: index is at most storeTiles.Count, because only index == Count creates a tile;
    /// each loop here walks upward from 0. The new tile's buttons capture its slot number.
    /// </summary>
    private StoreTile GetItem(int index)
    {
        // Return from pool, or instantiate
        if(index == storeTiles.Count)
        {
            Transform newItem = Instantiate(storeItemTemplate, storeContentRoot);
            newItem.Get<Button>().onClick.Set(() => SelectItem(index));
            newItem.Get<Button>("View").onClick.Set(() => ViewItem(index));
            storeTiles.Add(new StoreTile(newItem));
        }

        return storeTiles[index];
    }

    private void SelectItem(int slotIndex)
    {
        if(locationLocked) return;
        // slotIndex indexes the current tab's array, and the callback receives that item's catalog
        // index.
        int selectedIndex = shopState == 0 ? vehicles[slotIndex].index : costumes[slotIndex].index;
        onSelectItem(shopState, selectedIndex);
    }

    private void ViewItem(int slotIndex)
    {
        if(locationLocked) return;
        int selectedIndex = shopState == 0 ? vehicles[slotIndex].index : costumes[slotIndex].index;
        onViewItem(shopState, selectedIndex);
    }

    /// <summary>
    /// Must follow Show, or WaitToFadeInShop never gets past its wait on opening.
    /// </summary>
    public void OpenAnimationFinished()
    {
        opening = false;
    }

    /// <summary>
    /// Deactivates at once with no animation, clears icon requests and highlights, then notifies
    /// onHide if set.
    /// </summary>
    public void Hide()
    {
        Analytics.OpenMapScreen("main");
        
        onClearImageFillRequests();
        gameObject.SetActive(false);
        HighlightElement.ClearElements();
        if(onHide != null) onHide();
    }

    /// <summary>
    /// Only fires the Close trigger and releases map focus; unlike Hide, it does not deactivate the
    /// object.
    /// </summary>
    public void HideWithSfx()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
        animator.SetTrigger("Close");

        WorldMap.instance.ReleaseFocus();
    }

    /// <summary>
    /// Returns false while there is no animator, as before Initialize.
    /// </summary>
    public bool IsTransitioning()
    {
        // This is true while the object is active and the current layer-0 state has not yet
        // played through once.
        return animator != null ? gameObject.activeSelf && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f : false;
    }
    #endregion

    /// <summary>
    /// Interaction on the whole menu is off and game audio is muted while the ad runs; OnAdClosed
    /// restores both. 40 is the fallback amount, as in the price label.
    /// </summary>
    private void ShowRewardAd()
    {
        EnableInteraction(false);
        GameManager.MuteGame();
        AdMediation.ShowRewardedVideo(OnCoinAdResult, OnAdClosed, "DefaultRewardedVideo", "Credits", 40);
        Analytics.GameOverBanner("CoinReward", true);
    }

    void OnCoinAdResult(string rewardName, int rewardAmount)
    {
        if(rewardName == "Credits")
        {
            // Only a positive Credits reward pays out; closing the ad turns interaction back on.
            if(rewardAmount > 0)
            {
                const int MAX_COIN_REWARD = 200;
                // A 500-coin reward is capped to 200, while 150 passes unchanged.
                rewardAmount = Mathf.Min(MAX_COIN_REWARD, rewardAmount);
                GameData.AddCoinsByAd(rewardAmount);
                
                GameData.Save(false);
                GameManager.DelayInterstitialAd();

                // The bling starts at the earn-coins button, converted into the coin canvas's
                // local space.
                CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.transform.InverseTransformPoint(earnCoinsBtnObj.transform.position), rewardAmount);
                EnableInteraction(true);
                // Re-evaluates the prize and earn-coins tweens now that the total has changed.
                OnPrizeOptionsUpdated();
            }
        }
    }

    /// <summary>
    /// Pairs with ShowRewardAd, undoing its mute and interaction lock.
    /// </summary>
    void OnAdClosed()
    {
        GameManager.UnmuteGame();
        EnableInteraction(true);
    }

    void OnPrizeRequested(ThemeMapDatabase.MapLocation location)
    {
        // Left overs from an old implementation.
        if (GameData.GetTotalCoinCount() < WorldMap.PRIZE_COST)
        {
            ShowInsufficientCoinsPopup();
        }
        else
        {
            onShowPrize(location);
        }
    }

    void ShowInsufficientCoinsPopup()
    {
        // Result 1 fades to the IAP shop opened on a coin product, 2 starts the rewarded ad, and
        // any other result only closes the popup.
        insufficientCoinsPopup.Show((int result) =>
        {
            // Runs for every result, undoing the prize button's onLockedState(true).
            if(WorldMap.onLockedState != null) WorldMap.onLockedState(false);
            switch(result)
            {
                case 1:
                    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                    // The screen switch happens inside the fade-out callback, while the screen is
                    // covered, and then fades back in.
                    Fader.instance.FadeOut(0.25f, false, () =>
                    {
                        IAPShopScreen.openToProduct = "fb.coinpack.1";
                        HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop);
                        Fader.instance.FadeIn(0.25f, false, null);
                    });
                    break;
                case 2:
                    ShowRewardAd();
                    break;
                default:
                    break;
            }
        });
    }

    /// <summary>
    /// Toggles the whole menu's CanvasGroup, which also blocks the tabs and tiles beneath it.
    /// </summary>
    void EnableInteraction(bool on)
    {
        cg.interactable = on;
    }

    #region Nesting classes
    /// <summary>
    /// powerupObjs runs parallel to powerups by index, each child found by the ability's name; all
    /// fields are references, so copies drive the same objects.
    /// </summary>
    public struct ActivePowerupDisplay
    {
        Vehicle.Ability[] powerups;
        GameObject[] powerupObjs;
        GameObject emptyObj;
        GameObject addObj;
        System.Action onShopRequest;

        public ActivePowerupDisplay(Transform root, System.Action onShopRequest)
        {
            // Init lists
            powerups = PowerupSelectPopup.powerupList;
            powerupObjs = System.Array.ConvertAll(powerups, powerup => root.Find(powerup.ToString()).gameObject);
            emptyObj = root.Find("Empty").gameObject;
            addObj = root.Find("Add").gameObject;

            this.onShopRequest = onShopRequest;
            root.Get<Button>().onClick.Set(OnClick);

            Refresh();
        }

        public void Refresh()
        {
            VehicleAbilityManager manager = GameManager.instance.playerVehicle.abilityManager;
            int count = 0;
            for(int i = 0; i < powerups.Length; i++)
            {
                bool on = manager.IsIAPReady(powerups[i]);
                powerupObjs[i].SetActive(on);
                if(on)
                {
                    count++;
                }
            }
            // With 3 powerups and 1 ready, that one icon shows, Add stays on and Empty is off;
            // with all 3 ready, Add hides; with none, Empty shows.
            addObj.SetActive(count < powerups.Length);
            emptyObj.SetActive(count == 0);
        }

        void OnClick()
        {
            // A tap opens the powerup shop only while Add is visible, meaning some powerup is not
            // ready.
            if(addObj.activeSelf)
            {
                onShopRequest();
            }
        }
    }

    class PostcardPanel : FilledGraphicItem
    {
        public PostcardPanel(Transform root) : base(root)
        {
            // Graphics are added in the order Show passes its data: stamp icon, name, tagline,
            // photo. Both orders must change together or the values land on the wrong graphics.
            AddGraphic(root.Get<Image>("Stamp/Icon"));
            AddGraphic(root.Get<Text>("Name/Value"));
            AddGraphic(root.Get<Text>("Name/Note"));
            AddGraphic(root.Get<Image>("PhotoLayout/Photo/Frame/Image"));
        }

        public void Show(ThemeMapDatabase.MapLocation location)
        {
            // The postcard keeps its previous state until the location's assets finish loading;
            // only then is it filled and shown.
            location.LoadAssetsAsync(() =>
            {
                FillGraphics(new object[] { location.iconSprite, location.name, location.tagline, location.photoSprite });
                SetActive(true);
            });
        }
    }
    
    /// <summary>
    /// Holds references only, so copies kept in storeTiles or captured by lambdas act on the same
    /// scene objects and material.
    /// </summary>
    struct StoreTile
    {
        GameObject obj;
        Image icon;
        TweenScale iconScaler;
        GameObject lockedObj;
        GameObject selectedObj;
        GameObject loadingObj;
        GameObject freeObj;
        GameObject specialObj;
        GameObject specialAbilityObj;
        GameObject secretObj;
        GameObject viewObj;

        GameObject[] specialAbilityIcons;

        Material iconMat;

        public StoreTile(Transform root)
        {
            obj = root.gameObject;
            icon = root.Get<Image>("Icon");
            // Each tile gets its own material copy, so setting _Saturation affects only this
            // tile's icon.
            iconMat = new Material(icon.material);
            icon.material = iconMat;

            iconScaler = root.Get<TweenScale>("Icon");
            
            lockedObj = root.Find("Locked").gameObject;
            selectedObj = root.Find("Selected").gameObject;
            loadingObj = root.Find("Loading").gameObject;
            freeObj = root.Find("Free").gameObject;
            specialObj = root.Find("Special").gameObject;
            secretObj = root.Find("Secret").gameObject;
            specialAbilityObj = root.Find("SpecialAbility").gameObject;
            specialAbilityIcons = specialAbilityObj.GetChildren();
            viewObj = root.Find("View").gameObject;
        }

        /// <summary>
        /// Resets the icon to its loading state before applying the same overlays as Set; the icon
        /// returns through SetIconSprite.
        /// </summary>
        public void Fill(bool selected, bool unlocked, bool special, bool secret, bool free, string specialAbilityString, bool locationLocked)
        {
            icon.enabled = false;
            iconScaler.Stop();
            loadingObj.SetActive(true);
            
            Set(selected, unlocked, special, secret, free, specialAbilityString, locationLocked);
        }
        public void Set(bool selected, bool unlocked, bool special, bool secret, bool free, string specialAbilityString, bool locationLocked)
        {
            viewObj.SetActive(!locationLocked);
            lockedObj.SetActive(!unlocked);
            specialObj.SetActive(special);
            specialAbilityObj.SetActive(special);
            if(special)
            {
                specialAbilityIcons.EnableOnly(specialAbilityString);
            }
            secretObj.SetActive(secret);
            freeObj.SetActive(free);
            selectedObj.SetActive(selected);

            if(selected)
            {
                // Reset then Play restarts the selected tile's scale tween from its start.
                iconScaler.Reset(true);
                iconScaler.Play();
            }
            else
            {
                iconScaler.Stop();
            }
        }

        public void SetBlank()
        {
            icon.enabled = false;
            iconScaler.Stop();
            loadingObj.SetActive(true);

            viewObj.SetActive(false);
            lockedObj.SetActive(false);
            specialObj.SetActive(false);
            specialAbilityObj.SetActive(false);
            secretObj.SetActive(false);
            freeObj.SetActive(false);
            selectedObj.SetActive(false);

            iconScaler.Stop();
        }

        public void SetIconSprite(Sprite sprite, bool available, bool locationLocked, bool hack)
        {
            icon.sprite = sprite;
            // A locked location takes priority and tints black, then hack tints gray, else white.
            // Saturation is 1.0 for available or hack tiles and 0.3 otherwise.
            icon.color = locationLocked ? Color.black : hack ? Color.gray : Color.white;
            iconMat.SetFloat("_Saturation", available || hack ? 1.0f : 0.3f);
            icon.enabled = true;
            loadingObj.SetActive(false);
        }

        public void SetActive(bool on)
        {
            obj.SetActive(on);
        }

        public RectTransform rectTransform
        {
            get
            {
                // Looked up with GetComponent on every read; nothing here caches it.
                return obj.GetComponent<RectTransform>();
            }
        }
    }
    #endregion
}
