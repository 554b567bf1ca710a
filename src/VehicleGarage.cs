/*
 * A carousel of the player's unlocked vehicles, grouped by set and tier. Setup loads the vehicle
 * data from Resources, finds the UI and wires its buttons, then calls Initialize. Initialize
 * filters and sorts the vehicles and creates one bookmark tab per set. vehicleIndex is a position
 * in the sorted garageVehicles, not a vehicle id. Drag input, bookmark clicks and enabling all
 * move vehicleIndex and then call UpdateState to refresh the name plate, the action button and the
 * bookmarks. Equip saves the choice. Play equips, then loads scene 1 and starts the game intro
 * once the fade-out finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class VehicleGarage : MonoBehaviour
{
	public enum Action
	{
        None = -1,
		Equip = 0,
        Play,
	}

    #region "Scene Variables"
	public SnapListController dragInput;

    public ItemPreviewRack previewRack;
    /// <summary>
    /// Null until the preview rack has asked GetItemObject for this position.
    /// </summary>
    VehiclePreviewObject vehicleDisplay { get { return vehicleDisplays[vehicleIndex]; } }

    public GameObject cameraRig;

    /// <summary>
    /// A vehicle id (VehicleInfo.index), not a position. Here -1 means no request. OnEnable
    /// consumes it and resets it to -1.
    /// </summary>
    public static int showThisVehicle = -1;
    /// <summary>
    /// TryIndexCycle clamps it to 0 to garageVehicles.Length - 1.
    /// </summary>
    int vehicleIndex = 0; // Regardless of level selection sorting, aka the visible order of vehicles
    /// <summary>
    /// Starts at -1, so the first UpdateState always refreshes the bookmarks.
    /// </summary>
    int lastVehicleSet = -1;

    public VehicleInfo[] garageVehicles;
    VehicleInfoSet dataSet;

    Text itemName;
    Text extraItemInfo;
    Image itemSetIcon;

    // Info Plate
    VehiclePreviewObject[] vehicleDisplays;

    // Actions
    const int ACTION_COUNT = 2;
    /// <summary>
    /// Indexed by Action values (Equip 0, Play 1). ACTION_COUNT must match its length.
    /// </summary>
    GameObject[] actionObjs;
    GameObject actionSetObj;
    GameObject itemPlateObj;
    GameObject inspectObj, stopInspectObj;

    public Transform bookmarkRootObj;
    public Button bookmarkTabObj;
    public ScrollItemFocus scrollFocus;
    #endregion


    // Bookmarks
    List<BookmarkTab> bookmarkTabs = new List<BookmarkTab>();

    // ==============================
    // MonoBehaviour Interface
    // ==============================

    bool setupComplete = false;

    /// <summary>
    /// Called from GarageManager.Setup and from OnEnable, whichever runs first. The flag makes the
    /// second call return at once.
    /// </summary>
    public void Setup() {
        if (setupComplete)
            return;

        dataSet = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleSet");

        actionSetObj = transform.Find("Actions").gameObject;
        itemPlateObj = transform.Find("Item").gameObject;

        itemName = transform.Get<Text>("Item/Text");
        itemSetIcon = transform.Get<Image>("Item/Icon");

        GameObject equipActionObj = transform.Find("Actions/Equip").gameObject;
        GameObject playActionObj = transform.Find("Actions/Play").gameObject;

        actionObjs = new GameObject[]{ equipActionObj, playActionObj };

        inspectObj = transform.Find("Inspection/Inspect").gameObject;
        inspectObj.GetComponent<Button>().onClick.AddListener(InspectItem);            

        stopInspectObj = transform.Find("Inspection/Back").gameObject;
        stopInspectObj.GetComponent<Button>().onClick.AddListener(StopInspection);

        actionObjs[(int)Action.Play].GetComponent<Button>().onClick.AddListener(OnPlayClicked);            
        actionObjs[(int)Action.Equip].GetComponent<Button>().onClick.AddListener(OnEquipClicked);

        Initialize();

        // With no request pending, the first opening shows the equipped vehicle.
        if (showThisVehicle < 0)
            showThisVehicle = GameData.GetVehicle();

        setupComplete = true;
    }

    void OnEnable() {
        if (!setupComplete)
            Setup();
        
        // A requested id that is not among garageVehicles leaves vehicleIndex as it was. Without a
        // request, the carousel starts at position 0.
        if (showThisVehicle > -1) {
            int seekIndex = GetIndexOfSeekIndex(garageVehicles, showThisVehicle);

            if (seekIndex > -1) {
                vehicleIndex = seekIndex;
            }

            showThisVehicle = -1;
        } else vehicleIndex = 0;

        // Scrolls the bookmark strip to the tab for the selected vehicle's set.
        int bookmarkIndex = bookmarkTabs.FindIndex(x => x.index == garageVehicles[vehicleIndex].set);
        scrollFocus.SetIndex(bookmarkIndex, false);

        previewRack.gameObject.SetActive(true);
        previewRack.SetItemFocus(vehicleIndex);
        cameraRig.SetActive(true);
        UpdateState();
    }

    void OnDisable() {
        // Skipped while GarageManager.exiting is set. OnExit switches the racks off itself before
        // setting the flag.
        if (GarageManager.exiting)
            return;

        DisablePreviewRacks();
    }

    public void DisablePreviewRacks() {
        cameraRig.SetActive(false);
        previewRack.gameObject.SetActive(false);
    }

    /// <summary>
    /// A linear search from vehicle id to position. For example, with ids [4, 1, 7], id 7 gives 2.
    /// It returns -1 when the id is absent.
    /// </summary>
    int GetIndexOfSeekIndex(VehicleInfo[] vehicles, int desiredVehicleIndex) {
        for (int i = 0; i < vehicles.Length; ++i) {
            if (vehicles[i].index == desiredVehicleIndex)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// A vehicle the player has available is always shown. Otherwise, its active flag decides.
    /// </summary>
    bool ShouldDisplayVehicle(VehicleInfo vehicle) {
        if (GameData.GetVehicleAvailable(vehicle.index))
            return true;

        if (!vehicle.active)
            return false;

        return true;
    }


    bool VehicleUnlocked(VehicleInfo vehicle) {
        if (GameData.GetVehicleUnlocked(vehicle.index))
            return true;

        return false;
    }

    private void Initialize() {
        // garageVehicles holds only unlocked vehicles. vehicleDisplays is sized to match and
        // filled lazily by GetItemObject.
        garageVehicles = Array.FindAll(dataSet.data, vehicle => VehicleUnlocked(vehicle));
        garageVehicles = SortSets(garageVehicles);

        vehicleDisplays = new VehiclePreviewObject[garageVehicles.Length];

        previewRack.Initialize(GetSetProgression, GetItemObject);
        dragInput.onDirectionIncrement = TryIndexCycle;
        dragInput.onFocusClick = InspectItem;

        int lastSet = -1;

        scrollFocus.ResetItems();

        // Create bookmarks
        for (int i = 0; i < garageVehicles.Length; ++i) {
            // SortSets orders vehicles by ascending set, so this fires once per set, at its first
            // vehicle. For example, with 3 themes and sets [0, 0, 2, 5], tabs are made for set 0
            // at position 0 and set 2 at position 2. Set 5 gets an extra-set tab at position 3.
            if (garageVehicles[i].set > lastSet) {
                if (garageVehicles[i].set < ThemeMapDatabase.instance.content.Length) {
                    lastSet = garageVehicles[i].set;
                    AddBookMark(garageVehicles[i].set, i);
                } else {
                    lastSet = garageVehicles[i].set;
                    AddExtraSetBookMark(garageVehicles[i].set, i);
                }
            }
        }
    }

    /// <summary>
    /// Groups vehicles by set, from 0 up to the highest set present. Each group is then ordered by
    /// SortSetByTier. Vehicles with a negative set are not included. An empty input gives an empty
    /// array.
    /// </summary>
    VehicleInfo[] SortSets(VehicleInfo[] set) {
        List<VehicleInfo> sortedVehicles = new List<VehicleInfo>();

        // The loop runs up to the highest set among the vehicles, so extra sets past the theme
        // count are kept as well.
        int maxSet = -1;
        foreach (VehicleInfo data in set)
            maxSet = Mathf.Max(maxSet, data.set);
        for (int i = 0; i <= maxSet; ++i) {
            VehicleInfo[] setVehicles = Array.FindAll(set, data => data.set == i);

            Array.Sort(setVehicles, (a, b) => a.index.CompareTo(b.index));

            setVehicles = SortSetByTier(setVehicles);

            sortedVehicles.AddRange(setVehicles);
        }

        return sortedVehicles.ToArray();
    }

    /// <summary>
    /// Orders tier 0 first, then 1, then 2, by id within each tier. For example, ids 3 (special), 1
    /// (premium) and 2 give 2, 1, 3.
    /// </summary>
    VehicleInfo[] SortSetByTier(VehicleInfo[] set) {
        List<VehicleInfo> tierVehicles = new List<VehicleInfo>();

        for (int i = 0; i < 3; ++i) {
            VehicleInfo[] cycledTiers = Array.FindAll(set, data => TierIndexOf(data) == i);

            Array.Sort(cycledTiers, (a, b) => a.index.CompareTo(b.index));

            tierVehicles.AddRange(cycledTiers);
        }

        return tierVehicles.ToArray();
    }

    int TierIndexOf(VehicleInfo data) {
        // Special takes precedence over premium when both are set.
        return data.special? 2 : (data.premium? 1 : 0);
    }

    /// <summary>
    /// A fractional position during a drag. For example, position 2 with a drag progression of 0.4
    /// gives 2.4.
    /// </summary>
    float GetSetProgression() {
        return vehicleIndex + dragInput.progression;
    }

    Transform GetItemObject(int index) {
        // Null tells the rack there is no item at this position.
        if (index >= garageVehicles.Length)
            return null;
        
        VehiclePreviewObject preview = ItemPreviewSystem.instance.GetPreviewObject(ItemPreviewSystem.ItemType.Vehicle, garageVehicles[index].index) as VehiclePreviewObject;
        preview.SetInteractible(false);
        vehicleDisplays[index] = preview;

        // Kinematic rigidbodies are not moved by physics, so the preview stays where the rack
        // places it.
        var rigBds = preview.GetComponentsInChildren<Rigidbody>();
        foreach (var rigBd in rigBds) {
            rigBd.isKinematic = true;
        }

        return preview.transform;
    }

    /// <summary>
    /// Returns false when the clamp stops the move. For example, with 5 vehicles at position 4 and
    /// direction +1, the index stays 4 and nothing updates.
    /// </summary>
    public bool TryIndexCycle(int direction) {
        int oldIndex = vehicleIndex;
        vehicleIndex = Mathf.Clamp(vehicleIndex + direction, 0, garageVehicles.Length - 1);

        if(oldIndex == vehicleIndex)
            return false;
        
        UpdateState();
        return true;
    }

    private void InspectItem() {
        GarageManager.instance.screenControls.gameObject.SetActive(false);

        InspectItem(true);        

        // Only the selected preview stays visible while inspecting. Slots not yet built stay null
        // and are skipped.
        for (int i = 0; i < vehicleDisplays.Length; ++i) {
            if (vehicleDisplays[i] != null)
                vehicleDisplays[i].gameObject.SetActive(i == vehicleIndex);
        }

        inspectObj.SetActive(false);
        stopInspectObj.SetActive(true);
    }

    /// <summary>
    /// Reverses InspectItem(): every built preview is shown again, and the Inspect and Back buttons
    /// swap back.
    /// </summary>
    private void StopInspection() {
        GarageManager.instance.screenControls.gameObject.SetActive(true);

        InspectItem(false);

        for (int i = 0; i < vehicleDisplays.Length; ++i) {
            if (vehicleDisplays[i] != null)
                vehicleDisplays[i].gameObject.SetActive(true);
        }

        inspectObj.SetActive(true);
        stopInspectObj.SetActive(false);
    }

    private void UpdateInfoPlate() {
        VehicleInfo vehicle = SelectedVehicle;

        itemName.text = vehicle.label;

        // Sets beyond the theme list have no theme entry, so they use the shared extra-set icon.
        if(SelectedVehicle.set >= ThemeMapDatabase.instance.content.Length) {
            itemSetIcon.sprite = GarageManager.instance.extraSetIcon;
        } else {
            itemSetIcon.sprite = ThemeMapDatabase.instance.content[vehicle.set].theme.themeIcon;
        }
    }

    private void UpdateActionState() {
        VehicleInfo vehicle = SelectedVehicle;

        // The equipped vehicle offers Play. Any other offers Equip.
        if(GameData.GetVehicle() == vehicle.index) {
            SetActionState(Action.Play);
        } else {
            SetActionState(Action.Equip);
        }
    }

    private void UpdateBookMarks() {
        VehicleInfo vehicle = SelectedVehicle;

        // Change bookmar state
        for (int i = 0; i < bookmarkTabs.Count; ++i) {
            // The tab of the selected vehicle's set is lit.
            if (bookmarkTabs[i].index == SelectedVehicle.set) {
                // Play jumps straight to the named state instead of waiting for the Active bool's
                // transition.
                bookmarkTabs[i].animator.SetBool("Active", true);
                bookmarkTabs[i].animator.Play("Active");
            } else {
                bookmarkTabs[i].animator.SetBool("Active", false);
                bookmarkTabs[i].animator.Play("Inactive");
            }
        }

        lastVehicleSet = vehicle.set;
    }

    private void UpdateState() {
        UpdateInfoPlate();
        UpdateActionState();

        // Bookmarks only change when the selection moves into a different set.
        if(SelectedVehicle.set != lastVehicleSet) {
            UpdateBookMarks();
        }
    }

    public void SetActionState(Action action) {
        for (int i = 0; i < ACTION_COUNT; ++i) {
            // Action.None (-1) matches no index, so it hides every action.
            actionObjs[i].SetActive(i == (int)action);
        }
    }

    protected void InspectItem(bool on) {
        // Needs the selected preview to be built already, since vehicleDisplay is read without a
        // null check.
        vehicleDisplay.SetInteractible(on);
        dragInput.pause = on;

        ShowVehicleUI(!on);
        GarageManager.instance.ShowCommonUI(!on);
    }

    private void ShowVehicleUI(bool show) {
        itemPlateObj.SetActive(show);
        actionSetObj.SetActive(show);
        bookmarkRootObj.gameObject.SetActive(show);
    }

    VehicleInfo SelectedVehicle {
        get { return garageVehicles[vehicleIndex]; }
    }

    private void EnableInteraction(bool enable) {
        dragInput.enabled = enable;
        inspectObj.SetActive(enable);
        // Also toggles interactability for the whole canvas through GarageManager.
        GarageManager.instance.EnableInteraction(enable);
    }

    private void GoToBookmark(int theme, int index) {
        // index is the position of the set's first vehicle, captured when the tab was made.
        vehicleIndex = index;

        int bookmarkIndex = bookmarkTabs.FindIndex(x => x.index == theme);
        scrollFocus.SetIndex(bookmarkIndex, false);

        UpdateState();
    }

    private void AddBookMark(int theme, int index) {
        ThemeMapDatabase.MapLocation mapLocation = ThemeMapDatabase.instance.content[theme];

        // The template tab is cloned under the same parent, so the clones line up with it.
        GameObject newBookmark = Instantiate(bookmarkTabObj.gameObject, Vector3.zero, bookmarkTabObj.transform.rotation, bookmarkTabObj.transform.parent);

        newBookmark.transform.Find("BG").GetComponent<Image>().color = mapLocation.theme.themeIconBGColor;
        newBookmark.transform.Find("BG/Icon").GetComponent<Image>().sprite = mapLocation.theme.themeIcon;
        newBookmark.transform.Find("BG/Text").GetComponent<Text>().text = Translation.Get(mapLocation.theme.themeUIname);
        // The lambda captures this tab's theme and position.
        newBookmark.GetComponent<Button>().onClick.AddListener(() => GoToBookmark(theme, index));
        newBookmark.gameObject.SetActive(true);

        bookmarkTabs.Add(new BookmarkTab(theme, false, newBookmark.GetComponent<Animator>()));

        scrollFocus.AddItem(newBookmark.transform);
    }

    /// <summary>
    /// Same as AddBookMark, but styled with GarageManager's extra-set icon and colour, since the
    /// set has no theme entry.
    /// </summary>
    private void AddExtraSetBookMark(int theme, int index) {
        GameObject newBookmark = Instantiate(bookmarkTabObj.gameObject, Vector3.zero, bookmarkTabObj.transform.rotation, bookmarkTabObj.transform.parent);

        newBookmark.transform.Find("BG").GetComponent<Image>().color = GarageManager.instance.extraSetColor;
        newBookmark.transform.Find("BG/Icon").GetComponent<Image>().sprite = GarageManager.instance.extraSetIcon;
        newBookmark.transform.Find("BG/Text").GetComponent<Text>().text = Translation.Get("");
        newBookmark.GetComponent<Button>().onClick.AddListener(() => GoToBookmark(theme, index));
        newBookmark.gameObject.SetActive(true);

        bookmarkTabs.Add(new BookmarkTab(theme, false, newBookmark.GetComponent<Animator>()));

        scrollFocus.AddItem(newBookmark.transform);
    }

    #region "Interactions"
    private void OnPlayClicked() {
        // Equipping first saves the choice before the scene loads. When the vehicle is not
        // available, OnEquipClicked returns early, but the exit still goes ahead.
        OnEquipClicked();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        OnExit();
    }

    private void OnEquipClicked() {
        VehicleInfo vehicle = SelectedVehicle;
        int index = vehicle.index;

        // Being unlocked is not enough. The vehicle must also be available.
        if (!GameData.GetVehicleAvailable(index))
            return;

        EquipVehicle(vehicle);
    }

    private void EquipVehicle(VehicleInfo vehicle) {
        // Any running trial is cancelled before the new choice is saved.
        GameData.CancelTrial();
        GameData.SetVehicle(vehicle.index);
        GameData.Save();
        
        Analytics.VehicleSelected(vehicle.index);

        // Refreshes the action button, which now shows Play for this vehicle.
        UpdateState();
    }

    private void OnExit() {
        DisablePreviewRacks();

        // Set before the scene load, so OnDisable skips its cleanup.
        GarageManager.exiting = true;

        GameManager.ConfigureNextScene();
        StartScreen.quickStart = true;

        SceneManager.LoadScene(1);

        inTransition = true;
        // The HUD switch and the game intro wait until the fade-out callback.
        Fader.instance.FadeOut(0.25f, true, () => {
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            GameManager.instance.StartGameIntro();
        });
    }
    #endregion


    // ==============================
    // Navigation
    // ==============================

    private bool isTransacting = false;
    private bool inTransition = false;
}
