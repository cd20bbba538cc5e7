// The progression popups' prefabs, as their prefab files hold them: the level-up popup's reward slot
// (Resources/LevelUpResourceSlot: an "Icon" image carrying the product and the plain tooltip triggers, both off
// until LevelUpPopup.SetReward turns one on, and a "Text" label). Set on the prefab templates themselves, so
// every copy has them. Their tooltips (the inventory window's and the level-up popup's) carry the background image
// they show.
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
		}
	}
}
