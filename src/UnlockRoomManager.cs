/*
 * Drives the lifecycle of a room, mill or village house from locked to unlocked. The state steps
 * through the ordered validStates array, and its position picks which scene objects are shown,
 * which animation plays and what the unlock popup says. Changes enter through SetState (direct, on
 * load or from static data) or SetNextState (timer completion, level-ups, player purchase). These
 * raise static events, tracking and tutorial events, then either refresh visibility at once or,
 * for guest rooms, wait in a coroutine until the mesh is ready. A delayed unlock runs StartUnlock,
 * then the state change, then a room-view transition, then PlayAnimationsForCurrentState, and only
 * onAnimationCompleted finally swaps the visible objects; every instance registers in one static
 * list that the queries, Save and Load share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CollectionExtensions;
using DG.Tweening;
using UnityEngine;
using Stars.Static;

public class UnlockRoomManager : MonoBehaviour
{
    /// <summary>
    /// Key under which the whole registry is saved and loaded by the static Save and Load.
    /// </summary>
    public static readonly string UNLOCK_ROOM_MANAGER_FILE_NAME = "UnlockRoomManager";
    
    #region Instance variables
    //---------------------------------------------
    // Unity vars
    //---------------------------------------------
    [SerializeField] public Sprite unlockIcon;
    [SerializeField] public GameObject popup;
    [SerializeField] public SoundManager.SoundEvent unlockSound;
    [SerializeField] public RoomUnlockAnimationManager roomUnlockAnimationManager;

    /// <summary>
    /// Ordered states this room steps through; SetNextState moves exactly one index forward, and
    /// the state arrays below and animationOnState are indexed by position in this array, not by
    /// enum value. An empty array is replaced with all five lifecycle states in enum order.
    /// </summary>
    [SerializeField] public UnlockState[] validStates;
    /// <summary>
    /// Objects shown while currentState is validStates[0]; the arrays for 1 through 4 follow the
    /// same position rule, so with validStates [UNLOCKABLE, UNLOCKING, UNLOCKED] an unlocked room
    /// shows gameObjectsVisibleState2.
    /// </summary>
    [SerializeField] public GameObject[] gameObjectsVisibleState0;
    [SerializeField] public GameObject[] gameObjectsVisibleState1;
    [SerializeField] public GameObject[] gameObjectsVisibleState2;
    [SerializeField] public GameObject[] gameObjectsVisibleState3;
    [SerializeField] public GameObject[] gameObjectsVisibleState4;
    /// <summary>
    /// Optional animation per validStates position; a null or missing entry means the state change
    /// just swaps objects with no animation.
    /// </summary>
    [SerializeField] public RoomUnlockAnimationManager[] animationOnState;

    /// <summary>
    /// Built by InitGameObjectsMangedVisibility from the five state arrays, one row per validStates
    /// position.
    /// </summary>
    private GameObject[][] gameObjectsMangedVisibility;
    /// <summary>
    /// Union of all rows; every object in it is switched off unless the current row contains it,
    /// and an object listed in several rows appears once.
    /// </summary>
    private HashSet<GameObject> flattenedGameObjectsMangedVisibility;
    /// <summary>
    /// Raised by UpdateObjectsVisibility after objects are switched; the empty default lets it be
    /// invoked without a null check.
    /// </summary>
    public event Action<UnlockState> OnVisibilityStateChanged = (UnlockState a) => {};

    //---------------------------------------------
    // Unity time code
    //---------------------------------------------
    void Update()
    {
        // No timer exists until SetTimer receives a positive time left, so rooms never started
        // skip the per-frame popup refresh.
        if (timer == null)
            return;

        if (unlockPopupManager != null 
            && unlockPopupManager.gameObject.activeInHierarchy
            && timer.isRunning )
        {
            // Rewrites the countdown and speed-up cost every frame while the popup is open; the
            // cast truncates, so 12.9 seconds left shows as 12.
            unlockPopupManager.SetDescription("unlocks in " + TimeFormatter.GetMostSignificantValuesFromRawTime((int) timer.timeLeft));
            unlockPopupManager.SetCost(timer.SpeedupCost);
            return;
        }

        return;
    }

    /// <summary>
    /// True from StartUnlock until a visibility swap or an animation completion clears it.
    /// </summary>
    private bool m_IsPlayingUnlockingAnimation;
    public bool isPlayingUnlockingAnimation
    {
        get
        {
            return m_IsPlayingUnlockingAnimation;
        }
        private set
        {
            m_IsPlayingUnlockingAnimation = value;
        }
    }

    public bool locked
    {
        get
        {
            // Any state other than UNLOCKED counts as locked, including INITIAL and LOCKED.
            return currentState != UnlockState.UNLOCKED;
        }
    }

    public bool unlockable
    {
        get
        {
            // Only NOT_UNLOCKABLE blocks; EvaluateUnlockable uses this to advance only rooms still
            // at that state.
            return currentState != UnlockState.NOT_UNLOCKABLE;
        }
    }

    /// <summary>
    /// Unlock duration in seconds, used in the popup text; set from mill static data or the "time"
    /// config key.
    /// </summary>
    public int totalTime;
    private String roomName;
    /// <summary>
    /// Soft currency price; stays at int.MaxValue until static data or config sets it.
    /// </summary>
    private int costSoftCurrency1 = int.MaxValue;

    public UnlockState currentState { get; private set; }

    // Unlockable properties
    public RoomType roomType;
    public int roomLocalId;
    public int placementSlotId;

    // Visibility properties
    public int unlockLevel;

    /// <summary>
    /// Created only by SetTimer with time left; otherwise it stays null and Save writes zeros for
    /// it.
    /// </summary>
    public PersistentTimer timer { get; private set; }

    /// <summary>
    /// Set by ForceUnlockable and handed to the popup's Configure call.
    /// </summary>
    private bool forcedUnlockable = false;

    /// <summary>
    /// Both static events start as empty lambdas so SetState can raise them without a null check.
    /// </summary>
    public static event Action<UnlockRoomManager> OnRoomUnlockable = (UnlockRoomManager a) => {};
    public static event Action<UnlockRoomManager> OnRoomUnlocked = (UnlockRoomManager a) => {};
    /// <summary>
    /// Per-instance notification that a state change finished its visibility work; StartUnlock
    /// hooks RoomStateChangeComplete onto it.
    /// </summary>
    private event Action OnRoomStateChanged = () => {};

    #endregion

    #region Public accessors

    /// <summary>
    /// Resets the unlocked listeners to an empty handler.
    /// </summary>
    [StaticClean]
    public static void StaticClean()
    {
        OnRoomUnlocked = (UnlockRoomManager a) => {};
    }

    [StaticInit(200)]
    public static void StaticInit()
    {
        // Empties the shared registry so managers from an earlier run are not queried or saved.
        s_UnlockRoomManagers.Clear();
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; it puts the room back
    /// at the first lifecycle state.
    /// </summary>
    public void Reset()
    {
        currentState = UnlockState.NOT_UNLOCKABLE;
    }

    public static IEnumerable<UnlockRoomManager> GetPurchasedMills()
    {
        // Filters by type only, so mills in any state are returned.
        return s_UnlockRoomManagers.Where(x=> x.roomType == RoomType.SERIAL_MILL || RoomType.PARALLEL_MILL == x.roomType);
    }

    public static IEnumerable<UnlockRoomManager> GetReadyToUnlockMills()
    {
        // Excludes only guest rooms, so village houses that are ready to unlock are included too.
        return s_UnlockRoomManagers.Where(x => x.roomType != RoomType.GUEST_ROOM && UnlockState.READY_TO_UNLOCK == x.currentState);
    }

    public static IEnumerable<UnlockRoomManager> GetUnlockableGuestRooms()
    {
        // Besides the state, the player's level must reach the level in the room's static data;
        // Where is deferred, so states and level are read when the result is enumerated.
        return s_UnlockRoomManagers.Where(x => x.roomType == RoomType.GUEST_ROOM 
                                               && x.currentState == UnlockState.UNLOCKABLE 
                                               && ProgressionModel.Instance.currentLevel >= RoomStaticData.Get(x.roomLocalId).unlockLevel);
    }

    public static IEnumerable<UnlockRoomManager> GetUnlockedGuestRooms()
    {
        return s_UnlockRoomManagers.Where(x => x.roomType == RoomType.GUEST_ROOM && UnlockState.UNLOCKED == x.currentState);
    }

    public static IEnumerable<UnlockRoomManager> GetGuestRooms()
    {
        return s_UnlockRoomManagers.Where(unlockRoomManager => RoomType.GUEST_ROOM == unlockRoomManager.roomType);
    }

    /// <summary>
    /// Gets all the information about a mill or parallel mill, given its roomTypeId
    /// </summary>
    /// <param name="roomTypeId"> The roomTypeId of the desired mill </param>
    /// <returns> A dictionary containing all relevant fields for the desired mill. </returns>
    public static Dictionary<string, object> GetMillsStaticData(RoomType roomType, int roomTypeId)
    {
        // Stays null for any type other than the two mill kinds, and the method then returns null
        // after the warning.
        Dictionary<int, Dictionary<string, object>> mills = null;
        switch (roomType)
        {
        case RoomType.SERIAL_MILL:
            mills = GameConfig.Instance.mills_serial;
            break;
        case RoomType.PARALLEL_MILL:
            mills = GameConfig.Instance.mills_parallel;
            break;
        default:
            Debug.LogWarning("Invalid room type = " + roomType);
            break;
        }

        if (null == mills)
            return null;

        Dictionary<string, object> millInfo = null;

        // TryGetValue leaves millInfo null when roomTypeId has no entry, so a missing id also
        // yields null.
        mills.TryGetValue(roomTypeId, out millInfo);

        return millInfo;
    }

    public MillStaticData GetMillStaticData()
    {
        // Village houses and guest rooms leave this null and fall through to Empty.
        MillStaticData staticData = null;
        switch (roomType)
        {
            case RoomType.SERIAL_MILL:
                staticData = MillStaticData.Get(MillStaticData.Category.Serial, roomLocalId);
                break;
            case RoomType.PARALLEL_MILL:
                staticData = MillStaticData.Get(MillStaticData.Category.Parallel, roomLocalId);
                break;
        }

        if (staticData == null)
        {
            // Returning Empty instead of null lets callers chain GetTrackingID without a check.
            return MillStaticData.Empty;
        }
        return staticData;
    }

    public void EvaluateUnlock()
    {
        // Only a ready room can be finished here; calls in any other state are ignored.
        if (currentState == UnlockState.READY_TO_UNLOCK)
        {
            // Advances one step (with the default states, to UNLOCKED), plays that state's
            // animation and saves, then grants XP and tracks the unlock.
            SetNextState(withAnimation: true, delayAnimation: false);
            GiveUnlockRewards();
            GameTracker.TrackBuildingUpdateUnlock(ProgressionModel.Instance.currentLevel, GetMillStaticData().GetTrackingID());
        }
    }

    public void PlayAnimationsForCurrentState()
    {
        // Builds the visibility tables if they are missing, without rebuilding existing ones.
        InitGameObjectsMangedVisibility(false);

        int newStateIdx = Array.IndexOf(validStates, currentState);

        if (newStateIdx < animationOnState.Length && animationOnState[newStateIdx] != null)
        {
            // The completion handler swaps the visible objects and unsubscribes itself when the
            // animation ends.
            animationOnState[newStateIdx].animationCompleted += onAnimationCompleted;
            // Activated before Play so that an inactive animation object still runs.
            animationOnState[newStateIdx].gameObject.SetActive(true);
            animationOnState[newStateIdx].Play();
        }
        else
        {
            // With no animation for this state no completion callback will come, so the flag is
            // cleared here.
            isPlayingUnlockingAnimation = false;
        }
    }

    public void PlayAudioForCurrentState()
    {
        SoundManager.DispatchSoundEvent(unlockSound);
    }

    #endregion

    #region Private methods
    //---------------------------------------------
    // Kernel index functions
    //---------------------------------------------
    private void SetNextState(bool withAnimation, bool delayAnimation, bool initializing = false)
    {
        // Same default as InitGameObjectsMangedVisibility, so stepping works even before
        // visibility was initialised.
        if (validStates.Length == 0)
        {
            validStates = new UnlockState[] {
                UnlockState.NOT_UNLOCKABLE,
                UnlockState.UNLOCKABLE,
                UnlockState.UNLOCKING,
                UnlockState.READY_TO_UNLOCK,
                UnlockState.UNLOCKED,
            };
        }

        // With the default states, UNLOCKING is index 2, so the next state is validStates[3],
        // READY_TO_UNLOCK.
        int stateIdxInArray = Array.IndexOf(validStates, currentState);
        stateIdxInArray++;

        SetState(validStates[stateIdxInArray], withAnimation, delayAnimation);

        // Initialisation calls skip the save; every other step rewrites the whole registry through
        // the static Save.
        if (initializing)
            return;
        Save();
    }

    public void SetState(UnlockState state, bool performAnimations = true, bool delayAnimation = false)
    {
        UnlockState previousState = currentState;
        // Enum order is the lifecycle order, so a requested state earlier than the first valid one
        // is raised to it: with validStates starting at UNLOCKABLE, SetState(NOT_UNLOCKABLE)
        // stores UNLOCKABLE. The checks below still use the requested state, not the stored one.
        if (validStates.Length > 0 && state < validStates[0])
        {
            currentState = validStates[0];
        }
        else
        {
            currentState = state;
        }

        // better to break logic than split into a different function, for readability
        switch (state)
        {
            case UnlockState.UNLOCKABLE:
                OnRoomUnlockable(this);
                break;
            case UnlockState.UNLOCKED:
                // Only a transition from UNLOCKABLE or READY_TO_UNLOCK counts as an unlock;
                // restoring an already unlocked room from NOT_UNLOCKABLE raises no event, tracking
                // or animation.
                bool isUnlockedState = (previousState == UnlockState.UNLOCKABLE || previousState == UnlockState.READY_TO_UNLOCK);
                if (isUnlockedState)
                {
                    OnRoomUnlocked(this);

                    if (roomType == RoomType.GUEST_ROOM)
                    {
                        RoomStaticData roomStaticData = RoomStaticData.Get(roomLocalId);
                        int roomId = roomStaticData.roomId;
                        // For roomId 2 this logs funnel "UnlockRoom2" with the event name "Unlocks
                        // room 102".
                        GameTracker.TrackFunnel(
                            funnelName: "UnlockRoom" + roomId,
                            eventCategory: roomId == 1 ? GameTracker.EventCategory.GuestUnlockTired :
                                roomId == 2 ? GameTracker.EventCategory.GuestUnlockBusy :
                                roomId == 3 ? GameTracker.EventCategory.GuestUnlockBye : 
                                (GameTracker.EventCategory)(-1),
                            eventName: "Unlocks room 10" + roomId);
                    }

                    // A delayed unlock leaves the animation and sound to the later transition
                    // path.
                    if (!delayAnimation && roomUnlockAnimationManager != null)
                    {
                        roomUnlockAnimationManager.Play();
                        SoundManager.DispatchSoundEvent(unlockSound);
                    }
                }
                break;
        }

        // The ready state shows the unlock animation manager and notifies the tutorial.
        if (roomUnlockAnimationManager != null && state == UnlockState.READY_TO_UNLOCK)
        {
            roomUnlockAnimationManager.Show();
        }

        if (state == UnlockState.READY_TO_UNLOCK)
        {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOM_READY_TO_UNLOCK);
        }

        // StartCoroutine cannot run on an inactive object, so only active guest rooms wait in the
        // coroutine for their mesh; all other rooms refresh visibility and notify immediately.
        if (roomType == RoomType.GUEST_ROOM && gameObject.activeSelf)
        {
            StartCoroutine(UnlockStateChange(state, previousState, performAnimations, delayAnimation));
        }
        else
        {
            SetVisibility(forceRefresh: true, withAnimation: performAnimations, delayAnimation: delayAnimation);
            OnRoomStateChanged();
        }
    }

    /// <summary>
    /// Waits frame by frame until the mesh reports its structure is ready, then refreshes
    /// visibility without the animation-table path; when animations are wanted the object swap is
    /// deferred through delayAnimation and the mesh plays its own unlock animation.
    /// </summary>
    System.Collections.IEnumerator UnlockStateChange(UnlockState state, UnlockState prevState, bool performAnimations = true, bool delayAnimation = false)
    {
        var meshController = GetComponent<RoomMeshController>();
        if (null == meshController)
        {
            // Without a mesh controller the coroutine ends and OnRoomStateChanged is not raised
            // for this change.
            Debug.LogWarning("Missing RoomMeshController");
            yield break;
        }

        while (false == meshController.isStructureReady)
        {
            yield return null;
        }

        SetVisibility(forceRefresh: true, withAnimation: false, delayAnimation: performAnimations);
        if (performAnimations)
            meshController.DoUnlockAnimation();
        OnRoomStateChanged();
    }

	/// <summary>
	/// Opens the room's popup if one is assigned, wires its close button and dismissal, refreshes
	/// visibility, then fills in the text and button according to room type and state.
	/// </summary>
	public void ConfigurePopup()
	{
        if (popup != null && null != PopUpController.Instance)
        {
			PopUpController.Instance.ShowPopup(popup, false);
			// The manager is read from whatever popup became active after ShowPopup.
			unlockPopupManager = PopUpController.Instance.ActivePopup.GetComponent<UnlockPopupManager>();
			if (null != unlockPopupManager.localCloseButton)
			{
				PopUpController.Instance.SetCloseButtonOverride(unlockPopupManager.localCloseButton);
			}
            unlockPopupManager.Configure(roomLocalId, roomType, forcedUnlockable);
			// OnPopupDismiss removes itself, so each opening adds one handler that fires once.
			PopUpController.Instance.OnPopupDismiss += OnPopupDismiss;
        }

        // We don't need to show the gameObjectsVisibleState3 when the popup is displayed for unlocking a mill 
        SetVisibility(forceRefresh: true, withAnimation: false, delayAnimation: false);

        // Either no popup was shown, or SetVisibility dismissed it because the state is already
        // READY_TO_UNLOCK or later.
        if (unlockPopupManager == null)
        {
            return;
        }

        if (roomType == RoomType.GUEST_ROOM)
        {
            // Guest rooms only get the click handler here; their text and button come from
            // Configure.
            unlockPopupManager.OnButtonDown = OnUnlockPopupManagerClick;
        }
        else
        {
            if (unlockable)
            {
                if (timer.isRunning)
                {
                    unlockPopupManager.SetDescription(TextManager.Instance.GetText("popup-unlocking", TimeFormatter.GetMostSignificantValuesFromRawTime(totalTime)));
                }
                else
                {
                    unlockPopupManager.SetDescription(TextManager.Instance.GetText("popup-unlock", TimeFormatter.GetMostSignificantValuesFromRawTime(totalTime), roomName));
                }

                // In UNLOCKABLE the button charges the soft currency price; in any later
                // unlockable state, such as UNLOCKING, it shows the timer's premium speed-up cost
                // instead.
                bool canAffordCurrency1 = (currentState == UnlockState.UNLOCKABLE);
                int cost = canAffordCurrency1 ? costSoftCurrency1 : timer.SpeedupCost;
                unlockPopupManager.ConfigureButton(true, cost, canAffordCurrency1);
                unlockPopupManager.OnButtonDown = OnUnlockPopupManagerClick;
                return;
            }

            // Rooms still at NOT_UNLOCKABLE show the required level and a disabled button.
            unlockPopupManager.SetDescription(TextManager.Instance.GetText("popup-non-unlockable", unlockLevel));
            unlockPopupManager.ConfigureButton(false, 0, true);
        }
    }

    private void OnPopupDismiss()
    {
        PopUpController.Instance.OnPopupDismiss -= OnPopupDismiss;
        // Leaves the kitchen view on dismissal unless the room is waiting to be finished.
        if (null != GameConfig.Instance && HotelTouchManager.ViewMode.KITCHEN == HotelTouchManager.Instance.CurrentViewMode && currentState != UnlockState.READY_TO_UNLOCK)
        {
            HotelTouchManager.Instance.TransitionHotelView();
        }
    }

    /// <summary>
    /// Rebuilds the tables, dismisses any popup once the state reaches READY_TO_UNLOCK or a later
    /// enum value, then either starts the state's animation, whose completion swaps objects, or
    /// swaps them now unless delayAnimation defers it.
    /// </summary>
    private void SetVisibility(bool forceRefresh, bool withAnimation, bool delayAnimation)
    {
        InitGameObjectsMangedVisibility(forceRefresh);

        // show or hide the popup
        if (currentState >= UnlockState.READY_TO_UNLOCK && PopUpController.Instance != null && PopUpController.Instance.PopupIsActive)
		{
			PopUpController.Instance.DismissPopup();
            unlockPopupManager = null;
        }

        int newStateIdx = Array.IndexOf(validStates, currentState);

        // play the animations
        if (withAnimation && newStateIdx < animationOnState.Length && animationOnState[newStateIdx] != null)
        {
            if (!delayAnimation)
            {
                animationOnState[newStateIdx].animationCompleted += onAnimationCompleted;
                animationOnState[newStateIdx].Play();
                // game objects got updated in animation completed
                return;
            }
        }
		else if (currentState == UnlockState.UNLOCKED)
		{
            // Only mills and village houses reset the HUD, and only when this room is the one
            // currently open.
            if (roomType == RoomType.PARALLEL_MILL || roomType == RoomType.SERIAL_MILL || roomType == RoomType.VILLAGE_HOUSE)
            {
			    //refresh HUDElement for rotate mode
			    if (HUDElementsVisibilityManager.Instance != null && HotelTouchManager.Instance.currentRoom == gameObject)
			    {
				    HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.KITCHEN);
			    }
            }
			// On this non-animated path the tutorial hears of the unlock here; the animated path
			// sends it from onAnimationCompleted for mills and village houses.
			TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOM_UNLOCKED);
		}

        // update the game objects
        if (!delayAnimation)
        {
            UpdateObjectsVisibility();
        }
        
    }

    /// <summary>
    /// Activates exactly the objects in the current state's row and deactivates every other managed
    /// object; does nothing when currentState is not in validStates.
    /// </summary>
    public void UpdateObjectsVisibility()
    {
        int newStateIdx = Array.IndexOf(validStates, currentState);
        
        if (0 > newStateIdx)
            return;
        
        GameObject[] visibleForCurrentState = gameObjectsMangedVisibility[newStateIdx];

        foreach (GameObject gameObject in flattenedGameObjectsMangedVisibility)
        {
            gameObject.SetActive(Array.IndexOf(visibleForCurrentState, gameObject) > -1);
        }

        // Clearing here ends any unlock started by StartUnlock once the objects match the state.
        isPlayingUnlockingAnimation = false;

        OnVisibilityStateChanged(validStates[newStateIdx]);
    }

    /// <summary>
    /// Unsubscribes first so the handler fires once per Play, then repeats the unlocked HUD and
    /// tutorial updates for mills and village houses and swaps the objects.
    /// </summary>
    void onAnimationCompleted(RoomUnlockAnimationManager am)
    {
        am.animationCompleted -= onAnimationCompleted;
        isPlayingUnlockingAnimation = false;
        if (currentState == UnlockState.UNLOCKED)
        {
            if (roomType == RoomType.PARALLEL_MILL || roomType == RoomType.SERIAL_MILL || roomType == RoomType.VILLAGE_HOUSE)
            {
                //refresh HUDElement for rotate mode
                if (roomType != RoomType.GUEST_ROOM)
                    HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.KITCHEN);
                TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOM_UNLOCKED);
            }
        }

        UpdateObjectsVisibility();
    }

    //---------------------------------------------
    // Core functions
    //---------------------------------------------

    public void EvaluateUnlockable(bool initializing = false)
    {
        // Advances only a room still at NOT_UNLOCKABLE once its unlock level is reached; with the
        // default states it becomes UNLOCKABLE and raises OnRoomUnlockable.
        if (!unlockable && ProgressionModel.Instance.LevelIsUnlocked(unlockLevel))
        {
            SetNextState(withAnimation: false, delayAnimation: false, initializing: initializing);
        }
    }

    /// <summary>
    /// Sets the level requirement to the current level and rewinds the state to NOT_UNLOCKABLE, so
    /// EvaluateUnlockable re-runs the check against the current level.
    /// </summary>
    public void ForceUnlockable()
    {
        unlockLevel = ProgressionModel.Instance.currentLevel;
        currentState = UnlockState.NOT_UNLOCKABLE;
        forcedUnlockable = true;
        EvaluateUnlockable();
    }

    private void OnLevelUpdate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    {
        // Inactive rooms ignore level-ups.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        EvaluateUnlockable();
    }

    private void GiveUnlockRewards()
    {
        // No XP is granted before the tutorial-end level.
        if (ProgressionModel.Instance.IsBeforeTutorialEndLevel())
        {
            return;
        }

        // Only mill types return data, so other rooms get no reward.
        Dictionary<string, object> staticData = UnlockRoomManager.GetMillsStaticData(roomType, roomLocalId);

        if (null == staticData)
        {
            return;
        }

        // A missing "xp" key reads as 0, which, like a negative value, grants nothing.
        int xpReward = ((Dictionary<string, object>)staticData).GetAs("xp",0);

        if (xpReward <= 0)
            return;

        // The reward effect starts from two units above the room's position, converted to screen
        // space.
        var screenPos = HotelTouchManager.Instance.WorldToScreenPoint(transform.position + Vector3.up * 2);
        RewardCollectionEffect.Instance.AnimateCollectingXp(xpReward, screenPos);

        ProgressionModel.Instance.AddXP(xpReward, ProgressionModel.XpSourceType.MillUnlocked);
    }

    /// <summary>
    /// Removing before adding keeps exactly one RoomStateChangeComplete handler however often this
    /// runs.
    /// </summary>
    public void StartUnlock()
    {
        OnRoomStateChanged -= RoomStateChangeComplete;
        OnRoomStateChanged += RoomStateChangeComplete;
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOM_UNLOCK_STARTED);
        // delayAnimation true holds back the object swap; the flag set afterwards stays true until
        // the animation chain started by RoomStateChangeComplete finishes.
        SetNextState(withAnimation: true, delayAnimation: true);
        isPlayingUnlockingAnimation = true;
    }

    /// <summary>
    /// Skips the transition when no touch manager exists or the kitchen view is active; otherwise
    /// moves to the current room and waits for the transition to finish before animating.
    /// </summary>
    void RoomStateChangeComplete()
    {
        var htm = HotelTouchManager.Instance;
        if (null == htm)
            return;
		if (HotelTouchManager.ViewMode.KITCHEN == HotelTouchManager.Instance.CurrentViewMode)
			return;
        htm.TransitionRoomView(htm.currentRoom, true);
        // Same remove-then-add pattern, so there is one handler per transition.
        htm.OnTransitionToRoomComplete -= OnTransitionToRoomComplete;
        htm.OnTransitionToRoomComplete += OnTransitionToRoomComplete;
    }

    private void OnUnlockPopupManagerClick()
    {
        if (currentState == UnlockState.UNLOCKABLE)
        {
            // A successful TryUnlock ends the click; the popup manager is handed this room to
            // perform the unlock.
            if (unlockPopupManager.TryUnlock(this))
            {
                return;
            }
        }
        else if (currentState == UnlockState.UNLOCKING)
        {
            // Speed-up applies to mills only; guest rooms and village houses in UNLOCKING ignore
            // the click.
            if (roomType == RoomType.SERIAL_MILL || roomType == RoomType.PARALLEL_MILL)
            {
                if (Currency.Instance.CanAffordPremium(timer.SpeedupCost))
                {
                    Currency.Instance.DeductPremium(timer.SpeedupCost, Currency.GemSpendType.BuildMillSpeedup);
                    GameTracker.TrackBuildingUpdateSpeedUp(
                        level: ProgressionModel.Instance.currentLevel,
                        target: GetMillStaticData().GetTrackingID(),
                        secondsRemaining: (int)timer.timeLeft);

                    timer.Complete();
                }
                else
                {
                    // Shortfall reported to tracking: a cost of 50 with 30 premium currency gives
                    // 20.
                    int insufficientCoins = (timer.SpeedupCost - Currency.Instance.PremiumCurrency);

                    GameTracker.TrackBuildingUpdateSpeedUpFail(
                        level: ProgressionModel.Instance.currentLevel,
                        target: GetMillStaticData().GetTrackingID(),
                        secondsRemaining: (int)timer.timeLeft,
                        reason: "NotEnoughGems",
                        insufficient: insufficientCoins);

                    // Shows the warning at the horizontal centre, 80% of the way up the screen.
                    FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), new Vector2(Screen.width * 0.5f, Screen.height * 0.8f), 100, 2);
                }
            }
        }
    }

    private void OnTransitionToRoomComplete()
    {
        // One-shot: the handler removes itself before scheduling the audio and animation.
        HotelTouchManager.Instance.OnTransitionToRoomComplete -= OnTransitionToRoomComplete;
        if (currentState == UnlockState.UNLOCKED)
        {
            // Both run 0.4 seconds later through Invoke, which finds the methods by name, so
            // renaming them breaks these calls.
            Invoke("PlayAudioForCurrentState", 0.4f);
        }
        Invoke("PlayAnimationsForCurrentState", 0.4f);
    }

    /// <summary>
    /// With time left, a new timer counts down and on completion advances the state with animation;
    /// with none left, an UNLOCKING room advances immediately without animation and saves.
    /// </summary>
    public void SetTimer(float timeLeftSeconds, float totalTimeSeconds)
    {
        if (0f < timeLeftSeconds)
        {
            timer = new PersistentTimer();
            // The method group resolves to the private overload that takes a PersistentTimer.
            timer.SetOnComplete(this.SetNextState);
            timer.TotalDuration = totalTimeSeconds;
            timer.BeginCountdown(timeLeftSeconds);
        }
        else if(currentState == UnlockState.UNLOCKING)
            SetNextState(false, false);
    }

    /// <summary>
    /// Builds the tables, takes a guest room's unlock level from static data, subscribes to
    /// level-ups and checks unlockability.
    /// </summary>
    public void Initialize(bool forceRefresh)
    {
        InitGameObjectsMangedVisibility(forceRefresh);

        if (roomType == RoomType.GUEST_ROOM)
        {
            RoomStaticData roomStaticData = RoomStaticData.Get(roomLocalId);
            unlockLevel = roomStaticData.unlockLevel;            
        }

        // Remove-then-add keeps a single subscription when Initialize runs repeatedly.
        ProgressionModel.Instance.OnLevelUpdate -= OnLevelUpdate;
        ProgressionModel.Instance.OnLevelUpdate += OnLevelUpdate;

        // unlockLevel caught from inspector
        EvaluateUnlockable();
    }

    private void InitGameObjectsMangedVisibility(bool force)
    {
        if (validStates.Length == 0)
        {
            validStates = new UnlockState[] {
                UnlockState.NOT_UNLOCKABLE,
                UnlockState.UNLOCKABLE,
                UnlockState.UNLOCKING,
                UnlockState.READY_TO_UNLOCK,
                UnlockState.UNLOCKED,
            };
        }

        // Tables are built once unless force is set; a later change to the state arrays needs a
        // forced rebuild.
        if (gameObjectsMangedVisibility != null && !force)
        {
            return;
        }

        gameObjectsMangedVisibility = new GameObject[][] {
            gameObjectsVisibleState0,
            gameObjectsVisibleState1,
            gameObjectsVisibleState2,
            gameObjectsVisibleState3,
            gameObjectsVisibleState4
        };

        flattenedGameObjectsMangedVisibility = new HashSet<GameObject>();
        foreach (GameObject[] goState in gameObjectsMangedVisibility)
        {
            // Null state arrays are skipped here but keep their slot, so row positions still match
            // validStates.
            if (null == goState)
                continue;
            flattenedGameObjectsMangedVisibility.UnionWith(goState);
        }
    }

    public void Register()
    {
        // A duplicate is only logged, so each instance sits in the registry once.
        if (s_UnlockRoomManagers.Contains(this))
        {
            Debug.LogWarning("Duplicated registration = " + roomType + "_" + roomLocalId);
            return;
        }
        
        s_UnlockRoomManagers.Add(this);
    }

    public void Unregister()
    {
        s_UnlockRoomManagers.Remove(this);
    }

    /// <summary>
    /// Registers the mill, copies prices and times, applies the saved state without animation, and
    /// resumes or completes an unlocking timer; SetState runs before placementSlotId is assigned.
    /// </summary>
    public void InitializeForMill(MillStaticData millStaticData, UnlockState unlockState, int placementSlotId, float timeLeft)
    {
        Register();

        SetParamsFromMillStaticData(millStaticData);
        SetState(unlockState, false);
        this.placementSlotId = placementSlotId;

        if (unlockState == UnlockState.UNLOCKING)
        {
            if (timeLeft > 0)
            {
                SetTimer(timeLeftSeconds: timeLeft, totalTimeSeconds: millStaticData.unlockDurationSeconds);
            }
            else
            {
                // A finished timer advances straight to the next state with initializing true, so
                // this path does not save.
                SetNextState(false, false, true);
            }
        }

		UberDebug.LogChannel("UNLOCKROOM", "register = " + roomType + " - " + roomLocalId);
    }

    /// <summary>
    /// Timer completion callback; the timer argument is not used.
    /// </summary>
    private void SetNextState(PersistentTimer self)
    {
        SetNextState(true, false);
    }

    public void SetParamsFromMillStaticData(MillStaticData staticData)
    {
        costSoftCurrency1 = staticData.costSoftCurrency;
        totalTime = staticData.unlockDurationSeconds;
        roomName = TextManager.Instance.GetText(staticData.nameKey);
        unlockLevel = staticData.unlockLevel;
    }

    /// <summary>
    /// Serialises every registered manager, of every type, into one file.
    /// </summary>
    public static void Save()
    {
        var dataCollection = new UnlockRoomManagerDataCollection(s_UnlockRoomManagers.ToArray());
        PlayerDataManager.instance.Save(UNLOCK_ROOM_MANAGER_FILE_NAME, dataCollection);
    }

    /// <summary>
    /// Restores village houses only: config from mills_base, saved state from file, then Initialize
    /// on each.
    /// </summary>
    public static void Load()
    {
        // Initialize
        UnlockRoomManager[] roomManagerArray = s_UnlockRoomManagers.Where(x => RoomType.VILLAGE_HOUSE == x.roomType).ToArray();
        Dictionary<string, UnlockRoomManager> uniqueStringTypeToManager = new Dictionary<string, UnlockRoomManager>();

        foreach (var roomManager in roomManagerArray)
        {
            // The key is the type name plus the id, so local id 3 gives "VILLAGE_HOUSE3", matched
            // below against each mills_base key.
            var uniqueString = roomManager.roomType + "" + roomManager.roomLocalId;
            uniqueStringTypeToManager[uniqueString] = roomManager;
        }

        Dictionary<int, Dictionary<string, object>> mills = GameConfig.Instance.mills_base;
        
        foreach (KeyValuePair<int, Dictionary<string, object>> pair in mills)
        {
            if (uniqueStringTypeToManager.ContainsKey(RoomType.VILLAGE_HOUSE + "" + pair.Key))
            {
                UnlockRoomManager ap = uniqueStringTypeToManager[RoomType.VILLAGE_HOUSE + "" + pair.Key];
                // Missing config keys fall back to 0 or an empty text key.
                ap.costSoftCurrency1 = ((Dictionary<string, object>)pair.Value).GetAs("cost_soft_currency1",0);
                ap.totalTime = ((Dictionary<string, object>)pair.Value).GetAs("time",0);
                ap.roomName = TextManager.Instance.GetText(((Dictionary<string, object>)pair.Value).GetAs("text_key",string.Empty));
                ap.unlockLevel = ((Dictionary<string, object>)pair.Value).GetAs("unlock_level",0);
            }
        }

        // Load state from file
        UnlockRoomManagerDataCollection proxy = new UnlockRoomManagerDataCollection(roomManagerArray);
        // Persister fills the proxy from the saved file, and UpdateManagers then pushes that data
        // onto the same managers.
        Persister.Load(UNLOCK_ROOM_MANAGER_FILE_NAME, proxy);

        proxy.UpdateManagers(roomManagerArray);

        foreach (KeyValuePair<string, UnlockRoomManager> pair in uniqueStringTypeToManager)
        {
            // Rooms still at NOT_UNLOCKABLE get SetState again, with animations enabled, to
            // refresh their visibility.
            if (pair.Value.currentState == UnlockState.NOT_UNLOCKABLE)
            {
                pair.Value.SetState(UnlockState.NOT_UNLOCKABLE);
            }
        }

        // We need to all be initialized before we do the evaluation so that we can access their static data
        foreach (UnlockRoomManager unlockRoomManager in roomManagerArray)
        {
            unlockRoomManager.Initialize(false);
        }
    }

    public void Load(UnlockRoomManagerData proxy)
    {
        // Resetting first makes NOT_UNLOCKABLE the previous state, so restoring an UNLOCKED room
        // does not raise OnRoomUnlocked.
        currentState = UnlockState.NOT_UNLOCKABLE;
        // Enum.Parse throws ArgumentException when the saved text is not a state name.
        UnlockState savedState = (UnlockState) Enum.Parse(typeof(UnlockState), proxy.currentState);
        SetState(savedState, false, false);
        if (currentState == UnlockState.NOT_UNLOCKABLE)
        {
            SetState(UnlockState.NOT_UNLOCKABLE);
        }
    }

    public void Save(UnlockRoomManagerData proxy)
    {
        proxy.roomLocalId = roomLocalId;
        proxy.roomType = roomType.ToString();
        // completionTime and totalDuration are 0 for rooms that never had a timer.
        proxy.completionTime = (timer == null) ? 0 : timer.completionTimeIfRunning;
        proxy.totalDuration = (timer == null) ? 0 : timer.TotalDuration;
        proxy.currentState = currentState.ToString();
    }

    #endregion

    #region Internal variables and types

    //---------------------------------------------
    // Enums
    //---------------------------------------------
    public enum RoomType
    {
        SERIAL_MILL,
        PARALLEL_MILL,
        VILLAGE_HOUSE,
        GUEST_ROOM
    }

    /// <summary>
    /// Declaration order is the lifecycle order; SetState and SetVisibility compare states with
    /// &lt; and &gt;=.
    /// </summary>
    public enum UnlockState
    {
        NOT_UNLOCKABLE,
        UNLOCKABLE,
        UNLOCKING,
        READY_TO_UNLOCK,
        UNLOCKED,
        // Set by nothing here: INITIAL is a room not yet initialised, LOCKED a mill slot still locked.
        INITIAL,
        LOCKED
    }

    /// <summary>
    /// Registry shared by all instances: filled by Register, emptied by StaticInit, and read by the
    /// queries, Save and Load.
    /// </summary>
    private static List<UnlockRoomManager> s_UnlockRoomManagers = new List<UnlockRoomManager>();

    #endregion

    /// <summary>
    /// Set by ConfigurePopup and cleared when SetVisibility dismisses the popup; Update refreshes
    /// it while it is active.
    /// </summary>
    UnlockPopupManager unlockPopupManager = null;
}
