/*
 * Runs touch interaction inside one guest room. A tap on a decoration toggles it, holding it until
 * the progress bar completes lifts it into placement mode, and dragging moves it, sends it to the
 * inventory or brings it back. Dragging an item out of the inventory menu either spawns a new
 * decoration or starts wallpaper painting. The hotel touch manager calls StartHandlingTouches,
 * then TouchUpdate each frame, plus the Lean finger callbacks. These share one tracked finger, the
 * picked decoration, a drag offset, and a mode/state pair that decides what each frame and each
 * release does. Placement and wallpaper widgets report back through OnCompleted events, where
 * payment, inventory use, saving and analytics happen before the mode returns to DecoToggle.
 */
using System;
using System.Collections.Generic;
using Grand;
using Grand.Tracker;
using Grand.Util;
using Lean;
using UnityEngine;

/// <summary>
/// Initialize fetches both required components with GetComponent. Unity adds them automatically
/// when this component is added, so those lookups find them.
/// </summary>
[RequireComponent(typeof(PaintingManager), typeof(UnlockRoomManager))]
public class RoomTouchManager : MonoBehaviour, TouchManager, IDecoInventoryController
{
    /// <summary>
    /// Only DecoToggle and DecoPlacement are dispatched by TouchUpdate and by the touch-end
    /// handler. Any other value makes both of them do nothing.
    /// </summary>
    public enum TouchMode
    {
        DecoToggle,
        DecoPlacement,

        RoomView,
        Max,
    }

    /// <summary>
    /// A wallpaper dragged out of the inventory sets StartPainting, and the next finger release
    /// turns it into Painting. Painting then survives every release until the wallpaper widget
    /// completes and resets the state to Default.
    /// </summary>
    public enum TouchState
    {
        Default,

        Picking,        // touch began successfully. hover over deco
        Holding,        // touch down on deco, without moving. (hold deco)
        Dragging,       // touch down and moving on deco. (drag deco)

        StartPainting,  // Selected wallpaper from inventory
        Painting,       // Painting wallpaper

        Max,
    }

    /// <summary>
    /// Initialized with an empty delegate so HandleClickEmptySpace can invoke it without a null
    /// check, even when nobody subscribed.
    /// </summary>
    public event Action OnTapOutside = () => { };

    #region Variables

    /// <summary>
    /// Limits RaycastDeco to colliders on these layers; hits on any other layer are treated as
    /// touching no decoration.
    /// </summary>
    [SerializeField]
    protected LayerMask m_DecoLayerMask;

    /// <summary>
    /// Not a pixel distance by itself: IsStartDragging compares the squared finger travel in pixels
    /// against Screen.dpi times this value, so the real threshold grows with the square root of the
    /// screen density.
    /// </summary>
    [SerializeField]
    protected float m_DragDistanceSqrThreshold = 5f;

    /// <summary>
    /// Used only in placement mode, where a touch still in Picking after this many real-time
    /// seconds is promoted to Holding.
    /// </summary>
    [SerializeField]
    protected float m_TapDurationThresholdSeconds = 0.2f;

    /// <summary>
    /// When false, dragging a placed decoration near the bottom edge of the screen never hides it
    /// into the drag image, so it cannot be dropped back into the inventory that way.
    /// </summary>
    [SerializeField]
    protected bool m_EnableDragIntoInventory = true;

    /// <summary>
    /// Checked by HandleClickEmptySpace after OnTapOutside has already fired, so turning it off
    /// stops closing but not the event.
    /// </summary>
    [SerializeField]
    protected bool m_EnableClickOutsideToClose = true;
    
    /// <summary>
    /// Reported by IsActive. It is set true before the lock check in StartHandlingTouches, and
    /// CancelHandlingTouches or StopHandlingTouches turn it back off.
    /// </summary>
    protected bool m_TouchActive;
    protected TouchMode m_TouchMode;
    protected TouchState m_TouchState;

    /// <summary>
    /// Only one finger is tracked at a time. onFingerDown ignores every other finger until
    /// onFingerUp for this one clears the field, and the field is set even for touches that start
    /// over the GUI.
    /// </summary>
    protected LeanFinger m_DraggingFinger;
    /// <summary>
    /// Passed unchanged to BeginDrag, Drag and EndDrag. RaycastDeco fills it on finger down, the
    /// inventory drag-out overwrites it from the pivot's local position, and finger up resets it to
    /// zero.
    /// </summary>
    protected Vector3 m_FingerDragWorldOffset = Vector3.zero; // offset from world point touched to pivot point of decoration

    protected HotelTouchManager m_HotelTouchManager;
    protected UnlockRoomManager m_UnlockRoomManager;
    protected PaintingManager m_PaintingManager;
    protected RoomPaintingController m_PaintingController;

    /// <summary>
    /// Loaded from Resources once in Initialize; CreateRoomUI instantiates it lazily and the
    /// instance below is destroyed and recreated with each visit.
    /// </summary>
    protected RoomUIController m_RoomUIControllerPrefab;
    /// <summary>
    /// Null until ShowUI runs after the camera transition into the room, and again after HideUI;
    /// most UI calls below guard against that.
    /// </summary>
    protected RoomUIController m_RoomUIController;
    protected IRoomController m_RoomController;
    /// <summary>
    /// The decoration currently under interaction. It is set on finger down in toggle mode, at hold
    /// completion, or by an inventory drag-out. It is cleared when a tap ends, a placement is
    /// confirmed or cancelled, or the decoration is returned to inventory.
    /// </summary>
    protected IDecoController m_PickedDecoController;
    /// <summary>
    /// Taken from the room in Initialize and used for every raycast from the finger and every
    /// world-to-screen conversion inside the room.
    /// </summary>
    protected Camera m_RoomZoomCamera;
    /// <summary>
    /// Captured in StartHandlingTouches before entering the room and written back to the hotel
    /// camera when the transition back to the hotel completes.
    /// </summary>
    protected int m_DefaultCameraMask;

    // Dragging / Touch Gesture
    protected Vector2 m_DecoDragStartScreenPosition;
    /// <summary>
    /// Real time is used so the tap-duration check in placement mode is unaffected by
    /// Time.timeScale.
    /// </summary>
    protected float m_FingerDownStartTimeSeconds;

    #endregion

    #region Properties

    /// <summary>
    /// True only while a finger is down and nothing is picked, which is the same pair of conditions
    /// HandleDecoInventoryMenu_OnDragOut checks before spawning from the inventory.
    /// </summary>
    public bool canDragFromInventory { get { return (null == m_PickedDecoController) && (null != m_DraggingFinger); } }

    /// <summary>
    /// Reports false rather than throwing when no room has been assigned yet.
    /// </summary>
    public bool isRoomFull { get { return (null != m_RoomController && m_RoomController.IsFull()); } }

    public bool enableDragIntoInventory
    {
        get { return m_EnableDragIntoInventory; }
        set { m_EnableDragIntoInventory = value; }
    }

    public bool enableClickOutsideToClose
    {
        get { return m_EnableClickOutsideToClose; }
        set { m_EnableClickOutsideToClose = value; }
    }

    public TouchMode touchMode { get { return m_TouchMode; } }

    public TouchState touchState { get { return m_TouchState; } }

    #endregion

    /// <summary>
    /// Expected to run before StartHandlingTouches. room.roomCamera is read immediately, so callers
    /// pass a non-null room even though later code still null-checks the field.
    /// </summary>
    public virtual void Initialize(IRoomController room, HotelTouchManager hotelTouchManager)
    {
        m_RoomController = room;
        m_HotelTouchManager = hotelTouchManager;
        m_RoomZoomCamera = room.roomCamera;

        m_PaintingManager = GetComponent<PaintingManager>();
        m_UnlockRoomManager = GetComponent<UnlockRoomManager>();
        
        // Load UIController.
        m_RoomUIControllerPrefab = Resources.Load<RoomUIController>("GuestRoomWindow");

        // The grid starts hidden; placement code shows or hides it later as decorations are lifted
        // and dropped.
        if (null != m_RoomController)
        {
            m_RoomController.HideOverlayGrid(true);
            
            // Removing before adding keeps a single subscription if Initialize runs more than once
            // on the same room.
            m_RoomController.OnUpgraded -= HandleRoomController_OnUpgraded;
            m_RoomController.OnUpgraded += HandleRoomController_OnUpgraded;
        }

        if(m_PaintingManager)
        {
            // Same remove-then-add pattern, so painting completion reaches
            // HandlePaintingManager_OnPaintingDone only once per paint.
            m_PaintingManager.OnPaintingDone -= HandlePaintingManager_OnPaintingDone;
            m_PaintingManager.OnPaintingDone += HandlePaintingManager_OnPaintingDone;
        }
    }

