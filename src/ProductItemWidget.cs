/*
 * Fills one product cell with an icon, a quantity and an optional base image, always hiding the
 * tick. The product variant looks its icon up in the game config.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProductItemWidget : MonoBehaviour
{
    [SerializeField]
    private Image m_BaseImage;
    [SerializeField]
    private Image m_ItemImage;
    [SerializeField]
    private TMP_Text m_ItemQtyText;
    [SerializeField]
    private Image m_TickImage;

    public void InitializeWithProduct(ItemWithQuantity<int> item)
    {
        // Reads the product's config entry by item id and takes its "icon" value; the as cast
        // yields null when that value is not a Sprite.
        this.m_ItemImage.sprite = GameConfig.Instance.products[item.Item]["icon"] as Sprite;
        this.m_ItemQtyText.text = item.Quantity.ToString();
        this.m_BaseImage.gameObject.SetActive(true);
        this.m_TickImage.gameObject.SetActive(false);
    }

    public void InitializeWithSprite(Sprite sprite, int amount, bool useBaseImage = false)
    {
        // Toggles the base Image component rather than its GameObject. InitializeWithProduct only
        // activates the GameObject, so a base disabled here stays hidden after a later
        // InitializeWithProduct.
        this.m_BaseImage.enabled = useBaseImage;
        this.m_ItemImage.sprite = sprite;
        this.m_ItemQtyText.text = amount.ToString();
        this.m_TickImage.gameObject.SetActive(false);
    }
}
