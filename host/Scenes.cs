// The scenes the game loads, built the way their scene files would hold them: the objects the code looks up, the
// inspector values it reads, the references between them. Every other reference is a plain view (Wire.Fill).
// Layout: the hotel stands in the plane z = 0, one floor every 4 units up (lobby at 0), rooms 6 units apart, the
// basement below; the main camera looks at it along +z from z = -40.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		public const string Boot = "Boot";
		public const string Hotel = "Hotel";

		const float FloorHeight = 4f;

		/// <summary>Guest rooms by floor, as their ids stand in the room data (guest_rooms room_id).</summary>
		static readonly int[][] s_RoomsByFloor = { new int[0], new[] { 1, 2 }, new[] { 3, 4 } };

		const int BasementSlots = 4;
		const int QueuePositions = 6;

		public static void Register()
		{
			SceneManager.Register(Boot, () => Build(BuildBoot));
			SceneManager.Register(Hotel, () => Build(BuildHotel));
			foreach (string scene in TutorialScenes())
				SceneManager.Register(scene, () => Build(() => BuildTutorial(scene)));
		}

		static void Build(Func<List<GameObject>> builder)
		{
			BeginScene();
			EndScene(builder());
		}

		/// <summary>The tutorial scenes named by the tutorials tables (column "scene"), as the build settings list them.</summary>
		static IEnumerable<string> TutorialScenes()
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "CSV");
			if (!Directory.Exists(folder))
				return Enumerable.Empty<string>();
			var scenes = new HashSet<string>();
			foreach (string file in Directory.GetFiles(folder, "tutorials*.csv"))
			{
				string[] lines = File.ReadAllLines(file);
				if (lines.Length == 0)
					continue;
				int column = Array.IndexOf(lines[0].Split(','), "scene");
				foreach (string line in lines.Skip(1))
				{
					string[] cells = line.Split(',');
					if (column >= 0 && column < cells.Length && cells[column].Trim().Length > 0)
						scenes.Add(cells[column].Trim());
				}
			}
			return scenes;
		}

		// --- Boot ---

		/// <summary>Inspector values of prefabs (Resources plain views) that the code reads and a plain view leaves
		/// empty: set on the prefab itself, so every copy has them.</summary>
		static void PrefabValues()
		{
			// The loading screen picks one of its loading images at random.
			GameObject loadingPrefab = Prefab("LoadingUI", "LoadingUI");
			Component loading = loadingPrefab != null ? Comp(loadingPrefab, "LoadingUI") : null;
			if (loading != null && Get(loading, "m_LoadingSprites") is System.Collections.IList { Count: 0 } sprites)
				sprites.Add(Resources.Load<Sprite>("loading_image"));
			RoomStructures();
		}

		/// <summary>The room structure prefabs (RoomMeshController's room_structure1..5): the three walls the
		/// painting manager takes (right, left, back) and the room's collider.</summary>
		static void RoomStructures()
		{
			for (int i = 1; i <= 5; i++)
			{
				GameObject prefab = Prefab("RoomPieceRefs", "room_structure" + i);
				Component refs = prefab != null ? Comp(prefab, "RoomPieceRefs") : null;
				if (refs == null || Get(refs, "m_WallRenderers") is Array { Length: > 0 })
					continue;
				var walls = new List<MeshRenderer>();
				for (int w = 0; w < 3; w++)
				{
					GameObject wall = AssetChild(prefab, "Wall" + w);
					wall.layer = LayerMask.NameToLayer("RoomWall");
					walls.Add(Add<MeshRenderer>(wall));
				}
				Set(refs, "m_WallRenderers", walls);
				var collider = Add<BoxCollider>(AssetChild(prefab, "RoomCollider"));
				collider.size = new Vector3(5f, 3.5f, 3f);
				collider.center = new Vector3(0f, 1.75f, 0f);
				Set(refs, "m_RoomCollider", collider);
			}

			// A room's overview panel (RoomOverviewController's OverViewUI): its style meter's five stars, each a
			// fill image inside a frame image, and the four radial style bars.
			GameObject overview = Prefab("OverviewRoomUI", "OverViewUI");
			Component meter = overview != null ? Get(Comp(overview, "OverviewRoomUI"), "m_StyleMeterController") as Component : null;
			if (meter != null && Get(meter, "m_StarProgressBars") is Array stars && stars.Length > 0 && stars.GetValue(0) == null)
			{
				var fills = new List<UnityEngine.UI.Image>();
				for (int s = 0; s < stars.Length; s++)
				{
					GameObject frame = AssetChild(meter.gameObject, "Star" + s);
					Add<UnityEngine.UI.Image>(frame);
					fills.Add(Add<UnityEngine.UI.Image>(AssetChild(frame, "Fill")));
				}
				Set(meter, "m_StarProgressBars", fills);
				Fill(meter);
			}
		}

		static List<GameObject> BuildBoot()
		{
			PrefabValues();
			GameObject config = Obj("GameConfig");
			Component gameConfig = Add(config, "GameConfig");
			Set(gameConfig, "roomsPerFloor", 2);
			Set(gameConfig, "totalFloors", s_RoomsByFloor.Length - 1);
			Set(gameConfig, "minZoom", 15f);
			Set(gameConfig, "maxZoom", 70f);
			Set(gameConfig, "simulateLowFps", false);

			GameObject sdk = Obj("ValleMexController");
			Component controller = Add(sdk, "ValleMexController");
			Type configType = GameType("ValleMex.Unity.ValleMexConfiguration");
			if (configType != null)
			{
				ScriptableObject sdkConfig = ScriptableObject.CreateInstance(configType);
				sdkConfig.name = "ValleMexConfiguration";
				Set(sdkConfig, "KingAppId", "hotel");
				Set(sdkConfig, "ClientVersion", "0.1");
				Set(controller, "Config", sdkConfig);
			}

			GameObject init = Obj("GameInit");
			Component gameInit = Add(init, "GameInit");
			Set(gameInit, "m_NextScene", Hotel);

			GameObject console = Obj("UberAppConsole");
			var window = Add(console, "UberLoggerAppWindow") as Behaviour;
			if (window != null)
				window.enabled = false;

			return new List<GameObject> { config, sdk, init, console };
		}

		// --- Hotel ---

		static List<GameObject> BuildHotel()
		{
			var roots = new List<GameObject>();

			// The scene controller comes first: its Awake resets the game's statics before the others register.
			GameObject loop = Obj("GameLoop", tag: "scene_controller");
			Component gameLoop = One(loop, "GameLoop");
			roots.Add(loop);

			// Cameras
			GameObject mainCamera = Obj("Main Camera", null, 0f, FloorHeight, -40f, tag: "MainCamera");
			Camera worldCamera = Add<Camera>(mainCamera);
			Add(mainCamera, "CameraHelper");
			Add<AudioListener>(mainCamera);
			GameObject zoomCamera = Obj("RoomZoomCamera", null, 0f, FloorHeight, -20f, active: false);
			Camera roomCamera = Add<Camera>(zoomCamera);
			Add<AudioListener>(zoomCamera);
			GameObject fade = Obj("DarkFade", null, 0f, FloorHeight, -19f);
			Add<MeshRenderer>(fade);
			roots.AddRange(new[] { mainCamera, zoomCamera, fade });

			// Waypoints the characters walk: arrival, the station, the queue in front of the hotel, the lobby,
			// the elevator shaft and one point in front of each guest room.
			GameObject waypoints = Obj("Waypoints");
			roots.Add(waypoints);
			var wp = new Dictionary<string, Component>();
			Component Point(string name, float x, float y, string type)
			{
				Component w = Add(Obj(name, waypoints.transform, x, y, -1f), "Waypoint");
				Set(w, "type", type);
				wp[name] = w;
				return w;
			}
			Point("WP_Arrival", -16f, 0f, "BASIC");
			Point("WP_Station", -10f, 0f, "BASIC");
			for (int i = 0; i < QueuePositions; i++)
				Point("WP_Queue" + i, -9f + i, -0.5f, "BASIC");
			Point("WP_Lobby", 0f, 0f, "BASIC");
			for (int floor = 0; floor < s_RoomsByFloor.Length; floor++)
				Point("WP_Elevator" + floor, 9f, floor * FloorHeight, "ELEVATOR");
			for (int floor = 1; floor < s_RoomsByFloor.Length; floor++)
			{
				for (int i = 0; i < s_RoomsByFloor[floor].Length; i++)
					Point("WP_Room" + s_RoomsByFloor[floor][i], RoomX(i), floor * FloorHeight, "ROOM");
			}
			void Link(string a, string b)
			{
				if (!wp.ContainsKey(a) || !wp.ContainsKey(b))
					return;
				foreach (var (from, to) in new[] { (a, b), (b, a) })
				{
					var list = ((Array)Get(wp[from], "neighbours") ?? Array.CreateInstance(wp[from].GetType(), 0)).Cast<Component>().ToList();
					list.Add(wp[to]);
					Set(wp[from], "neighbours", list);
				}
			}
			Link("WP_Arrival", "WP_Station");
			for (int i = 0; i < QueuePositions; i++)
				Link("WP_Station", "WP_Queue" + i);
			Link("WP_Station", "WP_Lobby");
			Link("WP_Lobby", "WP_Elevator0");
			for (int floor = 1; floor < s_RoomsByFloor.Length; floor++)
			{
				Link("WP_Elevator" + (floor - 1), "WP_Elevator" + floor);
				foreach (int room in s_RoomsByFloor[floor])
					Link("WP_Elevator" + floor, "WP_Room" + room);
			}

			// The hotel: HotelManager over its floors (index 0 is the lobby), each floor over its rooms.
			GameObject hotel = Obj("Hotel");
			roots.Add(hotel);
			Component hotelManager = One(hotel, "HotelManager");
			var levels = new List<Component>();
			for (int floor = 0; floor < s_RoomsByFloor.Length; floor++)
			{
				GameObject level = Obj(floor == 0 ? "Lobby" : "Floor" + floor, hotel.transform, 0f, floor * FloorHeight, 0f);
				Component levelController = Add(level, "HotelLevelController");
				Set(levelController, "m_RoofTransform", Obj("Roof", level.transform, 0f, FloorHeight, 0f).transform);
				var rooms = new List<Component>();
				for (int i = 0; i < s_RoomsByFloor[floor].Length; i++)
					rooms.Add(GuestRoom(level.transform, s_RoomsByFloor[floor][i], RoomX(i)));
				Set(levelController, "m_RoomControllers", rooms);
				levels.Add(levelController);
			}
			Set(hotelManager, "m_LevelControllers", levels);
			RoofClips(levels, hotelManager);
			roots.Add(Obj("mist_cover_01", null, 0f, 2 * FloorHeight, -2f));
			roots.Add(Obj("mist_cover_02", null, 0f, 3 * FloorHeight, -2f));

			// Tappable world objects: the expand icon over the hotel and the wishing well beside it.
			// The handler sits under the hotel: it finds the HotelManager with GetComponentInParent.
			GameObject expandHandler = Obj("TapExpandHotelHandler", hotel.transform);
			Component expand = One(expandHandler, "TapExpandHotelHandler");
			GameObject well = Obj("WishingWell", null, -14f, 0f, 0f);
			Component wishingWell = One(well, "WishingWellController");
			Set(wishingWell, "cameraTarget", well.transform);
			Set(expand, "m_WishingWellController", wishingWell);
			Set(wishingWell, "unlockWishingWellPopUpPrefab", Prefab("UnlockWishingWell", "UnlockWishingWellPopUp"));
			GameObject wishingWellUI = Prefab("GachaController", "WishingWellUI");
			Tappable(well, _ => Call(wishingWell, "ShowPopup", wishingWellUI));
			GameObject expandIcon = Obj("ExpandIcon", null, 0f, 2 * FloorHeight, -1f);
			Tappable(expandIcon, go => Call(expand, "HandleExpandIcon_OnTapped", go));
			HotelPrefabs();
			Fill(expand);
			Fill(wishingWell);
			roots.AddRange(new[] { well, expandIcon });

			// The basement: the village house and the slots mills are built on.
			GameObject basement = Obj("Basement", null, 0f, -FloorHeight, 0f);
			roots.Add(basement);
			Component basementManager = One(basement, "HotelBasementManager");
			Set(basementManager, "m_CameraAnchor", Obj("BasementCameraAnchor", basement.transform, 0f, 0f, -20f, tag: "basement_camera_anchor").transform);
			Component village = Village(basement.transform);
			Set(basementManager, "m_VillageControllers", village != null ? new List<Component> { village } : new List<Component>());
			var slots = new List<Component>();
			var anchors = new List<Component>();
			var highlights = new List<Component>();
			for (int i = 0; i < BasementSlots; i++)
			{
				GameObject slot = Obj("Slot" + i, basement.transform, -6f + 4f * i, 0f, 0f, tag: "room");
				slot.layer = LayerMask.NameToLayer("basement_slot");
				Add<BoxCollider>(slot).size = new Vector3(3f, 3f, 3f);
				slots.Add(slot.transform);
				anchors.Add(Obj("Anchor", slot.transform).transform);
				highlights.Add(Add<MeshRenderer>(Obj("Highlight", slot.transform)));
			}
			Set(basementManager, "m_SlotTransforms", slots);
			Set(basementManager, "m_SlotAnchorRefs", anchors);
			Set(basementManager, "m_SlotHighlightRenderers", highlights);
			Set(hotelManager, "m_HotelBasementManager", basementManager);

			// Characters: the guests' root and the bellhop.
			GameObject characters = Obj("Characters");
			roots.Add(characters);
			GameObject bellhop = Obj("Bellhop", characters.transform, 0f, 0f, -1f);
			Component navigation = Add(bellhop, "CharacterNavigation");
			Set(navigation, "startingWaypoint", wp.GetValueOrDefault("WP_Lobby"));
			Set(navigation, "speed", 4);
			Component bellhopController = One(bellhop, "BellhopController");
			Set(bellhopController, "bellhop", bellhop);
			Set(bellhopController, "startingWaypoint", wp.GetValueOrDefault("WP_Lobby"));
			Set(bellhopController, "navigation", navigation);
			Set(bellhopController, "SpeechBubblePrefab", SpeechBubble());
			Add<SpriteRenderer>(Obj("itemheld", bellhop.transform, 0f, 1f, 0f));
			Set(bellhopController, "itemheld", bellhop.transform.Find("itemheld").GetComponent<SpriteRenderer>());

			GuestPrefabs();
			ProgressionPrefabs();
			DecoPrefabs();
			MillPrefabs();
			roots.Add(TradingPost());

			// The guest queue in front of the hotel.
			GameObject telegrams = Obj("TelegramController");
			roots.Add(telegrams);
			Component telegramController = One(telegrams, "TelegramController");
			Set(telegramController, "ArrivalWaypoint", wp.GetValueOrDefault("WP_Arrival"));
			Set(telegramController, "StationWaypoint", wp.GetValueOrDefault("WP_Station"));
			Set(telegramController, "m_GuestQueuePositions", Enumerable.Range(0, QueuePositions).Select(i => wp.GetValueOrDefault("WP_Queue" + i)).Where(w => w != null).ToList());
			Set(telegramController, "m_CharacterRoot", characters.transform);
			Set(telegramController, "anchor", telegrams);

			// Scene controllers without UI.
			GameObject npc = Obj("NPCHotelSceneController");
			Component npcScene = One(npc, "NPCHotelSceneController");
			GameObject clouds = Obj("CameraClouds", mainCamera.transform, 0f, 0f, 1f);
			Component cloudsController = One(clouds, "CameraCloudsController");
			GameObject touch = Obj("HotelTouchManager");
			Component hotelTouch = One(touch, "HotelTouchManager");
			GameObject data = Obj("PlayerDataManager");
			Component playerData = One(data, "PlayerDataManager");
			roots.AddRange(new[] { npc, touch, data });

			// UI
			GameObject canvas = Obj("Canvas");
			roots.Add(canvas);
			Add<Canvas>(canvas);
			Component hud = Hud(canvas.transform, out GameObject overview);
			Component overviewController = Comp(overview, "OverviewUIController");
			Component roomService = One(Obj("RoomServiceController", canvas.transform), "RoomServiceController");
			Component overlay = RoomServiceOverlay(canvas.transform);
			Set(overlay, "bellhopController", bellhopController);
			Set(roomService, "m_RoomServerOverlayController", overlay);
			OrderViews(roomService, overlay, canvas.transform);
			Component decoInventory = One(Obj("DecoInventoryManager", canvas.transform), "DecoInventoryManager");
			Component icons = One(Obj("ResourceIconsManager", canvas.transform), "ResourceIconsManager");
			Set(icons, "mainCamera", worldCamera);
			if (icons != null)
				Add(icons.gameObject, "CollectIconRaycaster");
			Component popups = One(Obj("PopUpController", canvas.transform), "PopUpController");
			if (popups != null)
			{
				Add<UnityEngine.UI.Image>(popups.gameObject);
				GameObject close = Obj("PopupCloseButton", popups.transform);
				OnClick(close, () => Call(popups, "DismissPopup"));
				Set(popups, "closeBtn", close);
			}
			GameObject floating = Obj("FloatingFeedbackText", canvas.transform);
			Component floatingText = One(floating, "FloatingFeedbackTextManager");
			Component reward = One(Obj("RewardCollectionEffect", canvas.transform), "RewardCollectionEffect");
			Component presentation = One(Obj("PresentationQueue", canvas.transform), "PresentationQueue");
			Component tutorialActions = One(Obj("TutorialGameActions", canvas.transform), "TutorialGameActions");
			Set(tutorialActions, "worldCamera", worldCamera);
			Set(tutorialActions, "roomCamera", roomCamera);
			Set(tutorialActions, "gameLoop", gameLoop);
			Component cheats = One(Obj("CheatsManager", canvas.transform), "CheatsManager");
			GameObject cheatsButton = Obj("CheatsTrigger", canvas.transform);
			OnClick(cheatsButton, Add(cheatsButton, "CheatsTrigger"), "OnClick");
			SettingsScene(canvas.transform, cheats);

			// The telegram icon over the guest queue (it flies to the HUD's button as a telegram is put away) is an
			// object of its own; the badge and its counter sit on the HUD's button.
			GameObject telegramIcon = Obj("TelegramIcon", telegrams.transform);
			Add<UnityEngine.UI.Image>(telegramIcon);
			Set(telegramController, "TelegramIcon", telegramIcon);
			if (Get(hud, "telegramButton") is GameObject telegramButton)
			{
				Set(telegramController, "Badge", Add<UnityEngine.UI.Image>(Obj("Badge", telegramButton.transform)).gameObject);
				Set(telegramController, "counter", Add(Obj("counter", telegramButton.transform), "TMPro.TMP_Text"));
			}

			Set(hotelTouch, "m_HotelCamera", worldCamera);
			Set(hotelTouch, "m_RoomZoomCamera", roomCamera);
			Set(hotelTouch, "m_MainCamAudioListener", mainCamera.GetComponent<AudioListener>());
			Set(hotelTouch, "m_RoomZoomAudioListener", zoomCamera.GetComponent<AudioListener>());
			Set(hotelTouch, "fadeDarkRenderer", fade.GetComponent<MeshRenderer>());
			Set(hotelTouch, "HUD", canvas);
			Set(hotelTouch, "m_HudManager", hud);
			Set(hotelTouch, "minZoom", 15f);
			Set(hotelTouch, "maxZoom", 70f);
			// What the room zoom camera draws: a zoomed-in mill or village (Kitchen) and a room's inside.
			Set(hotelTouch, "m_RoomCameraCullingMask", (LayerMask)LayerMask.GetMask("Kitchen", "RoomWall", "RoomFloor", "RoomCeiling", "RoomDoor", "deco_grid", "deco_wall", "deco_carpet", "deco_ceil", "prop_box"));

			Set(gameLoop, "cheatsManager", cheats);
			Set(gameLoop, "iconsManager", icons);
			Set(gameLoop, "hudManager", hud);
			Set(gameLoop, "hotelTouchManager", hotelTouch);
			Set(gameLoop, "playerDataManager", playerData);
			Set(gameLoop, "hotelManager", hotelManager);
			Set(gameLoop, "hotelBasementManager", basementManager);
			Set(gameLoop, "overviewController", overviewController);
			Set(gameLoop, "roomserviceController", roomService);
			Set(gameLoop, "decoInventoryManager", decoInventory);
			Set(gameLoop, "npcSceneController", npcScene);
			Set(gameLoop, "cameraCloudsController", cloudsController);
			Set(gameLoop, "worldCamera", worldCamera);

			// Everything else each of them reads is a plain view.
			foreach (Component c in new[] { gameLoop, hotelTouch, playerData, npcScene, cloudsController, telegramController, bellhopController,
				roomService, overlay, decoInventory, icons, popups, floatingText, reward, presentation, tutorialActions, cheats, overviewController })
				Fill(c);
			MetaScene(hud, cheats);
			return roots;
		}

		// The overlay holds six item slots: ShowOrderDetails hides the ones past the order's items up to six.
		const int OrderItems = 6;

		/// <summary>The order overlay: its canvas, a slot per order item (image, tick, amount, tooltip), the order and
		/// recovery detail groups, and the bonus bar's slider.</summary>
		static Component RoomServiceOverlay(Transform canvas)
		{
			GameObject go = Obj("RoomServiceOverlay", canvas);
			Add<Canvas>(go);
			Component overlay = One(go, "RoomServiceOverlayController");
			if (overlay == null)
				return null;
			var slots = new List<GameObject>();
			for (int i = 0; i < OrderItems; i++)
			{
				GameObject slot = Obj("OrderItem" + i, go.transform);
				Add<UnityEngine.UI.Image>(slot);
				Add(slot, "DraggableProductTooltipTrigger");
				Add<UnityEngine.UI.Image>(Obj("ResourceImage", slot.transform));
				Obj("TickMark", slot.transform);
				Add(Obj("Amount", slot.transform), "TMPro.TMP_Text");
				slots.Add(slot);
			}
			Set(overlay, "orderResourceSlot", slots);
			Set(overlay, "orderDetailsElements", new List<GameObject> { Obj("OrderDetails", go.transform) });
			Set(overlay, "recoveryDetailsElements", new List<GameObject> { Obj("RecoveryDetails", go.transform) });
			GameObject bonus = Obj("BonusReward", go.transform);
			Add(bonus, "UIElementSlider");
			Set(overlay, "bonusReward", Add(bonus, "BonusRewardController"));
			Fill(Comp(bonus, "BonusRewardController"));
			return overlay;
		}

		/// <summary>A TappableComponent whose tap event calls the handler (its persistent listener).</summary>
		static void Tappable(GameObject go, Action<GameObject> handler)
		{
			Add<BoxCollider>(go).size = new Vector3(2f, 2f, 2f);
			Component tappable = Add(go, "TappableComponent");
			if (tappable == null)
				return;
			Fill(tappable);
			if (Get(tappable, "m_OnTappedEvent") is UnityEngine.Events.UnityEvent<GameObject> tapped)
				tapped.AddListener(target => handler(target));
		}

		/// <summary>The speech bubble prefab: an image with its dialogue controller.</summary>
		static GameObject SpeechBubble()
		{
			GameObject bubble = Prefab("DialogueController", "SpeechBubble");
			if (bubble != null)
				Add<UnityEngine.UI.Image>(bubble);
			return bubble;
		}

		static float RoomX(int index) => -3f + 6f * index;

		/// <summary>A guest room as the floor holds it: tagged "room", its unlock state, mesh, grid, touch, overview and
		/// unlock icon, the waypoint in front of it, the zoom camera pose and a collider for taps.</summary>
		static Component GuestRoom(Transform floor, int roomId, float x)
		{
			GameObject room = Obj("Room" + roomId, floor, x, 0f, 0f, tag: "room");
			Component unlock = Add(room, "UnlockRoomManager");
			Set(unlock, "roomType", "GUEST_ROOM");
			Set(unlock, "roomLocalId", roomId);
			GuestRoomUnlock(unlock);
			Add(room, "PaintingManager");
			Component controller = Add(room, "RoomController");
			Component mesh = Add(room, "RoomMeshController");
			Component grid = Add(room, "RoomGridRenderer");
			Component touch = Add(room, "RoomDecoTouchManager");
			Component overview = Add(room, "RoomOverviewController");
			Component icon = Add(room, "RoomUnlockIconController");
			Set(Add(room, "WaypointTarget"), "targetName", "WP_Room" + roomId);
			var collider = Add<BoxCollider>(room);
			collider.size = new Vector3(5f, 3.5f, 3f);
			collider.center = new Vector3(0f, 1.75f, 0f);
			Set(overview, "m_RoomCollider", collider);
			Add(Obj("CameraAnchor", room.transform, 0f, 1.75f, 0f), "CameraConfiguration");
			Set(icon, "m_IconAnchorTransform", Obj("IconAnchor", room.transform, 0f, 3.5f, 0f).transform);
			// The check-in icon over a room that suits the telegram being read.
			Set(Add(room, "RoomIconController"), "m_IconAnchorTransform", Obj("CheckInIconAnchor", room.transform, 0f, 3f, 0f).transform);
			foreach (Component c in new[] { unlock, mesh, grid, touch, icon, controller })
				Fill(c);
			return controller;
		}

		/// <summary>The village house (mills_base id 1) and its workstation view, a prefab holding the slot queue and
		/// the station's touch handling.</summary>
		static Component Village(Transform basement)
		{
			GameObject house = Obj("Village1", basement, -12f, 0f, 0f, tag: "room");
			Component unlock = Add(house, "UnlockRoomManager");
			Set(unlock, "roomType", "VILLAGE_HOUSE");
			Set(unlock, "roomLocalId", 1);
			VillageHouse(house, unlock);
			var collider = Add<BoxCollider>(house);
			collider.size = new Vector3(4f, 3f, 3f);
			Component village = Add(house, "VillageManager");
			if (village == null)
				return null;
			Set(village, "slotCategory", "village_house");
			GameObject view = Prefab("MillSlotQueueController", "village_house");
			if (view != null)
				VillageView(view, village);
			Set(village, "viewPrefab", view);
			Fill(unlock);
			Fill(village);
			return village;
		}

		const int VillagePages = 2, SlotsPerPage = 4, MenuItems = 12, BaseProducts = 2;

		/// <summary>The village workstation prefab: the book's head-chef pages with their production slots and drop
		/// targets (slot1..8 of mills_base) and unlock button, and the station's recipe menu.</summary>
		static void VillageView(GameObject view, Component village)
		{
			Component queue = Comp(view, "MillSlotQueueController");
			if (queue == null || Comp(view, "MillStationTouchManager") != null)
				return;
			Add<Canvas>(view);
			Add<Animator>(view); // the concierge's animation, played when the camera arrives
			var pages = new List<Component>();
			int slotIndex = 0;
			for (int p = 1; p <= VillagePages; p++)
			{
				GameObject page = AssetChild(view, "Page" + p);
				Component pageController = Add(page, "HeadChefPageController");
				Set(pageController, "m_SectionId", p);
				var slots = new List<Component>();
				var targets = new List<Component>();
				for (int i = 0; i < SlotsPerPage; i++, slotIndex++)
				{
					GameObject slot = AssetChild(page, "Slot" + slotIndex);
					Component slotController = Add(slot, "MillSlotController");
					Fill(slotController);
					slots.Add(slotController);
					Component target = Add(slot, "SlotDragTarget");
					Set(target, "m_SlotIndex", slotIndex);
					Add<BoxCollider>(slot);
					targets.Add(target);
				}
				Set(pageController, "m_SlotControllers", slots);
				Set(pageController, "m_SlotDragTargets", targets);
				Fill(pageController);
				// The page's unlock button, in the group it shows while it can be unlocked.
				GameObject unlock = AssetChild((GameObject)Get(pageController, "m_AddPageGroup"), "UnlockButton");
				Add<UnityEngine.UI.Button>(unlock);
				PrefabListener(unlock, pageController, "OnUnlockButtonPress");
				pages.Add(pageController);
			}
			Set(queue, "m_HeadChefPageControllers", pages);
			Set(queue, "m_Capacity", VillagePages * SlotsPerPage);
			// One collection stack per base product (is_base in products: wheat, eggs), each with its anchor.
			var stacks = new List<Component>();
			GameObject anchors = AssetChild(view, "StackAnchors");
			for (int i = 0; i < BaseProducts; i++)
			{
				Component stack = Add(AssetChild(view, "Stack" + i), "StackCollectionManager");
				Fill(stack);
				stacks.Add(stack);
				AssetChild(anchors, "StackAnchor" + i).transform.localPosition = new Vector3(-1f + i, 0f, -1f);
			}
			Set(queue, "m_Stacks", stacks);
			Fill(queue);

			Component station = Add(view, "MillStationTouchManager");
			Set(station, "m_ParentVillageManager", village);
			// The recipe menu, shown while the station is open; a recipe dragged over the book's slots finds them
			// through the view's raycaster.
			GameObject ui = AssetChild(view, "UI");
			ui.SetActive(false);
			Set(station, "m_UI", ui);
			var raycaster = Add<UnityEngine.UI.GraphicRaycaster>(view);
			var recipes = new List<Component>();
			for (int i = 0; i < MenuItems; i++) // a page of 11 recipes and the page button
			{
				GameObject holder = AssetChild(ui, "Recipe" + i);
				Add<UnityEngine.UI.Image>(holder);
				GameObject item = AssetChild(holder, "RecipeItem");
				Component recipe = Add(item, "MillSlotMenuItem");
				Set(recipe, "m_TargetRaycaster", raycaster);
				Fill(recipe);
				recipes.Add(recipe);
			}
			Set(station, "m_SlotMenuItems", recipes);
			Fill(station);
		}

		/// <summary>The HUD: each element the visibility manager switches, with the component and the click wiring
		/// its prefab holds. The overview screen is returned beside it (inactive until its button opens it).</summary>
		static Component Hud(Transform canvas, out GameObject overview)
		{
			GameObject root = Obj("HUD", canvas);
			Component hud = One(root, "HUDElementsVisibilityManager");
			Set(hud, "m_Canvas", Add<Canvas>(root));

			overview = Obj("OverviewUI", canvas, active: false);
			One(overview, "OverviewUIController");
			Set(hud, "overviewPanel", overview);

			GameObject Element(string field, string component = null, Transform parent = null)
			{
				GameObject go = Obj(field, parent ?? root.transform);
				if (component != null)
					Fill(One(go, component));
				Set(hud, field, go);
				return go;
			}
			// The currency bar stays in the scene while the HUD hides its two counters: the counters are its children
			// (HUDElementsVisibilityManager finds the bar from the coins' counter, CheatsManager finds it in the scene).
			GameObject currencyBar = Obj("currencyBar", root.transform);
			Component currencyPanel = One(currencyBar, "CurrencyPanel");
			Transform coins = Element("currencyPanel", parent: currencyBar.transform).transform;
			Transform gems = Element("premiumCurrencyPanel", parent: currencyBar.transform).transform;
			Set(currencyPanel, "soft1", coins);
			Set(currencyPanel, "hard", gems);
			Set(currencyPanel, "soft1Text", Add<TMPro.TMP_Text>(Obj("Text", coins)));
			Set(currencyPanel, "hardText", Add<TMPro.TMP_Text>(Obj("Text", gems)));
			Element("progressionPanel", "ProgressionPanel");
			OnClick(Element("friendsButton"), () => { });
			GameObject guestBook = Element("guestBookButton", "GuestBookButtonManager");
			OnClick(guestBook, Comp(guestBook, "GuestBookButtonManager"), "ShowPopup", Prefab("GuestBookWindow", "GuestBookWindow"));
			GameObject overviewObject = overview;
			OnClick(Element("overviewButton"), () => overviewObject.SetActive(true));
			GameObject inventory = Element("inventoryButton", "ProductsInventoryBalancePanel");
			OnClick(inventory, Comp(inventory, "ProductsInventoryBalancePanel"), "ShowProductsInventoryPanel", Prefab("InventoryWindow", "InventoryWindow"));
			GameObject telegram = Element("telegramButton");
			Add<UnityEngine.UI.Image>(telegram);
			OnClick(telegram, () =>
			{
				Call(Comp(GameObject.Find("TelegramController"), "TelegramController"), "HandleClick", TelegramPopupPrefab());
			});
			GameObject build = Element("buildMillsButton", "HUDBuildMillsButton");
			OnClick(build, hud, "ShowBuildMillsMenu");
			Element("tutorialBackdrop");
			GameObject hint = Element("hintButton", "HintButtonController");
			OnClick(hint, Comp(hint, "HintButtonController"), "onClicked");
			OnClick(Element("cameraButton"), () => { });
			GameObject settings = Element("settingsButton", "SettingsButtonManager");
			OnClick(settings, Comp(settings, "SettingsButtonManager"), "ShowPopup", Prefab("SettingsPopup", "SettingsPopup"));

			GameObject buildMenu = Obj("buildMillsMenu", root.transform);
			Add<UnityEngine.UI.ScrollRect>(Obj("ScrollRect", buildMenu.transform));
			Add(buildMenu, "BuildMillsTouchManager");
			Set(hud, "buildMillsMenu", One(buildMenu, "BuildMillsMenuWidget"));
			Fill(Comp(buildMenu, "BuildMillsMenuWidget"));
			Fill(hud);
			Single(Get(hud, "millsNavigation"));
			Component starPanel = Single(Get(hud, "hotelStarSlidingPanel"));
			if (Single(Get(starPanel, "m_HotelStarRatingWidget")) is Component stars)
			{
				stars.gameObject.name = "HotelStarRatingWidget";
				OnClick(stars.gameObject, stars, "OnHotelStarRatingWidgetClicked");
			}
			return hud;
		}
	}
}
