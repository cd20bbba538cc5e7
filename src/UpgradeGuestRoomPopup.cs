/*
 * Drives a room upgrade popup. Initialize reads the room's current and next level data to show the
 * cost and furniture caps, and HandleUpgrade pays and upgrades. When soft currency falls short, it
 * shows a toast during the tutorial, or else a buy-missing-resources popup whose confirm pays the
 * shortfall in premium currency and the rest in soft currency. FinallyUpgrade is the shared last
 * step: it deducts the payment, upgrades the room, dismisses the popup and grants XP.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeGuestRoomPopup : MonoBehaviour
{
    [SerializeField] private RectTransform m_BeforeStarTransform;
    [SerializeField] private RectTransform m_AfterStarTransform;
    [SerializeField] private Image m_BeforeProgressBar;
    [SerializeField] private Image m_AfterProgressBar;
    [SerializeField] private TMP_Text m_BeforeRateText;
    [SerializeField] private TMP_Text m_AfterRateText;
    [SerializeField] private TMP_Text m_UpgradeCostText;
    [SerializeField] private TMP_Text m_RateHeaderText;
    [SerializeField] private TMP_Text m_UpgradeHeaderText;
    [SerializeField] private TMP_Text m_UpgradeMessageText;
    [SerializeField] private Image m_UpgradeButtonImage;
    [SerializeField] private Button m_UpgradeButton;
    [SerializeField] private RectTransform m_UpgradeCostGroup;
    [SerializeField] private TMP_Text m_BeforeDecoCapText;
    [SerializeField] private TMP_Text m_AfterDecoCapText;

    /// <summary>
    /// Set by Initialize; FinallyUpgrade logs and does nothing without it.
    /// </summary>
    private IRoomController m_RoomController;
    /// <summary>
    /// Keeps its default of zero when Initialize returns early.
    /// </summary>
    private int m_UpgradeCost;
    private int m_UpgradeXpGain;
    private Vector3 m_UpgradeXpSpawnScreenPos;


    public void Initialize(IRoomController roomController)
    {
        m_RoomController = roomController;

        m_UpgradeHeaderText.text = TextManager.Instance.GetText("room_upgrade-title");
        m_UpgradeMessageText.text = TextManager.Instance.GetText("popup-upgrade-room");

        int currentLevel = m_RoomController.level;
        int nextLevel = currentLevel + 1;

        // Static data is looked up by the room's id, not by its level.
        int newRoomLevel = m_RoomController.roomId;
        RoomStaticData roomStaticData = RoomStaticData.Get(newRoomLevel);
        if (null == roomStaticData) {
            m_UpgradeButton.interactable = false;
            return;
        }

        // A next level must exist: with MaxLevel 5, levels 1 to 4 pass, while level 5 or 0
        // disables the button.
        bool isValidLevel = 0 < currentLevel && roomStaticData.MaxLevel > currentLevel;
        if (false == isValidLevel) {
            m_UpgradeButton.interactable = false;
            return;
        }

        RoomStaticData.LevelData currentLevelData = roomStaticData.GetLevelData(currentLevel);
        RoomStaticData.LevelData nextLevelData = roomStaticData.GetLevelData(nextLevel);
        if (null == currentLevelData || null == nextLevelData) {
            m_UpgradeButton.interactable = false;
            return;
        }

        m_UpgradeCost = nextLevelData.upgradeCost;
        m_UpgradeCostText.text = m_UpgradeCost.ToString();

        m_UpgradeXpGain = nextLevelData.upgradeRewardXp;
        // Captured now so the XP effect later starts from the button's position.
        m_UpgradeXpSpawnScreenPos = m_UpgradeButtonImage.transform.position;

        int currentDecoCap = currentLevelData.furnitureCap;
        // Example: a current cap of 8 and a next cap of 6 show 8 and 8, so the after value never
        // drops below the before value.
        int nextDecoCap = Mathf.Max(nextLevelData.furnitureCap, currentDecoCap);
        m_BeforeDecoCapText.text = currentDecoCap.ToString();
        m_AfterDecoCapText.text = nextDecoCap.ToString();

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.UPGRADE_GUESTROOM_POPUP_SHOWED);
    }

    private void FinallyUpgrade(int amountPaid)
    {
        if (null == m_RoomController) {
            Debug.LogWarning("Missing room controller.");
            return;
        }

        // Checked again at the moment of paying, including on the path through the premium confirm
        // callback.
        bool canUpgrade = m_RoomController.CanUpgrade();
        if (false == canUpgrade) {
            Debug.LogWarning("Should not happen.");
            return;
        }

        Vector3 xpSpawnPos = m_UpgradeXpSpawnScreenPos;
        var xpGain = m_UpgradeXpGain;

        var currency = Currency.Instance;
        // The amount passed in is less than the full cost when premium covered the shortfall.
        currency.DeductSoft1(amountPaid, Currency.CoinSpendType.GuestRoomUpgraded);

        m_RoomController.Upgrade();
        PopUpController.Instance.DismissPopup();

        // The XP effect and award run only for a positive reward.
        if (0 < xpGain) {
            RewardCollectionEffect.Instance.AnimateCollectingXp(xpGain, xpSpawnPos);
            ProgressionModel.Instance.AddXP(xpGain, ProgressionModel.XpSourceType.RoomUpgrade);
        }
    }

    public void HandleUpgrade()
    {
        var currency = Currency.Instance;
        var canAfford = currency.CanAffordSoft1(m_UpgradeCost);
        if (canAfford) {
            FinallyUpgrade(m_UpgradeCost);
            return;
        }

        // Example: a cost of 500 with 320 on hand needs 180 more.
        int extraAmountNeeded = m_UpgradeCost - currency.SoftCurrency1;
        // The buy missing resources popup doesn't support localization, so during the tutorial
        //  a toast is shown instead of the popup.
        if (ProgressionModel.Instance.IsBeforeTutorialEndLevel()) {
            FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
            return;
        }

        // The prefab is loaded by the popup's class name; failing to load it or to show it falls
        // back to the toast.
        var popupName = typeof(BuyMissingResourcesPopup).Name;
        BuyMissingResourcesPopup popupPrefab = Resources.Load<BuyMissingResourcesPopup>(popupName);
        if (null == popupPrefab) {
            FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
            return;
        }

        var showPopupResult = PopUpController.Instance.ShowPopup(popupPrefab.gameObject, true, false, true, true);
        if (null == showPopupResult) {
            FloatingFeedbackTextManager.Instance.ShowNotEnoughSC1Text();
            return;
        }

        var popup = showPopupResult.GetComponent<BuyMissingResourcesPopup>();
        popup.InitializeWithSoftCurrencies(extraAmountNeeded, 0);
        // Premium is checked and deducted before the upgrade. The soft payment is the cost minus
        // the shortfall worked out at click time, so 500 − 180 pays 320.
        popup.OnConfirm += (premiumCost) => {
            var hasEnoughPremium = currency.PremiumCurrency >= premiumCost;
            if (hasEnoughPremium) {
                currency.DeductPremium(premiumCost, Currency.GemSpendType.MissingResources_GuestRoomUpgraded);
                int upgradeCost = m_UpgradeCost - extraAmountNeeded;
                FinallyUpgrade(upgradeCost);
            } else {
                FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), 100f, 2f);
            }
        };
        // Closing only dismisses the popup through the controller; nothing is paid.
        popup.OnClose += () => {
            PopUpController.Instance.DismissPopup();
        };
    }

    public void HandleClose()
    {
        // This is the same dismissal used after a successful upgrade.
        PopUpController.Instance.DismissPopup();
    }
}
