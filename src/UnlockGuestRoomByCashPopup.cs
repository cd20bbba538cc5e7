/*
 * A popup for unlocking a guest room with soft currency. Configure reads the room data. If the
 * player's level is too low, it shows a level message and hides the button. Otherwise it shows the
 * cost, colored by whether the player can afford it. TryUnlock pays and starts the unlock when the
 * cost is affordable. Otherwise, after the tutorial, it opens a buy-missing-resources popup whose
 * confirm covers the shortfall with premium currency.
 */
using CollectionExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnlockGuestRoomByCashPopup : UnlockPopupManager
{
	[SerializeField]
	private TMP_Text m_DescText;
	[SerializeField]
	private Color[] m_CostTextColors;

	[SerializeField]
	private Button m_UnlockButton;
	[SerializeField]
	private TMP_Text m_UnlockCostText;
	private int m_RoomId;
	/// <summary>
	/// This stays int.MaxValue until Configure passes the level check and stores the room's cost.
	/// </summary>
	private int m_CostSoftCurrency1 = int.MaxValue;

	public override void Configure(int roomId, UnlockRoomManager.RoomType roomType, bool unlockLevelOverride = false)
	{
		m_RoomId = roomId;

		RoomStaticData roomData = RoomStaticData.Get(m_RoomId);
		int unlockLevel = roomData.unlockLevel;

		// unlockLevelOverride skips the level check entirely.
		if(false == unlockLevelOverride &&
			unlockLevel > ProgressionModel.Instance.currentLevel)
		{
			string message = TextManager.Instance.GetText("popup-non-unlockable", unlockLevel);
			SetDescription(message);

			m_UnlockButton.gameObject.SetActive(false);
			return;
		}

		m_CostSoftCurrency1 = roomData.unlockCost;
		m_UnlockCostText.text = m_CostSoftCurrency1.ToString();

		bool canAfford = Currency.Instance.CanAffordSoft1(m_CostSoftCurrency1);
		// Index 0 is the affordable color and index 1 the unaffordable one, so the array needs
		// both entries.
		m_UnlockCostText.color = canAfford ? m_CostTextColors[0] : m_CostTextColors[1];

		this.SetDescription(TextManager.Instance.GetText("popup-unlock-room"));
		m_UnlockButton.gameObject.SetActive(true);
	}

	public override void SetDescription(string text)
	{
		m_DescText.text = text;
	}

	public override void CallDelegate()
	{
		this.OnButtonDown();
	}

	public override void DismissPopup()
	{
		PopUpController.Instance.DismissPopup();
	}

	public override bool TryUnlock(UnlockRoomManager unlockRoomManager)
	{
		if (Currency.Instance.CanAffordSoft1(m_CostSoftCurrency1))
		{
			Currency.Instance.DeductSoft1(m_CostSoftCurrency1, Currency.CoinSpendType.GuestRoomUnlocked);
			unlockRoomManager.StartUnlock();
			return true;
		}

		// This is the shortfall. For example, a cost of 500 with 320 owned gives 180.
		int extraAmountNeeded = m_CostSoftCurrency1 - Currency.Instance.SoftCurrency1;

		// Before the tutorial ends, the player only sees floating text and no purchase popup.
		if(ProgressionModel.Instance.IsBeforeTutorialEndLevel())
		{
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return false;
		}

		string prefabName = typeof(BuyMissingResourcesPopup).Name;
		BuyMissingResourcesPopup buyResourcePopup = Resources.Load<BuyMissingResourcesPopup>(prefabName);
		if(null == buyResourcePopup)
		{
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return false;
		}

		// If the purchase popup fails to load or show, the player gets the same floating text as
		// in the tutorial case.
		GameObject buyResourcesGO = PopUpController.Instance.ShowPopup(buyResourcePopup.gameObject, true, false, true, true);

		if(null == buyResourcesGO)
		{
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return false;
		}

		BuyMissingResourcesPopup buyMissingPopup = buyResourcesGO.GetComponent<BuyMissingResourcesPopup>();

		buyMissingPopup.InitializeWithSoftCurrencies(extraAmountNeeded, 0);
		buyMissingPopup.OnConfirm += (int premiumCost) =>
		{
			if(Currency.Instance.PremiumCurrency >= premiumCost)
			{
				// Only the part the player owned is charged in soft currency, which is cost minus
				// shortfall as measured when TryUnlock ran. For example, 500 - 180 = 320. Premium
				// currency pays the rest.
				Currency.Instance.DeductSoft1(m_CostSoftCurrency1 - extraAmountNeeded, Currency.CoinSpendType.GuestRoomUnlocked);
				Currency.Instance.DeductPremium(premiumCost, Currency.GemSpendType.MissingResources_GuestRoomUnlocked);

				// The purchase popup is dismissed before the unlock starts.
				PopUpController.Instance.DismissPopup();
				unlockRoomManager.StartUnlock();
			}
			else
			{
				FloatingFeedbackTextManager.Instance.ShowText
				(
					TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), 100f, 2
				);
			}
		};

		buyMissingPopup.OnClose += () =>
        {
            PopUpController.Instance.DismissPopup();
        };

		// This returns false even when the purchase popup opened. The unlock can still start later
		// from the confirm callback.
		return false;
	}
}
