/*
 * Drives a village station's product menu and its touch mode. Initialize caches the base products
 * and subscribes to room-unlock and level-up events, and each of those events rebuilds the paged
 * slot menu from the products unlocked so far, plus one unlock slot at the end.
 * StartHandlingTouches enters the station view, and HandleTransitionToRoomComplete shows the UI
 * once the camera arrives. StopHandlingTouches leaves the view, and OnTransitionToHotelComplete
 * restores the layers afterwards. Finger events re-check the unlock and close the view on a tap
 * that hits nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Grand;
using Grand.Extensions;
using CollectionExtensions;

public class MillStationTouchManager : MonoBehaviour, TouchManager
{
    [SerializeField] private GameObject m_WorldCanvas = null;
    [SerializeField] private GameObject m_UI = null;
    /// <summary>
    /// Needs at least pageSize + 1 entries: slots 0..pageSize-1 hold products and the unlock slot,
    /// and slot pageSize is the paging control's slot.
    /// </summary>
    [SerializeField] private SlotMenuItem[] m_SlotMenuItems = null;
    [SerializeField] private Sprite lockedMenuSlotImage = null;
    [SerializeField] private Sprite unlockedMenuSlotImage = null;
    [SerializeField] private ProductTooltip m_RecipeTooltip = null;
    [SerializeField] private ProductTooltip m_UnlockTooltip = null;
    [SerializeField] private VillageManager m_ParentVillageManager = null;
    [SerializeField] private Button m_CloseButton = null;
    [SerializeField] private Book m_Book = null;
    /// <summary>
    /// Set while the station view owns input; IsActive reports it.
    /// </summary>
    private bool m_LockInput = false;
    private HotelTouchManager m_HotelTouchManager = null;
    private UnlockRoomManager m_UnlockRoomManager = null;
    private List<ProductStaticData> m_BaseProducts = new List<ProductStaticData>();

    /// <summary>
    /// Remembers that the current press began over the GUI, so the matching finger-up does not
    /// close the view.
    /// </summary>
    private bool m_TapOnUI = false;

    private int page = 0;
    private int pageSize = 11;
    private int numPages = 1;

    void OnDestroy()
    {
        UnlockRoomManager.OnRoomUnlocked -= HandleRoomUnlocked;
        ProgressionModel.Instance.OnLevelUpdate -= OnLevelUpdate;
    }

    public void Initialize(HotelTouchManager hotelTouchManager, UnlockRoomManager unlockRoomManager)
    {
        m_HotelTouchManager = hotelTouchManager;
        m_UnlockRoomManager = unlockRoomManager;
        // Cleared first so a repeated Initialize does not append the base products twice.
        m_BaseProducts.Clear();
        ProductStaticData.GetAllBaseProducts(m_BaseProducts);

        if (unlockRoomManager.locked)
        {
            // Removing before adding keeps a single subscription however often Initialize runs.
            UnlockRoomManager.OnRoomUnlocked -= HandleRoomUnlocked;
            UnlockRoomManager.OnRoomUnlocked += HandleRoomUnlocked;
        }

        if (null != transform.parent)
        {
            // Overrides the serialized reference whenever the object has a parent;
            // GetComponentInParent also checks this object itself.
            m_ParentVillageManager = GetComponentInParent<VillageManager>();
        }

        if (null == m_ParentVillageManager)
        {
            Debug.LogWarning("No VillageManager found on parent of this MillStationTouchManager.");
        }

        ProgressionModel.Instance.OnLevelUpdate -= OnLevelUpdate;
        ProgressionModel.Instance.OnLevelUpdate += OnLevelUpdate;

        RefreshProductsMenu();
    }

    private void HandleRoomUnlocked(UnlockRoomManager target)
    {
        // The unlock event is static and fires for every room, so only this station's own manager
        // is acted on.
        if (null == m_UnlockRoomManager || target != m_UnlockRoomManager)
        {
            return;
        }
        m_UI.SetActive(true);
        if (m_WorldCanvas)
        {
            m_WorldCanvas.SetActive(true);
        }

        RefreshProductsMenu();
    }

    void OnLevelUpdate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    {
        RefreshProductsMenu();
    }

    void RefreshProductsMenu()
    {
        if (null == m_UnlockRoomManager)
        {
            return;
        }

        // Base product ids are sorted by unlock level, then narrowed to the unlocked ones, and
        // their ids are read back from the results, with 0 if the id is missing.
        int[] ids = m_BaseProducts
            .OrderBy(x => x.unlockLevel)
            .Select(x => x.typeId)
            .ToArray();

        Dictionary<string, object>[] products = ProgressionModel.Instance.GetUnlockedPoducts(ids);

        ids = products.Select(product => product.GetAs<string, object, int>("id", 0)).ToArray();

        int numIds = ids.Length;

        // One extra entry is counted for the unlock slot. With 15 unlocked products and pageSize
        // 11 there are 16 entries: page 0 gives min(16, 11) = 11, and page 1 gives min(16 - 11,
        // 11) = 5.
        int unlockButtonIndex = Mathf.Min(((numIds + 1) - page * pageSize), pageSize);

        int productInitIndex = page * pageSize;

        // This is a ceiling division over products plus the unlock slot: 16 entries give 16 / 11 =
        // 1, and the remainder 5 raises that to 2 pages. Exactly 11 entries stay at 1 page.
        numPages = (numIds + 1) / pageSize;
        if ((numIds + 1) % pageSize != 0)
        {
            numPages++;
        }

        Dictionary<string, object> nextLockedProduct = ProgressionModel.Instance.GetNextLockedProduct(UnlockRoomManager.RoomType.VILLAGE_HOUSE);

        // This is the slot that gets the unlock entry on the last page. For page 1 above it is 5 -
        // 1 = 4.
        int unlockButtonSlotOffset = ((page != 0 && unlockButtonIndex == 0) ? 0 : unlockButtonIndex - 1);
        // A full page fills all pageSize slots with products. The last page fills only the slots
        // before the unlock slot, so page 1 above shows products 11..14 in slots 0..3.
        int pageOffset = page == numPages - 1 ? unlockButtonIndex - 1 : pageSize;
        for (int i = 0; i < pageOffset; i++, productInitIndex++)
        {
            if (null == m_SlotMenuItems[i])
            { 
                Debug.LogWarning("Missing slot menu item.");
                continue;
            }

            m_SlotMenuItems[i].gameObject.transform.parent.gameObject.SetActive(true);
            m_SlotMenuItems[i].gameObject.SetActive(true);

            int productId = ids[productInitIndex];
            m_SlotMenuItems[i].Initialize(productId, m_RecipeTooltip, true);
            SetMenuBackgroundLocked(m_SlotMenuItems[i], false);
        }

        if (page == numPages - 1)
        {
            //add unlock button
            if (nextLockedProduct != null)
            {
                m_SlotMenuItems[unlockButtonSlotOffset].gameObject.transform.parent.gameObject.SetActive(true);
                m_SlotMenuItems[unlockButtonSlotOffset].gameObject.SetActive(true);
                m_SlotMenuItems[unlockButtonSlotOffset].Initialize(nextLockedProduct.GetAs<string, object, int>("id"), m_UnlockTooltip, false);
                SetMenuBackgroundLocked(m_SlotMenuItems[unlockButtonSlotOffset], false); 
            }
            else
            {
                m_SlotMenuItems[unlockButtonSlotOffset].gameObject.transform.parent.gameObject.SetActive(true);
                m_SlotMenuItems[unlockButtonSlotOffset].gameObject.SetActive(true);
                m_SlotMenuItems[unlockButtonSlotOffset].Initialize(-1, null, false, true);
                SetMenuBackgroundLocked(m_SlotMenuItems[unlockButtonSlotOffset], true);
            }

            //Disable the remaining slots
            for (int i = unlockButtonSlotOffset+1; i < pageSize; i++)
            {
                m_SlotMenuItems[i].gameObject.transform.parent.gameObject.SetActive(false);
            }
        }


        // The paging slot at index pageSize is shown only when there is more than one page.
        if (numPages > 1)
            m_SlotMenuItems[pageSize].gameObject.transform.parent.gameObject.SetActive(true);
        else
            m_SlotMenuItems[pageSize].gameObject.transform.parent.gameObject.SetActive(false);
    }

    public void NextPage()
    {
        // Wraps back to page 0 after the last page; numPages comes from the latest refresh.
        page = ++page % numPages;

        RefreshProductsMenu();
    }

    void SetMenuBackgroundLocked(SlotMenuItem item, bool locked)
    {
        // The slot's parent object is its background, and it must carry an Image.
        GameObject background = item.transform.parent.gameObject;

        if (null == background)
        {
            Debug.Log("missing mill slot parent");
            return;
        }

        // The sprite is swapped only when both sprites are assigned; otherwise the background
        // keeps its current sprite.
        if (lockedMenuSlotImage && unlockedMenuSlotImage)
        {
            background.GetComponent<Image>().sprite = locked ? lockedMenuSlotImage : unlockedMenuSlotImage;
        }
    }

    public string GetName()
    {
        return GetType().Name;
    }

    public bool IsActive()
    {
        return m_LockInput;
    }

    public void StartHandlingTouches()
    {
        if (null == m_HotelTouchManager)
        {
            return;
        }

        if (null == m_UnlockRoomManager)
        {
            return;
        }

        // A locked station configures its unlock popup first; if EvaluateUnlock leaves it locked,
        // the view is not entered.
        if (m_UnlockRoomManager.locked)
        {
            m_UnlockRoomManager.ConfigurePopup();
        }

        m_UnlockRoomManager.EvaluateUnlock();

        if (m_UnlockRoomManager.locked)
        {
            return;
        }

        // The UI layer is passed as a bit mask, while the kitchen layer is passed as a plain layer
        // index.
        int _uiLayer = 1 << LayerMask.NameToLayer(StringConsts.Layers.UI);

        int _kitchenLayer = LayerMask.NameToLayer(StringConsts.Layers.KITCHEN);

        m_ParentVillageManager.gameObject.SetLayerIndexRecursively(_kitchenLayer,
                                                                   true, _uiLayer);
        m_LockInput = true;
        // A one-shot subscription: the handler removes itself when the camera transition finishes.
        m_HotelTouchManager.OnTransitionToRoomComplete -= HandleTransitionToRoomComplete;
        m_HotelTouchManager.OnTransitionToRoomComplete += HandleTransitionToRoomComplete;

        if (HUDElementsVisibilityManager.Instance)
        {
            HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.KITCHEN);
        }

        ResourceIconsManager.SetIconsEnabled(false);
    }

    void HandleTransitionToRoomComplete()
    {
        // The concierge animation starts before any null check, so it plays even when the rest of
        // the handler returns early.
        Animator animator = GetComponent<Animator>();
        animator.enabled = true;
        animator.Play("ConciergeAnim");

        if (null == m_HotelTouchManager)
        {
            return;
        }

        m_HotelTouchManager.OnTransitionToRoomComplete -= HandleTransitionToRoomComplete;
        
        // Registers the layer restore that runs after the return to the hotel view.
        m_HotelTouchManager.OnTransitionToHotelComplete -= OnTransitionToHotelComplete;
        m_HotelTouchManager.OnTransitionToHotelComplete += OnTransitionToHotelComplete;
        
        if (null == m_UnlockRoomManager)
        {
            return;
        }

        // The menu UI is shown only for an unlocked station.
        if (!m_UnlockRoomManager.locked)
        {
            m_UI.gameObject.SetActive(true);
        }
    }

    public void HandleBookAnimationCompleted()
    {
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.CONCIERGE_BOOK_OPENED);
    }

    public void StopHandlingTouches()
    {
        // Cleared before the null check, so IsActive turns false even when there is no hotel
        // manager.
        m_LockInput = false;
        if (null == m_HotelTouchManager)
        {
            return;
        }
        // Also removed here in case the view is left before the room transition completed.
        m_HotelTouchManager.OnTransitionToRoomComplete -= HandleTransitionToRoomComplete;
        m_UI.SetActive(false);
        m_Book.ReleasePage(true);
        
        // The full HUD returns only when the hotel view is the current mode.
        if (HotelTouchManager.Instance.CurrentViewMode == HotelTouchManager.ViewMode.HOTEL)
        {
            if (HUDElementsVisibilityManager.Instance)
            {
                HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
            }
        }

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.EXITED_KITCHEN);

        ResourceIconsManager.SetIconsEnabled(true);

        if (ProgressionModel.Instance.currentLevel == 1)
        {
            GameTracker.TrackFunnel("ExitLobby", 28, "ExitLobby", 41);
        }
    }

    public void OnTransitionToHotelComplete()
    {
        // Runs once per exit, then moves the station back to the default layer with the same
        // UI-layer mask used on entry.
        m_HotelTouchManager.OnTransitionToHotelComplete -= OnTransitionToHotelComplete;

        int _uiLayer = 1 << LayerMask.NameToLayer(StringConsts.Layers.UI);
        m_ParentVillageManager.gameObject.SetLayerIndexRecursively(LayerMask.NameToLayer(StringConsts.Layers.DEFAULT),
                                                                   true, _uiLayer);
    }

    public void TouchUpdate()
    {
    }

    public void TouchLateUpdate()
    {
    }

    public void onFingerDown(Lean.LeanFinger finger)
    {
        if (finger.IsOverGui)
        {
            m_TapOnUI = true;
        }

        // Every press re-checks the unlock, so a station can unlock while it is being viewed.
        if (m_UnlockRoomManager)
        {
            m_UnlockRoomManager.EvaluateUnlock();
        }
    }

	public bool CanClose(){
		// Uses activeSelf, so only the close button's own active flag counts, not its parents'.
		return (m_CloseButton != null && m_CloseButton.gameObject.activeSelf);
	}
    public void onFingerUp (Lean.LeanFinger finger)
    {
        // Closing needs an active close button and a release off the GUI, and the press must not
        // have started on the GUI.
        if ((CanClose()) && !finger.IsOverGui && !m_TapOnUI)
        {
            Ray ray = finger.GetRay (m_HotelTouchManager.roomZoomCamera);
            // A ray that hits nothing on the zoom camera's culling layers counts as a tap on empty
            // space and returns to the hotel view.
            if (!Physics.Raycast (ray, Mathf.Infinity, m_HotelTouchManager.roomZoomCamera.cullingMask)) 
            {
                m_HotelTouchManager.TransitionHotelView ();
            }
        }
      
        // Reset on every release so the next press starts clean.
        m_TapOnUI = false;
    }

}
