/*
 * Runs the gacha screen. Enabling it shows the gacha panel, hides the HUD, fills the cost and
 * balance labels, and subscribes to currency changes and popup dismissal. UsePaymentId checks both
 * costs from the gacha config entry and rolls rewards for a set of floors. It then shows one
 * widget per positive reward, grants each reward, and deducts the costs. Widgets appear one at a
 * time, and clicking the visible one destroys it and reveals the next. Dismissing the popup
 * destroys any remaining widgets, restores the HUD and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using CollectionExtensions;

using TMPro;

public class GachaController : MonoBehaviour 
{
    [SerializeField] private GameObject m_TokenUI;
    [SerializeField] private GameObject m_GachaUI;

    [SerializeField] private TMP_Text m_SocialCost;
    [SerializeField] private TMP_Text m_PremiumCost1;
    [SerializeField] private TMP_Text m_PremiumCost2;
    [SerializeField] private TMP_Text m_SocialCurrency;
    [SerializeField] private TMP_Text m_PremiumCurrency;

    [SerializeField] private GameObject m_GachaRewardPrefab;
    [SerializeField] private GameObject m_GachaRewardContainer;
    /// <summary>
    /// Widgets in display order, with index 0 shown first; entries leave the list when clicked or
    /// on dismissal.
    /// </summary>
    [SerializeField] private List<GachaRewardWidget> m_CurrentlyDisplayedRewards = new List<GachaRewardWidget>();

    private void OnEnable()
    {
        m_TokenUI.gameObject.SetActive(false);
        m_GachaUI.gameObject.SetActive(true);

        RefreshGachaCost();
        RefreshCurrency();

        HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.NONE_VISIBLE);

        // Unsubscribing before subscribing means re-enabling the object never adds a second
        // handler, for either event.
        Currency.Instance.OnCurrencyChanged -= this.HandleCurrency_OnCurrencyChanged;
        Currency.Instance.OnCurrencyChanged += this.HandleCurrency_OnCurrencyChanged;

        PopUpController.Instance.OnPopupDismiss -= this.OnDismiss;
        PopUpController.Instance.OnPopupDismiss += this.OnDismiss;
    }

    void HandleCurrency_OnCurrencyChanged(Currency.Type currencyType, int deltaAmount)
    {
        this.RefreshCurrency();
    }

    private void OnDismiss()
    {
        // Destroys widgets the player never clicked through, so the container is empty before the
        // next roll.
        for (int i = 0; i < m_CurrentlyDisplayedRewards.Count; ++i)
        {
            Destroy(m_CurrentlyDisplayedRewards[i].gameObject);
        }
        m_CurrentlyDisplayedRewards.Clear();

        HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);

        Currency.Instance.OnCurrencyChanged -= this.HandleCurrency_OnCurrencyChanged;
        // OnDismiss unhooks itself, so it runs once per enable rather than for every later popup.
        PopUpController.Instance.OnPopupDismiss -= this.OnDismiss;
    }

    public void UsePaymentId(int paymentId)
    {
        // A missing key reads as 0, so a payment configured in only one currency costs nothing in
        // the other.
        int premiumCost = GameConfig.Instance.gacha[paymentId].GetAs<int>("cost_premium_currency", 0);
        int socialCost = GameConfig.Instance.gacha[paymentId].GetAs<int>("cost_social_currency", 0);

        // Both checks must pass; otherwise nothing is rolled, shown or deducted.
        if (Currency.Instance.CanAffordPremium(premiumCost) && Currency.Instance.CanAffordSocialCurrency(socialCost))
        {
            int[] floorIds = GetUnlockedFloors();
            List<Gacha.GachaReward> rewards = Gacha.GetGachaRewardsByFloor(floorIds, paymentId);

            // DisplayAwards grants each reward as its widget is created, before the costs below
            // are taken.
            this.DisplayAwards(rewards);

            Currency.Instance.DeductPremium(premiumCost, Currency.GemSpendType.Unknown);
            Currency.Instance.DeductSocialCurrency(socialCost);
        }
    }

    private void RefreshGachaCost()
    {
        // Payment id 1 fills the social label; ids 2 and 3 fill the two premium labels.
        m_SocialCost.text = "x" + this.GetCostForPaymentId(1);
        m_PremiumCost1.text = "x" + this.GetCostForPaymentId(2);
        m_PremiumCost2.text = "x" + this.GetCostForPaymentId(3);
    }

    private void RefreshCurrency()
    {
        m_SocialCurrency.text = Currency.Instance.SocialCurrency.ToString();
        m_PremiumCurrency.text = Currency.Instance.PremiumCurrency.ToString();
    }

    private int GetCostForPaymentId(int paymentId)
    {
        int premiumCost = GameConfig.Instance.gacha[paymentId].GetAs<int>("cost_premium_currency", 0);
        int socialCost = GameConfig.Instance.gacha[paymentId].GetAs<int>("cost_social_currency", 0);
        // Premium cost wins when positive. For example, premium 0 with social 50 shows x50, and
        // premium 10 with social 50 shows x10.
        return premiumCost > 0 ? premiumCost : socialCost;
    }

    public void UseSpecialToken()
    {
    }

    private int[] GetUnlockedFloors()
    {
        int[] unlockedFloors = { 1, 2 };
        return unlockedFloors;
    }

    private void DisplayAwards(List<Gacha.GachaReward> rewards)
    {
        for (int i = 0; i < rewards.Count; ++i)
        {
            // Rewards with zero or negative amounts get neither a widget nor a grant.
            if (rewards[i].amount <= 0)
            {
                continue;
            }

            GachaRewardWidget widget = Instantiate(m_GachaRewardPrefab).GetComponent<GachaRewardWidget>();
            widget.SetGachaReward(rewards[i]);
            widget.transform.SetParent(m_GachaRewardContainer.transform, false);

            m_CurrentlyDisplayedRewards.Add(widget);
            this.Award(rewards[i]);
        }

        // Loops over the whole list, not just the new rewards. Only the first entry starts
        // visible, each widget reveals the one after it, and the last widget gets a null next.
        for (int i = 0; i < m_CurrentlyDisplayedRewards.Count; ++i)
        {
            GachaRewardWidget widget = m_CurrentlyDisplayedRewards[i];
            
            if (i == 0)
            {
                widget.gameObject.SetActive(true);
            }
            else
            {
                widget.gameObject.SetActive(false);
            }

            GachaRewardWidget nextWidget = null;
            if (i + 1 < m_CurrentlyDisplayedRewards.Count)
            {
                nextWidget = m_CurrentlyDisplayedRewards[i + 1];
            }

            // Clearing old listeners stops a widget wired in an earlier pass from keeping a stale
            // handler that points at an outdated next widget.
            widget.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            widget.gameObject.GetComponent<Button>().onClick.AddListener(() => 
                {
                    this.OnRewardClicked(widget, nextWidget);
                });
        }
    }

    private void OnRewardClicked(GachaRewardWidget currentWidget, GachaRewardWidget nextWidget)
    {
        // Removing the widget from the list keeps OnDismiss from destroying it a second time.
        m_CurrentlyDisplayedRewards.Remove(currentWidget);
        Destroy(currentWidget.gameObject);

        if (null != nextWidget)
        {
            nextWidget.gameObject.SetActive(true);
        }
    }

    private void ProcessCurrentlyDisplayedAward()
    {
        // Acts like a click on the first widget, revealing the second one if it exists.
        if (m_CurrentlyDisplayedRewards.Count > 0)
        {
            GachaRewardWidget currentWidget = m_CurrentlyDisplayedRewards[0];

            GachaRewardWidget nextWidget = null;
            if (m_CurrentlyDisplayedRewards.Count > 1)
            {
                nextWidget = m_CurrentlyDisplayedRewards[1];
            }

            OnRewardClicked(currentWidget, nextWidget);
        }
    }

    private void Award(Gacha.GachaReward reward)
    {
        // Coin and premium rewards go to Currency. Photo fragments go to the guest's fragment
        // inventory only when that guest record exists. Any other type grants nothing.
        if (reward.rewardType == Gacha.GachaRewardType.COIN)
        {
            Currency.Instance.AddSoft1(reward.amount, Currency.CoinSourceType.Unknown, true);
        }
        else if (reward.rewardType == Gacha.GachaRewardType.PREMIUM_CURRENCY)
        {
            Currency.Instance.AddPremium(reward.amount, Currency.GemSourceType.Unknown, true);
        }
        else if (reward.rewardType == Gacha.GachaRewardType.PHOTO_FRAGMENT)
        {
            // Photo-fragment rewards must be GachaFragmentReward instances, or this cast throws
            // InvalidCastException.
            Gacha.GachaFragmentReward fragmentReward = (Gacha.GachaFragmentReward)reward;
            GuestData guest = GuestData.Get(fragmentReward.guestId);
            if (guest != null)
            {
                GuestData.Get(fragmentReward.guestId).AddFragmentInventory(fragmentReward.amount);
            }
        }
    }
}
