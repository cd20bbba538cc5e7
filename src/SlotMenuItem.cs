/*
 * Shows one product as a menu entry and lets the player drag it over slots. Initialize sets the
 * icon and the lock and unknown markers; starting a drag shows a copy of the icon that follows the
 * pointer, and each drag update raycasts for a slot target and calls its Hit with the product
 * type. Ending the drag, or disabling the object, hides the copy. The raycast result list is
 * static, shared by all instances, and created and cleared through the StaticInit and StaticClean
 * hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SlotMenuItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // *** serialized components
    [SerializeField] DraggableProductTooltipTrigger m_TouchHoldManager;
    [SerializeField] Image m_ItemImage;
    [SerializeField] Image m_DragImage;
    [SerializeField] GameObject lockIcon;
    [SerializeField] GameObject questionMarkIcon;
    [SerializeField] RectTransform m_DragTransform;
    [SerializeField] RectTransform m_CanvasRectTransform;
    [SerializeField] GraphicRaycaster m_TargetRaycaster;
    [SerializeField] GraphicRaycaster m_SecondaryRaycaster;

    // *** locals
    protected GameObject m_CurrentHitObject;
    int m_ProductTypeId;

    #region PROPERTIES
    protected RectTransform dragTransform
    {
        get { return m_DragTransform; }
    }

    public int productTypeId
    {
        get { return m_ProductTypeId; }
    }
    #endregion

    [StaticClean]
    public static void StaticClean()
    {
        m_RaycastResults = null;
    }

    [StaticInit(200)]
    public static void StaticInit()
    {
        if (null == m_RaycastResults)
            m_RaycastResults = new List<RaycastResult>();
    }

    public void Initialize(int productTypeId, ProductTooltip tooltip, bool unlocked, bool unknown = false)
    {
        m_ProductTypeId = productTypeId;

        Canvas globalCanvas = HUDElementsVisibilityManager.Instance.globalCanvas;
        m_TouchHoldManager.Initialize(tooltip, productTypeId, unlocked, globalCanvas);

        // Unknown products show only the question mark and return early, leaving the drag image
        // and lock icon as they were.
        if (unknown)
        {
            m_ItemImage.enabled = false;
            lockIcon.SetActive(false);
            questionMarkIcon.SetActive(true);
            return;
        } else
        {
            m_ItemImage.enabled = true;
            const string iconKey = "icon";
            m_ItemImage.sprite = (Sprite)GameConfig.Instance.products[productTypeId][iconKey];
            // Locked products are drawn with a material loaded from Resources; unlocked ones use
            // the default material.
            m_ItemImage.material = unlocked ? null : Resources.Load<Material>("Grayscale");
        }

        m_DragTransform.gameObject.SetActive(false);
        lockIcon.SetActive(!unlocked);

        if (questionMarkIcon)
        {
            questionMarkIcon.SetActive(false);
        }
    }

    protected Vector2 ScreenToCanvasPoint(Vector2 screenPoint)
    {
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_CanvasRectTransform, screenPoint, null, out pos);
        return pos;
    }

    public virtual void OnBeginDrag(PointerEventData evt)
    {
        // A drag starts only when the hold manager exists and reports drag; otherwise the drag
        // image stays hidden and OnDrag returns at once.
        if (null == m_TouchHoldManager || (null != m_TouchHoldManager && !m_TouchHoldManager.drag))
            return;

        m_DragTransform.gameObject.SetActive(true);
        m_DragTransform.localPosition = ScreenToCanvasPoint(evt.position);
        m_DragImage.sprite = m_ItemImage.sprite;

        // trigger produce drag event
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ITEM_DRAG_START);
    }

    protected SlotDragTarget RaycastSlot(PointerEventData evt)
    {
        m_RaycastResults.Clear();
        m_TargetRaycaster.Raycast(evt, m_RaycastResults);
        int count = m_RaycastResults.Count;

        // The secondary raycaster is tried only when the main one hits nothing.
        if (0 >= count && m_SecondaryRaycaster)
        {
            m_SecondaryRaycaster.Raycast(evt, m_RaycastResults);
            count = m_RaycastResults.Count;
        }

        if (0 >= count)
        {
            m_CurrentHitObject = null;
            return null;
        }

        for (int i = 0; count > i; i++)
        {
            RaycastResult raycast = m_RaycastResults[i];
            if (null == raycast.gameObject)
                continue;

            // While the pointer stays over the last hit object, null is returned so Hit is not
            // raised again on every drag event.
            if (raycast.gameObject == m_CurrentHitObject)
                return null;

            SlotDragTarget slot = raycast.gameObject.GetComponent<SlotDragTarget>();
            // The first enabled target in raycast order wins and is remembered.
            if (null != slot && slot.enabled)
            {
                m_CurrentHitObject = raycast.gameObject;
                return slot;
            }
        }

        // When nothing usable is hit, the last object is forgotten so that re-entering the same
        // target raises Hit again.
        m_CurrentHitObject = null;
        return null;
    }

    public virtual void OnDrag(PointerEventData evt)
    {
        if (!m_DragTransform.gameObject.activeSelf)
            return;

        m_DragTransform.localPosition = ScreenToCanvasPoint(evt.position);

        SlotDragTarget slot = RaycastSlot(evt);
        if (null == slot)
            return;

        slot.Hit(m_ProductTypeId);
    }

    private static List<RaycastResult> m_RaycastResults = null;
    public virtual void OnEndDrag(PointerEventData evt)
    {
        m_DragTransform.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        // Cleared so a later drag can hit the same target again; OnEndDrag is passed null, which
        // works because it never reads the event.
        m_CurrentHitObject = null;
        OnEndDrag(null);
    }
}
