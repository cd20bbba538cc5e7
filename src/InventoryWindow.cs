/*
 * Fills the inventory grid with one InventoryItem, loaded from Resources, for each product with a
 * positive quantity. It shows the total units against the current inventory cap as a bar fill and
 * as "count/cap" text. onCloseClicked dismisses the popup through PopUpController.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryWindow : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_GridTransform = null;
	[SerializeField]
	private ProductTooltip m_TooltipPopup = null;
	[SerializeField]
	private SimpleTooltip m_BasicTooltipPopup = null;
	[SerializeField]
	private Image m_ProgressBar = null;
	[SerializeField]
	private TMP_Text m_QuantityText = null;

	public void Initialize(Inventory inventory)
	{
		int itemCount = 0;
		InventoryItem itemPrefab = Resources.Load<InventoryItem>("InventoryItem");
		for (int i = 0, size = inventory.productsIds.Count; size > i; ++i)
		{
			int productId = inventory.productsIds[i];
			int quantity = inventory.GetItemQuantity(productId);
			// Products with zero or negative quantity get no cell and are not counted.
			if (0 >= quantity) continue;

			InventoryItem item = GameObject.Instantiate(itemPrefab);
			item.transform.SetParent(m_GridTransform);
			item.transform.localScale = itemPrefab.transform.localScale;
			item.Initialize(InventoryCategory.Product, productId, quantity, m_TooltipPopup);
			// Counts units, not products: quantities of 3 and 5 give 8.
			itemCount += quantity;
		}

		if (m_BasicTooltipPopup)
		{
		}

		int inventoryCap = inventory.GetCurrentInventoryCap();
		// 8 units with a cap of 20 gives 0.4; a cap of 0 gives a non-finite float rather than an
		// exception.
		m_ProgressBar.fillAmount = (float)itemCount / (float)inventoryCap;
		m_QuantityText.text = itemCount + "/" + inventoryCap;
	}

	public void onCloseClicked()
	{
		PopUpController.Instance.DismissPopup(true);
	}
}
