using System.Linq;
using UnityEngine;

/// <summary>
/// Subclass of slot-queue controller that holds the Cook specific initialization.
/// </summary>
public class CookSlotQueueController : SlotQueueController
{
	/// <summary>
	/// Slot counts for this station are looked up under this category combined with the instance
	/// id, as in MillData.MakeUniqueId.
	/// </summary>
	private string m_SlotUnlockCategory = "parallel_kitchen";
	
	protected override void Initialize(string category, ResourceIconsManager collectIconsManager)
	{
		base.Initialize(category, collectIconsManager);

		// Base initialization runs first, so the progression data is fetched after it.
		data = ProgressionModel.Instance.GetMillData(m_SlotUnlockCategory, m_InstanceId);
		// Removing before adding keeps the level handler subscribed once when Initialize runs more
		// than once.
		ProgressionModel.Instance.OnLevelUpdate -= ProgressionModel_OnLevelUpdate;
		ProgressionModel.Instance.OnLevelUpdate += ProgressionModel_OnLevelUpdate;
	}
	
	/// <summary>
	/// Sets the cook sprites used to indicate whether a cook is ready/not ready to be used
	/// </summary>
	/// <param name="activeSprite">Sprite used to indicate that a cook slot is enabled</param>
	/// <param name="inactiveSprite">Sprite used to indicate that a cook slot is disabled</param>
	public void SetChefSprites(Sprite activeSprite, Sprite inactiveSprite, GameObject busyParticlePrefab)
	{
		int count = GetSlotControllerCount();
		for(int i = 0; i < count; i++)
		{
			// The cast gives null for any controller that is not a CookSlotController, and the
			// next call expects a non-null result.
			CookSlotController slotController = GetSlotController(i) as CookSlotController;
			slotController.SetChefSprites(activeSprite, inactiveSprite, busyParticlePrefab);
		}
	}

	/// <summary>
	/// Handles user pointer interaction with a slot target drawn in the slot queue view.
	/// This is specific to the cook overide of the slot queue controller.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="productTypeId">Product type identifier.</param>
	/// <param name="state">State.</param>
	protected override void HandleSlotTargetHit(SlotDragTarget target, int productTypeId, SlotDragTarget.State state)
	{
		CookSlotController slotController = GetSlotController(target.slotIndex) as CookSlotController;
		// Drops and drags onto missing or locked slots are ignored, so no error status or preview
		// appears.
		if(null == slotController || !slotController.slot.isUnlocked) {
			return;
		}

		switch(state) {
		// user dropped resource onto a slot
		case SlotDragTarget.State.Drop:
			var success = TouchSlotAt(slotController.slot.index, productTypeId);
			if(!success) {
				// A failed drop onto an empty slot means the resource could not be paid for; on a
				// filled slot it means the slot is taken.
				if(slotController.slot.isEmpty) {
					slotController.SetItemImageEnabled(false);
					target.SetErrorStatus(SlotDragTarget.ErrorStatus.NotEnoughResources);
				} else {
					target.SetErrorStatus(SlotDragTarget.ErrorStatus.SlotOccupied);
				}
			}
			break;
		// user dragging over the slot
		case SlotDragTarget.State.Drag:
		// dragging away from slot
		case SlotDragTarget.State.Exit:
			if(slotController.slot.isEmpty) {
				// Drag shows a half-transparent preview of the product and Exit hides it again;
				// filled slots keep their image.
				bool enabled = SlotDragTarget.State.Drag == state;
				slotController.SetItemImageEnabled(enabled);
				if(enabled) {
					slotController.SetItemImageWithProductTypeId(productTypeId, 0.5f);
				}
			}
			break;
		}
	}
	
	protected override SlotController.UnlockState GetSlotUnlockState(int slotIndex)
	{
		MillData data = ProgressionModel.Instance.GetMillData(m_SlotUnlockCategory, m_InstanceId);
		if(null == data) {
			Debug.LogWarning("Missing slot upgrade progression data with uid = " + MillData.MakeUniqueId(m_SlotUnlockCategory, m_InstanceId));
			return SlotController.UnlockState.Invalid;
		}
		
		// Slots below slotCount are owned: with slotCount 3, indices 0 to 2 are unlocked.
		if(data.slotCount > slotIndex) {
			return SlotController.UnlockState.Unlocked;
		}

		var diff = slotIndex - data.slotCount;
		// Only the first slot past the owned ones can be bought; any later index is hidden as
		// Invalid.
		if(diff > 0) {		
			return SlotController.UnlockState.Invalid;
		}
		
		var uniqueInfo = GameConfig.Instance.mills_parallel[m_InstanceId];

		var playerLevel = ProgressionModel.Instance.currentLevel;
		// Config keys are 1-based, so slot index 3 reads "slot4_unlock_level".
		var requiredLevelKey = "slot" + (slotIndex + 1) + "_unlock_level";
		// A missing level entry defaults to 1, which makes the slot buyable at any level.
		var requiredLevel = uniqueInfo.GetAs<string, object, int>(requiredLevelKey, 1);
		if(requiredLevel <= playerLevel) {
			return SlotController.UnlockState.CanUpgrade;
		}
		
		return SlotController.UnlockState.LockedByLevel;
	}
	
	protected override int GetSlotUnlockLevel(int slotIndex)
	{
		var uniqueInfo = GameConfig.Instance.mills_parallel[m_InstanceId];
		var requiredLevelKey = "slot" + (slotIndex + 1) + "_unlock_level";
		// Here a missing entry defaults to int.MaxValue, so a slot with no configured level reads
		// as never reachable.
		var unlockLevel = uniqueInfo.GetAs<string, object, int>(requiredLevelKey, int.MaxValue);
		return unlockLevel;
	}
	
