/*
 * Fills a floor-unlock popup with localized texts, the unlock cost, two requirement rows (player
 * level and hotel stars) and a row of guest widgets, then handles the upgrade click. Initialize
 * must run first, because it stores the cost, the unlock level and both pass flags that
 * ClickUpgrade reads later. ClickUpgrade stops with floating text when a requirement is unmet.
 * Otherwise it pays in soft currency when the balance covers the cost, or opens a
 * missing-resources popup that covers the shortfall with premium currency; both paths end in
 * DoUpgrade. Close records an exit funnel step and then raises OnClose.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

public class HotelExpansionPopup : MonoBehaviour
{
	/// <summary>
	/// Starts as an empty delegate, so Close can invoke it with no subscribers; Close sets it to
	/// null after invoking it.
	/// </summary>
	public event Action OnClose = delegate { };

	[SerializeField]
	private GuestBookGuestWidget m_GuestWidgetPrefab = null;
	[SerializeField]
	private TMP_Text m_HeaderText = null;
	[SerializeField]
	private TMP_Text m_MessageText = null;
	[SerializeField]
	private TMP_Text m_UnlockCostText = null;
	[SerializeField]
	private Button m_CloseButton = null;
	[SerializeField]
	private LayoutGroup m_GuestLayoutGroup = null;

	/// <summary>
	/// Slot 0 of each array is the level row and slot 1 is the star row. In the color and tick
	/// arrays, index 0 is the unmet look and index 1 the met look. Initialize indexes 0 and 1
	/// directly, so each array needs at least two entries.
	/// </summary>
	[Header("New requirements")]
	[SerializeField]
	private RequirementComponents[] m_Requirements = new RequirementComponents[2];
	[SerializeField]
	private Color[] m_RequirementBgColors = new Color[2];
	[SerializeField]
	private Sprite[] m_RequirementTickIcons = new Sprite[2];
	[SerializeField]
	private Button m_ConfirmButton = null;
	[SerializeField]
	private Image m_CurrencyIcon = null;

	/// <summary>
	/// Set only by Initialize; ClickUpgrade checks the level flag first, then the star flag.
	/// </summary>
	private bool m_IsLevelValid;
	private bool m_IsStarValid;
	private int m_UnlockLevel;
	private int m_UnlockCost;
	private HotelManager m_HotelManager;

	[Serializable]
	private struct RequirementComponents
	{
		public TMP_Text messageText;
		public Image backgroundImage;
		public Image tickImage;
	}

	public Button closeButton
	{
		get { return m_CloseButton; }
	}

	public void Initialize(int floor, int cost, int playerLevel, int unlockPlayerLevel, int currentStar, int requiredStar,
		List<GuestStaticData> guestList, HotelManager hotelManager)
	{
		TextManager localization = TextManager.Instance;
		m_HotelManager = hotelManager;
		m_HeaderText.text = localization.GetText("floor-unlock_title");
		m_MessageText.text = localization.GetText("floor-unlock_requirement");
		m_UnlockCostText.text = cost.ToString();
		m_UnlockCost = cost;
		m_UnlockLevel = unlockPlayerLevel;
		// Equal values count as met: with an unlock level of 5, player level 5 passes and player
		// level 4 fails.
		m_IsLevelValid = unlockPlayerLevel <= playerLevel;
		m_IsStarValid = requiredStar <= currentStar;

		//Set up new requirement visuals
		m_Requirements[0].messageText.text = localization.GetText("floor-unlock_requirement_1", unlockPlayerLevel);
		m_Requirements[1].messageText.text = localization.GetText("floor-unlock_requirement_2", requiredStar);
		m_Requirements[0].backgroundImage.color = m_IsLevelValid ? m_RequirementBgColors[1] : m_RequirementBgColors[0];
		m_Requirements[1].backgroundImage.color = m_IsStarValid ? m_RequirementBgColors[1] : m_RequirementBgColors[0];
		m_Requirements[0].tickImage.sprite = m_IsLevelValid ? m_RequirementTickIcons[1] : m_RequirementTickIcons[0];
		m_Requirements[1].tickImage.sprite = m_IsStarValid ? m_RequirementTickIcons[1] : m_RequirementTickIcons[0];

		// The grayscale material is removed and the ColorTint transition set only when both
		// requirements pass; otherwise the button and currency icon keep their inspector
		// materials.
		bool isSatisfied = m_IsLevelValid && m_IsStarValid;
		//Remove grayscale for button and soft currency icon
		if (isSatisfied)
		{
			m_ConfirmButton.image.material = null;
			m_ConfirmButton.transition = Selectable.Transition.ColorTint;
			m_CurrencyIcon.material = null;
		}

		PopulateGuestList(guestList);
		// The level requirement row is shown only while GameConfig.FTUEKey is null or empty.
		bool show = string.IsNullOrEmpty(GameConfig.FTUEKey);
		m_Requirements[0].backgroundImage.gameObject.SetActive(show);
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.EXPAND_HOTEL_POPUP_SHOWN);
	}

	void PopulateGuestList(List<GuestStaticData> guestList)
	{
		// With no prefab assigned, no guest widgets are created and the list is ignored.
		if (null == m_GuestWidgetPrefab) return;
		for (int i = 0, count = guestList.Count; count > i; ++i)
		{
			// One widget per guest is created under the layout group, and its local scale is reset
			// to the prefab's after reparenting. The state is assigned after Initialize, so every
			// guest shows as unlocked and visited.
			var widget = GameObject.Instantiate(m_GuestWidgetPrefab);
			widget.transform.SetParent(m_GuestLayoutGroup.transform);
			widget.transform.localScale = m_GuestWidgetPrefab.transform.localScale;
			widget.Initialize(guestList[i], null);
			widget.state = GuestBookGuestWidget.State.Unlocked_Visited;
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Returns false without a hotel manager. Otherwise it dismisses the active popup before
	/// upgrading, and deducts amountPaid soft currency only when HotelManager.Upgrade returns true,
	/// so a failed upgrade charges nothing.
	/// </summary>
	bool DoUpgrade(int amountPaid)
	{
		if (null == m_HotelManager)
		{
			Debug.LogWarning("Missing hotel manager.");
			return false;
		}

		// just to make sure
		PopUpController.Instance.DismissPopup();

		// Upgrade hotel
		if (!m_HotelManager.Upgrade())
		{
			Debug.LogWarning("Failed to upgrade hotel.");
			return false;
		}

		// Update resources
		Currency.Instance.DeductSoft1(amountPaid, Currency.CoinSpendType.HotelFloorUnlocked);

		return true;
	}

	public void ClickUpgrade()
	{
		// Check for level unlock
		if (!m_IsLevelValid)
		{
			var msg = string.Format("Reach level {0} to unlock", m_UnlockLevel);
			FloatingFeedbackTextManager.Instance.ShowText(msg, 100, 2);
			return;
		}

		// Check for hotel rating
		if (!m_IsStarValid)
		{
			var msg = string.Format("Decorate rooms to get more stars.");
			FloatingFeedbackTextManager.Instance.ShowText(msg, 100, 2);
			return;
		}

		// Affordable case: the full unlock cost is paid in soft currency, and the method returns
		// whether or not the upgrade succeeds.
		if (Currency.Instance.CanAffordSoft1(m_UnlockCost))
		{
			if (DoUpgrade(m_UnlockCost))
			{
			}
			else
			{
				FloatingFeedbackTextManager.Instance.ShowText("Can't upgrade.", 100, 2);
			}
			return;
		}

		// Soft-currency shortfall, e.g. cost 500 with a balance of 320 gives 180.
		int extraAmountNeeded = m_UnlockCost - Currency.Instance.SoftCurrency1;

		string popupName = typeof(BuyMissingResourcesPopup).Name;
		var popupPrefab = Resources.Load<BuyMissingResourcesPopup>(popupName);
		if (null == popupPrefab)
		{
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return;
		}

		// If the missing-resources prefab cannot be loaded or shown, the player gets the
		// not-enough-soft-currency text instead.
		GameObject obj = PopUpController.Instance.ShowPopup(popupPrefab.gameObject, true, false, true, true);

		if (null == obj)
		{
			FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
			return;
		}

		var popup = obj.GetComponent<BuyMissingResourcesPopup>();
		// The shortfall goes to the popup. Its OnConfirm handler receives a premium cost and
		// checks that cost against the premium balance before upgrading.
		popup.InitializeWithSoftCurrencies(0, extraAmountNeeded);

		popup.OnConfirm += (premiumCost) =>
		{
			if (Currency.Instance.PremiumCurrency >= premiumCost)
			{
				// Soft currency paid is the cost minus the shortfall, which is the balance at
				// click time: 500 - 180 = 320. Premium currency is deducted only after DoUpgrade
				// succeeds.
				var amountPaid = m_UnlockCost - extraAmountNeeded;
				if (DoUpgrade(amountPaid))
				{
					Currency.Instance.DeductPremium(premiumCost, Currency.GemSpendType.MissingResources_HotelFloorUnlocked);
				}
				else
				{
					FloatingFeedbackTextManager.Instance.ShowText("Can't upgrade.", 100, 2);
				}
			}
			else
			{
				FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), 100, 2);
			}
		};

		popup.OnClose += () =>
		{
			PopUpController.Instance.DismissPopup();
		};
	}

	/// <summary>
	/// If a popup is active, its name with "(Clone)" stripped is recorded as an exit step. OnClose
	/// is copied and cleared before it is invoked, so current subscribers run once.
	/// </summary>
	public void Close()
	{
		var activePopup = PopUpController.Instance.ActivePopup;
		if (activePopup != null)
		{
			string activePopupName = activePopup.name.Replace("(Clone)", string.Empty);
			GameTracker.TrackFunnel(activePopupName, (int)GameTracker.GameFunnelSteps.EXIT_POPUP, "Exit the " + activePopupName, (int)GameTracker.GameFunnelStepsUD.EXIT_POPUP, true);
		}

		Action callback = OnClose;
		OnClose = null;
		callback();
	}
}
