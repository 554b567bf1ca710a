/*
 * Builds the home menu and keeps it in step with the world map, notifications and store purchases.
 * Awake finds the child objects and wires each menu button to fade out, switch the HUD screen
 * inside the fade callback, and fade back in. OnEnable subscribes to map, notification and store
 * events, then shows either the update lock or the world map at a chosen location. OnDisable
 * unsubscribes, remembers the map's current theme index and closes the map. A status text reports
 * store transaction states and hides itself after two seconds.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

public class HomeScreen : MonoBehaviour
{
	/// <summary>
	/// Map location to open. It is -1 until OnEnable chooses one, and afterwards OnDisable stores
	/// the map's current theme index so the next open returns there.
	/// </summary>
	private int openThisLocation = -1;
	
	private NotificationArea notificationArea;

	private Button settingsButton;
	private Button iapShopButton;
	private Button notificationsButton;
	
	private GameObject mainObj;
	private GameObject updateLock;
	private Text notificationsIndicator;
	
	/// <summary>
	/// Reset to true in Awake and cleared after the first map open, so the saved theme preference
	/// is consulted only on the first successful OnEnable after Awake.
	/// </summary>
	public static bool firstOpen = true;
	public const float FADER_TIME = 0.1f;
	
	void Awake()
	{
		firstOpen = true;

		// Created here because Awake runs before OnEnable, which subscribes notificationPopup.Show
		// and needs a non-null dialog.
		notificationPopup = new DynamicDialog(HUDManager.instance.transform.root.Find("DynamicDialog"));

		mainObj = transform.Find("Main").gameObject;
		updateLock = transform.Find("UpdateLock").gameObject;
		// The update lock panel's own button sends the player to the store.
		updateLock.Get<Button>().onClick.AddListener(() =>
		{
			Global.GoToStore();
		});

		updateLock.Get<Text>("version").text = Translation.Format("common.version", Application.version);

		var buttons = mainObj.transform;

		var missionsButton = buttons.Get<Button>("Missions");
		// The missions button is shown only when MissionsSystem allows missions.
		missionsButton.gameObject.SetActive(MissionsSystem.Allowed());
		missionsButton.onClick.AddListener(() =>
		{ 
			
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

			// The screen switch happens inside the fade-out callback, so the change is hidden
			// while the screen is faded.
			Fader.instance.FadeOut(FADER_TIME, false, () =>
			{ 
				HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
				Fader.instance.FadeIn(FADER_TIME);
			});
		});

		notificationArea = buttons.Find("NotificationArea").GetComponent<NotificationArea>();
		// Tapping the dimmer behind the drawer closes it.
		buttons.Find("NotificationArea/ScreenDimmer").GetComponent<Button>().onClick.AddListener(CloseNotificationDrawer);
		notificationsButton = buttons.Find("NotificationsButton").GetComponent<Button>();
		notificationsButton.onClick.AddListener(() =>
		{ 
			OpenNotificationDrawer();
		});
		notificationsIndicator = buttons.Find("NotificationsButton/Counter/text").GetComponent<Text>();

		settingsButton = buttons.Find("SettingsButton").GetComponent<Button>();
		settingsButton.onClick.AddListener(() =>
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		 	Fader.instance.FadeOut(FADER_TIME, false, () =>
			{ 
				HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
				Fader.instance.FadeIn(FADER_TIME);
			});
		});

		StoreManager.EnableAppReceiptRefresh();

		iapShopButton = buttons.Find("IAPShopButton").GetComponent<Button>();
		iapShopButton.onClick.AddListener(() =>
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		 	Fader.instance.FadeOut(FADER_TIME, false, () =>
			{ 
				HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop);
				Fader.instance.FadeIn(FADER_TIME);
			});
		});

		// Sets the button's visibility and counter from the notifications already present.
		RefreshNotificationButton();

		transactionStatusObj = transform.Find("TransactionStatus").gameObject;
		transactionStatusText = transactionStatusObj.transform.Find("Text").GetComponent<Text>();
	}

	void OnEnable()
	{
		WorldMap.onLockedState += OnMapLocked;
		
		DraranorMessages.notificationAdded += OnNotificationAdded;
		DraranorMessages.notificationRemoved += OnNotificationRemoved;

		DraranorMessages.showPopup += notificationPopup.Show;

		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;

		// When the game version is locked, only the update panel shows, the map is not opened, and
		// firstOpen stays true.
		if (GameManager.gameVersionLocked)
		{
			Fader.instance.SetFadeLevel(0.0f);
			updateLock.SetActive(true);
			mainObj.SetActive(false);
			CommonScreen.instance.HideUI();
		}
		else
		{
			if (firstOpen) // first open - open to last viewed if it's still valid, otherwise start at 0
			{
				int preference = ThemeInfo.GetThemePreference();
				int preferenceIdx = ThemeMapDatabase.instance.GetMapIndex(preference);
				int lastunlockedmap = ThemeMapDatabase.instance.GetIndexOfLastUnlockedTheme();
                int altMapIdx = -1;

                // Example: preference index 3 with last unlocked index 5 opens 3 directly, while
                // index 7 with the same limit falls to the seasonal check below.
                if (preferenceIdx >= 0 && preferenceIdx <= lastunlockedmap)
                {
                    openThisLocation = preferenceIdx;
                }
                else if (preferenceIdx >= 0 && preferenceIdx < ThemeMapDatabase.instance.content.Length) // is this a seasonal theme?
                {
                    var data = ThemeMapDatabase.instance.content[preferenceIdx];

                    // test seasonal override
                    var realPostcard = Seasons.ReverseThemeHijack(data);
                    // Casting both sides to object forces reference equality, so the match is the
                    // exact entry; -1 means the reversed postcard is not in content.
                    altMapIdx = Array.FindIndex(ThemeMapDatabase.instance.content, (otherData) => { return (object)otherData == (object)realPostcard; });

                    // If the counterpart, for example at index 2, is unlocked, the preference
                    // index itself (7) is opened.
                    if (altMapIdx >= 0 && altMapIdx<= lastunlockedmap) // something else instead?
                    {
                        openThisLocation = preferenceIdx;
                    }
                }

				
				// Reached when the preference index is -1, lies past the content array, or is
				// locked with no unlocked counterpart; the stored preference is also reset to 0.
				if (openThisLocation == -1) // we didn't find anything, so we've got to start at 0
				{
					openThisLocation = 0;
					ThemeInfo.SetThemePreference(0);
				}
			}

			WorldMap.instance.OpenMap(openThisLocation);
			firstOpen = false;
		}

	}

	void OnDisable()
	{
		WorldMap.onLockedState -= OnMapLocked;
		DraranorMessages.notificationAdded -= OnNotificationAdded;
		DraranorMessages.notificationRemoved -= OnNotificationRemoved;

		DraranorMessages.showPopup -= notificationPopup.Show;

		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;

		// Hides any status message and stops pending dismiss timers, so neither carries over to
		// the next time the screen opens.
		ToggleTransactionStatusText(false);

		StopAllCoroutines();

		// Stored before the map is closed; the next OnEnable opens this index unless firstOpen is
		// set again.
		openThisLocation = WorldMap.instance.GetLocationPostcardThemeIdx();
		WorldMap.instance.CloseMap();
	}

	void Update()
	{
		// Back first closes an open notification drawer; only with the drawer closed and the map
		// at its root UI does it send the app to the OS home screen.
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			if (notificationArea.gameObject.activeSelf)
			{
				CloseNotificationDrawer();
			}
			else if (WorldMap.instance.isAtRootUI)
			{
				// back out to the OS homecreen if we're in the App
				using (var up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					using (var currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity"))
					using (var homeIntent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN"))
					{
						// addCategory returns a Java object reference that is disposed at once;
						// the using blocks release the other references.
						homeIntent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME").Dispose();
						currentActivity.Call("startActivity", homeIntent);
					}
				}

			}
		}
	}

	private void OnMapLocked(bool locked)
	{
		mainObj.SetActive(!locked); // hide the menu ui while in the store room
	}

	private void OpenNotificationDrawer()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);

		notificationArea.gameObject.SetActive(true);
		// The button stays hidden while the drawer is open, and CloseNotificationDrawer restores
		// it through RefreshNotificationButton.
		notificationsButton.gameObject.SetActive(false);
	}

	private void CloseNotificationDrawer()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);

		notificationArea.gameObject.SetActive(false);
		RefreshNotificationButton();
	}

	private void OnNotificationAdded(DraranorMessages.Notification note)
	{
		 RefreshNotificationButton();
	}
	private void OnNotificationRemoved()
	{
		 // The drawer closes itself once the last notification is removed, which also hides the
		 // button because the count is 0.
		 if (DraranorMessages.GetNotificationsCount() < 1)
		 {
			 CloseNotificationDrawer();
		 }
	}

	private void RefreshNotificationButton()
	{
		int notificationsCount = DraranorMessages.GetNotificationsCount();
		// The button shows only with at least one notification, and the counter shows the raw
		// count.
		notificationsButton.gameObject.SetActive(notificationsCount > 0);
		notificationsIndicator.text = notificationsCount.ToString();
	}

#region IAP
	private CanvasGroup cg;
	private GameObject transactionStatusObj;
	private Text transactionStatusText;
	private DynamicDialog notificationPopup;

	private void EnableInteraction(bool on)
	{
		// The parent CanvasGroup is looked up on first use and cached.
		if (cg == null)
		{
			cg = transform.parent.GetComponent<CanvasGroup>();
		}
		cg.interactable = on;
	}

	private void StartTransaction(string product)
	{
		// Input stays disabled until OnTransactionUpdate reports a state other than Purchasing.
		EnableInteraction(false);
		StoreManager.RequestProductPayment(product);
	}

	private void ToggleTransactionStatusText(bool active)
	{
		transactionStatusObj.SetActive(active);
	}

	private void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
	{
		// Purchasing keeps input disabled and shows a status message, while every other state
		// re-enables input.
		if (state == StoreManager.SKPaymentTransactionState.Purchasing)
		{
			ToggleTransactionStatusText(true);
			transactionStatusText.text = Translation.Get("iap.purchasing");
			EnableInteraction(false);
		}
		else
		{
			EnableInteraction(true);
			// Deferred, Purchased, Failed and Canceled each show a message that TimedStatusDismiss
			// hides after two seconds, with Canceled using the failure text; any other state only
			// re-enables input.
			if (state == StoreManager.SKPaymentTransactionState.Deferred)
			{
				ToggleTransactionStatusText(true);
				transactionStatusText.text = Translation.Get("iap.transactiondeferred");
				StartCoroutine(TimedStatusDismiss());
			}
			else if (state == StoreManager.SKPaymentTransactionState.Purchased)
			{
				ToggleTransactionStatusText(true);
				transactionStatusText.text = Translation.Get("iap.purchasesuccessful");
				StartCoroutine(TimedStatusDismiss());
			}
			else if (state == StoreManager.SKPaymentTransactionState.Failed)
			{
				ToggleTransactionStatusText(true);
				transactionStatusText.text = Translation.Get("iap.transactionfailed");
				StartCoroutine(TimedStatusDismiss());
			}
			else if (state == StoreManager.SKPaymentTransactionState.Canceled)
			{
				ToggleTransactionStatusText(true);
				transactionStatusText.text = Translation.Get("iap.transactionfailed");
				StartCoroutine(TimedStatusDismiss());
			}
		}
	}

	private IEnumerator TimedStatusDismiss()
	{
		// Each started coroutine hides the status object after its own two seconds, even if a
		// newer message is showing.
		yield return  new WaitForSeconds(2.0f);
		transactionStatusObj.SetActive(false);
	}
#endregion 
}
