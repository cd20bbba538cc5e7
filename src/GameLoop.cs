/*
 * Drives the hotel scene. Awake resets static state and rebuilds it through reflection. Initialize
 * then runs a staged coroutine that sets up the managers, reports loading progress and reveals the
 * scene from behind the cloud cover. The State value decides what may happen: visits to the
 * player's own hotel or an NPC hotel are accepted only in Started, switch to LoadingHotel while
 * the hotel is swapped, and end back in Started. Update ticks hints only while Started, and runs
 * timers and networking every frame. Pausing the app schedules local notifications and saves;
 * resuming cancels them.
 */
using UnityEngine;
using System.Collections;
using System.Reflection;
using System;
using System.Linq;
using System.Collections.Generic;

using Notifications;
using Notifications.iOS;
using Notifications.Android;

using Lean;

using DG.Tweening;
using CollectionExtensions;

using King.Config;
using Config = King.Config.Config;

using HotelHero;
using SimpleUi;

public class GameLoop : MonoBehaviour, ISceneController
{
	/// <summary>
	/// Implicit numbering gives Started 1 and LoadingHotel 2, so Max = 3 sits one past the last
	/// real state.
	/// </summary>
	public enum State
	{
		Default = 0,
		Started,
		LoadingHotel,
		Max = 3,
	}
	/// <summary>
	/// Set only inside this class; Update and the visit methods read it to decide whether hints
	/// tick and whether a hotel switch may begin.
	/// </summary>
	public State 	state { get; private set; }
	
	public CheatsManager cheatsManager;
	public ResourceIconsManager iconsManager;
	public HUDElementsVisibilityManager hudManager;
	public HotelTouchManager hotelTouchManager;
	public PlayerDataManager playerDataManager;
	public HotelManager hotelManager;
	public HotelBasementManager hotelBasementManager;
	public OverviewUIController overviewController;
	public RoomServiceController roomserviceController;
	public DecoInventoryManager decoInventoryManager;
	public NPCHotelSceneController npcSceneController;
	public CameraCloudsController cameraCloudsController;
	public Camera worldCamera;
	
	public bool flushSave = false;
	
	/// <summary>
	/// Each object listed here is switched on in Awake, before any initialization runs.
	/// </summary>
	[SerializeField]
	private GameObject[] ActiveAtStart;

	private TimerManager timerManager;

	//Game Init Logging
	public static bool logGameInit = false;	
	
	/// <summary>
	/// Raised by DoInitializationCoroutine with the loading text and the fractions 0.5, 0.75 and 1.
	/// The empty delegate lets it be invoked with no subscribers and no null check.
	/// </summary>
	public event Action<ISceneController, string, float> OnInitializeProgress = delegate { };
	private static Action<ISceneController, string, float> lf;
	
	void OnDestroy()
	{
		// Stops the initialization, opening and reload coroutines so none of them keeps running
		// against this object after destruction.
		StopAllCoroutines();
	}
	
	void Awake() 
	{
		// Cleaning runs before init so static state left from an earlier load is reset first. For
		// example, LeanTouch's finger lists are nulled by StaticCleanLeanTouch and then recreated
		// by StaticInitLeanTouch.
		GameLoop.StaticCleanAll();
		GameLoop.StaticInitAll();

		timerManager = TimerManager.Instance;
		
		foreach (GameObject activeObject in ActiveAtStart)
		{
			activeObject.SetActive(true);
		}
		
		// Visits are refused until DoOpeningWithDelay moves this to Started.
		state = State.Default;

		// Flush existing notifications
		Notifications.NotificationManager.CancelAll();
	}
	
	
	/*/ --- INITIALIZATION HANDLING --- /*/
	
	public void Initialize()
	{
		// State stays Default until this coroutine chain reaches DoOpeningWithDelay.
		StartCoroutine(DoInitializationCoroutine());
	}
	
	/// <summary>
	/// These defaults equal 12*60*60 and 24*60*60, the same fallbacks used when the config has no
	/// entry; ScheduleNotifications reads them.
	/// </summary>
	private int _timedNotificationDelay_a = 43200;
	private int _timedNotificationDelay_b = 86400;
	