    public virtual string GetName() { return gameObject.name; }

    public virtual bool IsActive() { return m_TouchActive; }
    
    /// <summary>
    /// Entry point when the player selects this room. Missing room or hotel manager sends the
    /// player straight back to hotel view. A missing hotel camera returns without activating or
    /// transitioning. A locked room shows the unlock popup and leaves. Otherwise the room mesh is
    /// activated, the UI waits for the transition-complete callback, and the visit is tracked.
    /// </summary>
    public virtual void StartHandlingTouches()
    {
        if (null == m_RoomController || null == m_HotelTouchManager)
        {
            CancelHandlingTouches();
            return;
        }

        if (null == m_UnlockRoomManager)
        {
            Debug.Log("Missing unlock room manager.");
            CancelHandlingTouches();
            return;
        }

        if (null == m_HotelTouchManager.hotelCamera)
        {
            Debug.Log("Missing hotel camera.");
            return;
        }
        
        // Mode and state are reset before the lock check. A locked room still gets the deco-room
        // HUD mode below, and CancelHandlingTouches then clears the active flag.
        m_TouchActive = true;
        m_TouchMode = TouchMode.DecoToggle;
        m_TouchState = TouchState.Default;

        // Saved here, before anything alters the hotel camera, so HandleTransitionToHotelComplete
        // can restore it exactly.
        m_DefaultCameraMask = m_HotelTouchManager.hotelCamera.cullingMask;

        if (HUDElementsVisibilityManager.Instance)
        {
            HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.DECO_ROOM);
        }

        if (m_UnlockRoomManager.locked)
        {
            m_UnlockRoomManager.ConfigurePopup();
            CancelHandlingTouches();
        }
        else
        {
            // The mesh component is optional; rooms without it simply skip activation, and
            // HandleTransitionToHotelComplete mirrors this with SetRoomActive(false).
            RoomMeshController roomMeshController = m_RoomController.roomTransform.GetComponent<RoomMeshController>();
            if (roomMeshController)
            {
                roomMeshController.SetRoomActive(true);
            }

            // HandleTransitionToRoomComplete unsubscribes itself, so this subscription lasts for
            // one transition only.
            m_HotelTouchManager.OnTransitionToRoomComplete -= HandleTransitionToRoomComplete;
            m_HotelTouchManager.OnTransitionToRoomComplete += HandleTransitionToRoomComplete;

            SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.GUEST_ROOM_SELECTED);

