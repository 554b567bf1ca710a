/*
 * Runs the end-of-run screen as one coroutine per showing. OnEnable resets the per-run flags and
 * starts UpdateState. That coroutine captures the run's replay mode and distances, saves stats,
 * waits for queued mission and rank-up popups, and then calls SetupMain to show distances,
 * leaderboard state, share options and the animated bottom button row. It waits until Restart sets
 * finishedOnScreen, may show a reward offer, and then either restarts the game loop directly or
 * fades out, may show an interstitial, and moves the HUD to finishScreen. Replay sharing uploads
 * through a chain of HTTP callbacks whose shared done flag the waiting coroutine polls.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// Awake finds every child by a fixed path, so renaming or moving one of those children makes Awake
/// throw a NullReferenceException.
/// </summary>
public class GameOverScreen : MonoBehaviour
{
    Text presentNextRewardText;

    Text distanceLabel;
    Text bestDistanceLabel;

    GameObject bestDistanceReward;
    bool earnedDistanceReward;

    /// <summary>
    /// Static, so it outlives any single screen instance. Revive and a declined revive popup set it
    /// to 0, and ShouldOfferRevive refuses an offer while it is 0. It starts at 1, so the first
    /// game over is not blocked by this rule.
    /// </summary>
    static int timesSinceLastRevive = 1;

    /// <summary>
    /// Captured in UpdateState on every pass. Revive passes the travelled plus thrown distance to
    /// GameData.Revive.
    /// </summary>
    float totalDistanceLastRound;
    float travelledDistanceLastRound;
    float thrownDistanceLastRound;

    Button[] bottomRowOfButtons;

    /// <summary>
    /// Cleared in OnEnable for each run and set by whichever of SetupMain or OnUserSignedIn reports
    /// first, so a run's score is reported at most once from here.
    /// </summary>
    bool scoreReported;
    /// <summary>
    /// Set by the first SetupMain and never cleared. Once true, it steers UpdateState into the
    /// Missions stage and makes ShouldOfferRevive refuse.
    /// </summary>
    bool hasBeenEnabled;

    /// <summary>
    /// Cleared in OnEnable, so each run can earn the new-best bonus once.
    /// </summary>
    bool bestDistanceAwarded;

    GameObject gpgLeaderboardImage;
    GameObject gpgSignInImage;

    GameObject fader;

    const string LEADERBOARD_ID = "failyleaderboard";

    DynamicDialog dynamicDialog;

    DynamicDialog popupRewardDialog;

    PopupDialog retryGhostDialog;

    TimedDynamicDialog reviveDialog;
    /// <summary>
    /// Any true value makes ShouldOfferRevive refuse the offer.
    /// </summary>
    static bool reviveAdQueued = false;
    const float REVIVE_CHANCE = 0.5f;
    /// <summary>
    /// Seconds passed to the revive dialog as its timeout.
    /// </summary>
    const float REVIVE_TIMEOUT = 10f;
    /// <summary>
    /// When true, ShouldOfferRevive skips its distance rules. Revive and the first SetupMain clear
    /// it.
    /// </summary>
    public static bool forceReviveOffer;

    /// <summary>
    /// Both the price of a revive and the minimum coin balance ShouldOfferRevive requires before
    /// offering one.
    /// </summary>
    const int COINS_FOR_REVIVE = 20;

    /// <summary>
    /// Read only in Awake, so the Replay and GhostChallenge buttons reflect the replay state at the
    /// time the component woke up.
    /// </summary>
    bool allowReplaysAndChallenges;

    DynamicDialog missionSystemDialog;

    Transform shareMenuRoot;
    PopupDialog shareMenuPopup;
    GameObject shareBtnObj;
    /// <summary>
    /// Filled by the confirm step of ShareReplayCo. OnEnable clears the URL so each run's replay is
    /// uploaded anew. Subject and body are overwritten before each use.
    /// </summary>
    string replayShareURL;
    string replayShareSubject;
    string replayShareBody;

    PopupDialog shareFeedbackPopup;
    Text shareFeedbackText;

    /// <summary>
    /// True once this showing's upload succeeded, letting a second share tap reuse the link without
    /// uploading again.
    /// </summary>
    bool alreadyHasShareURL
    {
        get
        {
            return !String.IsNullOrEmpty(replayShareURL);
        }
    }

    /// <summary>
    /// Raised at the start of every OnEnable, before the screen's own state is reset.
    /// </summary>
    public static event Action onDisplayed;

    bool viewedMap;

    Button restartBtn;

    GameObject transactionStatusObj;
    Text transactionStatusText;

    AllPacksScreen allPacksScreen;

    /// <summary>
    /// Curves assigned in the inspector. GrowAllButtons and ShrinkAllButtons copy them into every
    /// tween before playing.
    /// </summary>
    public AnimationCurve buttonScaleInCurve;
    public AnimationCurve buttonScaleOutCurve;
    /// <summary>
    /// After Awake this holds the distance panel, then the missions root, then the bottom-row
    /// buttons sorted left to right. The list index sets each tween's duration.
    /// </summary>
    List<TweenScale> buttonScalers = new List<TweenScale>();

    /// <summary>
    /// Wires up the screen once: it finds child objects, attaches listeners, adds a TweenScale to
    /// each animated element, and leaves them all at scale zero.
    /// </summary>
    void Awake()
    {
        AdMediation.GetRewardAmount("DefaultRewardedVideo", 0);

        allowReplaysAndChallenges = BrakesReplayManager.RecordingReplay() || BrakesReplayManager.ChallengingReplay() || BrakesReplayManager.PlayingReplay();

        distanceLabel = transform.Find("Distances/Last").GetComponent<Text>();
        bestDistanceLabel = transform.Find("Distances/Best").GetComponent<Text>();
        bestDistanceReward = transform.Find("Distances/BestDistanceReward").gameObject;

        var distancePanel = transform.Find("Distances").gameObject;

        var btnHolder = transform.Find("BottomRowButtons");

        var replayBtn = btnHolder.Find("Replay").GetComponent<Button>();
        // The listener is added only when replays are allowed, and the button is hidden otherwise,
        // so a hidden button never carries a stale handler.
        if (allowReplaysAndChallenges)
        {
            replayBtn.onClick.AddListener(ViewReplay);
        }
        replayBtn.gameObject.SetActive(allowReplaysAndChallenges);

        var chalBtn = btnHolder.Find("GhostChallenge").GetComponent<Button>();
        if (allowReplaysAndChallenges)
        {
            chalBtn.onClick.AddListener(RaceLastGhost);
        }
        chalBtn.gameObject.SetActive(allowReplaysAndChallenges);

        var restartBtnObj = btnHolder.Find("Restart").gameObject;
        restartBtn = restartBtnObj.GetComponent<Button>();
        restartBtnObj.SetActive(true);
        restartBtn.onClick.AddListener(() => Restart(true));

        shareBtnObj = btnHolder.Find("Share").gameObject;

        fader = transform.Find("Fader").gameObject;
        fader.SetActive(false);
        fadeInAnimator = GetComponent<Animator>();

        var leaderboardBtn = btnHolder.Find("Leaderboard");
        gpgLeaderboardImage = leaderboardBtn.Find("GPGLeaderboard").gameObject;
        gpgSignInImage = leaderboardBtn.Find("GPGSignIn").gameObject;
        // The plain image is hidden because the two images below show the signed-in and signed-out
        // state.
        leaderboardBtn.Find("Image").gameObject.SetActive(false);
        var leaderboardButton = leaderboardBtn.GetComponent<Button>();
        // When signed out, a tap starts sign-in only after the earlier sign-in attempt has
        // finished. If that attempt is still running, the tap plays only the sound.
        leaderboardButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            if (!GameCenter_GPGSManager.UserSignedIn)
            {
                if (GameCenter_GPGSManager.UserSignInComplete)
                {
                    GameCenter_GPGSManager.SignIn();
                }
            }
            else
            {
                Leaderboards.Show(LEADERBOARD_ID);
            }
        });

        presentNextRewardText = transform.Find("Present/Text").GetComponent<Text>();
        // This order feeds gamepad horizontal linking in RefreshButtonsForNavigation. The tweens
        // are reordered separately below.
        bottomRowOfButtons = new Button[] { leaderboardButton, shareBtnObj.GetComponent<Button>(), replayBtn, chalBtn, restartBtn };

        Gamepad.SetFirstButtonForNavigation(restartBtn);

        // This dialog lives under the parent, not under this screen, so it sits outside this
        // screen's CanvasGroup.
        dynamicDialog = new DynamicDialog(transform.parent.Find("DynamicDialog"));
        popupRewardDialog = new DynamicDialog(transform.Find("PopupOfferDialog"));

        reviveDialog = new TimedDynamicDialog(transform.Find("ReviveDialog"));
        missionSystemDialog = new DynamicDialog(transform.Find("MissionCompletePopup"));

        retryGhostDialog = transform.Find("RetryGhostPopup").GetComponent<PopupDialog>();

        transactionStatusObj = transform.Find("TransactionStatus").gameObject;
        transactionStatusText = transactionStatusObj.transform.Find("Text").GetComponent<Text>();

        allPacksScreen = transform.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();

        buttonScalers.Clear();

        for (int i=0; i< bottomRowOfButtons.Length; i++)
        {
            var btn = bottomRowOfButtons[i];
            var iiTween = btn.gameObject.AddComponent<TweenScale>();
            buttonScalers.Add(iiTween);
        }

        // Sorting by world x makes durations grow from left to right. With five buttons, the
        // leftmost ends at index 2 with 0.3 + 2 × 0.175 = 0.65 s and the rightmost at index 6 with
        // 1.35 s.
        buttonScalers.Sort((TweenScale a, TweenScale b) => {
            return a.transform.position.x.CompareTo(b.transform.position.x);
        });

        missionsRoot = transform.Find("Missions");
        missionStubTemplate = missionsRoot.Find("Item");
        // The template stays inactive. FillMissionStub activates each clone.
        missionStubTemplate.gameObject.SetActive(false);
        missionsNote = missionsRoot.Find("Note");
        missionsNote.gameObject.SetActive(false);
        missionsNoteTxt = missionsNote.Get<Text>("Text");
        missions = null;
        missionIndex = 0;

        // The panels are inserted after the sort, so they stay first and get the shortest
        // durations: 0.3 s for the distance panel and 0.475 s for the missions.
        buttonScalers.Insert(0, distancePanel.AddComponent<TweenScale>());
        buttonScalers.Insert(1, missionsRoot.gameObject.AddComponent<TweenScale>());

        for (int i=0; i< buttonScalers.Count; i++)
        {
            var button = buttonScalers[i];
            button.duration = 0.3f + (i * 0.175f);
            // The tweens never start by themselves. Only GrowAllButtons and ShrinkAllButtons play
            // or snap them.
            button.playOnAwake = false;
        }

        // Starting at zero scale lets the first GrowAllButtons animate from nothing.
        ShrinkAllButtons(true);
    }

    /// <summary>
    /// Rewrites each tween's endpoints and curve before use, because the same TweenScale components
    /// are shared with ShrinkAllButtons. The instant path stops the tween and sets the scale
    /// directly.
    /// </summary>
    void GrowAllButtons(bool instantly = false)
    {
        for (int i=0; i< buttonScalers.Count; i++)
        {
            var iiButton = buttonScalers[i];
            iiButton.curve = buttonScaleInCurve;
            iiButton.from = new Vector3(0f, 0f, 0f);
            iiButton.to = new Vector3(1f, 1f, 1f);

            if (instantly)
            {
                iiButton.Stop();
                iiButton.transform.localScale = iiButton.to;
            }
            else
            {
                iiButton.Play();
            }
        }
    }

    /// <summary>
    /// Mirror of GrowAllButtons: from 1 down to 0 with the out curve. Restart uses the animated
    /// form, and Awake and OnDisable use the instant form.
    /// </summary>
    void ShrinkAllButtons(bool instantly = false)
    {
        for (int i = 0; i < buttonScalers.Count; i++)
        {
            var iiButton = buttonScalers[i];
            iiButton.curve = buttonScaleOutCurve;
            iiButton.to = new Vector3(0f, 0f, 0f);
            iiButton.from = new Vector3(1f, 1f, 1f);

            if (instantly)
            {
                iiButton.Stop();
                iiButton.transform.localScale = iiButton.to;
            }
            else
            {
                iiButton.Play();
            }
        }
    }

    void OnEnable()
    {
        // These subscriptions are removed in OnDisable, so mission events reach the screen only
        // while it is shown.
        MissionsSystem.onRankUpNotification += OnRankUp;
        MissionsSystem.onMissionCompleteNotification += MissionCompleted;
        BrakesMissions.onAddMissionCoins += MissionCoinsAwarded;
        MissionsSystem.onChangedMissionsConfig += ChangedMissionsConfig;

        // ProcessMissions runs first, so any missions it reassigns are the ones FillMissionsScreen
        // builds stubs for.
        ProcessMissions();
        FillMissionsScreen();

        if (onDisplayed != null)
        {
            onDisplayed();
        }

        bestDistanceReward.SetActive(false);
        GameManager.gameOver = true;
        // Each showing is its own run's: it waits for its own restart, and its fade-in turns
        // interaction back on at the end (onFadeInOver switched the animator off).
        finishedOnScreen = false;
        fadeInAnimator.enabled = true;
        // State None tells UpdateState that this is the run's first pass, so it captures the
        // replay flags.
        state = State.None;
        scoreReported = bestDistanceAwarded = false;
        replayShareURL = null;
        // The coroutine belongs to this showing. Deactivating the GameObject stops it, and the
        // next OnEnable starts a fresh one.
        StartCoroutine(UpdateState());
    }

    /// <summary>
    /// The 20-coin bonus is paid at most once per run, guarded by bestDistanceAwarded.
    /// With no best recorded at the start of the run, the best label is hidden.
    /// </summary>
    void CalculateBestScore()
    {
        bestDistanceReward.SetActive(false);
        // A zero best at the start means no earlier run was recorded. Example: best at start 800
        // and this run raises the max to 950, so the reward shows, 20 present coins are added and
        // the new best is logged.
        if (GameManager.instance.bestDistanceAtStart > 0)
        {
            bestDistanceLabel.gameObject.SetActive(true);
            // The label shows the current maximum, which already includes this run.
            bestDistanceLabel.text = Translation.Format("gameoverscreen.best", GameData.GetTravelledDistanceMax().ToString("F0"));
            if (GameData.GetTravelledDistanceMax() > GameManager.instance.bestDistanceAtStart && !bestDistanceAwarded)
            {
                bestDistanceReward.SetActive(!bestDistanceAwarded);
                GameData.AddPresentCoins(20);
                bestDistanceAwarded = true;
                Analytics.NewBest(GameData.GetTravelledDistanceMax());
            }
        }
        else
        {
            bestDistanceLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Counts down in Update. When it drops below zero the bottom row is relinked for the gamepad
    /// and the countdown restarts at 1 s.
    /// </summary>
    private float timeTillNavigationRefresh;
    void Update()
    {
        timeTillNavigationRefresh -= Time.deltaTime;
        if (timeTillNavigationRefresh < 0f)
        {
            RefreshButtonsForNavigation();
        }
        // BACK is ignored while any popup dialog is open, so it cannot end the screen from under a
        // dialog.
        if (!PopupDialog.anInstanceIsActive)
        {
            if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
            {
                Restart(false);
            }
        }
    }
    /// <summary>
    /// Undoes OnEnable. It destroys this showing's mission stubs and snaps the elements to zero
    /// scale, so the next showing grows from nothing.
    /// </summary>
    void OnDisable()
    {
        MissionsSystem.onRankUpNotification -= OnRankUp;
        MissionsSystem.onMissionCompleteNotification -= MissionCompleted;
        BrakesMissions.onAddMissionCoins -= MissionCoinsAwarded;
        MissionsSystem.onChangedMissionsConfig -= ChangedMissionsConfig;

        DestroyMissions();

        ShrinkAllButtons(true);
    }

    #region MissionsSystemHandlers

    /// <summary>
    /// Sized by AllocateMissionList and filled in order by FillMissionStub. missionIndex is the
    /// next free slot.
    /// </summary>
    MissionStub[] missions;
    Transform missionsRoot;
    Transform missionStubTemplate;
    Transform missionsNote;
    Text missionsNoteTxt;
    int missionIndex;

    /// <summary>
    /// First callback given to MissionsSystem.CreateAchievementStubs. It must run before any
    /// FillMissionStub call.
    /// </summary>
    void AllocateMissionList(int qty)
    {
        missions = new MissionStub[qty];
    }

    /// <summary>
    /// Clones the hidden template under missionsRoot. An empty icon name gives no sprite, and a
    /// name such as "star" loads "icons/star" from Resources. More calls than the allocated count
    /// throw IndexOutOfRangeException.
    /// </summary>
    void FillMissionStub(string id, string name, string description, float ratio, string[] rewards, int[] qtys, string icon)
    {
        var stub = GameObject.Instantiate<Transform>(missionStubTemplate, missionsRoot).GetComponent<MissionStub>();
        stub.gameObject.SetActive(true);
        Sprite sprite = String.IsNullOrEmpty(icon) ? null : Resources.Load<Sprite>("icons/"+icon);
        stub.SetValues(id, name, description, ratio, rewards, qtys, sprite);
        missions[missionIndex++] = stub;
    }

    void FillMissionsScreen()
    {
        MissionsSystem.CreateAchievementStubs(AllocateMissionList, FillMissionStub);
    }

    /// <summary>
    /// ReferenceEquals tests for a real null rather than Unity's overloaded equality. Slots left
    /// empty because fewer stubs were filled than allocated are skipped. Resetting the index lets
    /// the next fill start at slot 0.
    /// </summary>
    void DestroyMissions()
    {
        if (System.Object.ReferenceEquals(null, missions)) return;
        for (int i = 0; i < missions.Length; i++)
        {
            if (System.Object.ReferenceEquals(null, missions[i])) continue;
            GameObject.Destroy(missions[i].gameObject);
        }
        missions = null;
        missionIndex = 0;
    }

    /// <summary>
    /// Rebuilds the stubs whenever the missions configuration changes while the screen is shown.
    /// </summary>
    void ChangedMissionsConfig()
    {
        DestroyMissions();
        FillMissionsScreen();
    }

    void ShowMissionsNote(string msg)
    {
        missionsNote.gameObject.SetActive(true);
        missionsNoteTxt.text = msg;
    }

    /// <summary>
    /// Chooses the note text and whether missions are reassigned. An owed reward wins. Otherwise at
    /// least one whole day since assignment cancels the current missions and assigns new ones: 30
    /// hours gives Days = 1 and a refresh, while 23 hours gives Days = 0 and keeps the set. A
    /// player never assigned missions gets them now.
    /// </summary>
    void ProcessMissions()
    {
        if (MissionsSystem.HasHadMissionsAssignedBefore())
        {
            if (MissionsSystem.RewardOwed())
            {
                ShowMissionsNote(Translation.Get("common.missions.daily.complete"));
            }
            else if (MissionsSystem.GetTimeSinceAssignedMissionsLast().Days >= 1)
            {
                MissionsSystem.CancelAllMissions();
                ShowMissionsNote(Translation.Get("common.missions.daily.new"));
                RefreshMissions();
            }
            else
            {
                ShowMissionsNote(Translation.Get("common.missions.daily"));
            }
        }
        else
        {
            ShowMissionsNote(Translation.Get("common.missions.daily.new"));
            RefreshMissions();
        }
    }

    /// <summary>
    /// The offered reward key is "ver1." plus the last unlocked theme index plus one. Example:
    /// index 2 gives "ver1.3". The new state is saved at once.
    /// </summary>
    void RefreshMissions()
    {
        MissionsSystem.RefreshActiveMissions(true);
        MissionsSystem.SetOfferedReward("ver1." + (ThemeMapDatabase.instance.GetIndexOfLastUnlockedTheme() + 1));
        MissionsSystem.Save();
    }

    #endregion

    /// <summary>
    /// SignedInEvent is subscribed once in the first SetupMain and lasts the component's whole
    /// lifetime, so it is removed here rather than in OnDisable.
    /// </summary>
    void OnDestroy()
    {
        GameCenter_GPGSManager.SignedInEvent -= OnUserSignedIn;
    }

    void RefreshButtonsForNavigation()
    {
        // Called from Update about once a second and from EnableInteraction(true).
        Gamepad.LinkButtonsHorizontally(bottomRowOfButtons);
        timeTillNavigationRefresh = 1f;
    }

    /// <summary>
    /// shareMenuPopup is assigned in EvaluateShareMenu, so this needs that method to have found
    /// active share buttons first. The game is muted until the replay UI's close callback unmutes
    /// it.
    /// </summary>
    void ViewReplayKitRecording()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        GameManager.MuteGame();
        ReplayManager.ShowUI((RectTransform)shareMenuPopup.transform, () => GameManager.UnmuteGame());
    }

    /// <summary>
    /// Uses the replay flags captured on the run's first pass. When racing a ghost, the longer of
    /// the two runs is challenged next. Example: this run 1200 and ghost 900 picks this run, and a
    /// tie picks the ghost.
    /// </summary>
    void RaceLastGhost()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        if (wasRecordingReplay || wasWatchingReplay)
        {
            BrakesReplayManager.ChallengeThisReplayNext(BrakesReplayManager.currentReplay);
        }
        else if (wasChallengingReplay)
        {
            var replayToChallenge = BrakesReplayManager.currentReplay.distance > BrakesReplayManager.ghostReplay.distance ? BrakesReplayManager.currentReplay : BrakesReplayManager.ghostReplay;
            BrakesReplayManager.ChallengeThisReplayNext(replayToChallenge);
        }
        Restart(true);
    }

    bool gameLoopLocked;
    bool finishedOnScreen;

    /// <summary>
    /// Does not restart by itself. It sets finishedOnScreen to release UpdateState's Main wait.
    /// gameLoopLocked is taken now, so a revive or a queued replay or challenge skips the offer and
    /// the fade.
    /// </summary>
    void Restart(bool quickRestart)
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        finishedOnScreen = true;
        gameLoopLocked = GameManager.reviving || BrakesReplayManager.bReplayNext || BrakesReplayManager.bChallengeNext;
        ShrinkAllButtons();
    }

    void ViewReplay()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        BrakesReplayManager.NotifyOnGameEnd();
        BrakesReplayManager.ViewThisReplayNext(BrakesReplayManager.currentReplay);
        Restart(true);
    }

    /// <summary>
    /// reviving is set before Restart so gameLoopLocked is true and UpdateState restarts directly.
    /// Setting timesSinceLastRevive to 0 blocks another offer. Recording is stopped so the revived
    /// run is not recorded.
    /// </summary>
    void Revive()
    {
        GameManager.reviving = true;
        GameData.Revive(travelledDistanceLastRound + thrownDistanceLastRound);
        forceReviveOffer = false;
        timesSinceLastRevive = 0;
        BrakesReplayManager.NotifyOnGameEnd();
        BrakesReplayManager.DisableRecordingNextRun();
        ReplayManager.StopRecording();
        Restart(true);
        BrakesReplayManager.instance.revived = true;
    }

    /// <summary>
    /// Enabling interaction also relinks gamepad navigation through RefreshButtonsForNavigation.
    /// </summary>
    void onFadeInOver()
    {
        fadeInAnimator.enabled = false;
        EnableInteraction(true);
    }

    /// <summary>
    /// Subscribed in the first SetupMain. The images follow the sign-in result even when the score
    /// is already reported.
    /// </summary>
    void OnUserSignedIn(bool signedIn)
    {
        if (signedIn && !scoreReported)
        {
            // The last round's distance is sent in thousandths as a long. For example, 123.456 m is
            // reported as 123456. scoreReported keeps a late sign-in from reporting twice.
            Leaderboards.ReportScore(LEADERBOARD_ID, (long)(travelledDistanceLastRound * 1000), true);
            scoreReported = true;
        }

        gpgLeaderboardImage.SetActive(signedIn);
        gpgSignInImage.SetActive(!signedIn);
    }

    /// <summary>
    /// UpdateState stages for one showing: None at the start, optional Missions, then Main,
    /// optional PopupOffer, then Finished.
    /// </summary>
    public enum State
    {
        None,
        Revive,
        Missions,
        Main,
        PopupOffer,
        Finished
    }
    State state;

    /// <summary>
    /// Captured once per run on UpdateState's first pass and read by RaceLastGhost,
    /// ShouldOfferRevive and SetupMain.
    /// </summary>
    bool wasRecordingReplay;
    bool wasWatchingReplay;
    bool wasChallengingReplay;

    IEnumerator UpdateState()
    {
        // Provisional texts. The distance label is rewritten below once replay and doubling are
        // considered.
        distanceLabel.text = GameData.travelledDistance.ToString("F0");
        bestDistanceLabel.text = Translation.Format("gameoverscreen.best", GameData.GetTravelledDistanceMax().ToString("F0"));

		// Replay flags are captured only on each run's first pass, because NotifyOnGameEnd changes
		// what the Recording, Playing and Challenging checks return afterwards.
		if (state == State.None)
		{
			wasRecordingReplay = BrakesReplayManager.RecordingReplay();
			wasWatchingReplay = BrakesReplayManager.PlayingReplay();

			if (!wasWatchingReplay)
				BrakesReplayManager.NotifyOnGameEnd();

			wasChallengingReplay = BrakesReplayManager.ChallengingReplay();
		}

        totalDistanceLastRound = GameData.GetTravelledDistanceTotal();
        travelledDistanceLastRound = GameData.travelledDistance;
        thrownDistanceLastRound = GameData.thrownDistance;
        // A watched replay shows the larger of the live and recorded distances. Example: live 0
        // and recorded 850 shows 850.
        if (wasWatchingReplay)
        {
            travelledDistanceLastRound = Mathf.Max(travelledDistanceLastRound, BrakesReplayManager.currentReplay.distance);
            distanceLabel.text = travelledDistanceLastRound.ToString("F0");
        }
        else
        {
            distanceLabel.text = GameData.travelledDistance.ToString("F0");
            // The doubled-distance flag is cleared after one use. Example: 640 shows as 1280 for
            // this run only.
            if (BrakesOffers.haveDoubledDistance)
            {
                distanceLabel.text = (GameData.travelledDistance * 2f).ToString("F0");
                BrakesOffers.haveDoubledDistance = false;
            }
        }

        // Runs driven by a ghost vehicle skip analytics, stat application and saving, but the
        // session stats are still reset below.
        if (!GameManager.instance.playerVehicle.bGhost)
        {
            Analytics.CoinsCollectedInRun(GameData.coinsCollected);
            Analytics.AddCoinsForRun(GameData.coinsCollected, GameData.HasCoinDoubler());
            // The doubled distance is truncated to an int. Example: 640.7 with the doubler gives
            // 1281.
            Analytics.AddDistanceForRun((int)(GameData.travelledDistance * (GameData.HasDistanceDoubler() ? 2f : 1f)), GameData.HasDistanceDoubler());

            GameData.ApplySessionStats();
            GameData.ApplyAchievements();

            GameData.Save(false);
        }

        GameData.ResetSessionStats();

        // The Missions stage needs the combined first/second-run flag check to pass and either a
        // watched replay or an earlier setup of this component.
        state = GameData.GetFlag(GameData.GameFlag.FirstRunComplete | GameData.GameFlag.SecondRunComplete) && (wasWatchingReplay || hasBeenEnabled) ? State.Missions : State.Main;

        if (state == State.Missions)
        {
            if (MissionsSystem.Allowed())
            {
                // These calls may raise the completion and rank-up events handled by
                // PushMissionUpdate. The loop waits until the queue is empty and the dialog is
                // closed.
                MissionsSystem.DoPendingMissionCompletes();
                MissionsSystem.DoPendingRankUps();

                while (missionUpdateQueue.Count > 0 || missionSystemDialog.active)
                {
                    yield return null;
                }
            }
            state = State.Main;
        }

        if (state == State.Main)
        {
			yield return new WaitForSeconds(0.05f);
			SetupMain();
            while (!finishedOnScreen)
                yield return null;

            // The reward offer is skipped during the first runs covered by the flags, and whenever
            // Restart locked the game loop.
            state = (GameData.GetFlag(GameData.GameFlag.FirstRunComplete | GameData.GameFlag.SecondRunComplete) && !gameLoopLocked) ? State.PopupOffer : State.Finished;
        }

        // The fade lasts 0.1 s unless an offer was shown. finishScreen is reset to Home here, so
        // any other destination must be set after this point.
        float fadeTime = 0.1f;
        finishScreen = HUDManager.Screen.Home;
        
        if (state == State.PopupOffer)
        {
            state = State.Missions;

            yield return new WaitForSeconds(0.3f);

            BrakesOffers.ShowAnOffer(popupRewardDialog, ShowFeedbackText, EnableInteraction);

            // Taken right after ShowAnOffer, so it records whether an offer actually appeared or
            // was queued.
            bool showing = popupRewardDialog.active || BrakesOffers.popupRewardOfferQueued;

            while (popupRewardDialog.active || BrakesOffers.popupRewardOfferQueued)
            {
                yield return null;
            }

            state = State.Finished;

            // After a shown offer there is a longer fade and a wait until the transaction status
            // text has been hidden.
            if (showing)
            {
                fadeTime = 0.25f;
                yield return new WaitForSeconds(0.15f);

                while (transactionStatusObj.activeSelf)
                {
                    yield return null;
                }
            }
        }

        if (state == State.Finished)
        {
            EnableInteraction(false);
            GameManager.instance.GameEndProcess();
            // A locked loop restarts immediately with quickStart set, skipping the fade, the
            // interstitial and the screen change.
            if (gameLoopLocked)
            {
                StartScreen.quickStart = true;
                GameManager.instance.Restart(true, true);
            }
            else
            {
                yield return Fader.instance.FadeOut(fadeTime);
                CommonScreen.instance.DisableDistanceLabel();
                CommonScreen.instance.distanceLabel.text = string.Empty;
                AudioManager.instance.ambience.SetActive(false);

                // Going anywhere but Home, or having an onRestart callback pending, delays the
                // interstitial.
                if (finishScreen != HUDManager.Screen.Home || onRestart != null)
                    GameManager.DelayInterstitialAd();

                yield return GameManager.TryShowInterstitial();

                // Across the first two game-overs this sets FirstRunComplete and then
                // SecondRunComplete, one per run, and saves each change.
                if (!GameData.GetFlag(GameData.GameFlag.FirstRunComplete | GameData.GameFlag.SecondRunComplete))
                {
                    HighlightElement.RemoveElement(restartBtn.transform);
                    if (!GameData.GetFlag(GameData.GameFlag.FirstRunComplete))
                    {
                        GameData.SetFlag(GameData.GameFlag.FirstRunComplete);
                    }
                    else if (!GameData.GetFlag(GameData.GameFlag.SecondRunComplete))
                    {
                        GameData.SetFlag(GameData.GameFlag.SecondRunComplete);
                    }

                    GameData.Save(false);
                }
                HUDManager.instance.GoToScreen(finishScreen);
                HUDManager.instance.SetLastScreen(HUDManager.Screen.Home);

                // onRestart is a one-shot callback. It is cleared after running, so it fires for
                // one game-over only.
                if (onRestart != null)
                {
                    onRestart();
                }
                onRestart = null;

                // A fade-in runs here only when the destination is not Home.
                if (finishScreen != HUDManager.Screen.Home)
                {
                    Fader.instance.FadeIn(0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Gathers every reason not to offer into b and offers only when none holds. A run must reach
    /// 500 and either beat 75% of the best or pass 2000. Example: best 3000 and run 2100 passes on
    /// the 2000 rule, while run 1800 is refused.
    /// </summary>
    bool ShouldOfferRevive()
    {
        // The "revives" cloud setting defaults to false, which refuses the offer unless the
        // setting is true.
        bool b = !CloudSettings.GetBoolean("revives", false);
        b |= hasBeenEnabled;
        b |= GameData.GetTotalCoinCount() < COINS_FOR_REVIVE;
        b |= reviveAdQueued;
        b |= (wasChallengingReplay || wasWatchingReplay);

        if (!forceReviveOffer)
        {
            b |= GameData.GetTravelledDistanceTotal() < float.Epsilon;
            b |= GameData.travelledDistance < 500;
            b |= !(GameData.travelledDistance > (GameData.GetTravelledDistanceMax() * 0.75f) || GameData.travelledDistance > 2000);
        }

        // A revive used or declined earlier leaves this at 0 and blocks the offer.
        b |= timesSinceLastRevive.Equals(0);

        return !b;
    }

    /// <summary>
    /// Result 0 is the cancel option, which logs a decline and blocks further offers. Any other
    /// result spends the coins and revives.
    /// </summary>
    void ShowRevivePopup()
    {
        reviveDialog.Show(
        Translation.Get("gameoverscreen.revive"),
            Translation.Format("gameoverscreen.revive.popup.coins", COINS_FOR_REVIVE),
            null,
            false, (result) =>
            {
                if (result == 0)
                {
                    Analytics.RevivePopup(false);
                    timesSinceLastRevive = 0;
                }
                else
                {
                    GameData.SpendCoinsOnRevive(COINS_FOR_REVIVE);
                    Revive();
                }
            }, REVIVE_TIMEOUT, Translation.Get("popup.cancel"), Translation.Get("popup.sure"));
    }

    /// <summary>
    /// The first call also does the one-time setup; every call sets up its run's showing.
    /// </summary>
    void SetupMain()
    {
        Gamepad.SetFirstButtonForNavigation(restartBtn);
        // One-time setup for the component's lifetime. The sign-in handler is added only here and
        // removed in OnDestroy.
        if (!hasBeenEnabled)
        {
            hasBeenEnabled = true;
            forceReviveOffer = false;
            GameCenter_GPGSManager.SignedInEvent += OnUserSignedIn;
        }

        CalculateBestScore();
        // The balance shows the coins this run's map milestones and best paid.
        CommonScreen.instance.UpdateCoinDisplay();
        if (GameCenter_GPGSManager.UserSignedIn)
        {
            Leaderboards.ReportScore(LEADERBOARD_ID, (long)(travelledDistanceLastRound * 1000), true);
            scoreReported = true;
        }

        gpgLeaderboardImage.SetActive(GameCenter_GPGSManager.UserSignedIn);
        gpgSignInImage.SetActive(!GameCenter_GPGSManager.UserSignedIn);

        if (wasWatchingReplay)
        {
            Analytics.GameReplay();
        }
        else
        {
            Analytics.GameOver(travelledDistanceLastRound, wasChallengingReplay);
        }

        // Before the present is due, the text shows the Hours and Minutes parts of the wait, and
        // it shows "READY!" at zero or below. Days are not included, so a 26-hour wait shows 2
        // hours.
        var time = GameData.TimeToNextPresent();
        presentNextRewardText.text = time > TimeSpan.Zero ? Translation.Format("gameoverscreen.tillnextpresent", time.Hours, time.Minutes) : "READY!";

        // The ReplayKit and leaderboard share options are always hidden here. The replay link
        // option depends on the server's answer.
        shareMenuRoot = transform.Find("ShareMenu/Dialog/Options");
        var replayKitShare = shareMenuRoot.Find("ReplayKit").gameObject;
        replayKitShare.SetActive(false);
        var toLeaderboards = shareMenuRoot.Find("ToLeaderboards").gameObject;
        toLeaderboards.SetActive(false);
        var shareReplayObj = shareMenuRoot.Find("ShareReplay").gameObject;
        // The callback may arrive later, so EvaluateShareMenu runs inside it. Removing the
        // listener before adding it avoids stacking handlers across showings.
        CloudConfig.GetReplaySubmitAvailable((canSubmit) =>
        {
            if (canSubmit && !wasWatchingReplay && !BrakesReplayManager.instance.revived)
            {
                shareReplayObj.SetActive(true);
                shareReplayObj.GetComponent<Button>().onClick.RemoveListener(ShareReplayViaLink);
                shareReplayObj.GetComponent<Button>().onClick.AddListener(ShareReplayViaLink);
            }
            else
            {
                shareReplayObj.SetActive(false);
            }

            EvaluateShareMenu();
        });

        // Losing to the ghost offers a retry popup.
        if (wasChallengingReplay && BrakesReplayManager.currentReplay.distance < BrakesReplayManager.ghostReplay.distance)
        {
            ShowRetryGhostPopup();
        }

        GrowAllButtons();

        // During the first runs covered by the flags, the restart button is highlighted after 1 s
        // unless the player has already pressed it.
        if (!GameData.GetFlag(GameData.GameFlag.FirstRunComplete | GameData.GameFlag.SecondRunComplete))
        {
            Global.After(new WaitForSeconds(1f), () => {
                if (!finishedOnScreen)
                    HighlightElement.AddElement(restartBtn.transform);
            });
        }
    }

    /// <summary>
    /// Counts only active buttons under the share options. With none, the share button is hidden.
    /// With exactly one, tapping share invokes it directly. With more, the popup opens. The array
    /// is a snapshot taken when this runs.
    /// </summary>
    void EvaluateShareMenu()
    {
        var buttonsStillActive = shareMenuRoot.GetComponentsInChildren<Button>(false);

        if (buttonsStillActive.Length == 0)
        {
            shareBtnObj.SetActive(false);
            return;
        }

        shareMenuPopup = transform.Find("ShareMenu").GetComponent<PopupDialog>();
        shareFeedbackPopup = transform.Find("ShareFeedback").GetComponent<PopupDialog>();
        shareFeedbackText = shareFeedbackPopup.GetComponentInChildren<Text>(true);
        // Each run's evaluation replaces the last one's listener.
        shareBtnObj.GetComponent<Button>().onClick.RemoveAllListeners();
        shareBtnObj.GetComponent<Button>().onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            if (buttonsStillActive.Length == 1)
            {
                buttonsStillActive[0].onClick.Invoke();
            }
            else
            {
                shareMenuPopup.Show();
            }
        });
        shareBtnObj.SetActive(true);
    }

    /// <summary>
    /// One queued mission or rank-up notice. The icon is always null here.
    /// </summary>
    struct MissionSystemUpdateStub
    {
        public string description;
        public Sprite icon;
        public bool isMission;
        public Action onReward;
        public MissionSystemUpdateStub(MissionsSystem.CompletionStubContainer stub, bool isMission)
        {
            this.description = stub.desc;
            this.isMission = isMission;
            this.onReward = stub.onComplete;
            this.icon = null;
        }
    }
    /// <summary>
    /// A stack, so notices waiting behind an open dialog show newest first. Example: A is open
    /// while B and then C arrive, so C shows before B.
    /// </summary>
    Stack<MissionSystemUpdateStub> missionUpdateQueue = new Stack<MissionSystemUpdateStub>();
    void OnRankUp(MissionsSystem.CompletionStubContainer stub)
    {
        PushMissionUpdate(new MissionSystemUpdateStub(stub, false));
    }

    void MissionCompleted(MissionsSystem.CompletionStubContainer stub)
    {
        PushMissionUpdate(new MissionSystemUpdateStub(stub, true));
    }

    /// <summary>
    /// Shows the update at once if the dialog is free, and otherwise stacks it for
    /// ProcessMissionResult.
    /// </summary>
    void PushMissionUpdate(MissionSystemUpdateStub update)
    {
        if (!missionSystemDialog.active) ShowMissionSystemUpdate(update);
        else missionUpdateQueue.Push(update);
    }

    void MissionCoinsAwarded(int quantity)
    {
        CoinBlinger.instance.SpawnBling(Vector2.zero, quantity);
    }

    /// <summary>
    /// The English titles double as translation keys. The same handler runs for any button result.
    /// </summary>
    void ShowMissionSystemUpdate(MissionSystemUpdateStub update)
    {
        string title = Translation.Get(update.isMission ? "Mission Complete!" : "Rank Up!");

        Action<int> result = (r) => {
            ProcessMissionResult(update);
        };

        missionSystemDialog.Show(title, update.description, update.icon, update.isMission, result, Translation.Get("popup.okay"));
    }

    /// <summary>
    /// Runs the reward action, which is not null-checked, and then shows the next stacked notice if
    /// there is one.
    /// </summary>
    void ProcessMissionResult(MissionSystemUpdateStub stub)
    {
        stub.onReward();

        if (missionUpdateQueue.Count > 0)
        {
            StartCoroutine(QueueNextMissionPopup());
        }
    }

    /// <summary>
    /// Waits one frame so the next dialog opens after the current result callback has returned.
    /// </summary>
    IEnumerator QueueNextMissionPopup()
    {
        yield return null;

        ShowMissionSystemUpdate(missionUpdateQueue.Pop());
    }

    /// <summary>
    /// Also given to BrakesOffers as its feedback callback. Auto-dismiss hides the text after 2 s
    /// of real time, unaffected by time scale.
    /// </summary>
    void ShowFeedbackText(string msg, bool autoDismiss = true)
    {
        ToggleTransactionStatusText(true);
        transactionStatusText.text = msg;
        if (autoDismiss)
        {
            StartCoroutine(TimedStatusDismiss());
        }
    }

    IEnumerator TimedStatusDismiss()
    {
        yield return new WaitForSecondsRealtime(2f);
        transactionStatusObj.SetActive(false);
    }

    void ToggleTransactionStatusText(bool active)
    {
        transactionStatusObj.SetActive(active);
    }

    void ShowSharingFeedback(string msg)
    {
        shareFeedbackText.text = msg;
        shareFeedbackPopup.Show();
    }

    void HideSharingFeedback()
    {
        shareFeedbackPopup.Dismiss();
    }

    /// <summary>
    /// The title is always "Error". The caller supplies the result handler and the option labels.
    /// </summary>
    void ShowSharingErrorMsg(string message, Action<int> result, params string[] options)
    {
        dynamicDialog.Show("Error", message, result, options);
    }

    void ShareStoredLink()
    {
        ChallengeScreen.GenerateAndShareLink(this.replayShareURL, this.replayShareSubject, this.replayShareBody, shareBtnObj.transform);
    }

    /// <summary>
    /// Downloaded replays are not shared. In the confirm dialog, result 0 is yes, which reuses an
    /// existing link or uploads.
    /// </summary>
    void ShareReplayViaLink()
    {
		if (BrakesReplayManager.currentReplay.WasDownloaded)
		{
			return;
		}

		dynamicDialog.Show(null, Translation.Get("gameoverscreen.challengeyourfriends"), (result) =>
        {
            if (result == 0)
            {
                if (alreadyHasShareURL)
                {
                    Analytics.SharedReplay(true);
                    ShareStoredLink();
                }
                else
                {
                    StartCoroutine(ShareReplay());
                }
            }
        }, Translation.Get("startscreen.xPromotion.yes"), Translation.Get("startscreen.xPromotion.no"));
    }

    /// <summary>
    /// Hides the upload feedback and re-enables interaction whether the chain succeeded or failed.
    /// </summary>
    IEnumerator ShareReplay()
    {
        yield return StartCoroutine(ShareReplayCo());

        HideSharingFeedback();
        EnableInteraction(true);
    }

    /// <summary>
    /// Chains the server steps. It asks for a submit URI with the replay size and MD5, sends a GET
    /// to that URI for init, uploads the replay to "upload", forwards the upload response to
    /// "onUploaded", and reads "url" from the reply. Each step sets done true on entry and false
    /// when it issues the next request, so the wait loop ends at whichever step stops the chain.
    /// </summary>
    IEnumerator ShareReplayCo()
    {
        BrakesReplayManager.NotifyOnGameEnd();

        bool done = true;

        Dictionary<string, object> process = null;

        // The callbacks are declared first so that earlier lambdas can reference later ones. Each
        // variable is assigned before its callback can run.
        Action<string> onSubmitUriReady = null;
        Action<DraranorHttp> onInit = null;
        Action<DraranorHttp> onUploaded = null;
        Action<DraranorHttp> onConfirmed = null;

        byte[] replay = BrakesReplayManager.currentReplay.SaveDataToMemory();

        using (MD5 md5 = MD5.Create())
        {
            byte[] replay_md5 = md5.ComputeHash(replay);

            onSubmitUriReady = (string shareUrl) =>
            {
                done = true;
                if (string.IsNullOrEmpty(shareUrl))
                {
                    ShowSharingErrorMsg("No Server Found", null, Translation.Get("popup.okay"));
                    return;
                }

                DraranorHttp http = DraranorHttp.Request("GET", shareUrl);
                http.onResponse = onInit;
                done = false;
            };

            onInit = (http) =>
            {
                done = true;
                if (http.errorMessage != null || string.IsNullOrEmpty(http.text))
                {
                    switch (http.webException)
                    {
                        case System.Net.WebExceptionStatus.NameResolutionFailure:
                            ShowSharingErrorMsg("Could not resolve server address", null, Translation.Get("popup.okay"));
                            break;

                        case System.Net.WebExceptionStatus.ConnectFailure:
                            ShowSharingErrorMsg("Connection failure", null, Translation.Get("popup.okay"));
                            break;

                        case System.Net.WebExceptionStatus.Timeout:
                            ShowSharingErrorMsg("Connection timed out", null, Translation.Get("popup.okay"));
                            break;

                        default:
                            ShowSharingErrorMsg("Can't connect to server.", null, Translation.Get("popup.okay"));
                            break;
                    }
                    return;
                }

                process = MiniJSON.Json.Deserialize(http.text) as Dictionary<string, object>;
                object upgrade;
                if (process != null && process.TryGetValue("upgrade", out upgrade))
                {
                    // Anything but a boolean false blocks the upload. Example: "upgrade": false
                    // continues, while a string is translated and shown with a store button.
                    if (!(upgrade is bool) || (bool)upgrade)
                    {
                        string msg = (upgrade is string) ? Translation.Str((string)upgrade) : "You need to be on the latest version to use this feature";
                        ShowSharingErrorMsg(msg, (result) =>
                        {
                            if (result == 0)
                            {
                                Global.GoToStore();
                            }
                        }, Translation.Get("onlinereplays.update"));
                        return;
                    }
                }

                object error;
                if (process != null && process.TryGetValue("error", out error))
                {
                    string msg = (error is string) ? Translation.Str((string)error) : "Server refused upload.";
                    ShowSharingErrorMsg(msg, null, Translation.Get("popup.okay"));
                    return;
                }

                object uploadUrl;
                if (process == null || !process.TryGetValue("upload", out uploadUrl))
                {
                    ShowSharingErrorMsg("Bad init response.", null, Translation.Get("popup.okay"));
                    return;
                }

                // The raw replay bytes go to the upload URL supplied by the init reply.
                DraranorHttp uploadHttp = DraranorHttp.Request(uploadUrl, replay, "application/binary");
                uploadHttp.onResponse = onUploaded;
                ShowSharingFeedback(Translation.Get("onlinereplays.uploadingreplay"));
                done = false;
            };

            onUploaded = (http) =>
            {
                done = true;
                // Check if server returned an error on upload
                if (http.errorMessage != null)
                {
                    // process is non-null here, because this callback is attached only after init
                    // parsed a reply containing "upload".
                    object onError;
                    if (process.TryGetValue("onError", out onError))
                    {
                        // Sends the error text to the "onError" endpoint. The response is ignored.
                        DraranorHttp.Request(onError, System.Text.Encoding.UTF8.GetBytes(http.errorMessage), "text/plain");
                    }

                    ShowSharingErrorMsg("Error - upload failed", null, Translation.Get("popup.okay"));
                    return;
                }

                object onUploadedUrl;
                if (!process.TryGetValue("onUploaded", out onUploadedUrl))
                {
                    ShowSharingErrorMsg("Error", null, Translation.Get("popup.okay"));
                    return;
                }

                // Forwards the upload response with its content type: the text as UTF-8 when
                // present, and the raw bytes otherwise.
                byte[] req = (http.text != null) ? System.Text.Encoding.UTF8.GetBytes(http.text) : http.bytes;
                DraranorHttp onUploadedHttp = DraranorHttp.Request(onUploadedUrl, req, http.response.ContentType);
                onUploadedHttp.onResponse = onConfirmed;
                ShowSharingFeedback(Translation.Get("onlinereplays.verifying"));
                done = false;
            };

            onConfirmed = (http) =>
            {
                done = true;
                if (http.errorMessage != null || string.IsNullOrEmpty(http.text))
                {
                    ShowSharingErrorMsg("Error", null, Translation.Get("popup.okay"));
                    return;
                }
                Dictionary<string, object> result = MiniJSON.Json.Deserialize(http.text) as Dictionary<string, object>;

                object error;
                if (result != null && result.TryGetValue("error", out error))
                {
                    string msg = (error is string) ? Translation.Str((string)error) : "Error validating upload.";
                    ShowSharingErrorMsg(msg, null, Translation.Get("popup.okay"));
                    return;
                }

                object urlObj;
                if (result == null || !result.TryGetValue("url", out urlObj))
                {
                    ShowSharingErrorMsg("Error - Bad confirm response.", null, Translation.Get("popup.okay"));
                    return;
                }

                // Subject and body start from the defaults and are replaced by any server-supplied
                // values.
                replayShareURL = urlObj as string;
                replayShareSubject = "Faily Brakes";
                replayShareBody = "Check out my score in Faily Brakes! {0}";

                if (result.TryGetValue("subject", out urlObj))
                {
                    replayShareSubject = urlObj as string;
                }

                if (result.TryGetValue("body", out urlObj))
                {
                    replayShareBody = urlObj as string;
                }

                Analytics.SharedReplay(false);
                ShareStoredLink();
            };

            done = false;
            ShowSharingFeedback(Translation.Get("onlinereplays.contactingserver"));
            // Starts the chain. The loop below polls done once per frame until a step stops the
            // chain.
            CloudConfig.GetReplaySubmitUri(replay.Length, replay_md5, onSubmitUriReady);

            while (!done)
                yield return null;
        }
    }

    void ShowRetryGhostPopup()
    {
        retryGhostDialog.Show((result) =>
        {
            // Option 1 races the ghost again. Any other result just closes the popup.
            if (result == 1)
            {
                RaceLastGhost();
            }
        });
    }

    CanvasGroup cg;
    /// <summary>
    /// The CanvasGroup is fetched on first use. Its interactable flag gates every control on the
    /// screen.
    /// </summary>
    void EnableInteraction(bool enable)
    {
        if (cg == null)
            cg = GetComponent<CanvasGroup>();

        cg.interactable = enable;
        if (enable)
        {
            RefreshButtonsForNavigation();
        }
    }

    /// <summary>
    /// Static HUD destination used at the end of UpdateState. It is reset to Home on each showing.
    /// </summary>
    public static HUDManager.Screen finishScreen = HUDManager.Screen.Home;

    /// <summary>
    /// Fetched in Awake and re-enabled in every OnEnable so the fade-in plays again.
    /// </summary>
    Animator fadeInAnimator;

    public static System.Action onRestart;
}