	//----------------------Initialize
	IEnumerator DoInitializationCoroutine()
	{
		string loadingString = TextManager.Instance.GetText("game-init_loading");
		// Player data loads first, and deco used-quantities are zeroed before RebuildHotel.
		// ReloadPlayer uses the same sequence.
		playerDataManager.Initialize();
		
		DecoInventory.Instance.ResetAllDecoUsedQuantity();
		RebuildHotel();
		roomserviceController.Initialize();
		OnInitializeProgress(this, loadingString, 0.5f);
		// The short waits let the loading screen show each progress step, about 0.75 seconds in
		// total before the opening coroutine adds its own 0.7.
		yield return new WaitForSeconds(0.25f);

		hudManager.Initialize(hotelBasementManager, worldCamera, hotelTouchManager);
		TelegramController.Instance.Initialize(hotelManager, iconsManager, overviewController);
		decoInventoryManager.Initialize(DecoInventory.Instance);
		cheatsManager.Initialize(playerDataManager, hotelManager);
		OnInitializeProgress(this, loadingString, 0.75f);
		yield return new WaitForSeconds(0.25f);

		ProgressionModel.Instance.UpdateHotelStarRating();

		// Making sure the game is completing FTUE before showing unwanted popups 
		if(String.IsNullOrEmpty(GameConfig.FTUEKey))
		{
			// Removing before adding keeps one subscription, even if initialization runs more than
			// once.
			ProgressionModel.Instance.OnLevelUpdate -= OnLevelUp;
			ProgressionModel.Instance.OnLevelUpdate += OnLevelUp;
		}
		
		// The scene starts covered and non-interactive (clouds on, icons off, touch off, HUD
		// hidden) until DoOpeningWithDelay lifts the cover.
		cameraCloudsController.gameObject.SetActive(true);
		ResourceIconsManager.SetIconsEnabled(false);
		hotelTouchManager.enabled = false;
		hudManager.HideAll();
		
		HintSystem.Initialize();
		TutorialGameActions.Instance.Initialize();
		
		//DOTWEEN initialization
		DOTween.Init(true, true, LogBehaviour.ErrorsOnly);
		
		#region Timed Notifications (that does not follow changes in Live Ops, therefore not done inside of NotificationManager
		// Read only here, so config changes after initialization do not change the timed
		// notifications.
		_timedNotificationDelay_a = GameConfig.Instance.settings.GetAs<string, object, int>("timed_notification_delay_a", 12 * 60 * 60);
		_timedNotificationDelay_b = GameConfig.Instance.settings.GetAs<string, object, int>("timed_notification_delay_b", 24 * 60 * 60);
		#endregion
		
		yield return new WaitForSeconds(0.25f);
		OnInitializeProgress(this, loadingString, 1f);
		
		// Started as a separate coroutine, so this one ends right after reporting progress 1.
		StartCoroutine(DoOpeningWithDelay(0.7f));
	}
	
	private void RebuildHotel()
	{
		// Clean comes before each Initialize, so both the first load and ReloadPlayer start from
		// an emptied hotel manager.
		hotelManager.Clean();
		UberDebug.LogChannel("Game Init", "HotelManager.Initialize()");
		hotelManager.Initialize(overviewController, roomserviceController, hotelTouchManager, iconsManager);
	}
	
	IEnumerator DoOpeningWithDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		// Started is set one frame before the cloud cover is removed.
		state = State.Started;
		yield return null;
		cameraCloudsController.SetCover(false);
		
