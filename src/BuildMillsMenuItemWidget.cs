/*
 * Drives one entry of a build menu: it shows a locked, unlocked or owned look for a mill's data
 * and turns a vertical drag into placing that mill. OnDrag is a small state machine. In Default it
 * either forwards sideways motion to the parent ScrollRect or, past the distance and angle
 * thresholds, switches to dragging a screen icon. Once the pointer rises above a screen fraction
 * and a ray hits a slot-layer collider, a preview mill is spawned and follows the pointer, raising
 * DragOut and TargetChanged. OnEndDrag raises Drop only when a preview and a target slot exist,
 * then destroys the preview and resets the drag state.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildMillsMenuItemWidget
    : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
    public enum State
    {
        Locked,
        Unlocked,
        Owned,

        /// <summary>
        /// Refresh has no case for Max, so it falls through to the Locked look.
        /// </summary>
        Max
    }

    public enum DragState
    {
        Default = 0,
        DraggingIcon,
        DraggingBuilding,

        /// <summary>
        /// OnDrag's default branch does nothing for Max and Invalid.
        /// </summary>
        Max,
        Invalid,
    }

    public enum DragEventType
    {
        BeginPress = 0,
        DragOut,
        TargetChanged,
        Drop,

        Max
    }

    public struct DragEventArgs
    {
        public DragEventType eventType;
        public BuildMillsMenuItemWidget widget;
    }


    [SerializeField]
    private Image m_ItemIcon;
    [SerializeField]
    private TMP_Text m_ItemCostText;
    [SerializeField]
    private TMP_Text m_ItemQtyText;
    [SerializeField]
    private TMP_Text m_UnlockLevelText;
    [SerializeField]
    private Image m_BadgeNewImage;
    [SerializeField]
    private RectTransform m_CostGroupTransform;
    [SerializeField]
    private RectTransform m_LockGroupTransform;
    [SerializeField]
    private Material m_GrayscaleMaterial;
    /// <summary>
    /// Compared with the squared pixel length of the drag, so 1 lets any move of at least one pixel
    /// pass.
    /// </summary>
    [SerializeField]
    private float m_DragDistanceSqrThreshold = 1f;
    /// <summary>
    /// Minimum dot product of the drag direction with screen up; 0.25 accepts directions within
    /// about 75.5 degrees of vertical.
    /// </summary>
    [SerializeField]
    private float m_DragDotThreshold = 0.25f;
    /// <summary>
    /// Fraction of screen height the pointer must rise above before slots are ray tested; on a
    /// 1080-pixel-high screen, 0.25 means y above 270.
    /// </summary>
    [SerializeField]
    private float m_DragOutScreenThreshold = 0.25f;
    /// <summary>
    /// Added to the camera-to-slot depth, so a negative value places the preview nearer the camera
    /// than the slot.
    /// </summary>
    [SerializeField]
    private float m_PreviewDepthOffset = -5f;


    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action<DragEventArgs> OnDragEvent = (a) => { };

    private State m_State = State.Locked;
    private DragState m_DragState = DragState.Default;
    private Vector2 m_DragStartPosition;
    private Image m_DragImage;
    private ScrollRect m_ScrollRect;
    private Camera m_RaycasterCamera;
    private LayerMask m_RaycastLayerMask;
    private MillController m_MillPrefab;
    private MillController m_MillInstance;
    private Transform m_TargetSlotTransform;
    /// <summary>
    /// Camera-to-slot depth from the last slot hit in DragIcon; it starts at zero and is kept
    /// across drags.
    /// </summary>
    private float m_TargetDistance;
    private ITooltip m_Tooltip;


    public State state
    {
        get { return m_State; }
        // The setter calls Refresh, which reads staticData, so Initialize must run before state is
        // assigned.
        set
        {
            m_State = value;
            Refresh();
        }
    }

    /// <summary>
    /// Only Refresh reads this flag, so set it before assigning state if the badge should update.
    /// </summary>
    public bool isNew { get; set; }

    public MillStaticData staticData { get; private set; }

    public Transform targetSlotTransform
    {
        get { return m_TargetSlotTransform; }
    }


    public void Initialize(MillStaticData staticData, Image dragImage, ScrollRect parentScrollRect, Camera raycasterCamera, ITooltip tooltip)
    {
        this.staticData = staticData;
        
        var itemSprite = Resources.Load<Sprite>(staticData.iconName);
        m_ItemIcon.sprite = itemSprite;

        m_DragImage = dragImage;
        m_ScrollRect = parentScrollRect;
        m_RaycasterCamera = raycasterCamera;
        m_RaycastLayerMask = 1 << LayerMask.NameToLayer("basement_slot");

        SetTooltip(tooltip);
    }

    private void SetTooltip(ITooltip tooltip)
    {
        m_Tooltip = tooltip;

        // Cancels any hold in progress on the shared tooltip when a widget is bound.
        m_Tooltip.StopHold();

        TooltipTrigger tooltipTrigger = GetComponent<TooltipTrigger>();
        if (null == tooltipTrigger) { return; }

        // The as cast yields null when the tooltip is not an AbstractTooltip.
        tooltipTrigger.productInfoPopupManager = tooltip as AbstractTooltip;
    }

    private void Refresh()
    {
        switch (state) {

        case State.Unlocked:
            m_LockGroupTransform.gameObject.SetActive(false);

            m_CostGroupTransform.gameObject.SetActive(true);
            m_ItemQtyText.gameObject.SetActive(false);
            m_BadgeNewImage.gameObject.SetActive(isNew);

            m_ItemIcon.material = null;

            m_ItemCostText.text = staticData.costSoftCurrency.ToString();
            break;

        case State.Owned:
            m_LockGroupTransform.gameObject.SetActive(false);

            m_CostGroupTransform.gameObject.SetActive(false);
            m_BadgeNewImage.gameObject.SetActive(false);

            m_ItemIcon.material = m_GrayscaleMaterial;
            break;

        case State.Locked:
        default:
            m_LockGroupTransform.gameObject.SetActive(true);

            m_CostGroupTransform.gameObject.SetActive(false);
            m_ItemQtyText.gameObject.SetActive(false);
            m_BadgeNewImage.gameObject.SetActive(false);

            m_ItemIcon.material = m_GrayscaleMaterial;

            m_UnlockLevelText.text = string.Format("Level {0}", staticData.unlockLevel);
            break;
        }
    }

    public void OnBeginDrag(PointerEventData evt)
    {
        m_DragStartPosition = evt.position;
        m_TargetSlotTransform = null;

        // This widget takes the drag events itself, so it passes them on to the ScrollRect to keep
        // the list scrollable.
        if (m_ScrollRect) {
            m_ScrollRect.StopMovement();
            m_ScrollRect.OnBeginDrag(evt);
        }

        // The prefab is loaded once per drag; OnEndDrag clears it, so the next drag loads it
        // again.
        if (null == m_MillPrefab) {
            m_MillPrefab = Resources.Load<MillController>(staticData.buildingPrefabName);
        }
    }

    private void TryBeginDragOut(PointerEventData evt)
    {
        Vector2 deltaMove = evt.position - m_DragStartPosition;

        if (null != m_Tooltip)
        {
            // Horizontal movement beyond the scaled threshold cancels the tooltip hold, even
            // before the drag qualifies.
            if (m_Tooltip.dragHideDistanceThreshold * Lean.LeanTouch.ScalingFactor < Mathf.Abs(deltaMove.x)) {
                m_Tooltip.StopHold();
            }
        }

        // Threshold distance

        if (m_DragDistanceSqrThreshold > deltaMove.sqrMagnitude) { return; }

        // Threshold angle

        float dot = Vector2.Dot(deltaMove.normalized, Vector2.up);
        // Example: a move of (3, 4) normalizes to (0.6, 0.8), giving dot 0.8, which passes; (4, 1)
        // gives about 0.24 and scrolls instead.
        bool isValidAngle = m_DragDotThreshold <= dot;
        if (false == isValidAngle) {

			// Non-vertical motion scrolls the list and leaves the state at Default, so every later
			// OnDrag tests again.
			if (!m_ScrollRect) return;

                m_ScrollRect.OnDrag(evt);

            return;
        }

        // Locked and owned items stay in Default; their vertical motion neither scrolls nor starts
        // an icon drag.
        if (state == State.Locked || state == State.Owned) { return; }

        if (m_ScrollRect) {
            // Ends the list's drag so the list stops following the pointer once the icon takes
            // over.
            m_ScrollRect.OnEndDrag(evt);
        }

        if (m_DragImage) {
            m_DragImage.sprite = m_ItemIcon.sprite;
            m_DragImage.transform.position = evt.position;
            m_DragImage.gameObject.SetActive(true);

            // Without a drag image the state never leaves Default.
            m_DragState = DragState.DraggingIcon;
        }
    }

    private void DragIcon(PointerEventData evt)
    {
        if (null == m_DragImage) { return; }

        if (m_DragImage.gameObject.activeSelf) {
            m_DragImage.transform.position = evt.position;
        }

        if (null == m_RaycasterCamera) { return; }
        if (null == m_MillPrefab) { return; }

        // Screen y is measured from the bottom: on a 1080-high screen, y = 400 gives 0.37 > 0.25,
        // so slots are ray tested.
        bool isOutOfCompartment = m_DragOutScreenThreshold < evt.position.y / Screen.height;
        if (isOutOfCompartment) {
            var ray = m_RaycasterCamera.ScreenPointToRay(evt.position);
            RaycastHit hit;

            // With no slot under the pointer, the icon comes back and any preview is hidden rather
            // than destroyed, so it can be reused.
            if (false == Physics.Raycast(ray, out hit, Mathf.Infinity, m_RaycastLayerMask)) {
                m_TargetSlotTransform = null;

                m_DragImage.gameObject.SetActive(true);

                if (m_MillInstance) {
                    m_MillInstance.gameObject.SetActive(false);
                }

                return;
            }

            if (null == m_MillInstance) {
                // Vector3.down * -1000 is (0, 1000, 0), a spawn point that is replaced a few lines
                // below.
                m_MillInstance = Instantiate(m_MillPrefab, Vector3.down * -1000f, Quaternion.identity) as MillController;

                m_MillInstance.ShowBuildPreview();
            }

            m_TargetSlotTransform = null;

            Vector3 pos = evt.position;
            // Screen z here is depth from the camera, taken from the distance stored before this
            // hit; the assignment below refreshes it for later moves.
            pos.z = m_TargetDistance + m_PreviewDepthOffset;
            m_MillInstance.transform.position = m_RaycasterCamera.ScreenToWorldPoint(pos);
            m_MillInstance.gameObject.SetActive(true);

            m_DragImage.gameObject.SetActive(false);

            // From here OnDrag routes to DragBuilding, so DragOut is raised once per drag.
            m_DragState = DragState.DraggingBuilding;

            // Example: slot at z 20 and camera at z -10 give 30, so with the -5 offset the preview
            // sits 25 units out.
            m_TargetDistance = hit.transform.position.z - m_RaycasterCamera.transform.position.z;

            DragEventArgs args;
            args.eventType = DragEventType.DragOut;
            args.widget = this;
            OnDragEvent(args);
        }
    }

    private void DragBuilding(PointerEventData evt)
    {
        if (null == m_MillInstance || null == m_RaycasterCamera) { return; }

        Vector3 pos = evt.position;
        pos.z = m_TargetDistance + m_PreviewDepthOffset;
        m_MillInstance.transform.position = m_RaycasterCamera.ScreenToWorldPoint(pos);

        var ray = m_RaycasterCamera.ScreenPointToRay(evt.position);
        RaycastHit hit;
        // On a miss, hit keeps its default value with a null transform, so leaving every slot also
        // counts as a change of target to null.
        Physics.Raycast(ray, out hit, Mathf.Infinity, m_RaycastLayerMask);

        if (hit.transform != m_TargetSlotTransform) {
            m_TargetSlotTransform = hit.transform;

            DragEventArgs args;
            args.eventType = DragEventType.TargetChanged;
            args.widget = this;
            OnDragEvent(args);
        }
    }

    public void OnDrag(PointerEventData evt)
    {
        switch (m_DragState) {
        case DragState.Default:
            TryBeginDragOut(evt);
            break;
        case DragState.DraggingIcon:
            DragIcon(evt);
            break;
        case DragState.DraggingBuilding:
            DragBuilding(evt);
            break;
        default:
            break;
        }
    }

    public void OnEndDrag(PointerEventData evt)
    {
        // Resets first, so the next drag always starts from Default.
        m_DragState = DragState.Default;

        if (m_DragImage) {
            m_DragImage.gameObject.SetActive(false);
        }

        if (m_ScrollRect) {
            m_ScrollRect.OnEndDrag(evt);
        }

        // Listeners read targetSlotTransform here; it is cleared right after they return.
        if (m_MillInstance && m_TargetSlotTransform) {
            DragEventArgs args;
            args.eventType = DragEventType.Drop;
            args.widget = this;
            OnDragEvent(args);
        }

        m_TargetSlotTransform = null;

        if (m_MillInstance) {
            Destroy(m_MillInstance.gameObject);
            m_MillInstance = null;
        }

        m_MillPrefab = null;
    }

    public void OnPointerDown(PointerEventData evt)
    {
        // Stops inertial scrolling as soon as a press lands on the item.
        if (m_ScrollRect) {
            m_ScrollRect.StopMovement();
        }
    }
}
