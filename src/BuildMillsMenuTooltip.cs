/*
 * Fills a hover tooltip for a build-menu item with a localized title from the item's data and one
 * icon for each product the item lists, using a fixed set of Image slots. Slots beyond the product
 * count, and slots whose product data or sprite cannot be found, are hidden, so the shown icons
 * may leave gaps in slot order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildMillsMenuTooltip : AbstractTooltip
{
    [SerializeField]
    private RectTransform m_RootTransform;
    [SerializeField]
    private TMP_Text m_TitleText;
    [SerializeField]
    private Image[] m_ItemImages;


    /// <summary>
    /// A reused list, cleared on every show so it holds only the current item's ids.
    /// </summary>
    private List<int> m_ProductIds = new List<int>();


    protected override void ShowTooltip(GameObject target = null)
    {
        if (null == m_RootTransform) { return; }
        if (null == target) { return; }

        var widget = target.GetComponent<BuildMillsMenuItemWidget>();
        if (null == widget) { return; }

        m_RootTransform.gameObject.SetActive(true);

        string mainText = TextManager.Instance.GetText(widget.staticData.nameKey);
        m_TitleText.text = mainText;

        m_ProductIds.Clear();
        widget.staticData.GetProductIds(m_ProductIds);

        int imageSize = m_ItemImages.Length;
        int productIdCount = m_ProductIds.Count;

        // Example: four images and two products fill slots 0 and 1 and hide slots 2 and 3.
        for (int i = 0; imageSize > i; ++i) {
            if (productIdCount <= i) {
                m_ItemImages[i].gameObject.SetActive(false);
                continue;
            }

            ProductStaticData productData = ProductStaticData.Get(m_ProductIds[i]);

            if (null == productData) {
                m_ItemImages[i].gameObject.SetActive(false);
                continue;
            }

            Sprite productSprite = Resources.Load<Sprite>(productData.iconName);
            if (null == productSprite) {
                m_ItemImages[i].gameObject.SetActive(false);
                continue;
            }

            m_ItemImages[i].sprite = productSprite;
            m_ItemImages[i].gameObject.SetActive(true);
        }
    }

    public override void StopHold()
    {
        base.StopHold();
        // After the base hold handling, hides this whole tooltip object.
        gameObject.SetActive(false);
    }
}
