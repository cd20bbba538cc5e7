/*
 * Sets up one inventory grid cell, showing its quantity and choosing an icon and tooltip data by
 * category. Products take their icon from the product config and use the type id as the tooltip
 * id. Keys take the unlock-item sprite and a text tooltip with id 0. Decoration and any other
 * category leave the sprite null, which clears the image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryItem : MonoBehaviour
{
	[SerializeField]
	private Image m_ItemImage = null;
	[SerializeField]
	private TMP_Text m_QuantityText = null;
	[SerializeField]
	private DraggableProductTooltipTrigger m_TooltipTouchTrigger = null;

	public void Initialize(InventoryCategory category, int itemTypeId, int itemCount, AbstractTooltip tooltipPopup)
	{
		m_TooltipTouchTrigger.productInfoPopupManager = tooltipPopup;
		m_QuantityText.text = itemCount.ToString();

		Sprite sprite = null;
		switch (category)
		{
		case InventoryCategory.Product:
			sprite = GameConfig.Instance.products[itemTypeId]["icon"] as Sprite;
			m_TooltipTouchTrigger.id = itemTypeId;
			break;

		case InventoryCategory.Keys:
			Tuple<int, string, Sprite> unlockDesc = GameConfig.Instance.unlockItems[itemTypeId];
			sprite = unlockDesc.Item3;
			// For keys, the tooltip text is the unlock description followed by a localized line on
			// the keys' purpose.
			m_TooltipTouchTrigger.id = 0;
			m_TooltipTouchTrigger.text = unlockDesc.Item2 + "\n" + TextManager.Instance.GetText("tooltip-level_up-keys_purpose");
			break;

		case InventoryCategory.Decoration:
			Debug.LogWarning("Not implemented.");
			break;
		default:
			break;
		}

		m_ItemImage.sprite = sprite;
	}
}
