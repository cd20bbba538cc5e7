/*
 * Lists the items or soft currencies a purchase is missing, each as an instantiated widget, and
 * totals their premium currency price using GameConfig's conversions. Either Initialize method
 * first sets the displayed and stored cost to a default, and that default stays if the widget
 * prefab fails to load, because both methods return early. Confirm reports the stored cost through
 * OnConfirm, and Close raises OnClose. Both events start with an empty delegate and are cleared in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// This popup is displayed when there are not enough resource to purchase something
/// and asks the player to buy the missing resource
/// which can result in exiting the popup or spending premium Currency to gain some resources
/// </summary>
public class BuyMissingResourcesPopup : MonoBehaviour
{
    [SerializeField]
    private LayoutGroup m_ItemLayoutGroup;
    [SerializeField]
    private TMP_Text m_MessageText;
    [SerializeField]
    private TMP_Text m_PremiumCurrencyCostText;
    [SerializeField]
    private Button m_CloseButton;

    public event System.Action OnClose = delegate { };

    /// <summary>
    /// The parameter is the premium cost of the items to buy.
    /// </summary>
    public event System.Action<int> OnConfirm = delegate { };


/// <summary>
/// This is the cost that is both shown and reported whenever initialization stops before the real
/// total is computed.
/// </summary>
private const int DEFAULT_PREMIUM_VALUE = 9999;

    /// <summary>
    /// Exposing PremiumCostValue to allow parent to check how much
    /// premium currency is required
    /// </summary>
    public int premiumCostValue { get; private set; }

    /// <summary>
    /// Creates one widget for each entry and sets premiumCostValue to the sum of every item's
    /// converted cost. For example, two items that convert to 3 and 5 give 8. An empty list adds no
    /// widgets and gives a cost of 0.
    /// </summary>
    public void InitializeWithProducts(List<ItemWithQuantity<int>> missingItems)
    {
        premiumCostValue = DEFAULT_PREMIUM_VALUE;

        m_MessageText.text = "Buy the missing items?";
        m_PremiumCurrencyCostText.text = DEFAULT_PREMIUM_VALUE.ToString();


        ProductItemWidget prefab = Resources.Load<ProductItemWidget>(typeof(ProductItemWidget).Name);
        if (null == prefab)
        {
            Debug.LogWarning("Missing prefab.");
            return;
        }
        int count = missingItems.Count;
        int premiumValue = 0;
        for (int i = 0; count > i; ++i)
        {
            ProductItemWidget productItemWidget = GameObject.Instantiate(prefab);
            productItemWidget.InitializeWithProduct(missingItems[i]);
            productItemWidget.transform.SetParent(m_ItemLayoutGroup.transform);
            // SetParent keeps world scale by default, which can change localScale under the layout
            // group, so the prefab's local scale is assigned again.
            productItemWidget.transform.localScale = prefab.transform.localScale;

            int convertedPCurrencyValue = GameConfig.Instance.ConvertProductToPremiumCurrency(missingItems[i].Item, missingItems[i].Quantity);
            premiumValue += convertedPCurrencyValue;
        }

        premiumCostValue = premiumValue;
        m_PremiumCurrencyCostText.text = premiumCostValue.ToString();
    }

    /// <summary>
    /// Adds a widget only for an amount above zero, and the two amounts convert through different
    /// GameConfig methods. If both amounts are zero or negative, no widget appears and the cost
    /// becomes 0. Both widgets use the same "icon-coin" sprite.
    /// </summary>
    public void InitializeWithSoftCurrencies(int softCurrency1Amount, int softCurrency2Amount)
    {
        premiumCostValue = DEFAULT_PREMIUM_VALUE;

        m_MessageText.text = "Buy the missing items?";
        m_PremiumCurrencyCostText.text = DEFAULT_PREMIUM_VALUE.ToString();


        ProductItemWidget prefab = Resources.Load<ProductItemWidget>(typeof(ProductItemWidget).Name);
        if (null == prefab)
        {
            Debug.LogWarning("Missing prefab.");
            return;
        }

        int premiumValue = 0;

        if(0 < softCurrency1Amount)
        {
            ProductItemWidget productItemWidget = GameObject.Instantiate(prefab);
            Sprite softCurrencySprite = Resources.Load<Sprite>("icon-coin");
            productItemWidget.InitializeWithSprite(softCurrencySprite, softCurrency1Amount, false);
            productItemWidget.transform.SetParent(m_ItemLayoutGroup.transform);
            productItemWidget.transform.localScale = prefab.transform.localScale;

            int convertedPCurrencyValue = GameConfig.Instance.ConvertSoftCurrency1ToPremiumCurrency(softCurrency1Amount);
            premiumValue += convertedPCurrencyValue;
        }
        if(0 < softCurrency2Amount)
        {
            ProductItemWidget productItemWidget = GameObject.Instantiate(prefab);
            Sprite softCurrencySprite = Resources.Load<Sprite>("icon-coin");
            productItemWidget.InitializeWithSprite(softCurrencySprite, softCurrency2Amount, false);
            productItemWidget.transform.SetParent(m_ItemLayoutGroup.transform);
            productItemWidget.transform.localScale = prefab.transform.localScale;

            int convertedPCurrencyValue = GameConfig.Instance.ConvertSoftCurrency2ToPremiumCurrency(softCurrency2Amount);
            premiumValue += convertedPCurrencyValue;
        }

        premiumCostValue = premiumValue;
        m_PremiumCurrencyCostText.text = premiumCostValue.ToString();
    }


    /// <summary>
    /// Releases subscriber references when the popup is destroyed, so they are not held after it is
    /// gone.
    /// </summary>
    void OnDestroy()
    {
        this.OnClose = null;
        this.OnConfirm = null;
    }

    #region Assets Hooks
    /// <summary>
    /// Sends whatever premiumCostValue holds at that moment, which is the default if neither
    /// Initialize call finished.
    /// </summary>
    public void Confirm()
    {
        this.OnConfirm(premiumCostValue);
    }

    /// <summary>
    /// Assets hook.
    /// </summary>
    public void Close()
    {
        this.OnClose();
    }
    #endregion
}
