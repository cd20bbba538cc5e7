/*
 * Shows details for the product whose id StartHold(int) stores. The text gives the name, then one
 * info line chosen from the unlock level, the source mill and the production time, and then the
 * optional owned count. Below it sits either one slot per recipe ingredient showing owned versus
 * needed, or a single slot holding the product's own icon. The show flags are set on the component
 * and decide which parts appear. UpdateQuantities is public, so the ingredient counts can be
 * refreshed without rebuilding the text.
 */
using System;
using System.Collections.Generic;
using FenvoVia.ExtensionMethods;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProductTooltip : AbstractTooltip
{
	[SerializeField]
	protected TMP_Text m_Text;

	public TMP_Text separateNameText;
	public Transform[] products;
	public GameObject productGroup;

	public bool showIngredients;
	public bool showFromInfo;
	public bool showTimeInfo;
	public bool showName;
	public bool showUnlockLevel;
	public bool showInventoryQty;

	/// <summary>
	/// This is the product type id read by ShowTooltip and UpdateQuantities. Only StartHold(int)
	/// sets it.
	/// </summary>
	private int id;

	/// <summary>
	/// The list is cleared and refilled on each UpdateQuantities call rather than allocated each
	/// time.
	/// </summary>
	private List<ProductStaticData.Recipe> m_Recipes = new List<ProductStaticData.Recipe>();

	protected override void ShowTooltip(GameObject target = null)
	{
		ProductStaticData productStaticData = ProductStaticData.Get(this.id);

		this.background.enabled = true;
		if((bool) this.m_Text) this.m_Text.gameObject.SetActive(true);
		if((bool) this.productGroup) this.productGroup.SetActive(true);

		MillStaticData millStaticData = MillStaticData.GetByUniqueId(productStaticData.millUniqueId);
		// A product with no mill gets an empty key here.
		string fromText = null == millStaticData ? string.Empty : millStaticData.nameKey;
		string name = this.showName ? TextManager.Instance.GetText(productStaticData.nameKey) : string.Empty; // "Name"
		string from = this.showFromInfo ? TextManager.Instance.GetText(fromText) : string.Empty; // "You can obtain from..."
		string time = this.showTimeInfo ? TimeFormatter.GetMostSignificantValuesFromRawTime(productStaticData.timeSeconds) : string.Empty; // "Time"

		string fixedText = string.Empty;

		// With a separate name label, the name goes there and fixedText starts empty. Otherwise
		// the name becomes the first line of fixedText, and that line is blank when showName is
		// off.
		if(null != this.separateNameText)
		{
			this.separateNameText.text = name;
			this.separateNameText.gameObject.SetActive(true);
			fixedText = string.Empty;
		}
		else
		{
			fixedText = string.Format("{0}\n", name);
		}

		// Only one info line is added, in priority order. Unlock level beats everything else. When
		// both are on, from and time are combined. Otherwise whichever single flag is on is used.
		// For example, from and time on with unlock level off uses
		// "popup-product-get_from_in_time".
		if(this.showUnlockLevel)
		{
			fixedText += TextManager.Instance.GetText("tooltip-product-unlock" ,ProgressionModel.Instance.GetUnlockLevel(GameConfig.Instance.products[this.id]));
		}
		else if(this.showFromInfo && this.showTimeInfo)
		{
			fixedText += TextManager.Instance.GetText("popup-product-get_from_in_time", from, time);
		}
		else if(this.showTimeInfo)
		{
			fixedText += TextManager.Instance.GetText("popup-product-get_in_time", time);
		}
		else if(this.showFromInfo)
		{
			fixedText += TextManager.Instance.GetText("popup-product-get_from", from);
		}

		if(this.showInventoryQty)
		{
			int itemQty = Inventory.Instance.GetItemQuantity(this.id);
			// The owned count is appended on its own line using a literal English format.
			fixedText = fixedText + "\n" + string.Format("You have: {0}", itemQty);
		}

		if((bool) this.m_Text)
		{
			this.m_Text.text = fixedText;
		}

		if(this.showIngredients)
		{
			this.UpdateQuantities();
		}
		else
		{
			// Without ingredients, only the child named ResourceSlot0 is updated, to show the
			// product's own icon. Other slots keep their previous state.
			Transform slot = this.transform.FindChild("ResourceSlot0");
			if(slot != null)
			{
				slot.gameObject.SetActive(true);
				Sprite sprite = Resources.Load<Sprite>(productStaticData.iconName);
				slot.GetComponentInChildren<Image>().sprite = sprite;
			}
		}
	}

	private Transform GetProductTransform(int index)
	{
		// Out-of-range indexes return null. This is what ends both loops in UpdateQuantities.
		if(0 > index || this.products.Length <= index) return null;
		return this.products[index];
	}

	public void UpdateQuantities()
	{
		ProductStaticData productStaticData = ProductStaticData.Get(this.id);

		int transformIndex = 0;
		this.m_Recipes.Clear();
		productStaticData.GetRecipesList(this.m_Recipes);
		Transform t = null;
		// i holds the recipe count and index counts up. When the slots run out, later recipes are
		// skipped without advancing transformIndex.
		for (int i = this.m_Recipes.Count, index = 0; i > index; index++)
		{
			ProductStaticData.Recipe recipe = this.m_Recipes[index];
			t = this.GetProductTransform(transformIndex);
			if (null == t) continue;

			t.gameObject.SetActive(true);

			int itemId = recipe.typeId;
			ProductStaticData productIngredient = ProductStaticData.Get(recipe.typeId);

			Sprite sprite = Resources.Load<Sprite>(productIngredient.iconName);
			t.GetComponentInChildren<Image>().sprite = sprite;

			int needed = recipe.quantity;
			int keep = Inventory.Instance.GetItemQuantity(itemId);
			// The owned count sits inside a color tag and the needed count follows a slash. For
			// example, owning 2 of 5 needed shows "2/5" with the 2 in red, while owning 5 or more
			// shows it in black.
			string format = "<color={0}>" + keep + "</color>/" + needed;

			TMP_Text text = t.GetComponentInChildren<TMP_Text>();
			if((bool) text)
			{
				Color color = keep < needed ? Color.red : Color.black;
				text.text = string.Format(format, color.ToHex(true));
			}

			++transformIndex;
		}

		// Slots left after the last filled one are hidden, up to the end of products, so fewer
		// ingredients than last time leave no stale entries.
		while ((bool) (t = this.GetProductTransform(transformIndex)))
		{
			t.gameObject.SetActive(false);
			transformIndex++;
		}
	}

	public void StartHold(int productId)
	{
		// The id is stored after the base StartHold(null) call returns.
		this.StartHold(null);
		this.id = productId;
	}

	public override void StopHold()
	{
		base.StopHold();
	}
}
