/*
 * These components drive the mill buildings of a village scene: their placement, idle and working
 * animation, touch handling, worker sprites and the product menu. ParallelMillController ties them
 * together, because its Initialize builds a ParallelMillViewController from a prefab, hands it to
 * MillTouchManager and reads slot counts from the CookSlotQueueController on that view. Slot queue
 * events then flow back to the controller, which activates workers and sets each to Working or
 * Idle; every state change in turn drives MillBounceManager and the speech bubble.
 * MillTouchManager moves the building between the hotel view and the zoomed room view. It uses
 * HotelTouchManager transition events, subscribed in order, to show the view's menu, restore
 * layers and send tracking calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CollectionExtensions;
using DG.Tweening;
using Grand.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class SceneAnchorTarget : MonoBehaviour
{
    public Transform anchorPrefab;
    public string anchorName;

    [Button]
    private void Apply()
    {
        // A null result means anchorPrefab has no child with that name, so the transform is left
        // where it is.
        SceneAnchorInfo? anchor = GetAnchorInfo(anchorName);
        if (!anchor.HasValue)
        {
            Debug.LogWarning("Can not find scene anchor with name = " + anchorName);
            return;
        }
        // World-space position and rotation are copied, so the result does not depend on this
        // object's parent.
        transform.position = anchor.Value.position;
        transform.rotation = anchor.Value.rotation;
    }

    private SceneAnchorInfo? GetAnchorInfo(string anchorId)
    {
        SceneAnchorInfo? anchor = null;
        // FindChild searches only the direct children of anchorPrefab by name, not deeper
        // descendants.
        Transform anc = anchorPrefab.FindChild(anchorId);
        if (null == anc)
        {
            return anchor;
        }
        anchor = new SceneAnchorInfo(anc.position, anc.rotation);
        return anchor;
    }
}


public class BaseMillController : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {

    }
}


/// <summary>
/// Squashes and stretches workingThing while working, returns it to unit scale when not, and shows
/// an idle effect after a random delay.
/// </summary>
public class MillBounceManager : MonoBehaviour
{
    /// <summary>
    /// Created lazily from idleFx by Init, in Start or in the first SetStateWorking call, whichever
    /// comes first; it stays null when idleFx is unset.
    /// </summary>
    private GameObject notWorkingFX;
    public Transform transformFX;

    public GameObject workingThing;

    public GameObject done;

    public GameObject[] disabledWhenIdle;

    public GameObject idleFx;

    public float amplitude = 0.15f;
    public float argumentMultiplier = 8f;

    private float phaseOffset = 0f;

    public bool working { get; private set; }

    private void Start()
    {
        // A random phase in [0, 2π) lets bounces that start in the same frame run out of step with
        // each other.
        phaseOffset = 2 * Mathf.PI * Random.value;

        if (notWorkingFX == null)
        {
            Init();
        }
    }

    private void Init()
    {
        //create it based on prefab here
        if (idleFx != null)
        {
            notWorkingFX = Instantiate(idleFx);
            // Passing false keeps the effect's local transform from the prefab rather than its
            // world placement.
            notWorkingFX.transform.SetParent(transformFX, false);
        }
    }

    private void Update()
    {
        if (!working)
        {
            return;
        }

        // Both waves share a frequency, and arg2 is offset by π, so it always equals -arg1.
        float arg1 = Mathf.Sin(Time.time * argumentMultiplier + phaseOffset);
        float arg2 = Mathf.Sin(Time.time * argumentMultiplier + phaseOffset + Mathf.PI);
        // Volume roughly holds as Y stretches and X/Z shrink. For example, with amplitude 0.15 and
        // arg1 = 1 the scale is (0.85, 1.15, 0.85).
        Vector3 newScale = new Vector3(1 + amplitude * arg2, 1 + amplitude * arg1, 1 + amplitude * arg2);
        workingThing.transform.localScale = newScale;
    }

    /// <summary>
    /// Like SetStateDone, but the done marker is hidden instead of shown.
    /// </summary>
    public void SetStateReady()
    {
        SetStateNotWorking();
        if (done != null)
        {
            done.SetActive(false);
        }
    }

    public void SetStateWorking()
    {
        // SetStateWorking can be called before Start, for example from a worker's Initialize, so
        // the effect may need creating here.
        if (notWorkingFX == null)
        {
            Init();
        }

        if (notWorkingFX != null)
        {
            notWorkingFX.SetActive(false);
            // Cancels an idle effect still pending from SetStateNotWorking, so it cannot switch on
            // while the mill is working.
            CancelInvoke("EnableZZZ");
        }

        // Stops the return-to-one scale tween so it does not fight the scale Update writes each
        // frame; false kills it without jumping to its end value.
        workingThing.transform.DOKill(false);
        working = true;
        if (done != null)
        {
            done.SetActive(false);
        }
        foreach (var disabledThing in disabledWhenIdle)
        {
            disabledThing.SetActive(true);
        }
    }

    public void SetStateDone()
    {
        SetStateNotWorking();
        if (done != null)
        {
            done.SetActive(true);
        }
    }

    private void SetStateNotWorking()
    {
        // A new phase is picked so the next working period starts at a fresh random point of the
        // wave.
        phaseOffset = 2 * Mathf.PI * Random.value;

        if (notWorkingFX != null)
        {
            // The idle effect appears after a random 0–2 second delay.
            Invoke("EnableZZZ", Random.value * 2);
        }
        working = false;
        // Update stops writing the scale once working is false, so this tween eases the object
        // back to unit scale over 0.3 seconds.
        workingThing.transform.DOScale(Vector3.one, 0.3f);
        foreach (var disabledThing in disabledWhenIdle)
        {
            disabledThing.SetActive(false);
        }
    }

    private void EnableZZZ()
    {
        if (notWorkingFX != null)
        {
            notWorkingFX.SetActive(true);
        }
    }
}


[RequireComponent(typeof(UnlockRoomManager), typeof(MillTouchManager))]
public class MillController : MonoBehaviour
{
    public UnlockRoomManager unlockRoomManager { get; private set; }

    protected MillTouchManager touchManager { get; private set; }

    public MillStaticData staticData { get; private set; }

    [SerializeField]
    private Material m_BasePreviewMaterial;

    [SerializeField]
    private MeshRenderer m_BaseMeshRenderer;

    /// <summary>
    /// Stores the data and caches the two required components. Subclasses call this first and rely
    /// on unlockRoomManager and touchManager being set.
    /// </summary>
    public virtual void Initialize(MillStaticData staticData, ResourceIconsManager iconsManager)
    {
        this.staticData = staticData;

        unlockRoomManager = GetComponent<UnlockRoomManager>();
        touchManager = GetComponent<MillTouchManager>();
        unlockRoomManager.enabled = true;
    }

    protected MillViewController CreateViewController(MillViewController prefab)
    {
        if (null == prefab)
        {
            Debug.LogWarning("Missing prefab = " + typeof(MillViewController).Name);
            return null;
        }

        // The instance is placed at the world origin first; SetParent then keeps that world
        // position.
        MillViewController viewController = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        viewController.transform.SetParent(transform);
        // SetParent keeps world transform by default and so changes local scale under a scaled
        // parent; this restores the prefab's own local scale.
        viewController.transform.localScale = prefab.transform.localScale;
        return viewController;
    }

    public virtual void ShowBuildPreview()
    {
    }
}


public class MillSpeechBubbleController : MonoBehaviour, IconCanvasElement
{
    [SerializeField]
    private Transform SpeechBubbleAnchor;

    public GameObject SpeechBubble;

    private VillageManager m_OrderStation;

    private void Awake()
    {
        m_OrderStation = GetComponentInParent<VillageManager>();
    }

    /// <summary>
    /// Registers with ResourceIconsManager as an icon canvas element and tries to show the bubble
    /// three seconds after start.
    /// </summary>
    private void Start()
    {
        ResourceIconsManager.Instance.AddElement(this);
        Invoke("EnableSpeechBubble", 3.0f);
    }

    public void SetStateWorking()
    {
        // A pending show from Start or StationEmpty is cancelled so the bubble cannot appear while
        // the station is working.
        CancelInvoke("EnableSpeechBubble");
        DisableSpeechBubble();
    }

    public void StationEmpty()
    {
        Invoke("EnableSpeechBubble", 3.0f);
    }

    //show the bubble whenever not being used
    public void EnableSpeechBubble()
    {
        if (null == m_OrderStation)
        {
            return;
        }
        // The bubble shows only for the player, at level 2 or above, and only when the village's
        // slot queue exists and has no busy slots; otherwise nothing changes.
        if (PlayerDataManager.instance.IsPlayer() && ProgressionModel.Instance.currentLevel >= 2 && m_OrderStation.slotQueueController)
        {
            int busySlotCount = m_OrderStation.slotQueueController.GetBusySlotCount();
            if (busySlotCount <= 0)
            {
                SpeechBubble.SetActive(true);
            }

        }
    }

    public void DisableSpeechBubble()
    {
        SpeechBubble.SetActive(false);
    }

    public Vector3 GetAnchorPosition()
    {
        return SpeechBubbleAnchor.transform.position;
    }

    public Transform GetTransform()
    {
        return SpeechBubble.transform;
    }

    public float GetScaleMultiplier()
    {
        return 1;
    }
}


/// <summary>
/// Switches the building between the hotel view and its zoomed room view. While zoomed it handles
/// single-finger taps, and it sends tracking events on open and close.
/// </summary>
[RequireComponent(typeof(UnlockRoomManager))]
public class MillTouchManager : AbstractTouchManager
{
    private UnlockRoomManager m_UnlockRoomManager;
    private MillViewController m_ViewController;
    private HotelTouchManager m_HotelTouchManager;
    /// <summary>
    /// Holds the finger that started the current touch; other fingers are ignored until it lifts.
    /// </summary>
    private Lean.LeanFinger m_TheFinger;

    public void Initialize(MillViewController viewController, HotelTouchManager hotelTouchManager)
    {
        m_ViewController = viewController;
        m_HotelTouchManager = hotelTouchManager;

        m_UnlockRoomManager = GetComponent<UnlockRoomManager>();

        // Starts on the default layer; StartHandlingTouches switches to the kitchen layer for zoom
        // mode.
        SetCameraLayer(false);
    }

    private void HandleRoomUnlocked(UnlockRoomManager target)
    {
        if (null == m_UnlockRoomManager || target != m_UnlockRoomManager)
        {
            return;
        }
        ShowUI(true);
    }

    private void SetCameraLayer(bool zoomMode)
    {
        // The UI layer is turned into a bit mask (index n becomes 1 << n) and passed with the
        // recursive layer change.
        int uiLayer = 1 << LayerMask.NameToLayer(StringConsts.Layers.UI);

        int layerNumber = zoomMode
            ? LayerMask.NameToLayer(StringConsts.Layers.KITCHEN)
            : LayerMask.NameToLayer(StringConsts.Layers.DEFAULT);

        gameObject.SetLayerIndexRecursively(layerNumber, true, uiLayer);
    }

    private void ShowUI(bool value)
    {
        if (null == m_ViewController)
        {
            Debug.LogWarning("Missing view controller.");
            return;
        }

        m_ViewController.Show(value);
    }

    public override void StartHandlingTouches()
    {
        if (null == m_UnlockRoomManager || null == m_HotelTouchManager)
        {
            // Without both managers, touch handling is refused and no tracking event is sent.
            isProcessingTouches = false;
            return;
        }

        switch (m_UnlockRoomManager.currentState)
        {
            case UnlockRoomManager.UnlockState.UNLOCKING:
            case UnlockRoomManager.UnlockState.READY_TO_UNLOCK:
            case UnlockRoomManager.UnlockState.UNLOCKED:

                if (null == m_HotelTouchManager)
                {
                    return;
                }

                // For lockable states the unlock is re-evaluated before zooming, so state read
                // later in HandleTransitionToRoomComplete is current.
                m_UnlockRoomManager.EvaluateUnlock();

                SetCameraLayer(true);

                // Listen to event for Hotel view completion
                m_HotelTouchManager.OnTransitionToRoomComplete -= HandleTransitionToRoomComplete;
                // Removing before adding keeps exactly one subscription if this runs repeatedly.
                m_HotelTouchManager.OnTransitionToRoomComplete += HandleTransitionToRoomComplete;
                isProcessingTouches = true;

                //Turn off the HUD elements so the focus can be on the building description
                HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.KITCHEN);

                break;

            case UnlockRoomManager.UnlockState.NOT_UNLOCKABLE:
            case UnlockRoomManager.UnlockState.UNLOCKABLE:
            default:
                // Locked or not-yet-unlockable buildings show the unlock popup instead of zooming;
                // icons are still disabled and tracking still fires below.
                m_UnlockRoomManager.ConfigurePopup();
                break;
        }

        ResourceIconsManager.SetIconsEnabled(false);

        SlotQueueController slotQueueController = m_ViewController.GetComponentInChildren<SlotQueueController>();
        // -1 is reported when the view has no slot queue controller.
        int busySlotCount = slotQueueController != null ? slotQueueController.GetBusySlotCount() : -1;
        GameTracker.TrackGrandBuildingOpen(ProgressionModel.Instance.currentLevel, m_UnlockRoomManager.GetMillStaticData().GetTrackingID(), -1, busySlotCount);
    }

    private void HandleTransitionToRoomComplete()
    {
        if (null == m_HotelTouchManager)
        {
            return;
        }
        // The handler unsubscribes from room completion and subscribes to hotel completion, so the
        // close-side cleanup runs once when the user returns.
        m_HotelTouchManager.OnTransitionToRoomComplete -= HandleTransitionToRoomComplete;

        m_HotelTouchManager.OnTransitionToHotelComplete -= HandleTransitionToHotelComplete;
        m_HotelTouchManager.OnTransitionToHotelComplete += HandleTransitionToHotelComplete;

        if (null == m_UnlockRoomManager)
        {
            return;
        }

        // An unlock in progress shows its popup again once the zoom has finished.
        if (m_UnlockRoomManager.currentState == UnlockRoomManager.UnlockState.UNLOCKING)
        {
            m_UnlockRoomManager.ConfigurePopup();
        }

        if (!m_UnlockRoomManager.locked)
        {
            ShowUI(true);
        }
        else
        {
            // Listen to RoomUnlockAction to hide Hotel UI once it completes
            UnlockRoomManager.OnRoomUnlocked -= HandleRoomUnlocked;
            // While locked, the menu waits for this room's unlock event; HandleRoomUnlocked
            // ignores events for other rooms.
            UnlockRoomManager.OnRoomUnlocked += HandleRoomUnlocked;
        }
    }

    /// <summary>
    /// Runs once after returning to the hotel view. It puts the building back on the default layer
    /// and reports the close with the same busy slot value as the open.
    /// </summary>
    public void HandleTransitionToHotelComplete()
    {
        m_HotelTouchManager.OnTransitionToHotelComplete -= HandleTransitionToHotelComplete;

        int uiLayer = 1 << LayerMask.NameToLayer(StringConsts.Layers.UI);
        int layerNumber = LayerMask.NameToLayer(StringConsts.Layers.DEFAULT);
        gameObject.SetLayerIndexRecursively(layerNumber, true, uiLayer);

        SlotQueueController slotQueueController = m_ViewController.GetComponentInChildren<SlotQueueController>();
        int busySlotCount = slotQueueController != null ? slotQueueController.GetBusySlotCount() : -1;
        GameTracker.TrackGrandBuildingClose(ProgressionModel.Instance.currentLevel, m_UnlockRoomManager.GetMillStaticData().GetTrackingID(), -1, busySlotCount);
    }

    public override void StopHandlingTouches()
    {
        isProcessingTouches = false;
        // Both room-level subscriptions are dropped first, so a later unlock or zoom completion
        // does nothing after leaving.
        UnlockRoomManager.OnRoomUnlocked -= HandleRoomUnlocked;

        // Remove event from model on stop
        if (null == m_HotelTouchManager)
        {
            return;
        }
        m_HotelTouchManager.OnTransitionToRoomComplete -= HandleTransitionToRoomComplete;

        ShowUI(false);

        // HUD elements come back only if the hotel camera is actually in hotel mode and the HUD
        // manager exists.
        if ((HotelTouchManager.Instance.CurrentViewMode == HotelTouchManager.ViewMode.HOTEL) && (HUDElementsVisibilityManager.Instance))
        {
            //Turn the HUD back on when we go back to hotel view
            HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
        }

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.EXITED_PREP_KITCHEN);

        ResourceIconsManager.SetIconsEnabled(true);
    }

    public override void onFingerDown(Lean.LeanFinger finger)
    {
        // A second finger is ignored while one is down.
        if (m_TheFinger != null)
        {
            return;
        }
        m_TheFinger = finger;

        if (m_UnlockRoomManager)
        {
            m_UnlockRoomManager.EvaluateUnlock();
        }
    }

    public override void onFingerUp(Lean.LeanFinger finger)
    {
        if (finger != m_TheFinger)
        {
            return;
        }
        m_TheFinger = null;

        // Taps that start or end over UI are left to the UI.
        if (!finger.IsOverGui && !finger.StartedOverGui)
        {
            HandleTap(finger);
        }
    }

    /// <summary>
    /// Handles the tap.
    /// </summary>
    /// <param name="finger">Finger.</param>
    private void HandleTap(Lean.LeanFinger finger)
    {
        if (null == m_HotelTouchManager)
        {
            return;
        }
        // The view can block leaving, for example when its close button is hidden.
        if (m_ViewController && !m_ViewController.CanClose())
        {
            return;
        }
        Ray ray = finger.GetRay(m_HotelTouchManager.roomZoomCamera);
        // Any object under the finger in the zoom camera's culling layers consumes the tap.
        if (Physics.Raycast(ray, Mathf.Infinity, m_HotelTouchManager.roomZoomCamera.cullingMask))
        {
            // We hit an object so we don't need to make any further checks.
            return;
        }

        if (HotelTouchManager.ViewMode.HOTEL != HotelTouchManager.Instance.CurrentViewMode)
        {
            // A tap on empty space while zoomed hands control back to the hotel touch manager.
            m_HotelTouchManager.SwitchToTouchManager(m_HotelTouchManager.gameObject);
        }
        else
        {
            // From the hotel view, an empty tap enters the room unless the building is ready to
            // unlock.
            if (m_UnlockRoomManager.currentState != UnlockRoomManager.UnlockState.READY_TO_UNLOCK)
            {
                // Leave Hotel view and go into the room
                m_HotelTouchManager.TransitionHotelView();
            }
        }
    }
}


public class MillViewController : MonoBehaviour
{
    [SerializeField]
    private TMPro.TMP_Text m_MillNameText;

    [SerializeField]
    private Transform m_WorldCollectTransform;

    public MillStaticData.Category category { get; private set; }

    public int typeId { get; private set; }

    public Transform worldCollectTransform
    {
        get { return m_WorldCollectTransform; }
    }

    public void Initialize(MillStaticData.Category category, int typeId, Vector3 worldCollectPosition)
    {
        // category and typeId must be set before InitializeMillName, which looks up the static
        // data by them.
        this.category = category;
        this.typeId = typeId;
        // Moves the shared collect transform to the given world position.
        worldCollectTransform.position = worldCollectPosition;

        InitializeMillName();
        // Hook for subclasses, called after the base fields and name are set.
        InitializeInternal();
    }

    protected virtual void InitializeInternal()
    {
        //Virtual function
    }

    private void InitializeMillName()
    {
        MillStaticData info = MillStaticData.Get(category, typeId);
        if (info == null)
        {
            return;
        }

        if (null == m_MillNameText)
        {
            return;
        }
        m_MillNameText.text = TextManager.Instance.GetText(info.nameKey);
    }

    public virtual void Show(bool value)
    {
        //Virtual function
    }

    public virtual void Refresh()
    {
        //Virtual function
    }

    /// <summary>
    /// The base view can always be closed; ParallelMillViewController ties this to its close
    /// button.
    /// </summary>
    public virtual bool CanClose()
    {
        //Virtual function
        return true;
    }
}


[RequireComponent(typeof(MillBounceManager))]
public class MillWorkerController : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer m_Renderer;

    /// <summary>
    /// One sprite per State value, sized by State.Max and indexed by the state's integer value.
    /// </summary>
    [SerializeField]
    private Sprite[] m_Sprites = new Sprite[(int)State.Max];

    public enum State
    {
        Idle,
        Working,
        Max,
    }

    private State m_State = State.Idle;

    private MillBounceManager m_BounceAnimator;
    private MillSpeechBubbleController m_SpeechBubbleManager;

    /// <summary>
    /// Every assignment refreshes the sprite and animation, even when the value is unchanged.
    /// </summary>
    public State state
    {
        get { return m_State; }
        set
        {
            m_State = value;
            Refresh();
        }
    }

    private void Refresh()
    {
        // Components are fetched lazily because state may be set from another object's Initialize
        // before this one's Awake or Start.
        if (null == m_BounceAnimator)
        {
            m_BounceAnimator = GetComponent<MillBounceManager>();
        }

        if (null == m_SpeechBubbleManager)
        {
            m_SpeechBubbleManager = GetComponent<MillSpeechBubbleController>();
        }

        m_Renderer.sprite = m_Sprites[(int)state];
        switch (state)
        {
            case State.Idle:
                // Idle maps to SetStateReady, which hides the done marker, rather than
                // SetStateDone.
                m_BounceAnimator.SetStateReady();
                break;

            case State.Working:
                m_BounceAnimator.SetStateWorking();
                if (m_SpeechBubbleManager != null)
                {
                    m_SpeechBubbleManager.SetStateWorking();
                }
                break;

            default:
                break;
        }
    }

    public void StationEmpty()
    {
        if (m_SpeechBubbleManager != null)
        {
            m_SpeechBubbleManager.StationEmpty();
        }
    }
}


[RequireComponent(typeof(UnlockRoomManager), typeof(MillTouchManager))]
public class ParallelMillController : MillController
{
    [SerializeField]
    private GameObject m_BaseMeshObject;

    [SerializeField]
    private MillWorkerController[] m_WorkerControllers;

    [SerializeField]
    private ParallelMillViewController m_ViewControllerPrefab;

    [SerializeField]
    private string m_SlotCategory;

    private CookSlotQueueController m_SlotQueueController;

    /// <summary>
    /// Each early return leaves the rest unset, for example the worker counts and the slot event
    /// subscription.
    /// </summary>
    public override void Initialize(MillStaticData staticData, ResourceIconsManager iconsManager)
    {
        base.Initialize(staticData, iconsManager);

        if (null == unlockRoomManager || null == touchManager)
        {
            Debug.LogWarning("Missing required components.");
            return;
        }

        ParallelMillViewController viewControllerInstance = CreateViewController(m_ViewControllerPrefab) as ParallelMillViewController;
        if (null == viewControllerInstance)
        {
            Debug.LogWarning("Failed to create view controller.");
            return;
        }

        // The view's collect transform is placed at this building's position.
        viewControllerInstance.Initialize(MillStaticData.Category.Parallel, this.staticData.typeId, transform.position);

        m_SlotQueueController = viewControllerInstance.GetComponent<CookSlotQueueController>();
        if (null == m_SlotQueueController)
        {
            Debug.LogWarning("Missing slot queue controller.");
            return;
        }

        // The touch manager needs the view before it can show the menu or read its slots.
        touchManager.Initialize(viewControllerInstance, HotelTouchManager.Instance);
        m_SlotQueueController.InitializeWithParallel(m_SlotCategory, unlockRoomManager.roomLocalId, iconsManager);

        // The handler is attached before the first read of the counts, and the counts then set the
        // workers' initial visibility and states.
        m_SlotQueueController.OnEventTriggered += HandleSlotQueueController_OnStateChanged;
        int slotCount = m_SlotQueueController.GetUnlockedSlotCount();
        SetWorkerCount(slotCount);
        int busyCount = m_SlotQueueController.GetBusySlotCount();
        SetWorkerBusy(busyCount);
    }

    /// <summary>
    /// The first switch syncs the worker visuals with the slot queue; the second reports product
    /// start and finish to the tutorial system.
    /// </summary>
    private void HandleSlotQueueController_OnStateChanged(SlotQueueController.EventType evt)
    {
        if (null == m_SlotQueueController)
        {
            Debug.LogWarning("Missing slot queue controller.");
            return;
        }

        switch (evt)
        {
            case SlotQueueController.EventType.ProductStarted:
            case SlotQueueController.EventType.ProductCompleted:
                int busySlotCount = m_SlotQueueController.GetBusySlotCount();
                SetWorkerBusy(busySlotCount);
                break;
            case SlotQueueController.EventType.SlotAdded:
                int slotCount = m_SlotQueueController.GetUnlockedSlotCount();
                SetWorkerCount(slotCount);
                break;
            default:
                break;
        }

        switch (evt)
        {
            case SlotQueueController.EventType.ProductStarted:
                TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.PREP_KITCHEN_ORDER_STARTED);
                break;
            case SlotQueueController.EventType.ProductCompleted:
                TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.PREP_KITCHEN_ORDER_COMPLETED);
                break;
            default:
                break;
        }
    }

    private void SetWorkerCount(int count)
    {
        // The first count workers are active and the rest are hidden. For example, with 4 workers
        // and count 2, indices 0–1 show and 2–3 hide.
        for (int elementCount = m_WorkerControllers.Length, elementIndex = 0; elementCount > elementIndex; elementIndex++)
        {
            bool active = count > elementIndex;
            m_WorkerControllers[elementIndex].gameObject.SetActive(active);
        }
    }

    private void SetWorkerBusy(int count)
    {
        // Every worker's state is assigned, including hidden ones, so each runs its Refresh. With
        // count 1, index 0 is Working and the rest are Idle.
        for (int elementCount = m_WorkerControllers.Length, elementIndex = 0; elementCount > elementIndex; elementIndex++)
        {
            bool active = count > elementIndex;
            if (active)
            {
                m_WorkerControllers[elementIndex].state = MillWorkerController.State.Working;
            }
            else
            {
                m_WorkerControllers[elementIndex].state = MillWorkerController.State.Idle;
            }
        }
    }

    public override void ShowBuildPreview()
    {
        base.ShowBuildPreview();

        // The preview shows the base mesh and hides every worker.
        m_BaseMeshObject.SetActive(true);

        for (int elementCount = m_WorkerControllers.Length, elementIndex = 0; elementCount > elementIndex; elementIndex++)
        {
            m_WorkerControllers[elementIndex].gameObject.SetActive(false);
        }
    }
}


public class ParallelMillViewController : MillViewController
{
    [SerializeField]
    private SoundManager.SoundEvent m_OpenSfx = SoundManager.SoundEvent.COOKS_SELECTED;

    [SerializeField]
    private Transform m_RootTransform;

    [SerializeField]
    private SlotMenuItem[] m_SlotMenuItems;

    [SerializeField]
    private ProductTooltip m_RecipeTooltip;

    [SerializeField]
    private ProductTooltip m_UnlockTooltip;

    [SerializeField]
    private Sprite m_LockedMenuSlotImage;

    [SerializeField]
    private Sprite m_UnlockedMenuSlotImage;

    [SerializeField]
    private CloseButton m_CloseButton;

    private void OnDisable()
    {
        ProgressionModel.Instance.OnLevelUpdate -= HandleLevelUp;
    }

    private void OnEnable()
    {
        // Removing first prevents double subscription when the object is enabled again.
        ProgressionModel.Instance.OnLevelUpdate -= HandleLevelUp;
        ProgressionModel.Instance.OnLevelUpdate += HandleLevelUp;
    }

    protected override void InitializeInternal()
    {
        m_CloseButton.closeClicked -= HandleClose;
        m_CloseButton.closeClicked += HandleClose;
        Show(false);
    }

    private void HandleLevelUp(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    {
        // Level-ups refresh the menu only while its root is visible; Show refreshes it anyway when
        // opened.
        if (m_RootTransform && m_RootTransform.gameObject.activeSelf)
        {
            Refresh();
        }
    }

    public override void Show(bool value)
    {
        if (null == m_RootTransform)
        {
            return;
        }
        m_RootTransform.gameObject.SetActive(value);

        if (value)
        {
            Refresh();
            SoundManager.DispatchSoundEvent(m_OpenSfx);
        }
    }

    public override void Refresh()
    {
        RefreshProductMenu();
    }

    /// <summary>
    /// Closing is allowed only while the close button is active, and a missing button blocks it.
    /// MillTouchManager.HandleTap checks this before leaving.
    /// </summary>
    public override bool CanClose()
    {
        if (null == m_CloseButton)
        {
            return false;
        }
        return m_CloseButton.gameObject.activeSelf;
    }

    private void HandleClose()
    {
        if (m_RecipeTooltip)
        {
            m_RecipeTooltip.StopHold();
        }
        if (m_UnlockTooltip)
        {
            m_UnlockTooltip.StopHold();
        }
    }

    /// <summary>
    /// Rebuilds the product slots. The config row for typeId lists up to twelve products under keys
    /// product1 to product12, and ids of 0 or less are skipped, so product1=7, product2=0,
    /// product3=9 gives candidates [7, 9].
    /// </summary>
    public void RefreshProductMenu()
    {
        Dictionary<string, object> info = GameConfig.Instance.mills_parallel[typeId];
        List<int> products = new List<int>();
        for (int productIndex = 0; 12 > productIndex; productIndex++)
        {
            string key = string.Format("product{0}", productIndex + 1);
            int productId = info.GetAs<string, object, int>(key, 0);
            if (0 >= productId)
            {
                continue;
            }
            products.Add(productId);
        }
        Dictionary<string, object>[] infos = ProgressionModel.Instance.GetUnlockedPoducts(products.ToArray());
        // The unlocked products are sorted by unlock_level, defaulting to 1, so earlier unlocks
        // fill the first slots.
        int[] productIds = infos.OrderBy(x => x.GetAs<string, object, int>("unlock_level", 1)).Select(p => p.GetAs<string, object, int>("id", 0)).ToArray();
        int count = productIds.Length;

        int menuItemCount = m_SlotMenuItems.Length;
        for (int menuItemIndex = 0; menuItemCount > menuItemIndex; menuItemIndex++)
        {
            if (count > menuItemIndex)
            {
                m_SlotMenuItems[menuItemIndex].gameObject.transform.parent.gameObject.SetActive(true);
                m_SlotMenuItems[menuItemIndex].gameObject.SetActive(true);
                m_SlotMenuItems[menuItemIndex].Initialize(productIds[menuItemIndex], m_RecipeTooltip, true, false);
                SetMenuBackgroundLocked(m_SlotMenuItems[menuItemIndex], false);
            }
            else
            {
                // Slots with index 6 and above hide their background parent too; the first six
                // keep theirs visible with the locked sprite.
                if (menuItemIndex > 5)
                {
                    m_SlotMenuItems[menuItemIndex].gameObject.transform.parent.gameObject.SetActive(false);
                }
                m_SlotMenuItems[menuItemIndex].gameObject.SetActive(false);
                SetMenuBackgroundLocked(m_SlotMenuItems[menuItemIndex], true);
            }
        }

        Dictionary<string, object> nextProduct = ProgressionModel.Instance.GetNextLockedProduct(UnlockRoomManager.RoomType.PARALLEL_MILL, typeId);
        if (null != nextProduct)
        {
            // The next locked product fills the first free slot, index count, only when such a
            // slot exists. That slot uses the unlock tooltip and the unlocked background.
            if (menuItemCount >= count + 1)
            {
                m_SlotMenuItems[count].gameObject.transform.parent.gameObject.SetActive(true);
                m_SlotMenuItems[count].gameObject.SetActive(true);
                m_SlotMenuItems[count].Initialize(nextProduct.GetAs<string, object, int>("id", 0), m_UnlockTooltip, false, false);
                SetMenuBackgroundLocked(m_SlotMenuItems[count], false);
            }
        }
    }

    private void SetMenuBackgroundLocked(SlotMenuItem item, bool locked)
    {
        // Each menu item's parent must hold an Image, whose sprite shows whether the slot is
        // locked.
        GameObject backgroundObject = item.transform.parent.gameObject;
        backgroundObject.GetComponent<Image>().sprite = locked ? m_LockedMenuSlotImage : m_UnlockedMenuSlotImage;
    }

    private void PlayOpenSfx()
    {
        SoundManager.DispatchSoundEvent(m_OpenSfx);
    }
}