            RoomTrackerInfo roomTrackerInfo = GameTrackerHelper.GetRoomTrackerInfo(m_RoomController);
            GameTracker.TrackEnterRoom(
                roomTrackerInfo.playerLevel, 
                roomTrackerInfo.roomId, 
                roomTrackerInfo.roomSize, 
                roomTrackerInfo.decoAmount, 
                roomTrackerInfo.roomRating, 
                roomTrackerInfo.guestOccupy);
        }
    }

    /// <summary>
    /// Leaving the room always destroys the room UI through HideUI and disables the painting
    /// manager. It also dispatches the tutorial exit event and sends leave-room analytics.
    /// </summary>
    public virtual void StopHandlingTouches()
    {
        m_TouchActive = false;
        HideUI();

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.EXITED_GUEST_ROOM);

        // The full HUD is restored only if the hotel manager is already in hotel view; otherwise
        // the HUD mode is left for whoever owns the current view.
        if(HotelTouchManager.Instance.CurrentViewMode == HotelTouchManager.ViewMode.HOTEL)
        {
            HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
        }

        RoomTrackerInfo roomTrackerInfo = GameTrackerHelper.GetRoomTrackerInfo(m_RoomController);
        GameTracker.TrackLeaveRoom(
            roomTrackerInfo.playerLevel, 
            roomTrackerInfo.roomId,
            roomTrackerInfo.roomSize,
            roomTrackerInfo.decoAmount,
            roomTrackerInfo.roomId,
            roomTrackerInfo.guestOccupy);
    }

    /// <summary>
    /// Used when the room cannot be entered. It marks this room's object as the hotel manager's
    /// current room and then asks for the transition back to hotel view.
    /// </summary>
    protected void CancelHandlingTouches()
    {
        m_TouchActive = false;
        
        if(m_HotelTouchManager)
        {
            m_HotelTouchManager.currentRoom = gameObject;
            m_HotelTouchManager.TransitionHotelView();
        }
    }

    /// <summary>
    /// Called every frame by the hotel touch manager; per-frame work exists only for the two deco
    /// modes.
    /// </summary>
    public virtual void TouchUpdate()
    {
        switch (m_TouchMode)
        {
            case TouchMode.DecoToggle:
                {
                    HandleTouchUpdateForDecoToggle();
                }
                break;
            case TouchMode.DecoPlacement:
                {
                    HandleTouchUpdateForDecoPlacement();
                }
                break;
        }
    }

    /// <summary>
    /// Intentionally empty hook so subclasses can add late-frame work.
    /// </summary>
    public virtual void TouchLateUpdate()
    {
        
    }
    
    /// <summary>
    /// Starts a touch. The finger is claimed even over GUI, because the inventory drag-out handler
    /// needs m_DraggingFinger set. Touches over GUI stop before any raycast, so they can only end
    /// as an empty-space tap or feed an inventory drag.
    /// </summary>
    public virtual void onFingerDown(LeanFinger finger)
    {
        if(null != m_DraggingFinger)
        {
            return;
        }

        m_DraggingFinger = finger;

        // do not process touches on deco when hovering over GUI
        if (finger.IsOverGui)
        {
            return;
        }

        // Start time and position are recorded here so IsStartDragging and the tap-duration check
        // measure from this moment.
        m_FingerDownStartTimeSeconds = Time.realtimeSinceStartup;
        m_DecoDragStartScreenPosition = m_DraggingFinger.ScreenPosition;
        
        // No decoration hit leaves m_PickedDecoController as it was, so a release without a pick
        // goes to empty-space handling in HandleTouchEnded.
        IDecoController decoController = RaycastDeco(m_DraggingFinger.ScreenPosition, out m_FingerDragWorldOffset);
        if(null == decoController) { return; }

        // Do not handle touches while painting
        if (m_TouchState == TouchState.Painting)
        {
            return;
        }

        // Clears Holding or Dragging left over from the previous touch before the mode decides the
        // new state.
        m_TouchState = TouchState.Default;

        switch (m_TouchMode)
        {
            // In toggle mode every touched decoration becomes the pick and bounces. The next
            // TouchUpdate moves Picking to Holding and shows the hold progress bar.
            case TouchMode.DecoToggle:
                {
                    m_PickedDecoController = decoController;
                    m_PickedDecoController.PlayBounceAnimation();
                    m_TouchState = TouchState.Picking;
                }
                break;
            case TouchMode.DecoPlacement:
                {
                    // do not process other decor pick touches in placement mode
                    if(null != m_PickedDecoController && decoController != m_PickedDecoController)
                    {
                        return;
                    }

                    // Re-grabbing the already picked decoration restarts its drag from this
                    // finger-down position. It also hides any open placement widget through
                    // BeginPickupDeco.
                    HandleDecoPlacementTouchBegan(decoController);
                }
                break;
        }
    }
    
    /// <summary>
    /// Only the tracked finger ends the touch. HandleTouchEnded runs before the finger is cleared,
    /// because the placement branch reads m_DraggingFinger.ScreenPosition when calling EndDrag.
    /// </summary>
    public virtual void onFingerUp(LeanFinger finger)
    {
        // do not process touches if there is no deco on finger
        if(null == m_DraggingFinger || finger != m_DraggingFinger)
        {
            return;
        }

        m_TouchState = HandleTouchEnded(finger);

        // Reset all data
        m_DraggingFinger = null;
        m_FingerDragWorldOffset = Vector3.zero;

        SetDragImageEnabled(false);
    }

    /// <summary>
    /// Returns the decoration under a screen point, or null. The ray comes from the room camera and
    /// is masked by the deco layers. The hit collider is resolved to its parent decoration, and
    /// decorations belonging to other rooms are rejected.
    /// </summary>
    protected virtual IDecoController RaycastDeco(Vector3 screenPos, out Vector3 worldOffset)
    {
        worldOffset = Vector3.zero;
        
        if (null == m_RoomController) { return null; }

        if (null == m_RoomZoomCamera)
        {
            Debug.LogWarning("Missing camera.");
            return null;
        }

        screenPos.z = m_RoomZoomCamera.nearClipPlane;
        Ray ray = m_RoomZoomCamera.ScreenPointToRay(screenPos);

        RaycastHit raycastHit;
        if (!Physics.Raycast(ray, out raycastHit, Mathf.Infinity, m_DecoLayerMask))
        {
            return null;
        }

        // GetComponentInParent lets colliders on child meshes resolve to the decoration root that
        // owns the controller.
        IDecoController decoController = raycastHit.collider.GetComponentInParent<IDecoController>();
        if(null == decoController)
        {
            Debug.LogWarning("Missing deco controller.");
            return null;
        }
        
        // Do not handle touches from any other room.
        bool containsPicked = (null != m_PickedDecoController) && (decoController.transform == m_PickedDecoController.transform);
        if (!containsPicked && !m_RoomController.ContainsDeco(decoController))
        {
            Debug.LogWarning("Can't pick from other rooms.");
            return null;
        }

        // Only filled once the hit is accepted; every early return above leaves the offset at
        // zero.
        worldOffset = CalculateRaycastWorldOffset(ray, m_RoomController, decoController);

        return decoController;
    }

    /// <summary>
    /// The base version always returns zero, so the drag pivot matches the touch point unless a
    /// subclass overrides it.
    /// </summary>
    protected virtual Vector3 CalculateRaycastWorldOffset(Ray ray, IRoomController roomController, IDecoController decoController)
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Picks where a spawned decoration should appear under the finger. Ceiling items use the
    /// ceiling raycast, wall items the wall hit point, and all other categories the floor. If the
    /// matching raycast misses, the decoration's current world position is returned unchanged.
    /// </summary>
    protected virtual Vector3 CalculateRaycastWorldSpawnPosition(Ray ray, IDecoController decoController)
    {
        Vector3 worldPosition = decoController.transform.position;

        Vector3 worldTouchPosition;
        switch ((DecoStaticData.PlaceCategory)decoController.staticData.placeCategoryId)
        {
            case DecoStaticData.PlaceCategory.Ceiling:
                {
                    if (m_RoomController.RaycastCeil(ray, out worldTouchPosition))
                    {
                        worldPosition = worldTouchPosition;
                    }
                }
                break;
            case DecoStaticData.PlaceCategory.Wall:
                {
                    RaycastHit raycastHit;
                    Direction normalDirection;
                    if(m_RoomController.RaycastWall(ray, out raycastHit, out normalDirection))
                    {
                        worldPosition = raycastHit.point;
                    }
                }
                break;
            default:
                {
                    if (m_RoomController.RaycastFloor(ray, out worldTouchPosition))
                    {
                        worldPosition = worldTouchPosition;
                    }
                }
                break;
        }

        return worldPosition;
    }

    /// <summary>
    /// Example: with Screen.dpi 160 and the default threshold 5, the limit is 800 squared pixels. A
    /// move of 20 by 20 pixels gives 800 and counts as a drag, while 20 by 19 gives 761 and does
    /// not. Returns false with no tracked finger.
    /// </summary>
    protected bool IsStartDragging()
    {
        if (null == m_DraggingFinger) { return false; }

        float sqrMagnitude = (m_DecoDragStartScreenPosition - m_DraggingFinger.ScreenPosition).sqrMagnitude;
        if (sqrMagnitude < (Screen.dpi * m_DragDistanceSqrThreshold)) { return false; }
        
        return true;
    }

    /// <summary>
    /// Drives the hold gesture in toggle mode. Picking shows the hold progress bar and waits for
    /// its completion event. Holding watches for movement; once the finger travels far enough, the
    /// bar is hidden so the hold can no longer complete, and the touch becomes a plain drag that
    /// does nothing on release.
    /// </summary>
    protected virtual void HandleTouchUpdateForDecoToggle()
    {
        // do not process delta touches without deco picked
        if (null == m_DraggingFinger || null == m_PickedDecoController)
        {
            return;
        }

        switch (m_TouchState)
        {
            case TouchState.Picking:
                {
                    // If the UI returns no bar, the state stays Picking and this is retried on the
                    // next frame.
                    DecoHoldProgressBar progressBar = m_RoomUIController.ShowDecoHoldProgress(m_PickedDecoController);
                    if (null == progressBar)
                    {
                        return;
                    }

                    // Remove-then-add keeps a single handler on the bar, so the hold completes the
                    // pickup only once.
                    progressBar.OnCompleted -= HandleDecoHoldProgress_OnCompleted;
                    progressBar.OnCompleted += HandleDecoHoldProgress_OnCompleted;

                    m_TouchState = TouchState.Holding;
                }
                break;
            case TouchState.Holding:
                {
                    if (IsStartDragging())
                    {
                        m_TouchState = TouchState.Dragging;

                        if (m_RoomUIController) { m_RoomUIController.HideDecoHoldProgress(); }
                        
                        // The 0 marks a normal pick, against 1 for a completed hold in
                        // HandleDecoHoldProgress_OnCompleted.
                        GameTracker.TrackDecoPick(
                            ProgressionModel.Instance.currentLevel,
                            m_PickedDecoController.staticData.typeId,
                            0); // normdeco
                    }
                }
                break;
            case TouchState.Dragging:
                {
                }
                break;
            case TouchState.Painting:
                {
                }
                break;
        }


    }

    /// <summary>
    /// In placement mode, Picking becomes Holding after the tap duration, and either one becomes
    /// Dragging once the finger moves far enough. Both checks run in the same frame, so movement
    /// wins over time. Dragging moves the decoration each frame, and Painting forwards the finger
    /// position.
    /// </summary>
    protected virtual void HandleTouchUpdateForDecoPlacement()
    {
        // do not process delta touches without any finger info
        if (null == m_DraggingFinger)
        {
            return;
        }

        switch (m_TouchState)
        {
            case TouchState.Picking:
                {
                    if (Time.realtimeSinceStartup - m_FingerDownStartTimeSeconds >= m_TapDurationThresholdSeconds)
                    {
                        m_TouchState = TouchState.Holding;
                    }

                    if(IsStartDragging())
                    {
                        m_TouchState = TouchState.Dragging;
                    }
                }
                break;
            case TouchState.Holding:
                {
                    if (IsStartDragging())
                    {
                        m_TouchState = TouchState.Dragging;
                    }
                }
                break;
            case TouchState.Dragging:
                {
                    HandleDragPickedDeco(m_DraggingFinger.ScreenPosition);
                }
                break;
            case TouchState.Painting:
                {
                    HandlePainting(m_DraggingFinger.ScreenPosition);
                }
                break;
        }
    }

    /// <summary>
    /// Moves the picked decoration with the finger, or swaps it with the inventory drag image. An
    /// active decoration is dragged in the room. An inactive one is represented only by the drag
    /// image.
    /// </summary>
    protected virtual void HandleDragPickedDeco(Vector3 screenPos)
    {
        // do not process dragging when target is null
        if (null == m_PickedDecoController) { return; }

        // do not process dragging when target has no valid room
        if (null == m_RoomController) { return; }

        // do not process dragging when finger is null
        if (null == m_DraggingFinger)
        {
            return;
        }
        
        // An inactive pick means it was previously dragged near the bottom of the screen and
        // hidden; here only the icon follows the finger.
        if (false == m_PickedDecoController.gameObject.activeSelf)
        {
            SetDragImageEnabled(true);
            SetDragImagePosition(screenPos);

            // Screen y runs up from the bottom. On a 1000-pixel-high screen, moving above y 250
            // respawns the decoration in the room under the finger. The gap between this 0.25 and
            // the 0.2 below keeps it from flickering at one edge.
            bool invokeInventory = (0.25f < (screenPos.y/Screen.height));
            if (invokeInventory)
            {
                // dragging a deco out of room and into inventory..
                SetDragImageEnabled(false);
                BeginDragDecoFromInventory(m_PickedDecoController);
            }
        }
        else
        {
            if(enableDragIntoInventory)
            {
                // Example on a 1000-pixel-high screen: a finger below y 200 hides the decoration
                // and shows its icon instead.
                bool invokeCollapsedInventory = (0.2f > (screenPos.y / Screen.height));
                if (invokeCollapsedInventory)
                {
                    SetDragImageEnabled(true);
                    SetDragImagePosition(screenPos);
                    // Deactivating the decoration sends later frames to the inactive branch above.
                    // A release while it is inactive returns it to the inventory in
                    // HandleTouchEndedForDecoPlacement.
                    m_RoomUIController.decoInventoryMenu.Show(false);
                    m_PickedDecoController.gameObject.SetActive(false);
                    if(null != m_RoomController)
                    {
                        m_RoomController.HideOverlayGrid(false);
                    }

                    return;  // return erzwingen
                }
            }

            // The depth is set to the near plane before the point is handed to the controller's
            // Drag for its own projection.
            screenPos.z = m_RoomZoomCamera.nearClipPlane;

            // Only these four place categories are moved by dragging; any other category is left
            // where it is.
            switch ((DecoStaticData.PlaceCategory)m_PickedDecoController.staticData.placeCategoryId)
            {
                case DecoStaticData.PlaceCategory.Floor:
                case DecoStaticData.PlaceCategory.Wall:
                case DecoStaticData.PlaceCategory.Ceiling:
                case DecoStaticData.PlaceCategory.Carpet:
                    {
                        m_PickedDecoController.Drag(m_RoomController, screenPos, m_FingerDragWorldOffset);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Reactivates a decoration and puts it under the finger. The spawn point is found by the
    /// category raycast, converted to a grid point, and clamped so the stack's floor rectangle
    /// stays inside the floor bounds. It is then converted back to world space before the drag
    /// begins.
    /// </summary>
    protected void BeginDragDecoFromInventory(IDecoController decoController)
    {
        if(!Assert.IsNotNull(decoController, "Param can not be null.")) { return; }
        if(!Assert.IsNotNull(m_DraggingFinger, "Missing drag finger.")) { return; }
        
        decoController.gameObject.SetActive(true);
        m_RoomUIController.decoInventoryMenu.Hide(false);

        // Adjust raycast offset to fit at the raycast point through camera.
        Ray fingerRay = m_DraggingFinger.GetRay(m_RoomZoomCamera);
        Vector3 spawnPosition = CalculateRaycastWorldSpawnPosition(fingerRay, decoController);
        Vector3 spawnGridPosition = m_RoomController.WorldToGridPoint(spawnPosition);
        Rect floorRect = decoController.CalculateStackFloorRect();
        spawnGridPosition = m_RoomController.ConstrainWithinFloorGridBounds(spawnGridPosition, floorRect);
        // Both callers pass m_PickedDecoController itself, so moving the picked transform here
        // moves decoController.
        m_PickedDecoController.transform.position = m_RoomController.GridToWorldPoint(spawnGridPosition);

        // BeginPickupDeco resets the state to Picking. A caller's Dragging is overwritten, and
        // placement updates promote it again once the finger moves or the tap time passes.
        BeginPickupDeco(decoController, m_DraggingFinger.ScreenPosition, true);

        // An immediate Drag makes the decoration follow the finger from this frame instead of
        // waiting for the next update.
        decoController.Drag(m_RoomController, m_DraggingFinger.ScreenPosition, m_FingerDragWorldOffset);
    }

    /// <summary>
    /// Handles a release with nothing picked. OnTapOutside fires for every tap that misses GUI and
    /// colliders, even when closing is not allowed. Closing then either hands control back to the
    /// hotel touch manager, when not in hotel view, or tries the full room exit.
    /// </summary>
    private void HandleClickEmptySpace(LeanFinger finger)
    {
        if (!IsFingerTapOutside(finger))
            return;
        
        OnTapOutside();
        
        if (!m_EnableClickOutsideToClose || !CanClose())
            return;
        
        if (HotelTouchManager.ViewMode.HOTEL != m_HotelTouchManager.CurrentViewMode)
        {
            m_HotelTouchManager.SwitchToTouchManager(m_HotelTouchManager.gameObject);
            return;
        }

        HandleExitRoom();
    }

    /// <summary>
    /// Picks the next state on release. The first release after choosing a wallpaper starts
    /// Painting. Releases while painting keep it and warn when they land off the GUI. A release
    /// with nothing picked is an empty-space tap. Otherwise the current mode's end handler decides.
    /// </summary>
    private TouchState HandleTouchEnded(LeanFinger finger)
    {
        // Begin painting
        if (TouchState.StartPainting == m_TouchState)
        {
            return TouchState.Painting;
        }

        // Touched outside viewport during painting
        if (TouchState.Painting == m_TouchState)
        {
            if(!finger.IsOverGui)
            {
                string result = TextManager.Instance.GetText("floating_text-painting_not_confirmed");
                FloatingFeedbackTextManager.Instance.ShowText(result, 100, 2);
            }
            return TouchState.Painting;
        }

        if (null == m_PickedDecoController)
        {
            HandleClickEmptySpace(finger);
            return TouchState.Default;
        }

        switch (m_TouchMode)
        {
            case TouchMode.DecoToggle:                  return HandleTouchEndedForDecoToggle(finger);
            case TouchMode.DecoPlacement:               return HandleTouchEndedForDecoPlacement(finger);
        }

        return TouchState.Default;
    }
    
    /// <summary>
    /// A release in Picking or Holding counts as a tap and toggles the decoration's interaction. A
    /// completed hold has already switched the mode to DecoPlacement, so it never arrives here. A
    /// drag ends without effect. The pick is always cleared, so each tap stands alone.
    /// </summary>
    private TouchState HandleTouchEndedForDecoToggle(LeanFinger finger)
    {
        switch (m_TouchState)
        {
            case TouchState.Picking:
            case TouchState.Holding:
                {
                    if(null == m_PickedDecoController)
                    {
                        return TouchState.Default;
                    }

                    m_PickedDecoController.ToggleInteraction();

                    if (m_RoomUIController) { m_RoomUIController.HideDecoHoldProgress(); }

                    GameTracker.TrackDecoPick(
                        ProgressionModel.Instance.currentLevel,
                        m_PickedDecoController.staticData.typeId,
                        0);                             // normdeco
                }
                break;
            case TouchState.Default:
            case TouchState.Dragging:
            default:
                {
                    // Do nothing when dragging.
                }
                break;
        }
        
        m_PickedDecoController = null;
        return TouchState.Default;
    }
    
    /// <summary>
    /// In placement mode a release either returns an inactive, hidden decoration to the inventory,
    /// logging it as archived, or ends the drag in the room. In the second case EndDrag reports
    /// validity through HandleDecoEndDragCallback. Painting is preserved; everything else resets to
    /// Default.
    /// </summary>
    private TouchState HandleTouchEndedForDecoPlacement(LeanFinger finger)
    {
        switch (m_TouchState)
        {
            case TouchState.Picking:
            case TouchState.Holding:
            case TouchState.Dragging:
                {
                    if(null == m_PickedDecoController)
                    {
                        return TouchState.Default;
                    }

                    if(false == m_PickedDecoController.gameObject.activeSelf)
                    {
                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(m_PickedDecoController, m_RoomController, DecoTrackerPlaceResult.Archive);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);

                        ReturnPickedDecoToInventory();
                    }
                    else
                    {
                        m_PickedDecoController.EndDrag(m_RoomController, m_DraggingFinger.ScreenPosition, m_FingerDragWorldOffset
                            , HandleDecoEndDragCallback);
                    }
                }
                break;
            case TouchState.Painting:
                {
                    return TouchState.Painting;
                }
            case TouchState.Default:
            default:
                {
                }
                break;
        }

        return TouchState.Default;
    }

    /// <summary>
    /// On an invalid drop, the inventory menu is shown again with a message, and the icon animation
    /// returns the decoration to the inventory. On a valid drop the placement widget is opened.
    /// </summary>
    private void HandleDecoEndDragCallback(bool success)
    {
        if (false == success)
        {
            if(m_RoomUIController)
            {
                m_RoomUIController.decoInventoryMenu.Show(false);
            }

            string result = TextManager.Instance.GetText("floating_text-deco_invalid_location");
            FloatingFeedbackTextManager.Instance.ShowText(result, 100, 2);
            PlayAnimationDecoIconBackToInventory();
        }
        else
        {
            HandleDecoDropComplete();
        }
    }

    /// <summary>
    /// Only acts in placement mode. With no pick, as after ReturnPickedDecoToInventory clears it,
    /// the drag image is only hidden.
    /// </summary>
    protected virtual void HandleDecoDropComplete()
    {
        if (m_TouchMode != TouchMode.DecoPlacement) { return; }

        SetDragImageEnabled(false);
        if (null == m_PickedDecoController) { return; }
        
        HandleStartDecoPlacement(m_PickedDecoController);
    }

    /// <summary>
    /// Removes the picked decoration and everything stacked on it from the room. Only decorations
    /// the room actually contains are recycled into the inventory, one each, but every object is
    /// destroyed. A decoration spawned from the inventory and never added is therefore destroyed
    /// without a recycle. Then it saves, clears the pick, and refreshes the rating, counter and
    /// menu.
    /// </summary>
    protected virtual void ReturnPickedDecoToInventory()
    {
        if (null == m_PickedDecoController) { return; }

        List<IDecoController> decoList = new List<IDecoController>();
        m_PickedDecoController.GetStackList(decoList, true);
        
        int decoCount = decoList.Count;
        // An empty stack list falls back to handling the picked decoration alone. For example, a
        // list of three stacked items gives up to three RecycleDeco calls of 1 each and three
        // destroys.
        if(0 < decoCount)
        {
            foreach(var decoController in decoList)
            {
                if (m_RoomController.ContainsDeco(decoController))
                {
                    m_RoomController.RemoveDeco(decoController);
                    DecoInventory.Instance.RecycleDeco(decoController.staticData.typeId, 1);
                }

                Destroy(decoController.gameObject);
            }
        }
        else
        {
            if (m_RoomController.ContainsDeco(m_PickedDecoController))
            {
                m_RoomController.RemoveDeco(m_PickedDecoController);
                DecoInventory.Instance.RecycleDeco(m_PickedDecoController.staticData.typeId, 1);
            }

            Destroy(m_PickedDecoController.gameObject);
        }

        HotelManager.Save();

        m_PickedDecoController = null;

        m_RoomController.HideOverlayGrid(true);

        m_RoomController.ClearCollision();

        if (m_RoomUIController)
        {
            m_RoomUIController.guestRoomInfoWidget.SetStarRating(m_RoomController.GetScoreInfo(false));

            m_RoomUIController.RefreshDecoCounter();
            m_RoomUIController.decoInventoryMenu.Show(false);
        }
        
        // Called after the pick is cleared, so this only hides the drag image; the mode is then
        // forced back to DecoToggle.
        HandleDecoDropComplete();

        m_TouchMode = TouchMode.DecoToggle;
    }

    /// <summary>
    /// Plays the return-to-inventory animation starting from the screen centre, since a wallpaper
    /// has no single world position. The completion callback does nothing.
    /// </summary>
    protected void PlayAnimationWallpaperBackToInventory(DecoStaticData staticData)
    {
        if (null == m_RoomUIController) { return; }

        Vector3 decoScreenPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        m_RoomUIController.AnimateDecoReturnToInventory(staticData, decoScreenPosition, () => { });

        m_RoomUIController.guestRoomInfoWidget.ClearRoomStatsFX();

        SetDragImageEnabled(false);
    }

    /// <summary>
    /// Returns the picked decoration with a visual flourish. The decoration is hidden at once and
    /// an icon flies from its screen position to the inventory. Removal runs only in the animation
    /// callback, so the pick stays set until then. Without UI or camera, it is returned immediately
    /// instead.
    /// </summary>
    protected void PlayAnimationDecoIconBackToInventory()
    {
        if (null == m_PickedDecoController) {
            return;
        }

        if (null == m_RoomUIController || null == m_RoomZoomCamera)
        {
            ReturnPickedDecoToInventory();
            return;
        }

        Vector3 decoPosition = m_PickedDecoController.GetPivotWorldPosition();        
        m_PickedDecoController.gameObject.SetActive(false);
        
        SetDragImageEnabled(false);

        Vector3 decoScreenPosition = m_RoomZoomCamera.WorldToScreenPoint(decoPosition);
        m_RoomUIController.AnimateDecoReturnToInventory(m_PickedDecoController.staticData, decoScreenPosition, () => {
            ReturnPickedDecoToInventory();
        });

        m_RoomUIController.guestRoomInfoWidget.ClearRoomStatsFX();
    }

    /// <summary>
    /// After a paint stroke finishes, the wallpaper type is looked up from the texture name. The
    /// placement widget is shown, in purchase form when none of that type is in the inventory, and
    /// the room stat preview for the wallpaper is displayed.
    /// </summary>
    protected virtual void HandlePaintingManager_OnPaintingDone(Texture2D texture)
    {
        if(null == m_RoomUIController || null == m_PaintingManager) { return; }
        // The texture is tested through Unity's object-to-bool conversion, so a destroyed texture
        // fails the same way as null.
        if(!Assert.IsTrue(texture, "Missing painting texture.")) { return; }

        string textureName = texture.name;
        int wallpaperTypeId = DecoStaticData.GetPaintingTypeIdFromTextureName(textureName);
        DecoStaticData staticData = DecoStaticData.Get(wallpaperTypeId);

        if (null == staticData)
        {
            Debug.LogWarning("Invalid wallpaper type id = " + wallpaperTypeId);
            return;
        }

        // Zero or a negative count both mean the wallpaper must be bought.
        bool hasInventory = 0 < DecoInventory.Instance.GetInventoryCount(wallpaperTypeId);

        DecoWallpaperPlacementWidget placementWidget = m_RoomUIController.ShowWallpaperPlacementWidget(staticData, !hasInventory);
        placementWidget.OnCompleted -= HandleWallpaperPlacementWidget_OnCompleted;
        placementWidget.OnCompleted += HandleWallpaperPlacementWidget_OnCompleted;

        m_RoomUIController.guestRoomInfoWidget.ShowRoomStatsFXForDeco(staticData, false);
    }

    /// <summary>
    /// Called every frame while Painting; it returns as soon as no painting controller is assigned.
    /// </summary>
    protected void HandlePainting(Vector2 screenPos)
    {
        if (null == m_PaintingController) { return; }
    }

    /// <summary>
    /// Returns true only after the soft cost was affordable, deducted, and one unit added to the
    /// inventory. An unknown type id or an unaffordable cost returns false with nothing charged.
    /// </summary>
    private bool HandlePurchaseWallpaper(int wallpaperTypeId)
    {
        DecoStaticData staticData = DecoStaticData.Get(wallpaperTypeId);
        if (null == staticData) { return false; }

        int softCost = staticData.softCost;
        if (!Currency.Instance.CanAffordSoft1(softCost))
        {
            FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
            return false;
        }

        Currency.Instance.DeductSoft1(softCost, Currency.CoinSpendType.DecoPurchased);
        DecoInventory.Instance.AddDeco(staticData.typeId, 1, true);
        return true;
    }

    /// <summary>
    /// Gives back the wallpaper that was on the wall before painting, but only when it is a shop
    /// item; other or unknown types are left alone.
    /// </summary>
    private void TryRecycleWallpaper(int wallpaperTypeId)
    {
        DecoStaticData staticData = DecoStaticData.Get(wallpaperTypeId);
        if (null == staticData) { return; }
        if (false == staticData.isInShop) { return; }

        DecoInventory.Instance.RecycleDeco(wallpaperTypeId, 1);
    }

    /// <summary>
    /// Ends a wallpaper session. A failed purchase or either cancel undoes the painting. A
    /// successful purchase, or a confirm that spends one owned wallpaper, recycles the old one.
    /// Only a paid result saves and plays the reward effect. Every path returns to DecoToggle and
    /// Default, which is what releases the sticky Painting state.
    /// </summary>
    private void HandleWallpaperPlacementWidget_OnCompleted(DecoWallpaperPlacementWidget.Result result, int wallpaperTypeId)
    {
        if (null == m_RoomUIController || null == m_RoomController || null == m_PaintingManager) { return; }

        m_RoomUIController.HideWallpaperPlacementWidget();
        m_RoomUIController.decoInventoryMenu.Show(false);

        bool paid = false;

        switch (result)
        {
            case DecoWallpaperPlacementWidget.Result.Purchase:
                {
                    paid = HandlePurchaseWallpaper(wallpaperTypeId);
                    if (!paid)
                    {
                        m_PaintingManager.UndoPainting();

                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(wallpaperTypeId, DecoTrackerPlaceResult.Fail);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);
                    }
                    else
                    {
                        int wallpaperBeforePainting = m_PaintingManager.GetWallpaperTypeIdBeforePainting();
                        TryRecycleWallpaper(wallpaperBeforePainting);

                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(wallpaperTypeId, DecoTrackerPlaceResult.Buy);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);
                    }
                }
                break;
            case DecoWallpaperPlacementWidget.Result.CancelPurchase:
                {
                    m_PaintingManager.UndoPainting();

                    DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(wallpaperTypeId, DecoTrackerPlaceResult.ExitBuy);

                    GameTracker.TrackDecoPosition(
                        analyticsInfo.playerLevel,
                        analyticsInfo.decoId,
                        analyticsInfo.result,
                        analyticsInfo.placement,
                        analyticsInfo.sc,
                        analyticsInfo.hc,
                        analyticsInfo.rotation);
                }
                break;
            case DecoWallpaperPlacementWidget.Result.ConfirmPaint:
                {
                    DecoInventory.Instance.UseDeco(wallpaperTypeId, 1);

                    int wallpaperBeforePainting = m_PaintingManager.GetWallpaperTypeIdBeforePainting();
                    TryRecycleWallpaper(wallpaperBeforePainting);

                    paid = true;

                    DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(wallpaperTypeId, DecoTrackerPlaceResult.PlaceExisting);

                    GameTracker.TrackDecoPosition(
                        analyticsInfo.playerLevel,
                        analyticsInfo.decoId,
                        analyticsInfo.result,
                        analyticsInfo.placement,
                        analyticsInfo.sc,
                        analyticsInfo.hc,
                        analyticsInfo.rotation);
                }
                break;
            case DecoWallpaperPlacementWidget.Result.CancelPaint:
                {
                    m_PaintingManager.UndoPainting();

                    DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(wallpaperTypeId, DecoTrackerPlaceResult.ExitPlaceExisting);

                    GameTracker.TrackDecoPosition(
                        analyticsInfo.playerLevel,
                        analyticsInfo.decoId,
                        analyticsInfo.result,
                        analyticsInfo.placement,
                        analyticsInfo.sc,
                        analyticsInfo.hc,
                        analyticsInfo.rotation);
                }
                break;
        }

        if (paid)
        {
            RoomScoreInfo scoreInfo = m_RoomController.GetScoreInfo(true);

            // The reward effect appears horizontally centred, a quarter of the screen height up
            // from the bottom.
            Vector3 decoScreenPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.25f, 0f);
            DecoStaticData staticData = DecoStaticData.Get(wallpaperTypeId);
            m_RoomUIController.SpawnDecoDropRewardFX(staticData, decoScreenPosition, scoreInfo);

            HotelManager.Save();
        }
        else
        {
            m_RoomUIController.guestRoomInfoWidget.ClearRoomStatsFX();
        }

        m_TouchMode = TouchMode.DecoToggle;
        m_TouchState = TouchState.Default;
    }

    /// <summary>
    /// Fires when the hold bar fills. The current position is saved so CancelPosition can undo a
    /// move. A floor decoration is packed with its stack so items on top travel with it. The pickup
    /// then switches into placement mode and is logged as a hold pick.
    /// </summary>
    protected virtual void HandleDecoHoldProgress_OnCompleted(IDecoController decoController)
    {
        if (null == m_RoomController)
        {
            Debug.LogWarning("Missing room controller.");
            return;
        }

        decoController.SaveLastDragPosition(m_RoomController);

        DecoStaticData.PlaceCategory placeCategory = (DecoStaticData.PlaceCategory)decoController.staticData.placeCategoryId;
        switch (placeCategory)
        {
            case DecoStaticData.PlaceCategory.Floor: { decoController.PackStack(m_RoomController); } break;
        }

        HandleDecoPlacementTouchBegan(decoController);

        GameTracker.TrackDecoPick(
            ProgressionModel.Instance.currentLevel,
            decoController.staticData.typeId,
            1); // holddeco

        // Reset deco rotate count for analytics.
        GameTrackerHelper.ResetDecoRotateCount();
    }

    /// <summary>
    /// Sets the pick even when the UI is missing, but only switches to placement mode and starts
    /// the drag when the UI exists. The drag starts from the finger-down screen position recorded
    /// in onFingerDown.
    /// </summary>
    protected void HandleDecoPlacementTouchBegan(IDecoController decoController)
    {
        m_PickedDecoController = decoController;

        if (null == m_PickedDecoController || null == m_RoomUIController) { return; }

        m_TouchMode = TouchMode.DecoPlacement;

        // The icon named in the static data becomes the drag image used when the decoration is
        // dragged toward the inventory.
        Sprite deckIconImage = Resources.Load<Sprite>(m_PickedDecoController.staticData.iconName);

        m_RoomUIController.HideDecoHoldProgress();

        m_RoomUIController.decoInventoryMenu.SetDragImageSprite(deckIconImage);
        m_RoomUIController.decoInventoryMenu.Hide(false);

        BeginPickupDeco(m_PickedDecoController, m_DecoDragStartScreenPosition, false);
    }

    /// <summary>
    /// Starts the controller's drag and puts the touch back to Picking. Any open placement widget
    /// is dismissed, so grabbing the decoration again while its widget is up cancels the pending
    /// choice.
    /// </summary>
    protected void BeginPickupDeco(IDecoController decoController, Vector3 screenPos, bool fromInventory)
    {
        if(!Assert.IsNotNull(decoController, "Param can not be null.")) { return; }

        decoController.BeginDrag(m_RoomController, screenPos, m_FingerDragWorldOffset, fromInventory);

        m_TouchState = TouchState.Picking;

        if (m_RoomUIController) { m_RoomUIController.HideDecoPlacementWidget(); }
    }

    /// <summary>
    /// Opens the placement widget for a dropped decoration. A purchase is needed only when it is
    /// new to the room and none are owned. Validity is checked at its current position, and the
    /// grid is hidden for valid spots. Room stats are previewed only for a new, valid decoration.
    /// </summary>
    protected virtual void HandleStartDecoPlacement(IDecoController decoController)
    {
        if (null == decoController || null == m_RoomUIController || null == m_RoomController)
        {
            Debug.LogWarning("Missing controller.");
            return;
        }

        bool hasInventory = 0 < DecoInventory.Instance.GetInventoryCount(decoController.staticData.typeId);
        bool isNotInRoom = !m_RoomController.ContainsDeco(decoController);
        bool needPurchase = isNotInRoom && !hasInventory;
        bool canAddInRoom = m_RoomController.CanPlaceDeco(decoController, decoController.transform.position, false);     // checkstorecollisions false as we won't remove from storage until placement has been confirmed.
        if (canAddInRoom) { m_RoomController.HideOverlayGrid(false); }

        DecoPlacementWidget placementWidget = m_RoomUIController.ShowDecoPlacementWidget(decoController, needPurchase, canAddInRoom, isNotInRoom);
        if(!placementWidget) { return; }

        // Remove-then-add keeps single handlers on the widget even if it is reused for several
        // drops.
        placementWidget.OnCompleted -= HandleDecoPlacement_OnCompleted;
        placementWidget.OnCompleted += HandleDecoPlacement_OnCompleted;

        placementWidget.OnClickRotate -= HandleDecoPlacement_OnClickRotate;
        placementWidget.OnClickRotate += HandleDecoPlacement_OnClickRotate;

        if (canAddInRoom && isNotInRoom)
        {
            m_RoomUIController.guestRoomInfoWidget.ShowRoomStatsFXForDeco(decoController.staticData, false);
        }

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.DECO_PLACED_NOT_CONFIRMED);
    }

    protected virtual void HandleDecoPlacement_OnClickRotate(IDecoController targetController) { }

    /// <summary>
    /// Resolves the placement widget. A decoration already in the room can go back to the
    /// inventory, confirm the move, or undo to its saved position. A new decoration that is
    /// cancelled flies back to the inventory. A new one that is bought or placed from stock is
    /// added to the room, saved and rewarded.
    /// </summary>
    protected virtual void HandleDecoPlacement_OnCompleted(IDecoController targetController, DecoPlacementWidget.Result result)
    {
        if (null == m_RoomUIController || null == m_PickedDecoController || null == m_RoomController) { return; }

        m_RoomUIController.HideDecoPlacementWidget();
        m_RoomUIController.decoInventoryMenu.Show(false);

        m_RoomController.HideOverlayGrid(false);
        
        bool returnedfromPlacedDeco = m_RoomController.ContainsDeco(m_PickedDecoController);
        if (returnedfromPlacedDeco)
        {
            switch (result)
            {
                case DecoPlacementWidget.Result.ReturnInventory:
                    {
                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(m_PickedDecoController, m_RoomController, DecoTrackerPlaceResult.Archive);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);

                        // Clearing the saved position first means no stale undo target remains for
                        // this decoration after it leaves the room.
                        m_PickedDecoController.ClearLastDragPosition();
                        PlayAnimationDecoIconBackToInventory();
                    }
                    break;
                case DecoPlacementWidget.Result.ConfirmPosition:
                    {
                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(m_PickedDecoController, m_RoomController, DecoTrackerPlaceResult.Move);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);

                        // The confirmed spot becomes the new undo baseline, and UnpackStack undoes
                        // the PackStack done when the hold completed.
                        m_PickedDecoController.SaveLastDragPosition(m_RoomController);
                        m_PickedDecoController.UnpackStack(m_RoomController.roomTransform);

                        m_PickedDecoController = null;
                        m_TouchMode = TouchMode.DecoToggle;

                        HotelManager.Save();
                    }
                    break;
                case DecoPlacementWidget.Result.CancelPosition:
                    {

                        // Restores the position saved at hold completion before unpacking, so the
                        // stack lands back together.
                        m_PickedDecoController.UndoLastDragPosition(m_RoomController);
                        m_PickedDecoController.UnpackStack(m_RoomController.roomTransform);
                        
                        m_PickedDecoController = null;
                        m_TouchMode = TouchMode.DecoToggle;

                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(targetController, m_RoomController, DecoTrackerPlaceResult.ExitUndo);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);
                    }
                    break;
                default:
                    {
                    }
                    break;
            }

            return;
        }

        if (result == DecoPlacementWidget.Result.CancelPurchase || result == DecoPlacementWidget.Result.CancelPosition)
        {
            switch (result)
            {
                case DecoPlacementWidget.Result.CancelPurchase:
                    { 
                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(targetController, m_RoomController, DecoTrackerPlaceResult.ExitBuy);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);
                    }
                    break;
                case DecoPlacementWidget.Result.CancelPosition:
                    {
                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(targetController, m_RoomController, DecoTrackerPlaceResult.ExitPlaceExisting);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);
                    }
                    break;
            }
            
            // Cancelled new decorations are not in the room, so the return animation ends by
            // destroying them without recycling anything.
            m_PickedDecoController.ClearLastDragPosition();
            PlayAnimationDecoIconBackToInventory();
            return;
        }

        // Set only when the decoration was paid for or taken from stock; every other result leaves
        // the decoration picked and the mode unchanged.
        bool isPaidOrFree = false;

        switch (result)
        {
            case DecoPlacementWidget.Result.Purchase:
                {
                    // When the cost cannot be afforded, the failure is logged and the decoration
                    // flies back, which destroys it since it is not in the room. A
                    // not-enough-currency message is shown and nothing is added.
                    int softCost = m_PickedDecoController.staticData.softCost;
                    if (!Currency.Instance.CanAffordSoft1(softCost))
                    {
                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(m_PickedDecoController, m_RoomController, DecoTrackerPlaceResult.Fail);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);

                        PlayAnimationDecoIconBackToInventory();

                        FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
                        return;
                    }

                    Currency.Instance.DeductSoft1(softCost, Currency.CoinSpendType.DecoPurchased);
                    DecoInventory.Instance.AddDeco(m_PickedDecoController.staticData.typeId, 1, true);
                    isPaidOrFree = true;

                    {
                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(m_PickedDecoController, m_RoomController, DecoTrackerPlaceResult.Buy);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);
                    }
                }
                break;
            case DecoPlacementWidget.Result.ConfirmPosition:
                {
                    int decoTypeId = m_PickedDecoController.staticData.typeId;
                    // Zero or fewer owned means the confirm cannot be honoured; the spawned object
                    // is destroyed and the mode reset, while the touch state is left as it is.
                    if (0 >= DecoInventory.Instance.GetInventoryCount(decoTypeId))
                    {
                        Destroy(m_PickedDecoController.gameObject);
                        m_PickedDecoController = null;
                        m_TouchMode = TouchMode.DecoToggle;

                        Debug.LogWarning("No available deco in inventory with type id = " + decoTypeId);
                        return;
                    }

                    DecoInventory.Instance.UseDeco(decoTypeId, 1);
                    isPaidOrFree = true;

                    {
                        DecoTrackerInfo analyticsInfo = GameTrackerHelper.GetDecoTrackerInfo(m_PickedDecoController, m_RoomController, DecoTrackerPlaceResult.PlaceExisting);

                        GameTracker.TrackDecoPosition(
                            analyticsInfo.playerLevel,
                            analyticsInfo.decoId,
                            analyticsInfo.result,
                            analyticsInfo.placement,
                            analyticsInfo.sc,
                            analyticsInfo.hc,
                            analyticsInfo.rotation);
                    }
                }
                break;
            default:
                {
                }
                break;
        }

        // The room gets the decoration only here, after payment or inventory use. The save happens
        // before the reward effect, and the position saved afterwards is the undo baseline for
        // later moves.
        if (isPaidOrFree)
        {
            m_RoomController.AddDeco(m_PickedDecoController);
            m_PickedDecoController.SetVisibleForZoom(true, true);
            m_RoomUIController.RefreshDecoCounter();

            HotelManager.Save();

            RoomScoreInfo scoreInfo = m_RoomController.GetScoreInfo(false);

            Vector3 decoScreenPosition = m_RoomZoomCamera.WorldToScreenPoint(m_PickedDecoController.transform.position);
            m_RoomUIController.SpawnDecoDropRewardFX(m_PickedDecoController.staticData, decoScreenPosition, scoreInfo);

            m_PickedDecoController.SaveLastDragPosition(m_RoomController);

            RoomStaticData roomStaticData = RoomStaticData.Get(m_UnlockRoomManager.roomLocalId);
            int roomId = roomStaticData.roomId;
            // The step number comes from a fixed table keyed on room id: 1 gives 3, 2 gives 10, 3
            // gives 25, and any other id gives -1.
            GameTracker.TrackFunnel(
                "DecoRoom" + roomId,
                (roomId == 1) ? 3 : (roomId == 2) ? 10 : (roomId == 3) ? 25 : -1,
                "Drag and places " + m_PickedDecoController.staticData.prefabName,
                0,  //funnelnoresetnotime
                false);

            m_PickedDecoController = null;
            m_TouchMode = TouchMode.DecoToggle;

            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.DECO_PLACED_CONFIRMED);
        }
    }

    /// <summary>
    /// Destroys the room UI instance while keeping the shared inventory menu. The painting brush
    /// icon pointed at that UI's drag image, so it is cleared as well.
    /// </summary>
    private void DestroyRoomUI()
    {
        if (m_RoomUIController)
        {
            Destroy(m_RoomUIController.gameObject);
            m_RoomUIController = null;
        }

        // Do not destroy DecoInventoryMenu.

        if(m_PaintingManager)
        {
            m_PaintingManager.brushIcon = null;
        }
    }

    /// <summary>
    /// Does nothing if the UI already exists or the prefab failed to load. SetParent keeps the
    /// world transform by default, so local position and scale are reset afterwards to match the
    /// prefab.
    /// </summary>
    private void CreateRoomUI()
    {
        if (m_RoomUIController) { return; }
        if (null == m_RoomUIControllerPrefab) { return; }
        
        m_RoomUIController = Instantiate(m_RoomUIControllerPrefab);
        m_RoomUIController.Initialize(m_RoomController, this);
        m_RoomUIController.transform.SetParent(transform);
        m_RoomUIController.transform.localPosition = Vector3.zero;
        m_RoomUIController.transform.localScale = m_RoomUIControllerPrefab.transform.localScale;

        m_RoomUIController.RefreshDecoCounter();
        
        // Inventory drag-outs from this UI instance are routed to
        // HandleDecoInventoryMenu_OnDragOut.
        m_RoomUIController.decoInventoryMenu.OnDragOut -= HandleDecoInventoryMenu_OnDragOut;
        m_RoomUIController.decoInventoryMenu.OnDragOut += HandleDecoInventoryMenu_OnDragOut;
    }

    /// <summary>
    /// Starts dragging an item out of the inventory. It requires a held finger, no current pick,
    /// and toggle mode. Paint items load their texture by prefab name and enter StartPainting.
    /// Other items are created by CreateDecoController, picked and placed under the finger.
    /// </summary>
    protected virtual void HandleDecoInventoryMenu_OnDragOut(DecoInventoryItemWidget widget)
    {
        if (null == m_RoomController || null == m_DraggingFinger) { return; }

        if(null != m_PickedDecoController)
        {
            Debug.LogWarning("Previously picked deco is not cleared.");
            return;
        }

        if(TouchMode.DecoPlacement == m_TouchMode)
        {
            Debug.LogWarning("Invalid touch mode = " + m_TouchMode.ToString());
            return;
        }

        DecoStaticData.PlaceCategory placeCategory = (DecoStaticData.PlaceCategory)widget.staticData.placeCategoryId;
        if(placeCategory == DecoStaticData.PlaceCategory.Paint)
        {
            if(null == m_PaintingManager) { return; }

            Texture2D paintTexture = Resources.Load<Texture2D>(widget.staticData.prefabName);
            m_PaintingManager.StartPaintingWithTexture(paintTexture);

            m_RoomUIController.decoInventoryMenu.Hide(false);

            m_TouchMode = TouchMode.DecoPlacement;
            m_TouchState = TouchState.StartPainting;
        }
        else
        {
            IDecoController decoController = CreateDecoController(widget.staticData, m_RoomController.roomId);
            if (null == decoController)
            {
                Debug.LogWarning("Failed to create deco controller.");
                return;
            }

            m_PickedDecoController = decoController;

            m_TouchMode = TouchMode.DecoPlacement;
            m_TouchState = TouchState.Dragging;
            // The negated pivot local position replaces any raycast offset from finger down, so
            // the decoration is positioned relative to its pivot rather than the original touch
            // point.
            m_FingerDragWorldOffset = -decoController.pivotTransform.localPosition;

            // Reset deco rotate count for analytics.
            GameTrackerHelper.ResetDecoRotateCount();

            BeginDragDecoFromInventory(decoController);
        }
    }

    /// <summary>
    /// The base version always returns null. Non-paint inventory items then stop at the failure
    /// warning unless a subclass overrides this.
    /// </summary>
    virtual protected IDecoController CreateDecoController(DecoStaticData staticData, int roomId)
    {
        return null;
    }
    
    /// <summary>
    /// Leaves the room only when nothing is picked, the room exists, its star rating is valid for a
    /// guest, and no placement or painting is pending. Each refusal shows a message and returns
    /// false. On success it saves, starts the hotel transition, and updates the hotel star rating
    /// from the room's screen position.
    /// </summary>
    public virtual bool HandleExitRoom()
    {
        if(!Assert.IsNull(m_PickedDecoController, "Picked object should be destroyed or null.")) { return false; }

        if (null == m_RoomController)
        {
            Debug.LogWarning("Missing room controller.");
            return false;
        }

        if (!m_RoomController.HasValidStarRatingForGuest())
        {
            string result = TextManager.Instance.GetText("floating_text-not_enough_star_rating");
            FloatingFeedbackTextManager.Instance.ShowText(result, 100, 2);

            return false;
        }

        // Exit is blocked in placement mode: an unconfirmed painting gets its own message, and any
        // other placement asks the player to place the decoration first.
        if (m_TouchMode == TouchMode.DecoPlacement)
        {
            if (m_TouchState == TouchState.Painting)
            {
                string result = TextManager.Instance.GetText("floating_text-painting_not_confirmed");
                FloatingFeedbackTextManager.Instance.ShowText(result, 100, 2);

                return false;
            }
            else
            {
                string result = TextManager.Instance.GetText("floating_text-place_deco_before_exit");
                FloatingFeedbackTextManager.Instance.ShowText(result, 100, 2);

                return false;
            }
        }

        HotelManager.Save();

        m_HotelTouchManager.OnTransitionToHotelComplete -= HandleTransitionToHotelComplete;
        m_HotelTouchManager.OnTransitionToHotelComplete += HandleTransitionToHotelComplete;

        m_HotelTouchManager.TransitionHotelView();

        Vector3 roomScreenPosition = m_HotelTouchManager.hotelCamera.WorldToScreenPoint(m_RoomController.roomTransform.position);
        ProgressionModel.Instance.UpdateHotelStarRating(roomScreenPosition);

        RoomTrackerInfo analyticsInfo = GameTrackerHelper.GetRoomTrackerInfo(m_RoomController);
        // Only logged at player level 1. Room id 1 uses step 7 with previous step 13, and every
        // other id uses 18 with 31.
        if(ProgressionModel.Instance.currentLevel == 1)
        {
            GameTracker.TrackFunnel(
                "ExitRoom" + analyticsInfo.roomId,
                (analyticsInfo.roomId == 1) ? 7 : 18,
                "Exits successfully room " + analyticsInfo.roomId,
                (analyticsInfo.roomId == 1) ? 13 : 31,  // previous step id = first level funnel id.
                true);
        }

        return true;
    }

    /// <summary>
    /// The UI's close button goes through the same checks as a tap outside, so it can refuse to
    /// exit.
    /// </summary>
    private void HandleRoomUIController_OnClose()
    {
        HandleExitRoom();
    }

    /// <summary>
    /// Creates or reuses the room UI, shows it, and fills in the star rating. It subscribes the
    /// close handler once, then enables painting with the inventory drag image as the brush icon.
    /// </summary>
    public virtual void ShowUI()
    {
        CreateRoomUI();

        if (null == m_RoomUIController)
        {
            Debug.LogWarning("Missing Room UI.");
            return;
        }

        m_RoomUIController.gameObject.SetActive(true);
        m_RoomUIController.guestRoomInfoWidget.SetStarRating(m_RoomController.GetScoreInfo(false));

        m_RoomUIController.OnClose -= HandleRoomUIController_OnClose;
        m_RoomUIController.OnClose += HandleRoomUIController_OnClose;

        if(m_PaintingManager)
        {
            m_PaintingManager.enabled = true;
            m_PaintingManager.brushIcon = m_RoomUIController.decoInventoryMenu.dragImage;
        }
    }

    /// <summary>
    /// Destroys the UI rather than only hiding it, so the next ShowUI builds a fresh instance and
    /// resubscribes its events.
    /// </summary>
    public virtual void HideUI()
    {
        DestroyRoomUI();
        
        if (m_PaintingManager) { m_PaintingManager.enabled = false; }
    }

    /// <summary>
    /// A tap counts as outside only if it neither started nor ended over GUI. It also must not hit
    /// any collider on a layer the room camera renders, which is wider than the deco layer mask.
    /// Room geometry with colliders therefore also blocks closing.
    /// </summary>
    protected bool IsFingerTapOutside(LeanFinger finger)
    {
        // Consider touch vs gui.
        if (finger.IsOverGui || finger.StartedOverGui) { return false; }

        if (null == m_RoomZoomCamera) { return false; }

        // If it touches any collider or raycast-target, do not close on tap-outside.
        Ray ray = finger.GetRay(m_RoomZoomCamera);
        if (Physics.Raycast(ray, Mathf.Infinity, m_RoomZoomCamera.cullingMask)) return false;

        return true;
    }

    /// <summary>
    /// False whenever no room UI exists, so empty-space taps cannot close the room before the UI is
    /// shown.
    /// </summary>
    public virtual bool CanClose()
    {
        return m_RoomUIController && m_RoomUIController.CanClose();
    }

    /// <summary>
    /// Events from other rooms are ignored by comparing room transforms. An upgrade of this room is
    /// saved and the deco counter refreshed.
    /// </summary>
    protected virtual void HandleRoomController_OnUpgraded(IRoomController roomController)
    {
        if (m_RoomController == null || roomController.roomTransform != m_RoomController.roomTransform) { return; }

        HotelManager.Save();
        if (m_RoomUIController)
        {
            m_RoomUIController.RefreshDecoCounter();
        }
    }

    protected void SetDragImageEnabled(bool value)
    {
        if (null == m_RoomUIController) { return; }
        
        m_RoomUIController.decoInventoryMenu.SetDragImageEnabled(value);
    }

    protected void SetDragImagePosition(Vector3 screenPoint)
    {
        if (null == m_RoomUIController) { return; }

        m_RoomUIController.decoInventoryMenu.SetDragImageScreenPosition(screenPoint);
    }

    /// <summary>
    /// Unsubscribes itself so it runs once per entry. While the unlock animation is still playing,
    /// showing the UI waits for the unlock visibility change; otherwise the UI appears now.
    /// </summary>
    protected virtual void HandleTransitionToRoomComplete()
    {
        if (m_HotelTouchManager) { m_HotelTouchManager.OnTransitionToRoomComplete -= HandleTransitionToRoomComplete; }

        if (m_UnlockRoomManager && m_UnlockRoomManager.isPlayingUnlockingAnimation)
        {
            m_UnlockRoomManager.OnVisibilityStateChanged -= HandleUnlockRoomManager_OnVisibilityStateChanged;
            m_UnlockRoomManager.OnVisibilityStateChanged += HandleUnlockRoomManager_OnVisibilityStateChanged;
        }
        else
        {
            ShowUI();
        }
    }

    /// <summary>
    /// Restores the hotel camera mask saved in StartHandlingTouches and deactivates the room mesh.
    /// If the room, hotel manager or its camera is missing, it returns before unsubscribing.
    /// </summary>
    protected virtual void HandleTransitionToHotelComplete()
    {
        if (null == m_RoomController || null == m_HotelTouchManager || null == m_HotelTouchManager.hotelCamera) { return; }

        m_HotelTouchManager.OnTransitionToHotelComplete -= HandleTransitionToHotelComplete;
        m_HotelTouchManager.hotelCamera.cullingMask = m_DefaultCameraMask;

        RoomMeshController roomMeshController = m_RoomController.roomTransform.GetComponent<RoomMeshController>();
        if (roomMeshController)
        {
            roomMeshController.SetRoomActive(false);
        }
    }

    /// <summary>
    /// Unsubscribes itself and shows the UI on the first visibility change, whatever the new unlock
    /// state is.
    /// </summary>
    protected virtual void HandleUnlockRoomManager_OnVisibilityStateChanged(UnlockRoomManager.UnlockState obj)
    {
        if (m_UnlockRoomManager)
        {
            m_UnlockRoomManager.OnVisibilityStateChanged -= HandleUnlockRoomManager_OnVisibilityStateChanged;
        }

        ShowUI();
    }
}
