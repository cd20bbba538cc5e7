/*
 * Drives a slide-up menu of buildable mills. Initialize loads every mill definition except the
 * Base category, creates one item widget per definition ordered by unlock level, and starts
 * hidden. Show refreshes each widget's Locked/Unlocked/Owned state before sliding in. Item widgets
 * report drags back here: pressing highlights every basement slot, moving over a target highlights
 * that slot, and dropping on a slot tries a purchase. A purchase deducts soft currency, builds the
 * mill through the basement manager, records tracking, forces the menu closable and closes it.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildMillsMenuWidget : MonoBehaviour
{
    [SerializeField]
    private BuildMillsMenuItemWidget m_ItemPrefab;
    [SerializeField]
    private GridLayoutGroup m_GridLayout;
    [SerializeField]
    private Image m_DragImage;
    [SerializeField]
    private BuildMillsMenuTooltip m_ItemTooltip;
    /// <summary>
    /// The active state of this object is the only storage for canClose; leaving it unassigned
    /// makes the menu always closable and turns the setter into a no-op.
    /// </summary>
    [SerializeField]
    private GameObject m_CloseEnabledCheck;
    private Camera m_WorldCamera;
    private RectTransform m_RectTransform;
    private ScrollRect m_ScrollRect;
    private HotelBasementManager m_BasementManager;
    [SerializeField]
    private float m_ShowOffsetY = -20.0f;

    private List<BuildMillsMenuItemWidget> m_ItemWidgetList = new List<BuildMillsMenuItemWidget>();
    private List<MillStaticData> m_AllMillList = new List<MillStaticData>();

    /// <summary>
    /// Raised after every Show and Hide, including the instant Hide inside Initialize.
    /// </summary>
    public event System.Action OnToggleShow = delegate { };
    public event System.Action OnClose = delegate { };

    public bool show
    {
        get;
        private set;
    }

    public bool canClose
    {
        get
        {
            if (null == m_CloseEnabledCheck)
            {
                return true;
            }

            return m_CloseEnabledCheck.activeSelf;
        }

        set
        {
            if (null == m_CloseEnabledCheck)
            {
                return;
            }

            m_CloseEnabledCheck.SetActive(value);
        }
    }

    public RectTransform rectTransform
    {
        get
        {
            if (null == m_RectTransform)
            {
                m_RectTransform = transform as RectTransform;
            }

            return m_RectTransform;
        }
    }

    /// <summary>
    /// Stores the basement manager and camera that the item widgets and drop handling use, so it
    /// has to run before the menu is shown. Hide(true) runs before CreateWidgets, so the panel
    /// snaps off screen with no tween.
    /// </summary>
    public void Initialize(HotelBasementManager basementManager, Camera worldCamera)
    {
        m_BasementManager = basementManager;
        m_WorldCamera = worldCamera;
        m_ScrollRect = GetComponentInChildren<ScrollRect>();

        m_AllMillList.Clear();
        MillStaticData.GetAllNonAlloc(m_AllMillList);
        // Base-category mills never get a menu item.
        m_AllMillList.RemoveAll(x => MillStaticData.Category.Base == x.category);

        Hide(true);
        CreateWidgets();
    }

    public void ToggleShow(bool instant = false)
    {
        if (show)
        {
            Hide(instant);
        }
        else
        {
            Show(instant);
        }
    }

    public void Show(bool instant = false)
    {
        show = true;
        RefreshWidgets();

        MoveToAnchoredYPosition(m_ShowOffsetY, instant);

        OnToggleShow();
    }

    public void Hide(bool instant = false)
    {
        show = false;

        MoveToAnchoredYPosition(-rectTransform.rect.size.y, instant);

        OnToggleShow();
    }

    /// <summary>
    /// Returns false and leaves the menu open when canClose is off; otherwise it hides with
    /// animation and then raises OnClose.
    /// </summary>
    public bool Close()
    {
        if (!canClose)
        {
            return false;
        }

        Hide();
        OnClose();
        return true;
    }

    private void MoveToAnchoredYPosition(float targetY, bool instant)
    {
        // Kills any running tween on this rect without completing it, so a quick Show after Hide
        // starts from the current position instead of competing with the older tween.
        DOTween.Kill(rectTransform, false);

        Vector2 targetPosition = rectTransform.anchoredPosition;
        targetPosition.y = targetY;

        if (instant)
        {
            rectTransform.anchoredPosition = targetPosition;
        }
        else
        {
            // The show flag is already updated before this 0.25 s tween starts, so toggling
            // mid-tween reverses the direction.
            rectTransform.DOAnchorPos(targetPosition, 0.25f);
        }
    }

    private bool HasUnlockedMill(MillStaticData data)
    {
        bool hasUnlocked = ProgressionModel.Instance.LevelIsUnlocked(data.unlockLevel);
        return hasUnlocked;
    }

    private uint GetMillUniqueId(UnlockRoomManager urm)
    {
        // Room types other than the two mill kinds leave the id at 0.
        uint uniqueId = 0;
        switch (urm.roomType)
        {
            case UnlockRoomManager.RoomType.PARALLEL_MILL:
                uniqueId = MillStaticData.MakeUniqueId(MillStaticData.Category.Parallel, urm.roomLocalId);
                break;
            case UnlockRoomManager.RoomType.SERIAL_MILL:
                uniqueId = MillStaticData.MakeUniqueId(MillStaticData.Category.Serial, urm.roomLocalId);
                break;
        }
        return uniqueId;
    }

    private void CreateWidgets()
    {
        if (null == m_ItemPrefab)
        {
            Debug.LogWarning("Missing prefab.");
            return;
        }

        if (null == m_ScrollRect ||
            null == m_GridLayout)
        {
            Debug.LogWarning("Missing UI components.");
            return;
        }

        // Existing widgets are destroyed first, so repeated calls don't duplicate items.
        ClearWidgets();

        // OrderBy is stable, so mills with equal unlockLevel keep the order GetAllNonAlloc
        // produced.
        IOrderedEnumerable<MillStaticData> processedMillList = m_AllMillList.OrderBy(x => x.unlockLevel);

        foreach (MillStaticData millData in processedMillList)
        {
            var newWidget = Instantiate(m_ItemPrefab);
            newWidget.transform.SetParent(m_GridLayout.transform);
            // SetParent keeps the world transform by default, which can change local scale under
            // the grid; resetting to the prefab's local scale undoes that.
            newWidget.transform.localScale = m_ItemPrefab.transform.localScale;
            newWidget.Initialize(millData, m_DragImage, m_ScrollRect, m_WorldCamera, m_ItemTooltip);
            newWidget.OnDragEvent += HandleItemWidget_OnDragEvent;

            m_ItemWidgetList.Add(newWidget);
        }
        RefreshWidgets();
    }

    /// <summary>
    /// DragOut does nothing. Drop always clears the highlights, even with no target, and only
    /// builds when the widget holds a target slot.
    /// </summary>
    private void HandleItemWidget_OnDragEvent(BuildMillsMenuItemWidget.DragEventArgs obj)
    {
        switch (obj.eventType)
        {
            case BuildMillsMenuItemWidget.DragEventType.BeginPress:
                m_BasementManager.SetHightlightForAllSlots(true);
                break;
            case BuildMillsMenuItemWidget.DragEventType.DragOut:
                break;
            case BuildMillsMenuItemWidget.DragEventType.Drop:
                m_BasementManager.SetHightlightForAllSlots(false);

                if (null == obj.widget.targetSlotTransform)
                {
                    break;
                }

                HandleItemWidget_OnBuild(obj.widget);

                break;
            case BuildMillsMenuItemWidget.DragEventType.TargetChanged:
                m_BasementManager.SetHighlightForSlot(obj.widget.targetSlotTransform, true);
                break;
        }
    }

    private void HandleItemWidget_OnBuild(BuildMillsMenuItemWidget widget)
    {
        if (null == m_BasementManager)
        {
            Debug.LogWarning("Missing basement.");
            return;
        }

        if (!Currency.Instance.CanAffordSoft1(widget.staticData.costSoftCurrency))
        {
            // The shortfall sent to tracking: a cost of 500 with 320 coins gives 180.
            int checksum = widget.staticData.costSoftCurrency - Currency.Instance.SoftCurrency1;
            GameTracker.TrackBuildingUpdateFail(
                ProgressionModel.Instance.currentLevel,
                widget.staticData.GetTrackingID(),
                0,
                "NotEnoughCoins",
                0,
                checksum,
                widget.staticData.costSoftCurrency
                );

            FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
            return;
        }

        // Currency is deducted before BuildMill. The widget is then set to Owned directly, so the
        // item shows as purchased without a full refresh.
        Currency.Instance.DeductSoft1(widget.staticData.costSoftCurrency, Currency.CoinSpendType.MillPurchased);

        m_BasementManager.BuildMill(widget.staticData, widget.targetSlotTransform);
        widget.state = BuildMillsMenuItemWidget.State.Owned;


        MillData millData = ProgressionModel.Instance.GetMillData(widget.staticData.category, widget.staticData.typeId);

        List<MillController> allMills = new List<MillController>();
        // The count is taken after BuildMill, and TrackBuildMill receives count + 1.
        m_BasementManager.GetAvailableMills(allMills);

        if (millData != null)
        {
            millData.isNew = false;
            TrackBuildMill(millData, allMills.Count + 1);
        }

        // Forced true so Close cannot refuse right after a purchase.
        canClose = true;
        Close();

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOM_UNLOCK_STARTED);
    }

    private void TrackBuildMill(MillData millData, int millId)
    {
        string eventName = "BuildMill" + millId;
        string description = "Successfully drags, drops and unlocks  " + millData.GetStaticData().buildingPrefabName;
        // Fixed mapping: millId 1 gives 14 then 19, 2 gives 19 then 26, 3 gives 31 then 48. Any
        // other id maps to -1, and nothing is tracked.
        int currentLevel = millId == 1 ? 14 : millId == 2 ? 19 : millId == 3 ? 31 : -1;
        int nextLevel = currentLevel == 14 ? 19 : currentLevel == 19 ? 26 : currentLevel == 31 ? 48 : -1;
        if (currentLevel == -1)
        {
            return; // no further building after the 3rd mill 
        }

        GameTracker.TrackFunnel(eventName, currentLevel, description, nextLevel);
    }

    private void RefreshWidgets()
    {
        // Purchased rooms are keyed by the same unique id that each widget's static data produces,
        // so each widget is one Contains lookup.
        var purchasedMills = UnlockRoomManager.GetPurchasedMills().ToLookup(x => GetMillUniqueId(x));
        for (int i = 0, count = m_ItemWidgetList.Count; count > i; i++)
        {
            var widget = m_ItemWidgetList[i];
            // Rule: Locked until the mill's unlock level is reached, then Owned if a purchased
            // room matches, else Unlocked. Owned also clears the model's isNew flag, so the new
            // badge goes away once owned.
            var widgetState = BuildMillsMenuItemWidget.State.Locked;
            var widgetUniqueId = widget.staticData.GetUniqueId();
            var millData = ProgressionModel.Instance.GetMillData(widget.staticData.category, widget.staticData.typeId);

            if (HasUnlockedMill(widget.staticData))
            {
                if (purchasedMills.Contains(widgetUniqueId))
                {
                    widgetState = BuildMillsMenuItemWidget.State.Owned;
                    if (millData != null)
                    {
                        millData.isNew = false;
                    }
                }
                else
                {
                    widgetState = BuildMillsMenuItemWidget.State.Unlocked;
                }
            }

            // A mill with no model data is never shown as new.
            widget.isNew = millData == null ? false : millData.isNew;
            widget.state = widgetState;
        }
    }

    private void ClearWidgets()
    {
        int count = m_ItemWidgetList.Count;
        // Destroy is deferred by Unity to the end of the frame; the list is emptied only after
        // every instance is scheduled.
        for (int i = count - 1; 0 <= i; i--)
        {
            var instance = m_ItemWidgetList[i];
            Destroy(instance.gameObject);
        }

        m_ItemWidgetList.Clear();
    }
}
