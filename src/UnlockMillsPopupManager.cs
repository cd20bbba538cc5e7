/*
 * A popup for unlocking serial or parallel mills. Configure reads the mill's cost from game config
 * and raises a tutorial event. TryUnlock follows the same pay-or-buy-missing flow as guest rooms,
 * and after a premium-assisted unlock it also asks the room manager to reconfigure the popup.
 * ConfigureButton switches between a locked view and an unlocking view. SetCost and SetDescription
 * write only to whichever text is active in the hierarchy, so the view must be chosen before they
 * are called.
 */
using System.Collections.Generic;
using CollectionExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnlockMillsPopupManager : UnlockPopupManager
{
	public Sprite unlockButtonIcon;
	public Image m_UnlockActionIcon;
	public Image m_UnlockCurrencyIcon;
	public TMP_Text m_UnlockDescriptionText;
	public Button m_UnlockButton;
	public TMP_Text m_UnlockCostText;

	public Image m_SpeedupCurrencyIcon;
	public Button m_SpeedupButton;
	public TMP_Text m_SpeedupTimerText;
	public TMP_Text m_SpeedupCostText;

	public GameObject m_LockedGroup;
	public GameObject m_UnlockingGroup;

	/// <summary>
	/// This is read from the "cost_soft_currency1" entry. It stays int.MaxValue until Configure
	/// sets it.
	/// </summary>
	private int m_CostSoftCurrency2 = int.MaxValue;

	private void Start()
	{
		// This enables rich text on only the first TMP_Text found in this object or its children.
		this.GetComponentInChildren<TMP_Text>().richText = true;
	}

	public override void Configure(int roomId, UnlockRoomManager.RoomType roomType, bool forceUnlockable = false)
    {
        Dictionary<int, Dictionary<string,object>> dict = null;
        // Any other room type returns before the cost is set or the tutorial event is sent.
        switch (roomType)
        {
            case UnlockRoomManager.RoomType.SERIAL_MILL:
                dict = GameConfig.Instance.mills_serial;
                break;
            case UnlockRoomManager.RoomType.PARALLEL_MILL:
                dict = GameConfig.Instance.mills_parallel;
                break;
            default:
                return;
        }

		// The dictionary indexer throws if roomId is missing. A missing cost key gives a cost of
		// 0.
		this.m_CostSoftCurrency2 = dict[roomId].GetAs("cost_soft_currency1", 0);

		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.UNLOCK_MILLS_POPUP_SHOWED);
	}

	public override bool TryUnlock(UnlockRoomManager unlockRoomManager)
	{
		if (Currency.Instance.CanAffordSoft1(m_CostSoftCurrency2))
		{
			Currency.Instance.DeductSoft1(m_CostSoftCurrency2, Currency.CoinSpendType.Unknown);
			unlockRoomManager.StartUnlock();
			return true;
		}

		// This is the shortfall, measured the same way as for guest rooms.
		int extraAmountNeeded = m_CostSoftCurrency2 - Currency.Instance.SoftCurrency1;

		if(ProgressionModel.Instance.IsBeforeTutorialEndLevel())
		{
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return false;
		}

		BuyMissingResourcesPopup buyResourcePopup = Resources.Load<BuyMissingResourcesPopup>(typeof(BuyMissingResourcesPopup).Name);

		if(null == buyResourcePopup)
		{
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return false;
		}

		GameObject buyResourcesGO = PopUpController.Instance.ShowPopup(buyResourcePopup.gameObject, true, false, true, true);

		if (null == buyResourcesGO)
		{
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return false;
		}
		BuyMissingResourcesPopup buyMissingPopup = buyResourcesGO.GetComponent<BuyMissingResourcesPopup>();

		buyMissingPopup.InitializeWithSoftCurrencies(extraAmountNeeded, 0);

		buyMissingPopup.OnConfirm += (int premiumCost) => 
		{
			if (Currency.Instance.PremiumCurrency >= premiumCost) 
			{
				// This charges the soft currency the player had when TryUnlock ran, and premium
				// covers the rest.
				Currency.Instance.DeductSoft1(m_CostSoftCurrency2 - extraAmountNeeded, Currency.CoinSpendType.Unknown);
				Currency.Instance.DeductPremium(premiumCost, Currency.GemSpendType.Unknown);

				PopUpController.Instance.DismissPopup();
				unlockRoomManager.StartUnlock();
				// After the unlock starts, the manager is asked to reconfigure this popup.
				unlockRoomManager.ConfigurePopup();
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

		return false;
	}

	/// <summary>
	/// When enabled with the unlock icon, the locked view shows the unlock button and coin icon.
	/// When enabled without it, the unlocking view shows the speed-up button and diamond icon,
	/// hides the popup background and shows the close button. When disabled, only the buttons are
	/// hidden and the groups keep their state.
	/// </summary>
	public override void ConfigureButton(bool buttonEnabled, int amount, bool showUnlockIcon = true)
	{
		if (buttonEnabled)
		{
			if (showUnlockIcon)
			{
				this.m_LockedGroup.gameObject.SetActive(true);
				this.m_UnlockingGroup.gameObject.SetActive(false);
				this.m_UnlockButton.gameObject.SetActive(true);

				this.m_UnlockActionIcon.sprite = this.unlockButtonIcon;
				this.m_UnlockCurrencyIcon.sprite = Resources.Load<Sprite>("icon-coin");
			}
			else
			{
				this.m_LockedGroup.gameObject.SetActive(false);
				this.m_UnlockingGroup.gameObject.SetActive(true);
				this.m_SpeedupButton.gameObject.SetActive(true);

				this.m_SpeedupCurrencyIcon.sprite = Resources.Load<Sprite>("icon-diamond");
				PopUpController.Instance.SetBackgroundEnabled(false, false);
				PopUpController.Instance.ShowCloseButton(true);
			}

			// SetCost runs after the groups are toggled, because it chooses its target text by
			// activeInHierarchy.
			this.SetCost(amount);
		}
		else
		{
			if (null != this.m_UnlockButton)
			{
				this.m_UnlockButton.gameObject.SetActive(false);
			}

			if (null != this.m_SpeedupButton)
			{
				this.m_SpeedupButton.gameObject.SetActive(false);
			}
		}
	}

	public override void SetCost(int amount)
	{
		// The cost goes to the unlock text if it is visible, otherwise to the speed-up text, where
		// 0 shows the localized free label. If neither is visible, nothing is written.
		if (this.m_UnlockCostText.gameObject.activeInHierarchy)
		{
			this.m_UnlockCostText.text = amount.ToString();
		}
		else if (this.m_SpeedupCostText.gameObject.activeInHierarchy)
		{
			this.m_SpeedupCostText.text = amount == 0 ?
				TextManager.Instance.GetText("speedup_cost-free") :
				amount.ToString();
		}
	}

	public override void SetDescription(string val)
	{
		// Descriptions sent while the popup is inactive are dropped, and the visible text then
		// picks the target the same way SetCost does.
		if(!this.gameObject.activeInHierarchy) return;

		if (this.m_UnlockDescriptionText.gameObject.activeInHierarchy)
		{
			this.m_UnlockDescriptionText.text = val;
		}
		else if (this.m_SpeedupTimerText.gameObject.activeInHierarchy)
		{
			this.m_SpeedupTimerText.text = val;
		}
	}

	public override void CallDelegate()
	{
		this.OnButtonDown();
	}

	public override void DismissPopup()
	{
		PopUpController.Instance.DismissPopup();
	}
}
