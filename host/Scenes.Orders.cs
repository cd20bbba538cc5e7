// Room service (orders), as the order overlay's prefab holds it: the bonus bar is one object that the overlay and
// the room service controller both reference, its slider is the UIElementSlider beside it, and the mystery box it
// opens is a panel with a close button (`click MysteryBox` closes it). The popups the overlay opens (refresh,
// missing items) are prefabs, as the shared BuyMissingResourcesPopup is.
using UnityEngine;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		static void OrderViews(Component roomService, Component overlay, Transform canvas)
		{
			Component bonus = Get(overlay, "bonusReward") as Component;
			if (roomService == null || bonus == null)
				return;
			Set(roomService, "m_BonusRewardController", bonus);
			Set(bonus, "slider", Comp(bonus.gameObject, "UIElementSlider"));

			GameObject box = Obj("MysteryBox", canvas);
			Component mysteryBox = Add(box, "MysteryBoxController");
			GameObject panel = Obj("MysteryBoxPanel", box.transform, active: false);
			Set(mysteryBox, "m_Panel", panel);
			Set(mysteryBox, "m_RewardsText", Add(Obj("Rewards", panel.transform), "TMPro.TMP_Text"));
			Set(mysteryBox, "m_CloseButton", Add<UnityEngine.UI.Button>(box));
			Set(bonus, "mysteryBoxController", mysteryBox);

			Set(overlay, "popup", Comp(Prefab("DeleteRefreshPopup", "DeleteRefreshPopup"), "DeleteRefreshPopup"));
			Set(overlay, "missingResourcesPopupPrefab", Comp(Prefab("BuyMissingResourcesPopup", "BuyMissingResourcesPopup"), "BuyMissingResourcesPopup"));
			StatusIndicatorPrefab();
		}

		/// <summary>The badge over a room (RoomOverviewController's RoomServiceStatusUI): its status images and marks
		/// (each a child of its own), those the indicator shows one at a time starting hidden as the prefab holds them.</summary>
		static void StatusIndicatorPrefab()
		{
			GameObject prefab = Prefab("RoomServiceStatusIndicator", "RoomServiceStatusUI");
			if (prefab == null)
				return;
			foreach (string hidden in new[] { "orderStatus", "recoveryStatus", "rewardStatus", "checkoutStatus", "deliveryStatus", "mask", "highlight" })
				prefab.transform.Find(hidden).gameObject.SetActive(false);
		}
	}
}
