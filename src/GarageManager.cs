/*
 * Runs the garage screen. Awake finds the UI under the first Canvas found in the scene and wires
 * the Home, Vehicles and Costumes buttons. Each enable reapplies the static state, so the garage
 * reopens on the last tab. SetState switches off both sub-garages and the front-end camera, turns
 * on the chosen sub-garage, updates the tabs, fades in and reports the screen to Analytics. Exit
 * turns the front-end camera back on and raises the static exiting flag, which
 * VehicleGarage.OnDisable reads. It then returns the HUD to the start screen and deactivates this
 * object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GarageManager : MonoBehaviour
{
    public enum State
    {
        Neutral = 0,
        Vehicles,
        Costumes,
    }

    /// <summary>
    /// Static so that the sub-garages can read it. It is reset to false on every enable.
    /// </summary>
    public static bool exiting = false;
    public static GarageManager instance;

    /// <summary>
    /// Static so that it survives between visits. OnEnable reopens this state.
    /// </summary>
    public static State state = State.Neutral;

    CanvasGroup canvasGroup;
    public RectTransform screenControls;
    Text coinsLabel;

    public VehicleGarage vehicleGarage;
    public CostumeGarage costumeGarage;  

    public Sprite extraSetIcon;
    public Color extraSetColor;

    GameObject[] tabButtons;

    // ==============================
    // MonoBehaviour Interface
    // ==============================

    private bool setup;

    private void Awake() {
        instance = this;

        Transform root = ((Canvas) FindObjectOfType(typeof(Canvas))).transform;
        
        screenControls = root.Find("GaragePanel/Main/Screens").GetComponent<RectTransform>();
        screenControls.Find("Home").GetComponent<Button>().onClick.AddListener(() => Exit(false));
        coinsLabel = root.Find("GaragePanel/Main/Coins/Text").GetComponent<Text>();
        canvasGroup = root.GetComponent<CanvasGroup>();

        var vehicleBtn = screenControls.Find("Vehicles").gameObject;
        vehicleBtn.GetComponent<Button>().onClick.AddListener(() => SetState(State.Vehicles));

        var costumeBtn = screenControls.Find("Costumes").gameObject;
        costumeBtn.GetComponent<Button>().onClick.AddListener(() => SetState(State.Costumes));

        tabButtons = new GameObject[]{ vehicleBtn, costumeBtn };
    }

    private void Start() {
        Setup();
    }

    /// <summary>
    /// The setup flag makes repeated calls harmless, since each sub-garage's Setup runs only once
    /// from here.
    /// </summary>
    private void Setup() {
        if (setup)
            return;
        
        vehicleGarage.Setup();
        costumeGarage.Setup();

        setup = true;
    }

    /// <summary>
    /// The int is cast straight to State. Values other than 1 or 2 fall through the switch and
    /// leave both sub-garages inactive.
    /// </summary>
    public void SetState(int newState) {
        SetState((State)newState);
    }

    private void SetState(State newState) {
        state = newState;

        // Both sub-garages are switched off first, so at most one is active after the switch.
        PrepareStateChange(false);    

        switch (newState) {
            case State.Vehicles:
                vehicleGarage.gameObject.SetActive(true);
                break;

            case State.Costumes:
                costumeGarage.gameObject.SetActive(true);
                break;
        }

        SwitchTabs();

        Fader.instance.FadeIn(0.5f, true);

        Analytics.OpenScreen($"{state.ToString()} garage");
    }

    public void Exit(bool quickStart) {
        PrepareStateChange(true);
        exiting = true;

        Fader.instance.FadeIn(0.15f, true);

        HUDManager.instance.GoToScreen(HUDManager.Screen.Start);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Showing goes through SwitchTabs, so the current tab's button stays hidden. Hiding switches
    /// off every tab.
    /// </summary>
    public void ShowCommonUI(bool show) {
        screenControls.gameObject.SetActive(show);
        coinsLabel.transform.parent.gameObject.SetActive(show);

        if (show) {
            SwitchTabs();
        } else {
            for (int i = 0; i < tabButtons.Length; ++i)
                tabButtons[i].SetActive(false);
        }
    }

    /// <summary>
    /// Tab i belongs to state i + 1, and only the current state's tab is hidden. For example, with
    /// state Vehicles (1), tab 0 is hidden and tab 1 is shown. With Neutral (0), both are shown.
    /// </summary>
    private void SwitchTabs() {
        for (int i = 0; i < tabButtons.Length; ++i)
            tabButtons[i].SetActive(i + 1 != (int)state);
    }

    public void EnableInteraction(bool on) {
        canvasGroup.interactable = on;
    }

    public void UpdateCoins() {
        coinsLabel.text = GameData.GetTotalCoinCount().ToString();
    }

    private void OnEnable() {
        exiting = false;

        // The banner shows only for players who have never bought anything in-app. OnDisable
        // removes it under the same check.
        if (!GameData.HasInAppPurchasedAnything())
            BannerAd.ShowBanner();

        SetState(state);
    }

    private void OnDisable() {
        if (!GameData.HasInAppPurchasedAnything())
            BannerAd.RemoveBanner();
    }

    private void PrepareStateChange(bool frontEndOn) {
        vehicleGarage.gameObject.SetActive(false);
        costumeGarage.gameObject.SetActive(false);
        Cutscene.instance.frontendCamera.SetActive(frontEndOn);
    }
}
