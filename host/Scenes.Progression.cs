// The progression popups' prefabs, as their prefab files hold them: the level-up popup's reward slot
// (Resources/LevelUpResourceSlot: an "Icon" image carrying the product and the plain tooltip triggers, both off
// until LevelUpPopup.SetReward turns one on, and a "Text" label). Set on the prefab templates themselves, so
// every copy has them. Their tooltips (the inventory window's and the level-up popup's) carry the background image
// they show; the inventory's items and the hotel progress popup's bar.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		static void ProgressionPrefabs()
		{
			GameObject slot = Resources.Load<GameObject>("LevelUpResourceSlot");
			if (slot.transform.Find("Icon") == null)
			{
				GameObject icon = AssetChild(slot, "Icon");
				Add<UnityEngine.UI.Image>(icon);
				foreach (string trigger in new[] { "TooltipTrigger", "ProductTooltipTrigger" })
				{
					var behaviour = Add(icon, trigger) as Behaviour;
					if (behaviour != null)
						behaviour.enabled = false;
				}
				Add(AssetChild(slot, "Text"), "TMPro.TMP_Text");
			}

			// The tooltips the inventory window and the level-up popup hold: each shows its background image.
			GameObject inventory = Prefab("InventoryWindow", "InventoryWindow");
			GameObject levelUp = Prefab("LevelUpPopup", "LevelUpPopup");
			foreach (object tooltip in new[] { Get(Comp(inventory, "InventoryWindow"), "m_TooltipPopup"), Get(Comp(inventory, "InventoryWindow"), "m_BasicTooltipPopup"),
				Get(Comp(levelUp, "LevelUpPopup"), "productTooltip"), Get(Comp(levelUp, "LevelUpPopup"), "basicTooltip") })
			{
				if (tooltip is Component c)
					Add<UnityEngine.UI.Image>(c.gameObject);
			}
			InventoryPrefabs(Comp(inventory, "InventoryWindow"));
			HotelProgressPrefab();
		}

		const int RecipeIngredients = 2, HotelStars = 5;

		/// <summary>The inventory window's product tooltip shows the product's name, time and ingredients: a slot (an
		/// image and its count) for each of a recipe's ingredients (products ingredient1, 2), in its product group. An
		/// item's tooltip trigger holds no canvas: the tooltip opens where the window holds it.</summary>
		static void InventoryPrefabs(Component window)
		{
			Component tooltip = Get(window, "m_TooltipPopup") as Component;
			if (tooltip == null || Get(tooltip, "products") is Array { Length: > 0 })
				return;
			foreach (string show in new[] { "showName", "showTimeInfo", "showIngredients" })
				Set(tooltip, show, true);
			var slots = new List<Transform>();
			for (int i = 0; i < RecipeIngredients; i++)
			{
				GameObject slot = AssetChild((GameObject)Get(tooltip, "productGroup"), "Ingredient" + i);
				Add<UnityEngine.UI.Image>(slot);
				Add(AssetChild(slot, "Text"), "TMPro.TMP_Text");
				slots.Add(slot.transform);
			}
			Set(tooltip, "products", slots);
			Component trigger = Get(Comp(Prefab("InventoryItem", "InventoryItem"), "InventoryItem"), "m_TooltipTouchTrigger") as Component;
			if (Get(trigger, "canvas") is Component canvas)
				UnityEngine.Object.DestroyImmediate(canvas.gameObject);
			Set(trigger, "canvas", null);
		}

		/// <summary>The hotel progress popup: a rating text and an item widget for each step of its bar, the zero-star
		/// start and one a star (GameConfig.MAX_HOTEL_STARS).</summary>
		static void HotelProgressPrefab()
		{
			GameObject prefab = Prefab("HotelProgressPopup", "HotelProgressPopup");
			Component popup = prefab != null ? Comp(prefab, "HotelProgressPopup") : null;
			if (popup == null || Get(popup, "m_ItemWidgets") is Array { Length: > 0 })
				return;
			var texts = new List<Component>();
			var widgets = new List<Component>();
			for (int i = 0; i <= HotelStars; i++)
			{
				texts.Add(Add(AssetChild(prefab, "Rating" + i), "TMPro.TMP_Text"));
				Component widget = Add(AssetChild(prefab, "Step" + i), "HotelProgressItemWidget");
				Fill(widget);
				widgets.Add(widget);
			}
			Set(popup, "m_ProgressDiamondTexts", texts);
			Set(popup, "m_ItemWidgets", widgets);
		}
	}
}
