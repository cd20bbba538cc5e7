/*
 * Runs a building's row of production slots. It ties an `ISlotQueue` (parallel or serial) to
 * `SlotController` views and drag targets, starts products dropped onto slots, and reacts to
 * products completing, being collected or being sped up. Slot controllers and drag targets must be
 * set before one `InitializeWith` call. That call builds the queue at `m_Capacity`, reattaches
 * saved refinements by the slot id "category_index", initializes controllers and listens to
 * drag-target hits. `TouchSlotAt` checks gates and inventory, and may open a popup to buy missing
 * resources. `StartCreateProduct` queues the product, deducts resources and subscribes to its
 * events. Changes are broadcast through `OnEventTriggered`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SlotQueueController : MonoBehaviour, ISlotQueueController
{
    public enum EventType
    {
        None = 0,
        ProductStarted,
        ProductCompleted,
        ProductCollected,
        SlotAdded,
        Max
    }

	/// <summary>
	/// Starts with an empty handler, so raising the event never needs a null check even with no
	/// subscribers.
	/// </summary>
	public event Action<EventType> OnEventTriggered = (EventType evt) => {};
	
    [SerializeField]
    private List<SlotController> m_SlotControllers;

    [SerializeField]
    private SlotDragTarget[] m_SlotTargets;

    /// <summary>
    /// Overwritten by `SetSlotControllers` and read only when the queue is created, so it must be
    /// set before an `InitializeWith` call.
    /// </summary>
    [SerializeField]
    private int m_Capacity = 4;

    [SerializeField]
    private bool m_CollectEnabled = true;

    /// <summary>
    /// When false, `TouchSlotAt` rejects every start and dispatches a tutorial event instead.
    /// </summary>
    [SerializeField]
    private bool m_StartProductEnabled = true;

    public bool collectEnabled
    {
        get { return m_CollectEnabled; }
        set { m_CollectEnabled = value; }
    }

    public bool startProductEnabled
    {
        get { return m_StartProductEnabled; }
        set { m_StartProductEnabled = value; }
    }

    protected ISlotQueue m_SlotQueue;
    private ResourceIconsManager m_CollectIconsManager;

    public MillData data { get; protected set; }

    protected string m_Category;
    public string Category { get{ return m_Category; } }

    protected int m_InstanceId;

    /// <summary>
    /// Buffer reused on each product start; it is cleared before every fill.
    /// </summary>
    private List<ProductStaticData.Recipe> m_TrackingRecipes = new List<ProductStaticData.Recipe>();

    protected void TriggerEvent(EventType evt)
    {
        OnEventTriggered(evt);
    }

    public void SetSlotControllers(List<SlotController> slotControllers)
    {
        m_SlotControllers = slotControllers;

        // Update slot count.
        m_Capacity = slotControllers.Count;
    }

    public void SetSlotDragTargets(List<SlotDragTarget> slotDragTargets)
    {
        m_SlotTargets = slotDragTargets.ToArray();
    }

    public void InitializeWithParallel(string category, int instanceId, ResourceIconsManager collectIconsManager)
    {
        m_SlotQueue = new ParallelSlotQueue(m_Capacity);
        m_InstanceId = instanceId;

        Initialize(category, collectIconsManager);
    }

    public void InitializeWithSerial(string category, int instanceId, ResourceIconsManager collectIconsManager)
    {
        m_SlotQueue = new SerialSlotQueue(m_Capacity);
        m_InstanceId = instanceId;

        Initialize(category, collectIconsManager);
    }

    protected virtual void Initialize(string category, ResourceIconsManager collectIconsManager)
    {
        m_Category = category;
        m_CollectIconsManager = collectIconsManager;

        // Slot ids join the category and the index, e.g. category "A" and index 2 give "A_2".
        // `StartCreateProduct` uses the same format, which is how saved products find their slot
        // again.
        for (int i = 0, count = m_SlotQueue.capacity; i < count; ++i)
        {
            var slotId = m_Category + "_" + i;

            var product = Refinement.findBySlotId(slotId);
            if (null == product)
                continue;

            // Removing before adding keeps a product from getting the handler twice if it is
            // attached again.
            product.onCompleted -= HandleProductCompleted;
            product.onCompleted += HandleProductCompleted;

            product.onCollected -= HandleProductCollected;
            product.onCollected += HandleProductCollected;

            // The result is not checked; a restored product the queue refuses is simply not
            // placed.
            m_SlotQueue.TryPutProductAtSlot(i, product);
        }

        // The queue is refreshed before the controllers are set up, so they read the restored
        // state.
        m_SlotQueue.Refresh();

        InitializeSlots();

        for (int i = 0, count = m_SlotTargets.Length; i < count; ++i)
        {
            var slot = m_SlotTargets[i];
            slot.OnHit += HandleSlotTargetHit;
        }
    }

    /// <summary>
    /// The base class ignores the drag state and treats every hit as a touch on the target's slot.
    /// </summary>
    protected virtual void HandleSlotTargetHit(SlotDragTarget target, int productTypeId, SlotDragTarget.State state)
    {
        TouchSlotAt(target.slotIndex, productTypeId);
    }

    public int GetUnlockedSlotCount()
    {
        return m_SlotControllers.Where(x => x.slot.isUnlocked).Count();
    }

    public int GetBusySlotCount()
    {
        return m_SlotControllers.Where(x => x.isWorking).Count();
    }

    public int GetSlotControllerCount()
    {
        return m_SlotControllers.Count;
    }

    public SlotController GetSlotController(int index)
    {
        // An out-of-range index gives null rather than throwing; callers check for null.
        return index < 0 || m_SlotControllers.Count <= index ? null : m_SlotControllers[index];
    }

    /// <summary>
    /// Returns true only when a product starts right away. The missing-resources path returns false
    /// even if a later purchase starts the product.
    /// </summary>
    public virtual bool TouchSlotAt(int slotIndex, int productTypeId)
    {
        if (null == m_SlotQueue)
        {
            Debug.LogWarning("Missing slot queue.");
            return false;
        }

        if (!startProductEnabled)
        {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.PRODUCT_SLOT_START_NOT_ALLOWED);
            return false;
        }

        // A touch index the queue cannot resolve is tracked as an empty tap.
        var slot = m_SlotQueue.GetSlotByTouchIndex(slotIndex);
        if (null == slot)
        {
            GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productTypeId, Currency.TransactionFailReason.EmptyTap.ToString(), GetBuildingTrackingID());
            return false;
        }

        // An occupied slot is rejected without feedback or tracking.
        if (!slot.isEmpty)
        {
            return false;
        }

        // Load resource icons.
        var resources = new List<ItemWithQuantity<int>>();

        // Check inventory.
        if (!Inventory.Instance.HasResourcesToCreateProduct(productTypeId, resources))
        {
            // Start missing resources popup.
            if (ProgressionModel.Instance.IsBeforeTutorialEndLevel())
            {
                // Before the tutorial-end level there is no purchase popup; the player only sees
                // centred floating text and the failure is tracked.
                FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_resources"), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 100f, 2f);
                GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productTypeId, Currency.TransactionFailReason.NotEnoughResources.ToString(), GetBuildingTrackingID());
                return false;
            }

            // Load prefab.
            var buyMissingResourcesPopup = Resources.Load<BuyMissingResourcesPopup>(typeof(BuyMissingResourcesPopup).Name);
            // Each failure to load or show the popup falls back to the same floating text and
            // tracking.
            if (null == buyMissingResourcesPopup)
            {
                FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_resources"), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 100f, 2f);
                GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productTypeId, Currency.TransactionFailReason.NotEnoughResources.ToString(), GetBuildingTrackingID());
                return false;
            }

            // Show popup.
            var prefab = PopUpController.Instance.ShowPopup(buyMissingResourcesPopup.gameObject);
            if (null == prefab)
            {
                FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_resources"), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 100f, 2f);
                GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productTypeId, Currency.TransactionFailReason.NotEnoughResources.ToString(), GetBuildingTrackingID());
                return false;
            }

            var popup = prefab.GetComponent<BuyMissingResourcesPopup>();
            popup.InitializeWithProducts(resources);
            // On confirm, premium currency must cover the cost. The product is started on the
            // captured slot index, and gems are deducted and the popup dismissed only if the start
            // succeeds. If the start fails, the popup stays open with a no-free-slot message.
            popup.OnConfirm += (int premiumCost) =>
            {
                if (Currency.Instance.PremiumCurrency >= premiumCost)
                {
                    if (StartCreateProduct(productTypeId, slot.index))
                    {
                        Currency.Instance.DeductPremium(premiumCost, Currency.GemSpendType.MissingResources_ProductStarted);
                        PopUpController.Instance.DismissPopup();
                    }
                    else
                    {
                        FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-no_free_production_slots"), 100f, 2f);
                        GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productTypeId, Currency.TransactionFailReason.NoFreeProductionSlots.ToString(), GetBuildingTrackingID());
                    }
                }
                else
                {
                    FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), 100f, 2f);
                    GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productTypeId, Currency.TransactionFailReason.NotEnoughPremiumCurrency.ToString(), GetBuildingTrackingID());
                }
            };
            // Closing the popup counts as a failed request for insufficient ingredients.
            popup.OnClose += () =>
            {
                PopUpController.Instance.DismissPopup();
               GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel,  productTypeId,  Currency.TransactionFailReason.InsufficientIngredients.ToString(), GetBuildingTrackingID());
            };

            return false;
        }

        return StartCreateProduct(productTypeId, slot.index);
    }

    private bool StartCreateProduct(int productTypeId, int slotIndex)
    {
        // Same "category_index" id format as `Initialize`, so the refinement can be found again on
        // the next initialization.
        var slotId = m_Category + "_" + slotIndex;
        Debug.Log("Trying to create product with slot id = " + slotId);
        if (ProgressionModel.Instance.currentLevel == 1)
            GameTracker.TrackFunnel("TeachCollectProduct" + productTypeId, 25, "Successfully drags " + productTypeId,  0 , true);

        // Create the refinement for the product.
        var product = Refinement.CreateRefinement(productTypeId, 1, slotId);
        if (null == product)
        {
            Debug.LogWarning(string.Format("Failed to create product: [id={0}, qty={1}, slotId={2}]", productTypeId, 1, slotId));
            GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productTypeId, Currency.TransactionFailReason.NotEnoughResources.ToString(), GetBuildingTrackingID());
            return false;
        }

        // Try to put our refinement into the queue.
        var success = m_SlotQueue.TryPutProductAtSlot(slotIndex, product);
        // Inventory is deducted only after queuing succeeds, so a refused slot costs nothing.
        if (!success)
        {
            Debug.LogWarning("Failed to queue refinement.");
            return false;
        }

        // Successfully queued product, deduct inventory resources needed.
        Inventory.Instance.DeductResourcesToCreateProduct(productTypeId);

        // One spend event is tracked per recipe entry of the product.
        m_TrackingRecipes.Clear();
        var productList = ProductStaticData.Get(productTypeId);
        productList.GetRecipesList(m_TrackingRecipes);
        for (int i = 0, count = m_TrackingRecipes.Count; i < count; ++i)
        {
            var recipe = m_TrackingRecipes[i];
            GameTracker.TrackItemSpend(ProgressionModel.Instance.currentLevel, recipe.typeId, recipe.quantity, "StartCreateProduct", 1000, GetBuildingTrackingID());
        }

        product.onCompleted -= HandleProductCompleted;
        product.onCompleted += HandleProductCompleted;

        product.onCollected -= HandleProductCollected;
        product.onCollected += HandleProductCollected;

        
        // Slots are refreshed before `ProductStarted` is raised, so listeners see the new product
        // in place.
        RefreshSlots();

        GameTracker.TrackItemRequest(ProgressionModel.Instance.currentLevel, product.ProductId, (int)product.GetTimeLeft(), GetBuildingTrackingID());
        HandleProductStarted(product);

        return true;
    }

    /// <summary>
    /// The queue is refreshed first so each controller reads current slot data.
    /// </summary>
    protected virtual void RefreshSlots()
    {
        var count = m_SlotControllers.Count;

        m_SlotQueue.Refresh();

        for (int i = 0; i < count; ++i)
        {
            var slot = GetSlotController(i);
            if (null == slot)
            {
                Debug.LogWarning("Missing slot controller.");
                continue;
            }

            slot.Refresh();
        }
    }

    /// <summary>
    /// Defaults make every slot unlocked at level 1; subclasses override these three hooks for
    /// locked slots.
    /// </summary>
    protected virtual SlotController.UnlockState GetSlotUnlockState(int slotIndex)
    {
        return SlotController.UnlockState.Unlocked;
    }

    protected virtual int GetSlotUnlockLevel(int slotIndex)
    {
        return 1;
    }

    protected virtual int GetSlotUnlockCost(int slotIndex)
    {
        return int.MaxValue;
    }

    /// <summary>
    /// Pairs queue slot i with controller i and skips the index if either is missing. Unlock data
    /// is written into the slot before `controller.Initialize` receives it.
    /// </summary>
    private void InitializeSlots()
    {
        // Initialize slot controllers.
        for (int i = 0, count = m_SlotQueue.capacity; i < count; ++i)
        {
            var slot = m_SlotQueue.GetSlotAt(i);
            if (null == slot)
            {
                Debug.LogWarning("Missing slot.");
                continue;
            }

            var slotController = GetSlotController(i);
            if (null == slotController)
            {
                Debug.LogWarning("Missing slot controller.");
                continue;
            }

            var state = GetSlotUnlockState(i);
            slot.unlockCost = GetSlotUnlockCost(i);
            slot.unlockLevel = GetSlotUnlockLevel(i);
            // Only the `Unlocked` state marks the slot unlocked; any other state leaves it locked.
            slot.isUnlocked = SlotController.UnlockState.Unlocked == state;
            slotController.Initialize(slot, m_CollectIconsManager, state);

            slotController.OnSelected -= HandleSlotControllerSelected;
            slotController.OnSelected += HandleSlotControllerSelected;

            slotController.OnUpgraded -= HandleSlotControllerUnlocked;
            slotController.OnUpgraded += HandleSlotControllerUnlocked;

            slotController.progressController.OnSpeedup -= HandleSlotProgressSpeedup;
            slotController.progressController.OnSpeedup += HandleSlotProgressSpeedup;
        }

        RefreshSlots();
    }

    protected int GetBuildingTrackingID()
    {
        // Falls back to 1 while `data` is null.
        int trackingId = (data == null) ?  1 : data.GetStaticData().GetTrackingID();
        return trackingId;
    }

    protected virtual void HandleSlotControllerUnlocked(SlotController slotController)
    {

    }

    /// <summary>
    /// A failed speed-up is tracked with the missing gem amount. A full inventory stops the flow
    /// before collection. Otherwise the longest-running refinement is recomputed, and the slot
    /// whose speed-up collect controller holds this product collects it at once.
    /// </summary>
    protected virtual void HandleSlotProgressSpeedup(Refinement product, bool success, int missingGemsAmount = 0, int speedupCost = 0)
    {
        if (false == success)
        {
            GameTracker.TrackItemSpeedUpFail(ProgressionModel.Instance.currentLevel, product.ProductId, Currency.TransactionFailReason.NotEnoughGems.ToString(), missingGemsAmount, GetBuildingTrackingID(), (int)product.GetTimeLeft());
            return;
        }
        if (false == Inventory.Instance.HasEmptySlot(product.Quantity))
        {
            GameTracker.TrackItemCollectFail(ProgressionModel.Instance.currentLevel, product.ProductId, Currency.TransactionFailReason.InventoryIsFull.ToString(), GetBuildingTrackingID());
            return;
        }
        GameTracker.TrackItemSpeedUp(ProgressionModel.Instance.currentLevel, product.ProductId, speedupCost, GetBuildingTrackingID());
        Refinements.LatestProductionProduct = null;
        // Scans all refinements for the largest time left; with 30, 90 and 10 seconds remaining,
        // the 90-second one becomes the latest.
        foreach (var kvp in Refinements.Contents)
        {
            float timeLeft = kvp.Value.GetTimeLeft();
            if (Refinements.LatestProductionProduct == null || Refinements.LatestProductionProduct.GetTimeLeft() < timeLeft)
                Refinements.LatestProductionProduct = kvp.Value;
        }
        SlotCollectController productToCollect = null;
        for (int i = 0, count = m_SlotControllers.Count; i < count; ++i)
        {
            var slotController = m_SlotControllers[i];

            var collectController = slotController.GetCollectControllerForSpeedup();

            if (product == collectController.product)
            {
                productToCollect = collectController;
                break;
            }
        }

        if (null == productToCollect)
            return;

        productToCollect.Collect();
    }

    protected virtual void HandleSlotControllerSelected(SlotController selectedController)
    {
    }

    protected virtual void HandleProductStarted(Refinement product)
    {
        OnEventTriggered(EventType.ProductStarted);
        SetLatestProductionProduct(product);
    }

    /// <summary>
    /// Keeps whichever product has the most time left. Example: if the current latest has 60 s
    /// left, a new 120 s product replaces it and a 30 s one does not.
    /// </summary>
    private void SetLatestProductionProduct(Refinement product)
    {
        var time = product.GetTimeLeft();
        if (Refinements.LatestProductionProduct == null || time > Refinements.LatestProductionProduct.GetTimeLeft())
            Refinements.LatestProductionProduct = product;
    }

    /// <summary>
    /// Matches by reference and returns the first slot holding the product, or null.
    /// </summary>
    protected SlotController GetSlotControllerByProduct(Refinement product)
    {
        for (int i = 0, count = m_SlotControllers.Count; i < count; ++i)
        {
            var slotController = m_SlotControllers[i];

            if (product == slotController.slot.productData)
            {
                return slotController;
            }
        }

        return null;
    }

    protected virtual void HandleProductCompleted(Refinement product)
    {
        // Unsubscribing first means each product's completion is handled once.
        product.onCompleted -= HandleProductCompleted;

        var slotController = GetSlotControllerByProduct(product);
        if (null == slotController)
        {
            Debug.LogWarning("No slot controller with product id = " + product.ProductId);
            return;
        }

        // Update slot state.
        slotController.SetCollectController(product, slotController.collectAnchorTransform);

        RefreshSlots();
        OnEventTriggered(EventType.ProductCompleted);
    }

    protected virtual void HandleProductCollected(Refinement product)
    {
        // The event is raised before the slot is cleared, so listeners run while the slot still
        // holds the product.
        product.onCollected -= HandleProductCollected;
        OnEventTriggered(EventType.ProductCollected);
        for (int i = 0, count = m_SlotControllers.Count; i < count; ++i)
        {
            var slotController = m_SlotControllers[i];

            // Clear the slot that held the collected product.
            if (product == slotController.slot.productData)
            {
                // Only the first slot holding this product is cleared.
                slotController.Clear();

                break;
            }
        }

		RefreshSlots();

        GameTracker.TrackItemCollect(ProgressionModel.Instance.currentLevel, product.ProductId, GetBuildingTrackingID(), "CollectButtonClicked");
        TrackCollectProduct(product);
    }

    /// <summary>
    /// Maps level and product pairs to funnel steps. Levels 1–2 with product 2 give step 6, then 7.
    /// Level 3 with product 19 gives 15, then 20. Level 4 with product 26 gives 20, then 27. Any
    /// other pair gives -1 and nothing is tracked.
    /// </summary>
    private void TrackCollectProduct(Refinement product)
    {
        var level = ProgressionModel.Instance.currentLevel;

        var staticData = ProductStaticData.Get(product.ProductId);
        int step;
        if ((level == 1 || level == 2) && product.ProductId == 2) {
             step = 6;
        } else if (level == 3 && product.ProductId == 19) {
             step = 15;
        } else if (level == 4 && product.ProductId == 26) {
             step = 20;
        } else {
             step = -1;
        }
        int nextStep = step == 6 ? 7 : step == 15 ? 20 : step == 20 ? 27 : -1;

		if (staticData == null || level > 4 || step == -1)
			return;

        GameTracker.TrackFunnel("CollectProduct" + product.ProductId, step, "Successfully drags " + TextManager.Instance.GetText(staticData.nameKey) + ", taps speedup with gem, and exits", nextStep);
    }
}