		// When the tutorial overrides controls, the HUD, icons and touch stay in the hidden state
		// set during initialization.
		if(!HintSystem.overrideInteractionControls)//can be overrided by tutorial manager for the tutorial sequence beginning
		{
			yield return new WaitForSeconds(0.5f);	
			hudManager.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
			ResourceIconsManager.SetIconsEnabled(true);
			hotelTouchManager.enabled = true;
		}
	}
	
	
	/*/ --- CONTEXT: PLAYER'S HOTEL --- /*/
	
	public void VisitSelf(bool withTransition)
	{
		// Ignored in Default and LoadingHotel, so a request made while a hotel is loading does
		// nothing.
		if(state != State.Started)
			return;

		// The current data already reports as the player's own, so there is nothing to reload.
		if(playerDataManager.IsPlayer()) 
			return;
		
		state = State.LoadingHotel;
		hudManager.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.NONE_VISIBLE);
		ResourceIconsManager.SetIconsEnabled(false);
		HotelTouchManager.Instance.enabled = false;
		float delay = 0f;
		
		// With a transition, the cloud cover is shown before the reload starts.
		if(withTransition)
		{
			cameraCloudsController.SetCover(true);
			delay = 1f;
		}
		
		StartCoroutine(ReloadPlayer(delay));
	}
	
	IEnumerator ReloadPlayer(float delay)
	{
		yield return new WaitForSeconds(1f);
		playerDataManager.LoadPlayerData();
		DecoInventory.Instance.ResetAllDecoUsedQuantity();
		RebuildHotel();	// We cant have recycled rooms npc needs the same id as the self. 
		yield return new WaitForSeconds(0.5f);
		hudManager.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
		ResourceIconsManager.SetIconsEnabled(true);
		HotelTouchManager.Instance.enabled = true;
		// State returns to Started here, and DoOpeningWithDelay sets it again and lifts the clouds
		// after 0.7 seconds.
		state = State.Started;
		StartCoroutine(DoOpeningWithDelay(0.7f));
		
		// Dispatched right after the opening coroutine is started, not after it finishes.
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.VISITED_PLAYER);
	}
	
	
	/*/ --- CONTEXT: SOMEONE ELSE'S HOTEL --- /*/
	
	public void VisitNPC(bool withTransition)
	{
		if(state != State.Started)
			return;

		// From an NPC hotel, a request to visit an NPC becomes a return to the player's own hotel.
		if(!playerDataManager.IsPlayer())
		{
			VisitSelf(withTransition);
			return;
		}
		
		state = State.LoadingHotel;
		hudManager.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.NONE_VISIBLE);
		ResourceIconsManager.SetIconsEnabled(false);
		HotelTouchManager.Instance.enabled = false;
		float delay = 0f;
		
		if(withTransition)
		{
			cameraCloudsController.SetCover(true);
			delay = 1f;
		}
		
		// Unsubscribing before subscribing keeps a single handler, and the handler removes itself
		// when called, so it fires once per visit.
		npcSceneController.OnInitializeCompleted -= HandleNpcSceneController_OnInitializeCompleted;
		npcSceneController.OnInitializeCompleted += HandleNpcSceneController_OnInitializeCompleted;
		npcSceneController.Initialize(delay);
	}
	
	void HandleNpcSceneController_OnInitializeCompleted()
	{
		npcSceneController.OnInitializeCompleted -= HandleNpcSceneController_OnInitializeCompleted;
		// NPC hotels use their own HUD mode. Icons and hotel touch are not re-enabled on this
		// path.
		hudManager.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.VIEW_NPC_HOTEL);
		cameraCloudsController.SetCover(false);
		state = State.Started;
		
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.VISITED_NPC);
	}

	void Update()
	{		
		// Only Started ticks the hint system; the other states do nothing here.
		switch(state)
		{
			case State.Started:
				HintSystem.Update();
				break;
					
			case State.Default:
			case State.LoadingHotel:
			default:
				break;
		}

		// Timers and networking are skipped until the player data manager reference exists.
		if(null == playerDataManager) {
			return;
		}

		// Timers advance only while the player's own hotel is loaded, so they do not tick during
		// NPC visits.
		if(playerDataManager.IsPlayer() && timerManager != null) {
			timerManager.Update();
		}
		Network.Update();
	}

	public void SaveGame() {
		// Unity's overloaded bool conversion makes this false for a missing or destroyed manager.
		if(playerDataManager) {
			playerDataManager.Save();
		}
	}

	void OnApplicationPause(bool pauseStatus)
	{
		Debug.Log("Paused..." + pauseStatus);
		// Going to the background schedules reminders and then saves; coming back clears pending
		// notifications with CancelAll.
		if(pauseStatus)
		{
			ScheduleNotifications();
			SaveGame();
		}
		else
		{
			UnscheduleNotifications();
		}
	}

	private void ScheduleNotifications()
	{
		// Only a production with more than 1 unit of time left gets a notification, and its
		// returned id is kept in PlayerPrefs.
		if (Refinements.LatestProductionProduct != null && Refinements.LatestProductionProduct.GetTimeLeft(true) > 1.0f)
		{
			// Picks text variant A or B with even odds.
			StringConsts.Notifications.NotificationType notificationType = UnityEngine.Random.Range(0.0f, 1.0f) >= 0.5f ? StringConsts.Notifications.NotificationType.REFINMENT_READY_A : StringConsts.Notifications.NotificationType.REFINMENT_READY_B;
			int notId = Notifications.NotificationManager.Send(Refinements.LatestProductionProduct.GetTimeLeft(true), notificationType, string.Empty, string.Empty);
			PlayerPrefs.SetInt(StringConsts.Notifications.PRODUCTION_NOTIFICATION_ID, notId);
		}
		string notificationText;
		string guestName = string.Empty;
		float time = float.MaxValue;
		int guestId = -1;
		// Finds the guest with the smallest positive checkout time. For example, timers of 30, 0
		// and 10 select the guest at 10. If none is positive, guestId stays -1 and no guest
		// notification is sent.
		foreach (int guest in GuestRoom.GuestsInRooms.Keys)
		{
			float timeLeft = GuestRoom.CheckOutTimerForGuest(guest).timeLeft;
			if (timeLeft > 0 && timeLeft < time)
			{
				time = timeLeft;
				guestId = guest;
			}
		}

		if (guestId != -1)
		{
			guestName = TextManager.Instance.GetText(GuestStaticData.Get(guestId).guestNameKey);
			StringConsts.Notifications.NotificationType notificationType = UnityEngine.Random.Range(0.0f, 1.0f) >= 0.5f ? StringConsts.Notifications.NotificationType.GUEST_LEAVING_A : StringConsts.Notifications.NotificationType.GUEST_LEAVING_B;
			// The Guest_name placeholder in the template is replaced with the localized guest
			// name.
			notificationText = StringConsts.Notifications.Texts[notificationType].Replace("Guest_name", guestName);
			int notId = Notifications.NotificationManager.Send(time, notificationType, notificationText, string.Empty);
			PlayerPrefs.SetInt(StringConsts.Notifications.GUEST_CHEKOUT_NOTIFICATION_ID, notId);
		}

		// These two reminders are sent on every pause, whatever the game state, using the delays
		// read from config. Their ids are not stored.
		Notifications.NotificationManager.Send(_timedNotificationDelay_a, StringConsts.Notifications.NotificationType.GUESTS_ARE_WAITING_A, string.Empty, string.Empty);
		Notifications.NotificationManager.Send(_timedNotificationDelay_b, StringConsts.Notifications.NotificationType.GUESTS_ARE_WAITING_A, string.Empty, string.Empty);
	}

	private void UnscheduleNotifications()
	{
		Notifications.NotificationManager.CancelAll();
	}
	
	//--------------------//

	[StaticClean]
	static void StaticCleanLeanTouch()
	{
		// Found by StaticCleanAll through the StaticClean attribute. Resets LeanTouch's instance,
		// finger lists, gesture values and event handlers so nothing from an earlier load carries
		// over.
		LeanTouch.Instance = null;
		LeanTouch.Fingers = null;
		LeanTouch.InactiveFingers = null;
		
		LeanTouch.DragDelta = Vector2.zero;
		LeanTouch.SoloDragDelta = Vector2.zero;
		LeanTouch.MultiDragDelta = Vector2.zero;
		LeanTouch.TwistDegrees = 0.0f;
		LeanTouch.TwistRadians = 0.0f;
		// Pinch scale resets to 1, the neutral scale, while deltas and twist reset to zero.
		LeanTouch.PinchScale = 1.0f;
		
		LeanTouch.OnFingerDown = null;
		LeanTouch.OnFingerSet = null;
		LeanTouch.OnFingerUp = null;
		LeanTouch.OnFingerDrag = null;
		LeanTouch.OnFingerTap = null;
		LeanTouch.OnFingerSwipe = null;
		LeanTouch.OnFingerHeldDown = null;
		LeanTouch.OnFingerHeldSet = null;
		LeanTouch.OnFingerHeldUp = null;
		LeanTouch.OnMultiTap = null;
		LeanTouch.OnDrag = null;
		LeanTouch.OnSoloDrag = null;
		LeanTouch.OnMultiDrag = null;
		LeanTouch.OnPinch = null;
		LeanTouch.OnTwistDegrees = null;
		LeanTouch.OnTwistRadians = null;
	}

	/// <summary>
	/// Priority 100 places this among the other StaticInit methods; lower priorities run first.
	/// </summary>
	[StaticInit(100)]
	static void StaticInitLeanTouch()
	{
		// Recreates the lists that StaticCleanLeanTouch set to null.
		LeanTouch.Fingers = new List<LeanFinger>();
		LeanTouch.InactiveFingers = new List<LeanFinger>();
	}

	public static void StaticCleanAll()
	{
		// Scans each type in each loaded assembly and invokes each method marked StaticClean with
		// no target and no arguments. There is no order other than discovery order.
		Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

		for (int i = assemblies.Length, ii = 0; ii < i; ii++)
		{
			Type[] types = assemblies[ii].GetTypes();

			int count = types.Length;
			Type type = null;

			for (int ti = 0; ti < count; ti++)
			{
				type = types[ti];

				MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

				if (methods.Length == 0)
				{
					continue;
				}

				for (int mi = methods.Length, m1 = 0; m1 < mi; m1++)
				{
					StaticCleanAttribute initAtt = (StaticCleanAttribute)Attribute.GetCustomAttribute(methods[m1], typeof(StaticCleanAttribute));

					if (initAtt == null)
					{
						continue;
					}

					methods[m1].Invoke(null, null);
				}
			}
		}
	}

	public static void StaticInitAll()
	{
		// Groups StaticInit methods by priority so they can run in ascending priority order.
		Dictionary<int, List<MethodInfo>> priorityQueue = new Dictionary<int, List<MethodInfo>>();

		Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

		for (int i = assemblies.Length, ii = 0; ii < i; ii++)
		{
			Type[] types = assemblies[ii].GetTypes();

			int count = types.Length;
			Type type = null;

			for (int ti = 0 ; ti < count; ti++)
			{
				type = types[ti];

				MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

				if (methods.Length == 0)
				{
					continue;
				}

				for (int mi = methods.Length, mci = 0; mci < mi; mci++)
				{
					StaticInitAttribute initAtt = (StaticInitAttribute)Attribute.GetCustomAttribute(methods[mci], typeof(StaticInitAttribute));

					if (initAtt == null)
					{
						continue;
					}

					int priority = initAtt.priority;

					if (!priorityQueue.ContainsKey(priority))
					{
						priorityQueue.Add(priority, new List<MethodInfo>());
					}

					priorityQueue[priority].Add(methods[mci]);
				}
			}
		}

		// Dictionary key order is not defined, so the keys are sorted. Priorities 100, 0 and 50
		// run as 0, 50, 100, and methods that share a priority run in discovery order.
		List<int> priorities = priorityQueue.Keys.ToList();
		priorities.Sort();

		for (int i = priorities.Count, ii = 0; ii < i; ii++)
		{
			List<MethodInfo> methodInfos = priorityQueue[priorities[ii]];

			for (int mi = methodInfos.Count, m1 = 0; m1 < mi; m1++)
			{
				methodInfos[m1].Invoke(null, null);
			}

			(methodInfos as List<MethodInfo>).Clear();
		}

		priorities.Clear();
		priorityQueue.Clear();
	}

	void OnLevelUp(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
	{
	}
}