	protected override int GetSlotUnlockCost(int slotIndex)
	{
		var uniqueInfo = GameConfig.Instance.mills_parallel[m_InstanceId];
		var softCurrencyIndex = 1;
		// Gives keys such as "slot4_cost_soft_currency1" for slot index 3; a missing entry costs
		// 1.
		var softCurrencyKey = "slot" + (slotIndex + 1) + "_cost_soft_currency" + softCurrencyIndex;
		var softCurrencyCost = uniqueInfo.GetAs<string, object, int>(softCurrencyKey, 1);
		return softCurrencyCost;
	}
	
	private void ProgressionModel_OnLevelUpdate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
	{
		int count = GetSlotControllerCount();
		for(int i = 0; i < count; i++) {
			var slotController = GetSlotController(i);
			if(null == slotController) {
				Debug.LogWarning("Missing slot controller.");
				continue;
			}
			
			// A level-up can move the next slot from LockedByLevel to CanUpgrade, so every state
			// is computed again.
			slotController.unlockState = GetSlotUnlockState(i);
		}
		
		RefreshSlots();
	}
	
	private void DoUnlockSlot(SlotController targetSlotController, int amountPaid, int premiumCost)
	{
		var data = ProgressionModel.Instance.GetMillData(m_SlotUnlockCategory, m_InstanceId);
		if(null == data) {
			Debug.LogWarning("Missing slot upgrade progression data with uid = " + MillData.MakeUniqueId(m_SlotUnlockCategory, m_InstanceId));
			return;
		}

		// Upgrade fails at MillData.MAX_SLOT, and currency is only deducted after it succeeds.
		if(!data.Upgrade()) {
			Debug.LogWarning("Failed to upgrade slot: " + MillData.MakeUniqueId(m_SlotUnlockCategory, m_InstanceId));
			return;
		}
		
		// amountPaid is the soft currency only; any gem part was already deducted by the caller.
		Currency.Instance.DeductSoft1(amountPaid, Currency.CoinSpendType.MillSlotUnlocked);
		
		int count = GetSlotControllerCount();
		for(int i = 0; i < count; i++) {
			var slotController = GetSlotController(i);
			// Every state is computed again because buying one slot makes the next one eligible.
			var slotState = GetSlotUnlockState(i);

			slotController.unlockState = slotState;

			// activate the newly unlocked slot
			if(slotController == targetSlotController) {
				var isUnlocked = (SlotController.UnlockState.Unlocked == slotState);
				slotController.slot.isUnlocked = isUnlocked;
			}
		}
		
		RefreshSlots();
		
		GameTracker.TrackBuildingUpdateUnlock(ProgressionModel.Instance.currentLevel, data.GetStaticData().GetTrackingID(), targetSlotController.slot.index, amountPaid, premiumCost);
		TriggerEvent(SlotQueueController.EventType.SlotAdded);
	}
	
	protected override void HandleSlotControllerUnlocked(SlotController targetSlotController)
	{
		int softCurrencyCost = GetSlotUnlockCost(targetSlotController.slot.index);

		// if current soft currency is enough, pay it the normal way
		if(Currency.Instance.CanAffordSoft1(softCurrencyCost)) {
			DoUnlockSlot(targetSlotController, softCurrencyCost, 0);
			return;
		}

		//////////////////////////////////////
		// Player does not have enough resources

		// don't allow the player to buy missing items in the tutorial as they're already long due
		if(ProgressionModel.Instance.IsBeforeTutorialEndLevel()) {
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return;
		}

		// get required extra soft currency and premium currency amounts
		var extraAmountNeeded = softCurrencyCost - Currency.Instance.SoftCurrency1;

		var typeName = typeof(BuyMissingResourcesPopup).Name;
		// The popup prefab is loaded from Resources under its class name; if it is missing, the
		// not-enough text is shown instead.
		var prefab = Resources.Load<BuyMissingResourcesPopup>(typeName);
		if(null == prefab) {
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return;
		}
		
		var popupObj = PopUpController.Instance.ShowPopup(prefab.gameObject, true, false, true, true);
		if(null == popupObj) {
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return;
		}
		
		var popup = popupObj.GetComponent<BuyMissingResourcesPopup>();
		popup.InitializeWithSoftCurrencies(extraAmountNeeded, 0);
		popup.OnConfirm += (premiumCost) => {
			// player has enough premium resources
			if(Currency.Instance.PremiumCurrency >= premiumCost) {
				Currency.Instance.DeductPremium(premiumCost, Currency.GemSpendType.MissingResources_ParallelMillSlotUnlocked);
				// Works out to the balance the player held when the popup opened, 320 in the
				// example above.
				var amountPaid = softCurrencyCost - extraAmountNeeded;
				PopUpController.Instance.DismissPopup();
				DoUnlockSlot(targetSlotController, amountPaid, premiumCost);
				return;
			}
			
			// player cannot afford the missing resources
			var amountMissing = premiumCost - Currency.Instance.PremiumCurrency;
			// The popup stays open after a failure, so the player can close it or try again.
			GameTracker.TrackBuildingUpdateFail(ProgressionModel.Instance.currentLevel, data.GetStaticData().GetTrackingID(), targetSlotController.slot.index, Currency.TransactionFailReason.NotEnoughGems.ToString(), amountMissing, 0, premiumCost);
			FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), 100f, 2f);
		};

		popup.OnClose += () => {
			PopUpController.Instance.DismissPopup();
		};
	}
}
