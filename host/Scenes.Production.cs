// Production (J20-J24): the village house's unlock and camera pose, and the mill prefabs the basement builds from
// (mills_serial / mills_parallel prefab_name): the mill with its unlock, touch and view controller prefab, whose
// slots, their buy buttons, drop targets and recipe menu are wired as the prefab holds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		const int MillMenuItems = 6;

		/// <summary>The village house costs nothing and takes no time (mills_base): it opens as soon as its level is
		/// reached. The zoom camera's pose sits under it.</summary>
		static void VillageHouse(GameObject house, Component unlock)
		{
			Set(unlock, "validStates", new[] { "NOT_UNLOCKABLE", "UNLOCKED" });
			Add(Obj("CameraAnchor", house.transform, 0f, 1.5f, 0f), "CameraConfiguration");
		}

		/// <summary>The trading post beside the hotel: a building tagged "room" whose touch manager shows its popup.</summary>
		static GameObject TradingPost()
		{
			GameObject post = Obj("TradingPost", null, 14f, 0f, 0f, tag: "room");
			Add<BoxCollider>(post).size = new Vector3(3f, 3f, 3f);
			Add(Obj("CameraAnchor", post.transform, 0f, 1.5f, 0f), "CameraConfiguration");
			Set(Add(post, "TradingTouchManager"), "popup", Resources.Load<GameObject>("TradingPopup"));
			return post;
		}

		/// <summary>The mill prefabs, one per row of mills_serial and mills_parallel, at their prefab_name.</summary>
		static void MillPrefabs()
		{
			GameObject popup = Prefab("UnlockMillsPopupManager", "UnlockMillsPopup");
			foreach (var (table, serial) in new[] { ("mills_serial", true), ("mills_parallel", false) })
			{
				foreach (var (id, prefabName) in MillRows(table))
					MillPrefab(id, prefabName, serial, popup);
			}
		}

		static IEnumerable<(int, string)> MillRows(string table)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "CSV", table + ".csv");
			if (!File.Exists(file))
				yield break;
			string[] lines = File.ReadAllLines(file);
			string[] header = lines[0].Split(',');
			int idColumn = Array.IndexOf(header, "id"), prefabColumn = Array.IndexOf(header, "prefab_name");
			foreach (string line in lines.Skip(1))
			{
				string[] cells = line.Split(',');
				if (cells.Length > Math.Max(idColumn, prefabColumn) && int.TryParse(cells[idColumn], out int id))
					yield return (id, cells[prefabColumn].Trim());
			}
		}

		/// <summary>A mill: tagged "room" with a collider for taps, its unlock (mill type and id, the construction
		/// popup), its touch manager, the zoom camera's pose, and its view controller prefab.</summary>
		static void MillPrefab(int id, string prefabName, bool serial, GameObject popup)
		{
			GameObject mill = Prefab(serial ? "SerialMillController" : "ParallelMillController", prefabName);
			if (mill == null || ReferenceEquals(Get(Comp(mill, "UnlockRoomManager"), "popup"), popup))
				return; // built by an earlier load of the scene
			mill.tag = "room";
			Component unlock = Add(mill, "UnlockRoomManager");
			Set(unlock, "roomType", serial ? "SERIAL_MILL" : "PARALLEL_MILL");
			Set(unlock, "roomLocalId", id);
			Set(unlock, "popup", popup);
			Add(mill, "MillTouchManager");
			var collider = Add<BoxCollider>(mill);
			collider.size = new Vector3(3f, 3f, 3f);
			Add(AssetChild(mill, "CameraAnchor"), "CameraConfiguration");
			Component controller = Comp(mill, serial ? "SerialMillController" : "ParallelMillController");
			Set(controller, "m_SlotCategory", prefabName);
			// The view is a prefab of its own, not a part of the mill (the plain view made one under it).
			if (Get(controller, "m_ViewControllerPrefab") is Component made)
				made.transform.SetParent(null);
			Set(controller, "m_ViewControllerPrefab", MillView(prefabName + "_view", serial));
			Fill(controller);
		}

		/// <summary>A mill's view: its slots (slot1..3 of the mill's table) with their drop targets, and the recipe
		/// menu under the root shown while the mill is open; a recipe dragged over a slot finds it through the
		/// view's raycaster.</summary>
		static Component MillView(string name, bool serial)
		{
			GameObject view = Prefab(serial ? "SerialMillViewController" : "ParallelMillViewController", name);
			if (view == null)
				return null;
			Component viewController = Comp(view, serial ? "SerialMillViewController" : "ParallelMillViewController");
			Component queue = Add(view, serial ? "ChefSlotQueueController" : "CookSlotQueueController");
			Add<Canvas>(view);
			var raycaster = Add<UnityEngine.UI.GraphicRaycaster>(view);
			var slots = new List<Component>();
			var targets = new List<Component>();
			for (int i = 0; i < 3; i++)
			{
				GameObject slot = AssetChild(view, "MillSlot" + i);
				Component slotController = Add(slot, serial ? "ChefSlotController" : "CookSlotController");
				Fill(slotController);
				// The buy button sits in the group the slot shows while it can be bought (m_UnlockStateGroups by UnlockState).
				GameObject buy = AssetChild(((GameObject[])Get(slotController, "m_UnlockStateGroups"))[2], "UpgradeButton");
				Add<UnityEngine.UI.Button>(buy);
				PrefabListener(buy, slotController, "HandleUpgradeButtonClick");
				slots.Add(slotController);
				Component target = Add(slot, "SlotDragTarget");
				Set(target, "m_SlotIndex", i);
				targets.Add(target);
			}
			Set(queue, "m_SlotControllers", slots);
			Set(queue, "m_SlotTargets", targets);
			Set(queue, "m_Capacity", slots.Count);
			Fill(queue);

			GameObject root = AssetChild(view, "Root");
			root.SetActive(false);
			Set(viewController, "m_RootTransform", root.transform);
			var recipes = new List<Component>();
			for (int i = 0; i < MillMenuItems; i++)
			{
				GameObject holder = AssetChild(root, "Recipe" + i);
				Add<UnityEngine.UI.Image>(holder);
				Component recipe = Add(AssetChild(holder, "RecipeItem"), "SlotMenuItem");
				Set(recipe, "m_TargetRaycaster", raycaster);
				Fill(recipe);
				recipes.Add(recipe);
			}
			Set(viewController, "m_SlotMenuItems", recipes);
			Fill(viewController);
			return viewController;
		}
	}
}
