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

		/// <summary>The badge over a room (RoomOverviewController's RoomServiceStatusUI): an image of its own for each
		/// status, each starting hidden as the prefab holds them (the indicator shows one at a time), and the gauge.</summary>
		static void StatusIndicatorPrefab()
		{
			GameObject prefab = Prefab("RoomServiceStatusIndicator", "RoomServiceStatusUI");
			Component indicator = prefab != null ? Comp(prefab, "RoomServiceStatusIndicator") : null;
			if (indicator == null || prefab.transform.Find("deliveryStatus") != null)
				return;
			foreach (string image in new[] { "orderStatus", "recoveryStatus", "rewardStatus", "checkoutStatus", "deliveryStatus", "progressGauge", "completionBG" })
				Set(indicator, image, Add<UnityEngine.UI.Image>(AssetChild(prefab, image)));
			foreach (string part in new[] { "mask", "highlight", "timerHand" })
				Set(indicator, part, AssetChild(prefab, part));
			foreach (string hidden in new[] { "orderStatus", "recoveryStatus", "rewardStatus", "checkoutStatus", "deliveryStatus", "mask", "highlight" })
				prefab.transform.Find(hidden).gameObject.SetActive(false);
		}
	}
}
