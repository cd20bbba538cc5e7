/*
 * Runs a queued cooking station where dropped products wait in queue slots and, once finished, sit
 * in per-slot collect controllers. Dragging over a slot previews the product; a drop goes through
 * TouchSlotAt, which refuses when ready products plus occupied queue slots already fill every slot
 * controller. Unlocking offers only the next locked slot, buyable once the player level reaches
 * its configured level; paying premium currency upgrades the mill data, then every controller's
 * unlock state is recomputed. RefreshSlots keeps the chef sprite, bounce animation and busy
 * particle in step with whether any queue slot is occupied.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using LavaEngine.DataDriven;

using Com.Zenmetor.Minigames;

using CollectionExtensions;

public class ChefSlotQueueController : SlotQueueController {
    [SerializeField]
    MillBounceManager m_ChefBounceAnimator = null;
    [SerializeField]
    Image m_ChefImage = null;
    [SerializeField]
    Transform m_ParticleAnchorTransform = null;

    Sprite m_ActiveSprite = null;
    Sprite m_InactiveSprite = null;
    GameObject m_BusyParticlePrefab = null;
    GameObject m_BusyParticleInstance = null;

    /// <summary>
    /// Completed products awaiting collection, counted against slot capacity in TouchSlotAt. Being
    /// a set, adding the same product twice is harmless, which matters because both Initialize and
    /// HandleProductCompleted add it.
    /// </summary>
    HashSet<Refinement> m_ReadyProducts = new HashSet<Refinement>();
    
    /// <summary>
    /// Category for the mill progression data behind slot unlocks. It is separate from the category
    /// passed to Initialize, which selects the products.
    /// </summary>
    string m_SlotUnlockCategory = "serial_kitchen";

    protected override void Initialize(string category, ResourceIconsManager collectIconsManager) {
        base.Initialize(category, collectIconsManager);
        // even if there are 0 current locations, we use the progressionsModel to get the data for the mill
        data = ProgressionModel.Instance.GetMillData(m_SlotUnlockCategory, m_InstanceId);

        var productList = Refinement.getAllForCategory(category);
        // Products with a slot id number of 100 or more are treated as already finished: each goes
        // through the completion path so it lands in a collect controller, and is then tracked as
        // ready.
        var serialProductList = productList.Where(p => p.getSlotIdNumber() >= 100);
        foreach (var product in serialProductList) {
            Debug.Log("serial ready = " + product.SlotId);
            HandleProductCompleted(product);
            m_ReadyProducts.Add(product);
            // Removing before adding keeps a repeated Initialize from subscribing the same handler
            // twice; the level-update subscription below follows the same pattern.
            product.onCollected -= HandleProductCollected;
            product.onCollected += HandleProductCollected;
        }

        ProgressionModel.Instance.OnLevelUpdate -= ProgressionModel_OnLevelUpdate;
        ProgressionModel.Instance.OnLevelUpdate += ProgressionModel_OnLevelUpdate;
    }

    /// <summary>
    /// The chef image starts on the inactive sprite; RefreshSlots swaps in the active sprite once
    /// the queue is occupied.
    /// </summary>
    public void SetChefSprites(Sprite activeSprite, Sprite inactiveSprite, GameObject busyParticlePrefab) {
        if (m_ChefImage) {
            m_ChefImage.sprite = inactiveSprite;
        }

        m_ActiveSprite = activeSprite;
        m_InactiveSprite = inactiveSprite;
        m_BusyParticlePrefab = busyParticlePrefab;
    }

    /// <summary>
    /// A non-negative slotIndex targets that one slot and yields null unless the slot exists and is
    /// empty. A negative index falls back to the first empty slot, or null when every slot is full.
    /// </summary>
    SlotController GetSlotControllerFromDragTarget(SlotDragTarget target) {
        if (0 <= target.slotIndex) {
            var sc = GetSlotController(target.slotIndex);
            if (null == sc || !sc.slot.isEmpty) {
                return null;
            }

            return sc;
        }

        var count = GetSlotControllerCount();
        for (int index = 0; count > index; ++index) {
            var sc = GetSlotController(index);
            if (sc.slot.isEmpty) {
                return sc;
            }
        }

        return null;
    }

    protected override void HandleSlotTargetHit(SlotDragTarget target, int productTypeId, SlotDragTarget.State state) {
        var slotController = GetSlotControllerFromDragTarget(target);
        // A full or missing target slot is tracked with the same isLocked failure reason as a
        // locked slot.
        if (null == slotController || !slotController.slot.isUnlocked) {
            
            GameTracker.TrackItemRequestFail(ProgressionModel.Instance.currentLevel, productTypeId, Currency.TransactionFailReason.isLocked.ToString(), GetBuildingTrackingID());
            return;
        }

        switch(state) {
            case SlotDragTarget.State.Drop:
                // On a failed drop, an empty slot means the queue turned the product away. The
                // preview icon is cleared and the drag-here prompt is recomputed before
                // NotEnoughResources is flagged; an occupied slot is flagged SlotOccupied instead.
                if (!TouchSlotAt(slotController.slot.index, productTypeId)) {
                    if (slotController.slot.isEmpty) {
                        var slotControllerChef = slotController as ChefSlotController;
                        if (slotControllerChef) {
                            slotControllerChef.SetItemImageEnabled(false);
                            RefreshSlotsDisplay(m_SlotQueue.GetOccupiedSlotCount());
                        }


                        target.SetErrorStatus(SlotDragTarget.ErrorStatus.NotEnoughResources);
                    }
                    else {
                        target.SetErrorStatus(SlotDragTarget.ErrorStatus.SlotOccupied);
                    }
                }
                break;

            case SlotDragTarget.State.Drag:
            case SlotDragTarget.State.Exit:
                // Previews apply only to empty chef slots: Drag shows the icon at half opacity,
                // and Exit hides it and brings back the drag-here prompt.
                if (slotController.slot.isEmpty) {
                    var slotControllerChef = slotController as ChefSlotController;
                    if (slotControllerChef) {
                        bool dragging = SlotDragTarget.State.Drag == state;
                        slotControllerChef.SetItemImageEnabled(dragging);
                        if (dragging) {
                            slotControllerChef.SetItemImageWithProductTypeId(productTypeId, 0.5f);
                        }
                    }
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Attempt to queue product for slot at specified index.
    /// </summary>
    /// <param name="slotIndex">index</param>
    /// <returns>true on success</returns> 
    public override bool TouchSlotAt(int slotIndex, int productTypeId) {
        // Example: with 3 slot controllers, 1 uncollected product plus 2 queued ones gives 3,
        // which fills capacity. A floating message is shown at screen centre and the base call is
        // skipped.
        var queueCapacity = m_ReadyProducts.Count + m_SlotQueue.GetOccupiedSlotCount();
        if (queueCapacity >= GetSlotControllerCount()) {
            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-no_free_production_slots"),
                new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 100, 2f);
                
            return false;
        }

        return base.TouchSlotAt(slotIndex, productTypeId);
    }

    /// <summary>
    /// Removes the running busy particle; CreateBusyParticle calls this first so that a new
    /// instance replaces the old one.
    /// </summary>
    void DestroyBusyParticle() {
        if (null == m_BusyParticleInstance) {
            return;
        }

        Destroy(m_BusyParticleInstance);
    }

    void CreateBusyParticle() {
        if (null == m_BusyParticlePrefab || null == m_ParticleAnchorTransform) {
            return;
        }

        DestroyBusyParticle();

        // The particle is parented without keeping its world position, so it sits at the anchor
        // using its local values; only the first ParticleSystem found in its hierarchy is played.
        m_BusyParticleInstance = Instantiate(m_BusyParticlePrefab);
        m_BusyParticleInstance.transform.SetParent(m_ParticleAnchorTransform, false);
        m_BusyParticleInstance.GetComponentInChildren<ParticleSystem>().Play();
    }

    /// <summary>
    /// Slots fill from the front, so the slot at index occupiedCount is the next free one and gets
    /// the drag-here prompt. For example, 1 occupied shows the prompt on slot 1 only. Slot 1 also
    /// shows the waiting label once more than one product is queued, such as 2 occupied.
    /// </summary>
    void RefreshSlotsDisplay(int occupiedCount) {
        var count = GetSlotControllerCount();
        for (int index = 0; count > index; ++index) {
            var chef = GetSlotController(index) as ChefSlotController;

            if (null == chef) {
                continue;
            }

            bool dragbox = occupiedCount == index;
            chef.SetDragHereTextEnabled(dragbox);

            if (1 == index) {
                bool waiting = 1 < occupiedCount;
                chef.SetWaitingTextEnabled(waiting);
            }
        }
    }

    protected override void RefreshSlots() {
        base.RefreshSlots();

        int occupiedCount = m_SlotQueue.GetOccupiedSlotCount();
        RefreshSlotsDisplay(occupiedCount);

        // Checking the working flag makes these branches fire only on a change between idle and
        // busy, so the particle is created once per busy period rather than on every refresh.
        if (0 < occupiedCount) {
            if (m_ChefBounceAnimator && !m_ChefBounceAnimator.working) {
                m_ChefBounceAnimator.SetStateWorking();
                if (m_ChefImage) {
                    m_ChefImage.sprite = m_ActiveSprite;
                }
                CreateBusyParticle();
            }
        }
        else {
            if (m_ChefBounceAnimator && m_ChefBounceAnimator.working) {
                m_ChefBounceAnimator.SetStateDone();
                if (m_ChefImage) {
                    m_ChefImage.sprite = m_InactiveSprite;
                }

                DestroyBusyParticle();
            }
        }
    }

    protected override void HandleProductCollected(Refinement product) {
        base.HandleProductCollected(product);
        m_ReadyProducts.Remove(product);
    }

    /// <summary>
    /// Unsubscribing first lets completion run once per product. The front slot is cleared because
    /// the finished product leaves the queue. The product then goes to the first slot with a free
    /// collect controller, and every slot's state is invalidated so that all of them redraw. If no
    /// collect controller is free, this method logs a warning and does not add the product to the
    /// ready set.
    /// </summary>
    protected override void HandleProductCompleted(Refinement product) {
        product.onCompleted -= HandleProductCompleted;

        var slotController = GetSlotController(0);
        if (slotController) {
            slotController.SetEmptyState();
        }

        bool foundAvailableController = false;
        var count = GetSlotControllerCount();
        for (int index = 0; count > index; ++index) {
            var sc = GetSlotController(index);
            if (!foundAvailableController && sc.IsCollectControllerEmpty()) {
                foundAvailableController = true;
                sc.SetCollectController(product, sc.collectAnchorTransform);
                m_ReadyProducts.Add(product);
            }

            sc.InvalidateState();
        }

        if (!foundAvailableController) {
            Debug.LogWarning("Can't find available collect controller.");
        }

        RefreshSlots();
        TriggerEvent(EventType.ProductCompleted);
    }

    /// <summary>
    /// Missing mill data makes every slot Invalid, which ChefSlotController.Refresh hides.
    /// </summary>
    protected override SlotController.UnlockState GetSlotUnlockState(int slotIndex) {
        var millData = ProgressionModel.Instance.GetMillData(m_SlotUnlockCategory, m_InstanceId);
        if (null == millData) {
            Debug.LogWarning("Missing slot upgrade progression data with uid = " + MillData.MakeUniqueId(m_SlotUnlockCategory, m_InstanceId));
            return SlotController.UnlockState.Invalid;
        }

        if (millData.slotCount > slotIndex) {
            return SlotController.UnlockState.Unlocked;
        }

        // Example with slotCount 2: index 2 gives 0 and reads slot3_unlock_level, returning
        // CanUpgrade once the current level reaches it and LockedByLevel before that. Index 3
        // gives 1 and is Invalid, so only one locked slot is offered at a time.
        var nextSlotIndex = slotIndex - millData.slotCount;
        if (0 < nextSlotIndex) {
            return SlotController.UnlockState.Invalid;
        }

        var serialKitchenConfig = GameConfig.Instance.mills_serial[m_InstanceId];
        var level = ProgressionModel.Instance.currentLevel;
        var unlockKey = string.Format("slot{0}_unlock_level", slotIndex + 1);
        int unlockLevel = serialKitchenConfig.GetAs(unlockKey, 1);
        if (unlockLevel <= level) {
            return SlotController.UnlockState.CanUpgrade;
        }

        // Locked, but we can't unlock just yet.
        return SlotController.UnlockState.LockedByLevel;
    }

    /// <summary>
    /// Every slot reports level 1 here; the level gate is applied through GetSlotUnlockState
    /// instead.
    /// </summary>
    protected override int GetSlotUnlockLevel(int slotIndex) {
        return 1;
    }

    protected override int GetSlotUnlockCost(int slotIndex) {
        var serialKitchenConfig = GameConfig.Instance.mills_serial[m_InstanceId];

        // Config keys are 1-based, so slot index 2 reads slot3_cost_premium_currency from this
        // instance's serial mill config.
        var unlockKey = string.Format("slot{0}_cost_premium_currency", slotIndex + 1);
        int unlockCost = serialKitchenConfig.GetAs(unlockKey, 1);
        return unlockCost;
    }

    /// <summary>
    /// A level change can move the next locked slot from LockedByLevel to CanUpgrade, so every
    /// controller's unlock state is recomputed before the redraw.
    /// </summary>
    void ProgressionModel_OnLevelUpdate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency) {
        var count = GetSlotControllerCount();
        for (int index = 0; count > index; ++index) {
            var sc = GetSlotController(index);
            if (null == sc) {
                Debug.LogWarning("Missing slot controller.");
                continue;
            }

            sc.unlockState = GetSlotUnlockState(index);
        }

        RefreshSlots();
    }

    /// <summary>
    /// Order matters: the mill upgrade must succeed before premium currency is deducted, so a
    /// failed upgrade takes nothing. Every controller's state is then recomputed, because the
    /// upgrade also changes which slot is offered next, but only the purchased slot's isUnlocked
    /// flag is written.
    /// </summary>
    void DoUnlockSlot(SlotController targetSlotController, int amountPaid, int premiumCost) {
        var millData = ProgressionModel.Instance.GetMillData(m_SlotUnlockCategory, m_InstanceId);
        if (null == millData) {
            Debug.LogWarning("Missing slot upgrade progression data with uid = " + MillData.MakeUniqueId(m_SlotUnlockCategory, m_InstanceId));
            return;
        }

        if(!millData.Upgrade()) {
            Debug.LogWarning("Failed to upgrade slot: " + MillData.MakeUniqueId(m_SlotUnlockCategory, m_InstanceId));
            return;
        }

        Currency.Instance.DeductPremium(amountPaid, Currency.GemSpendType.SerialMillSlotUnlocked);

        var totalSlotCount = GetSlotControllerCount();
        for (int index = 0; totalSlotCount > index; ++index) {
            var sc = GetSlotController(index);
            var unlockState = GetSlotUnlockState(index);
            sc.unlockState = unlockState;

            if (sc == targetSlotController) {
                bool unlocked = (SlotController.UnlockState.Unlocked == unlockState);
                sc.slot.isUnlocked = unlocked;
            }
        }

        RefreshSlots();

        GameTracker.TrackBuildingUpdateUnlock(ProgressionModel.Instance.currentLevel, millData.GetStaticData().GetTrackingID(), targetSlotController.slot.index, amountPaid, premiumCost);

        TriggerEvent(SlotQueueController.EventType.SlotAdded);
    }

    protected override void HandleSlotControllerUnlocked(SlotController targetSlotController) {
        int amount = GetSlotUnlockCost(targetSlotController.slot.index);

        if (Currency.Instance.CanAffordPremium(amount)) {
            // The premium cost argument is passed as 0 and only reaches the tracking call.
            DoUnlockSlot(targetSlotController, amount, 0);
        }
        else {
            // Example: a cost of 50 with 30 premium currency gives a shortfall of 20, which is
            // tracked along with the cost before the not-enough message is shown.
            int amountNeeded = amount - Currency.Instance.PremiumCurrency;
            GameTracker.TrackBuildingUpdateFail(ProgressionModel.Instance.currentLevel, data.GetStaticData().GetTrackingID(), targetSlotController.slot.index, Currency.TransactionFailReason.NotEnoughGems.ToString(), amountNeeded, 0, amount);
            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), 100, 2f);
        }
    }
}
