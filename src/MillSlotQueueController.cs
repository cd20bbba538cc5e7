/*
 * Runs a mill's slot queue: finished products move from the slots onto per-product collection
 * stacks, head chef pages decide which slots are open, and book tabs and the page bound follow the
 * player's level. Initialize builds the product-to-stack map before the stacks are registered with
 * the collect icons manager. A level change re-runs book navigation, then the page refresh, then
 * the slot refresh. Unlock state comes from the head chef page progression at four slots per page,
 * while unlock levels and costs come from the mill's config entry. Completion and collection
 * events re-pack the enabled stacks onto anchor positions in delivery-time order.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CollectionExtensions;

public class MillSlotQueueController : SlotQueueController {
    [SerializeField]
    private StackCollectionManager[] m_Stacks;
    [SerializeField]
    private List<HeadChefPageController> m_HeadChefPageControllers;
    [SerializeField]
    private List<ResourceBookTabController> m_BookTabs;
    [SerializeField]
    private List<SlotDragTarget> m_ExtraSlotDragTarget;
    [SerializeField]
    private Book m_Book;
    /// <summary>
    /// World positions of the StackAnchors children, stored in reverse child order; RefreshStacks
    /// hands them to enabled stacks starting at index 0.
    /// </summary>
    private Vector3[] m_StackPositions;
    /// <summary>
    /// Holds the id of every base product; an id's index here is also the index of its stack in
    /// m_Stacks and its place in anchor assignment.
    /// </summary>
    private int[] m_TimeSortedIds = null;  // sorted product ids by default delivery time.
    /// <summary>
    /// Filled once in InitializeStacks; lookups use TryGetValue plus Unity's object check, so a
    /// product without a stack, or with a destroyed stack, is skipped.
    /// </summary>
    private Dictionary<int, StackCollectionManager> m_ProductToStacks = new Dictionary<int, StackCollectionManager>();
    private Renderer m_VillageRenderer;
    private Animator m_VillageAnimator;
    private Material[] m_MaterialsDefault;
    /// <summary>
    /// Category key passed with m_InstanceId to fetch this mill's head chef page progression.
    /// </summary>
    public const string UNLOCK_CATEGORY = "base_kitchen";

    /// <summary>
    /// Pairs with the subscription in Initialize, so the progression model stops calling into a
    /// destroyed controller.
    /// </summary>
    void OnDestroy() {
        ProgressionModel.Instance.OnLevelUpdate -= ProgressionModel_OnLevelUpdate;
    }

    protected override void Initialize(string category, ResourceIconsManager collectIconsManager) {
        base.Initialize(category, collectIconsManager);
        // Builds the product-to-stack map and reads the anchor positions; the handlers below
        // depend on both.
        InitializeStacks();

        // It is important that Initialize is called on on stack collection prior to execution of this code.
        for(var stackIdx = 0; stackIdx < m_Stacks.Length; stackIdx++) {
            collectIconsManager.AddStackCollection(m_Stacks[stackIdx]);
            m_Stacks[stackIdx].ChangeStackCollectionManagerParent(collectIconsManager.transform);
        }

        // Removing before adding keeps exactly one subscription even if Initialize runs more than
        // once.
        ProgressionModel.Instance.OnLevelUpdate -= ProgressionModel_OnLevelUpdate;
        ProgressionModel.Instance.OnLevelUpdate += ProgressionModel_OnLevelUpdate;

        RefreshBookNavigation();
    }

    private void ProgressionModel_OnLevelUpdate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency) {
        RefreshBookNavigation();
        RefreshPages();
        RefreshSlots();
        return;
    }


    /// <summary>
    /// A slot is unlocked when its 0-based index falls inside the unlocked pages at four slots
    /// each: with pageCount 2, slots 0 to 7 are unlocked and slot 8 is locked. Missing progression
    /// data gives Invalid rather than Locked.
    /// </summary>
    protected override SlotController.UnlockState GetSlotUnlockState(int slotIndex) {
        HeadChefPageUpgradeData progression = ProgressionModel.Instance.GetHeadChefPageUpgradeData(UNLOCK_CATEGORY, m_InstanceId);

        if (progression == null) {
            Debug.LogWarning("Missing slot upgrade progression data with uid = " + HeadChefPageUpgradeData.MakeUniqueId(UNLOCK_CATEGORY, m_InstanceId));
            return SlotController.UnlockState.Invalid;
        }

        SlotController.UnlockState result = slotIndex < progression.pageCount * 4
                                            ? SlotController.UnlockState.Unlocked
                                            : SlotController.UnlockState.Locked;
        return result;
    }

    /// <summary>
    /// The config key is 1-based, so slotIndex 0 reads slot1_unlock_level; a missing key gives
    /// int.MaxValue.
    /// </summary>
    protected override int GetSlotUnlockLevel(int slotIndex) {
        IDictionary<string, object> millConfig = GameConfig.Instance.mills_base[m_InstanceId];
        var unlockLevelKey = string.Format("slot{0}_unlock_level", slotIndex + 1);
        var result = millConfig.GetAs(unlockLevelKey, int.MaxValue);
        return result;
    }

    /// <summary>
    /// Uses the same 1-based key scheme as GetSlotUnlockLevel; a missing cost defaults to 1.
    /// </summary>
    protected override int GetSlotUnlockCost(int slotIndex) {
        IDictionary<string, object> millConfig = GameConfig.Instance.mills_base[m_InstanceId];
        var unlockLevelKey = string.Format("slot{0}_cost_soft_currency1", slotIndex + 1);
        var result = millConfig.GetAs(unlockLevelKey, 1);
        return result;
    }

    // Set the Village animator
	public void SetVillageAnimator(Animator animator){
        m_VillageAnimator = animator;
	}

    /// <summary>
    /// Orders product ids by configured time, reading a missing time as 0. It never returns 0: for
    /// equal times the first id is reported as greater.
    /// </summary>
    private int compareDeliveryTime(int pid1, int pid2) {
        var dmt1 = GameConfig.Instance.products[pid1].GetAs("time", 0);
        var dmt2 = GameConfig.Instance.products[pid2].GetAs("time", 0);
        return dmt1 < dmt2 ? -1 : 1;
    }

    /// <summary>
    /// Selects the base products and sorts them by order, then by time, then sorts the ids again by
    /// time with compareDeliveryTime. The i-th id is mapped to m_Stacks[i], so m_Stacks needs at
    /// least as many entries as there are base products.
    /// </summary>
    private void InitializeStacks() {
        var fullProducts = GameConfig.Instance.products.Where(product => product.Value.GetAs("is_base", false)).ToList();
        fullProducts.Sort((kvp1, kvp2) => kvp1.Value.GetAs("order", 0).CompareTo(kvp2.Value.GetAs("order", 0)));
        fullProducts.Sort((kvp1, kvp2) => kvp1.Value.GetAs("time", 0).CompareTo(kvp2.Value.GetAs("time", 0)));
        m_TimeSortedIds = fullProducts.Select(product => product.Value.GetAs("id", 0)).ToArray();
        Array.Sort(m_TimeSortedIds, compareDeliveryTime);

        for (int stackIdx = 0; stackIdx < m_TimeSortedIds.Length; stackIdx++) {
            m_ProductToStacks[m_TimeSortedIds[stackIdx]] = m_Stacks[stackIdx];
        }

        // Anchors are read in reverse: with three children, child 0 fills index 2 and child 2
        // fills index 0. The StackAnchors child count must not exceed m_Stacks.Length.
        m_StackPositions = new Vector3[m_Stacks.Length];
        int count = transform.FindChild("StackAnchors").childCount;
        for (int i = 0; i < count; i++) {
            Transform child = transform.FindChild("StackAnchors").GetChild(i);
            m_StackPositions[count - i - 1] = child.position;
        }
    }

    protected override void RefreshSlots() {
        base.RefreshSlots();
        var occupiedSlotCount = m_SlotQueue.GetOccupiedSlotCount();
        // The busy flag is set only once an animator has been given and has initialized; any
        // occupied slot counts as busy.
        if(null == m_VillageAnimator) {
            return;
        }
        if( m_VillageAnimator.isInitialized){
            bool busy = 0 < occupiedSlotCount;
            m_VillageAnimator.SetBool("busy", busy);
        }
    }

    /// <summary>
    /// A failed gem payment and a full inventory are each tracked as failures and return early.
    /// Only then is the speed-up tracked and the product handed to its stack for collection.
    /// </summary>
    protected override void HandleSlotProgressSpeedup(Refinement product, bool success, int missingGemsAmount = 0, int speedupTime = 0) {
        if (!success) {
            GameTracker.TrackItemSpeedUpFail(ProgressionModel.Instance.currentLevel, product.ProductId, Currency.TransactionFailReason.NotEnoughGems.ToString(), missingGemsAmount, GetBuildingTrackingID(), (int)product.GetTimeLeft(applySpeedup:false));
            return;
        }

        if(!Inventory.Instance.HasEmptySlot(product.Quantity)) {
            GameTracker.TrackItemCollectFail(ProgressionModel.Instance.currentLevel, product.ProductId, Currency.TransactionFailReason.InventoryIsFull.ToString(), GetBuildingTrackingID());
            return;
        }
        GameTracker.TrackItemSpeedUp(ProgressionModel.Instance.currentLevel, product.ProductId, speedupTime, GetBuildingTrackingID());

        StackCollectionManager stack;
        // The bool test on stack is Unity's object check, so a destroyed stack is skipped just
        // like a missing one.
        if(m_ProductToStacks.TryGetValue(product.ProductId, out stack) && stack) {
            stack.collect(product);
        }
    }

    /// <summary>
    /// A tap on an empty or unfinished slot is tracked as an empty tap, with product id 0 for an
    /// empty slot. When collection is disabled a tutorial event fires instead. Otherwise the
    /// product goes to its stack.
    /// </summary>
    protected override void HandleSlotControllerSelected(SlotController selectedController) {
        if(selectedController.slot.isEmpty || !selectedController.slot.productData.isCompleted) {
            int productId = selectedController.slot.isEmpty ? 0 : selectedController.slot.productData.ProductId;
            GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productId, Currency.TransactionFailReason.EmptyTap.ToString(), GetBuildingTrackingID());
            return;
        }

        if(!collectEnabled) {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.PRODUCT_SLOT_COLLECT_NOT_ALLOWED);
            return;
        }

        StackCollectionManager stack;
        if(m_ProductToStacks.TryGetValue(selectedController.slot.productData.ProductId, out stack) && stack) {
            stack.collect(selectedController.slot.productData);
        }
    }

    /// <summary>
    /// Packs enabled stacks onto consecutive anchors in delivery-time order, and a disabled stack
    /// takes no anchor. With A enabled, B disabled and C enabled, A gets position 0 and C gets
    /// position 1. Every id must be in m_ProductToStacks, because the indexer throws otherwise.
    /// </summary>
    private void RefreshStacks() {
        int partialCount = 0;
        for(int i = 0; i < m_TimeSortedIds.Length; i++ ) {
            StackCollectionManager stack = m_ProductToStacks[m_TimeSortedIds[i]];
            if(stack.stackEnabled) {
                stack.anchor.transform.position = m_StackPositions[partialCount];
                partialCount++;
            }
        }
    }

    /// <summary>
    /// A target with an in-range slot index maps to that slot. Any other target takes the first
    /// empty slot, or gets null when every slot is occupied.
    /// </summary>
    private SlotController GetSlotControllerFromDragTarget(SlotDragTarget target) {
        int slotCount = GetSlotControllerCount();

        if(0 <= target.slotIndex && target.slotIndex < GetSlotControllerCount()) {
            return GetSlotController(target.slotIndex);
        }
        for(int i = 0; i < slotCount; i++ ) {
            SlotController slotController = GetSlotController(i);
            if(slotController.slot.isEmpty) {
                return slotController;
            }
        }
        return null;
    }

    /// <summary>
    /// A missing or locked slot is tracked as a locked failure. It reports the dragged type id
    /// unless the slot already holds a product.
    /// </summary>
    protected override void HandleSlotTargetHit(SlotDragTarget target, int productTypeId, SlotDragTarget.State state) {
        SlotController slotController = GetSlotControllerFromDragTarget(target);
        if(null == slotController || !slotController.slot.isUnlocked) {
            int productId = null == slotController || slotController.slot.isEmpty
                            ? productTypeId
                            : slotController.slot.productData.ProductId;
            GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel,
                                             productId,
                                             Currency.TransactionFailReason.isLocked.ToString(),
                                             GetBuildingTrackingID());
            return;
        }

        switch(state) {
        case SlotDragTarget.State.Drop:
            TouchSlotAt(slotController.slot.index, productTypeId);
            break;
        // Over an empty mill slot, dragging shows the dragged product's image with 0.5f passed
        // through, and exiting hides it. Occupied slots are left unchanged.
        case SlotDragTarget.State.Drag:
        case SlotDragTarget.State.Exit:
            if(slotController.slot.isEmpty) {
                MillSlotController millSlotController = slotController as MillSlotController;
                if (millSlotController) {
                    bool enabled = SlotDragTarget.State.Drag == state;
                    millSlotController.SetItemImageEnabled(enabled);
                    if (enabled) {
                        millSlotController.SetItemImageWithProductTypeId(productTypeId, 0.5f);
                    }
                }
            }
            break;
        default:
            break;  // NOP
        }
    }

    protected override void HandleProductStarted(Refinement product) {
        base.HandleProductStarted(product);
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.VILLAGE_ORDER_STARTED);
    }

    protected override void HandleProductCollected(Refinement product) {
        base.HandleProductCollected(product);

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.VILLAGE_ORDER_COLLECTED);
        RefreshStacks();
    }

    /// <summary>
    /// Unsubscribing first makes this run once per product. The stack must be filled and enabled
    /// before RefreshStacks, so that a newly enabled stack receives an anchor position.
    /// </summary>
    protected override void HandleProductCompleted(Refinement product) {
        product.onCompleted -= HandleProductCompleted;

        StackCollectionManager stack;
        if (m_ProductToStacks.TryGetValue(product.ProductId, out stack) && stack) {
            stack.Add(product);
            if (!stack.stackEnabled) {
                stack.EnableStack();
            }
        }

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.VILLAGE_ORDER_READY);

        RefreshSlots();
        RefreshStacks();
        TriggerEvent(SlotQueueController.EventType.ProductCompleted);
    }

    /// <summary>
    /// Tabs get 1-based ids and start hidden until RefreshBookNavigation or their section shows
    /// them. Slot controllers are joined page by page, so a slot's queue index is its position
    /// across the pages in list order. Extra drag targets are appended after all page targets.
    /// </summary>
    public void InitializePageAndSlotControllers(int instanceId) {
        for(int i = 1; i <= m_BookTabs.Count; ++i) {
            m_BookTabs[i - 1].Initialize(i);
            m_BookTabs[i - 1].gameObject.SetActive(false);
        }
        int pageCount = m_HeadChefPageControllers.Count;

        List<SlotController> allSlotControllers = new List<SlotController>();
        List<SlotDragTarget> allSlotDragTargets = new List<SlotDragTarget>();
        for(int i = 0; i < pageCount; ++i) {
            m_HeadChefPageControllers[i].Initialize(instanceId, HandlePageControllerUnlocked);
            allSlotControllers.AddRange(m_HeadChefPageControllers[i].SlotControllers);
            allSlotDragTargets.AddRange(m_HeadChefPageControllers[i].SlotDragTargets);
        }

        // Add additional drag targets
        if (null != m_ExtraSlotDragTarget) {
            allSlotDragTargets.AddRange(m_ExtraSlotDragTarget);
        }

        SetSlotControllers(allSlotControllers);
        SetSlotDragTargets(allSlotDragTargets);
    }

    /// <summary>
    /// sectionId is a 0-based index into the page list, and an out-of-range id gives an empty list.
    /// The result is a new list, so changing it does not affect the page.
    /// </summary>
    public List<SlotController> GetSlotControllersBySection(int sectionId) {
        List<SlotController> result = new List<SlotController>();

        HeadChefPageController hcpc = null;
        if (!m_HeadChefPageControllers.TryGetElementAt(sectionId, out hcpc)) {
            return result;
        }

        result.AddRange(hcpc.SlotControllers);

        return result;
    }

    /// <summary>
    /// Pages unlock strictly in sequence: with pageCount 2 only section 3 may unlock. Tapping any
    /// other section shows a floating message that names section 3.
    /// </summary>
    public void HandlePageControllerUnlocked(HeadChefPageController pageController) {
        HeadChefPageUpgradeData progression = ProgressionModel.Instance.GetHeadChefPageUpgradeData(UNLOCK_CATEGORY, m_InstanceId);

        if (progression == null) {
            Debug.LogWarning("Missing slot upgrade progression data with uid = " + HeadChefPageUpgradeData.MakeUniqueId(UNLOCK_CATEGORY, m_InstanceId));
            return;
        }

        int unlocking = pageController.GetSectionId();
        int nextSequentialUnlock = progression.pageCount + 1;
        if (unlocking != nextSequentialUnlock) {
            string text = string.Format(TextManager.Instance.GetText("floating_text-unlock_head_chef_page"), nextSequentialUnlock);
            FloatingFeedbackTextManager.Instance.ShowText(text, 100f, 2f);
            return;
        }

        DoUnlockPage(pageController);
    }

    /// <summary>
    /// The progression is upgraded first, and the page is unlocked on screen only if that upgrade
    /// succeeds.
    /// </summary>
    private void DoUnlockPage(HeadChefPageController pageController) {
        HeadChefPageUpgradeData progression = ProgressionModel.Instance.GetHeadChefPageUpgradeData(UNLOCK_CATEGORY, m_InstanceId);

        if (progression == null) {
            Debug.LogWarning("Missing slot upgrade progression data with uid = " + HeadChefPageUpgradeData.MakeUniqueId(UNLOCK_CATEGORY, m_InstanceId));
            return;
        }

        if (!progression.Upgrade()) {
            Debug.LogWarning("Failed to upgrade slot: " + HeadChefPageUpgradeData.MakeUniqueId(UNLOCK_CATEGORY, m_InstanceId));
            return;
        }

        pageController.Unlock(false);
    }

    public void RefreshPages() {
        int size = m_HeadChefPageControllers.Count;
        for(int i = 0; i < size; ++i) {
            m_HeadChefPageControllers[i].Refresh();
        }
        RefreshSlots();
    }

    /// <summary>
    /// Tabs are shown once more than four sections are unlockable, and nothing here hides them
    /// again. Two sections share a page and the bound is rounded up to an even number: 5 sections
    /// give ceil(2.5) = 3 pages and a bound of 4, while 4 sections give 2 and 2.
    /// </summary>
    public void RefreshBookNavigation() {
        int higherUnlockedPageSectionIndex = GameConfig.Instance.GetHighestUnlockablePageSectionForPlayerLevel();
        if (higherUnlockedPageSectionIndex > 4) {
            for (int i = 1; i <= m_BookTabs.Count; ++i) {
                m_BookTabs[i - 1].gameObject.SetActive(true);
            }
        }

        int totalUnlockedPages = Mathf.CeilToInt(higherUnlockedPageSectionIndex / 2f);
        int maxBoundPage = totalUnlockedPages + (totalUnlockedPages % 2 == 0 ? 0 : 1);
        m_Book.SetCurrentPageBound(2, maxBoundPage);
    }
}
