/*
 * Builds and swaps a room's visual structure from level-keyed prefabs loaded from Resources, and
 * wires each new structure's pieces into the painting, unlock, grid and overview components on the
 * same object. Initialize loads the structure for a level and subscribes to upgrade and unlock
 * events. An upgrade that maps to a different prefab loads the new structure inactive and keeps
 * the old one as the previous structure. It then plays an upgrade animation whose completion
 * destroys the old structure and shows the new one. Pieces on the room layers are recorded with
 * their layer so that SetRoomActive can switch them between that layer and a transparent one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

[RequireComponent(typeof(UnlockRoomManager), typeof(PaintingManager), typeof(IRoomController))]
public class RoomMeshController : MonoBehaviour
{
	[Serializable]
	public struct RoomPiece
	{
		public GameObject roomGameObject;
		/// <summary>
		/// Despite the constructor parameter name, this holds a single layer index: the piece's own
		/// layer, which SetRoomActive restores.
		/// </summary>
		public int layer;

		public RoomPiece(GameObject roomPieceObj, int layerMask)
		{
			roomGameObject = roomPieceObj;
			layer = layerMask;
		}
	}

	[SerializeField]
	private GameObject m_NiceRoomFrame;

	[SerializeField]
	private GameObject darkenMaskPrefab;
	private GameObject darkenMaskInstance;

	HotelManager m_HotelManager;
	UnlockRoomManager m_UnlockRoomManager;
	IRoomController m_RoomController;
	GameObject[] m_RoomExtension;

	public bool isStructureReady { get; private set; }
	public bool isRoomActive { get; private set; }
	public RoomPieceRefs roomComponents
	{
		get { return m_CurrRoomStructure; }
	}

	/// <summary>
	/// Starts with an empty handler so the event can be invoked without a null check.
	/// </summary>
	public event Action<AnimationEventType> OnAnimationEvent = a => { };

	public enum AnimationEventType
	{
		UpgradeFXStarted,
		UpgradeFXEnded,
		Max
	}

	RoomPieceRefs m_CurrRoomStructure;
	RoomPieceRefs m_PrevRoomStructure;

	/// <summary>
	/// Holds only the room-layer pieces of the current structure; the list is cleared whenever a
	/// structure is loaded or destroyed.
	/// </summary>
	private List<RoomPiece> m_RoomObjects = new List<RoomPiece>();

	public void Initialize(int level)
	{ 
		m_UnlockRoomManager = GetComponent<UnlockRoomManager>();
		m_RoomController = GetComponent<IRoomController>();
		// Removing the handler before adding it keeps repeated Initialize calls from subscribing
		// it twice; the static unlock event below uses the same pattern.
		m_RoomController.OnUpgraded -= HandleRoomController_OnUpgraded;
		m_RoomController.OnUpgraded += HandleRoomController_OnUpgraded;

		// The structure is rebuilt from scratch: the current one is destroyed, the new one is
		// loaded active, and SetRoomActive(false) then moves its pieces to the transparent layer.
		DetachAndDestroyCurrentStructure();
		LoadMeshForLevel(level, true);

		SetRoomActive(false);
		ShowFrame(false);

		UnlockRoomManager.OnRoomUnlocked -= HandleUnlockRoomManager_OnRoomUnlocked;
		UnlockRoomManager.OnRoomUnlocked += HandleUnlockRoomManager_OnRoomUnlocked;

		// The darken mask is created once and survives later Initialize calls.
		if(darkenMaskInstance == null)
		{
			darkenMaskInstance = Instantiate(darkenMaskPrefab);
			darkenMaskInstance.transform.SetParent(this.transform);
			darkenMaskInstance.transform.localPosition = darkenMaskPrefab.transform.localPosition;
		}
	}

	void HandleRoomController_OnUpgraded(IRoomController obj)
	{
		Upgrade(obj.level);
	}

	public void Reset()
	{
		isStructureReady = false;
		DetachAndDestroyCurrentStructure();
		CleanPieceReferences();
	}

	public void Upgrade(int toLevel)
	{
		if (m_RoomController == null)
		{
			Debug.LogWarning("Missing room controller.");
			return;
		}

		if (0 >= toLevel)
		{
			Debug.LogWarning("Invalid upgrade level = " + toLevel);
			return;
		}

		// Compares the prefabs of consecutive levels. For toLevel 1, levels 0 and 1 both map to
		// room_structure1, so only the end event fires. For toLevel 2 the prefabs differ, so the
		// new structure is loaded.
		var requiresMeshChange = ShouldChangeRoomStructure(toLevel - 1, toLevel);

		if (!requiresMeshChange)
		{
			OnAnimationEvent(AnimationEventType.UpgradeFXEnded);
			return;
		}

		Debug.Log("Upgrading room from level " + (toLevel - 1) + " to " + toLevel);
		// The new structure is loaded inactive and stays hidden until the upgrade animation
		// completes or fails.
		LoadMeshForLevel(toLevel, false);
		m_RoomController.AdjustDecoPositionsForUpgrade();
		SetRoomActive(true);
		DoRoomStructureUpgradeFX();
	}

	public void UpdatePieceReferences(RoomPieceRefs refs)
	{
		var painting = GetComponent<PaintingManager>();
		// Passes the wall renderers in index order 1, 0, 2.
		painting.SetWallRenderers(
			refs.wallRenderers[1],
			refs.wallRenderers[0],
			refs.wallRenderers[2]);

		var unlock = GetComponent<UnlockRoomManager>();
		// The clones give the unlock manager its own arrays, separate from the structure
		// instance's arrays.
		unlock.gameObjectsVisibleState0 = (GameObject[])refs.gameObjectsVisibleState0.Clone();
		unlock.gameObjectsVisibleState1 = (GameObject[])refs.gameObjectsVisibleState1.Clone();
		unlock.gameObjectsVisibleState2 = (GameObject[])refs.gameObjectsVisibleState2.Clone();
		unlock.gameObjectsVisibleState3 = (GameObject[])refs.gameObjectsVisibleState3.Clone();
		unlock.gameObjectsVisibleState4 = (GameObject[])refs.gameObjectsVisibleState4.Clone();
		unlock.animationOnState = (RoomUnlockAnimationManager[])refs.animationOnState.Clone();
		var grid = GetComponent<RoomGridRenderer>();
		grid.SetRoomReferences(refs);

		m_RoomExtension = (GameObject[])refs.roomExtension.Clone();

		var overview = GetComponent<RoomOverviewController>();
		overview.UpdateColliderReference(refs.roomCollider);
	}

	public void CleanPieceReferences()
	{
		var painting = GetComponent<PaintingManager>();
		painting.ClearWallRenderers();
		painting.SetWallpaperToDefaultMaterial();

		var unlock = GetComponent<UnlockRoomManager>();
		unlock.gameObjectsVisibleState0 = null;
		unlock.gameObjectsVisibleState1 = null;
		unlock.gameObjectsVisibleState2 = null;
		unlock.gameObjectsVisibleState3 = null;
		unlock.gameObjectsVisibleState4 = null;
		unlock.animationOnState = null;

		var grid = GetComponent<RoomGridRenderer>();
		grid.CleanReferences();

		m_RoomExtension = null;

		var overview = GetComponent<RoomOverviewController>();
		overview.CleanColliderReference();
	}

	public void DarkenRoom(bool isDark)
	{
		darkenMaskInstance.SetActive(isDark);
	}

	#region Structure
	public struct RoomLevelStructureMap
	{
		public int m_Level;
		public string m_StructurePrefab;
		public int m_PrefabHash;

		public RoomLevelStructureMap(int level, string prefabName)
		{
			m_Level = level;
			m_StructurePrefab = prefabName;
			m_PrefabHash = prefabName.GetHashCode();
		}
	}

	/// <summary>
	/// Each entry applies from its level up to the next entry's level, so level 1 uses
	/// room_structure1 and levels above 5 use room_structure5. Entries must stay in ascending level
	/// order for the lookup below.
	/// </summary>
	static readonly RoomLevelStructureMap[] s_RoomStructureLevels = {
		new RoomLevelStructureMap(0, "room_structure1"),
		new RoomLevelStructureMap(2, "room_structure2"),
		new RoomLevelStructureMap(3, "room_structure3"),
		new RoomLevelStructureMap(4, "room_structure4"),
		new RoomLevelStructureMap(5, "room_structure5"),
	};

	static int GetRoomPrefabHashForLevel(int level)
	{
		var mapIndex = GetRoomStructureMapIndexForLevel(level);
		return s_RoomStructureLevels[mapIndex].m_PrefabHash;
	}

	static string GetRoomPrefabForLevel(int level)
	{
		var mapIndex = GetRoomStructureMapIndexForLevel(level);
		return s_RoomStructureLevels[mapIndex].m_StructurePrefab;
	}

	void DetachAndDestroyCurrentStructure()
	{
		if (null == m_CurrRoomStructure)
		{
			return;
		}

		var overview = GetComponent<RoomOverviewController>();
		if (overview)
		{
			overview.Reset();
		}

		m_RoomObjects.Clear();

		// Only the current structure is destroyed here; a structure held as the previous one is
		// left for DestroyPrevRoomStructure.
		Destroy(m_CurrRoomStructure.gameObject);
		m_CurrRoomStructure = null;
	}

	static int GetRoomStructureMapIndexForLevel(int level)
	{
		var structCount = s_RoomStructureLevels.Length;
		var structIndex = 0;

		// Levels below the first entry's level return -1.
		if (level < s_RoomStructureLevels[0].m_Level)
		{
			Debug.LogWarning("Data problem, initial level is not 0. Cannot find structure prefab for level 0;");
			return -1;
		}

		// Walks the entries in order and keeps the last one whose level is at or below the
		// requested level. For example, level 3 stops at index 2, and level 9 ends at index 4.
		for (int i = 0; i < structCount; ++i)
		{
			if (level < s_RoomStructureLevels[i].m_Level)
			{
				break;
			}

			structIndex = i;
		}

		return structIndex;
	}

	void LoadMeshForLevel(int level, bool active)
	{
		var structName = GetRoomPrefabForLevel(level);

		// Loads the prefab by the component it carries. If that returns null, the method exits and
		// the current structure is left unchanged.
		var roomStructurePrefab = Resources.Load<RoomPieceRefs>(structName);
		if (null == roomStructurePrefab)
		{
			Debug.LogWarning("Couldn't load resource for room prefab, level " + level + ". Tried to load prefab with name: " + structName);
			return;
		}

		// UpdatePieceReferences runs before the new structure becomes current, so the other
		// components already point at its pieces; the old current structure becomes the previous
		// one.
		var currStructureInstance = Instantiate(roomStructurePrefab, transform, false);
		UpdatePieceReferences(currStructureInstance);

		m_PrevRoomStructure = m_CurrRoomStructure;
		m_CurrRoomStructure = currStructureInstance;

		m_RoomController.Resize(m_CurrRoomStructure);

		var roomObjectTransforms = m_CurrRoomStructure.GetComponentsInChildren<Transform>(true);
		var objectCount = roomObjectTransforms.Length;

		// Builds a bit mask from the five room layer names so that each piece's layer can be
		// tested with a single AND.
		int layerMask = 1 << LayerMask.NameToLayer(StringConsts.Layers.ROOM_WALL);
		layerMask |= 1 << LayerMask.NameToLayer(StringConsts.Layers.ROOM_FLOOR);
		layerMask |= 1 << LayerMask.NameToLayer(StringConsts.Layers.ROOM_CEILING);
		layerMask |= 1 << LayerMask.NameToLayer(StringConsts.Layers.ROOM_DOOR);
		layerMask |= 1 << LayerMask.NameToLayer(StringConsts.Layers.ROOM_WALL_OUTER);

		var unlockLayer = 1 << LayerMask.NameToLayer(StringConsts.Layers.DEFAULT);

		m_RoomObjects.Clear();

		for (var i = 0; i < objectCount; ++i)
		{
			var obj = roomObjectTransforms[i];
			var isRoomObject = (layerMask & (1 << obj.gameObject.layer)) != 0;

			if (isRoomObject)
			{
				m_RoomObjects.Add(new RoomPiece(obj.gameObject, obj.gameObject.layer));
				// Each matched piece keeps its original layer in m_RoomObjects and is reassigned
				// here; Initialize and Upgrade then call SetRoomActive, which sets the layer
				// again.
				obj.gameObject.layer = unlockLayer;
			}
		}

		var paintingManager = GetComponent<PaintingManager>();
		// Passes the current wall material's texture, or null when there is no wall material, into
		// the painting manager's Initialize.
		var currentWallTexture = null == paintingManager.wallMaterial ? null : paintingManager.wallMaterial.mainTexture;
		paintingManager.Initialize(currentWallTexture);

		m_UnlockRoomManager.Initialize(true);
		// A freshly initialized unlock manager that is still in its initial state is moved to
		// not-unlockable, and an unlocked room refreshes which objects are visible.
		if (m_UnlockRoomManager.currentState == UnlockRoomManager.UnlockState.INITIAL)
		{
			m_UnlockRoomManager.SetState(UnlockRoomManager.UnlockState.NOT_UNLOCKABLE, true);
		}
		if ( m_UnlockRoomManager.currentState == UnlockRoomManager.UnlockState.UNLOCKED )
		{
			m_UnlockRoomManager.UpdateObjectsVisibility();
		}
		m_CurrRoomStructure.gameObject.SetActive(active);
		isStructureReady = true;
	}

	void DestroyPrevRoomStructure()
	{
		if (null == m_PrevRoomStructure)
		{
			return;
		}

		Destroy(m_PrevRoomStructure.gameObject);
		m_PrevRoomStructure = null;
	}

	bool ShouldChangeRoomStructure(int previousLevel, int currentLevel)
	{
		var prevHash = GetRoomPrefabHashForLevel(previousLevel);
		// Compares hashes of the prefab names, so two levels that share a prefab compare equal.
		var currentHash = GetRoomPrefabHashForLevel(currentLevel);
		return (prevHash != currentHash);
	}
	#endregion

	public void ShowFrame(bool value)
	{
		if (m_NiceRoomFrame)
		{
			m_NiceRoomFrame.gameObject.SetActive(value);
		}
	}

	public void SetRoomActive(bool value)
	{
		if (m_RoomController == null)
		{
			return;
		}

		isRoomActive = value;

		// An inactive room puts every tracked piece on the transparent FX layer, and an active
		// room restores each piece's recorded layer.
		var transparentLayer = LayerMask.NameToLayer(StringConsts.Layers.TRANSPARENT_FX);
		var count = m_RoomObjects.Count;

		for (int i = 0; i < count; ++i)
		{
			m_RoomObjects[i].roomGameObject.layer = value ? m_RoomObjects[i].layer : transparentLayer;
		}

		m_RoomController.SetAllDecoVisibleForRoomCamera(value);

		SetRoomExtensionEnabled(value);
	}

	public void SetRoomExtensionEnabled(bool value)
	{
		if (m_RoomExtension == null || m_RoomExtension.Length == 0)
		{
			return;
		}

		var count = m_RoomExtension.Length;
		for (int i = 0; i < count; ++i)
		{
			// Null entries are logged and skipped, and the rest are still toggled.
			if (null == m_RoomExtension[i])
			{
				Debug.LogWarning("extension piece is null, skipping");
				continue;
			}

			m_RoomExtension[i].SetActive(value);
		}
	}

	void HandleUnlockRoomManager_OnRoomUnlocked(UnlockRoomManager obj)
	{
		if (m_RoomController == null)
		{
			return;
		}

		// OnRoomUnlocked is static, so each room's handler sees every unlock and ignores those
		// from other rooms' managers.
		if (obj != m_UnlockRoomManager)
		{
			return;
		}

		if (m_UnlockRoomManager.currentState != UnlockRoomManager.UnlockState.UNLOCKED)
		{
			return;
		}
		//For price roulette, setup room preview with dollar level 1, due to supporter the coinQuanity is set by 0 so level is 0, here update
		if (m_RoomController.level == 0)
		{
			m_RoomController.Upgrade();
		}
		ShowFrame(false);
	}

	#region UNLOCK_FX
	public void DoUnlockAnimation()
	{
		if (null == m_CurrRoomStructure)
		{
			return;
		}

		// The unlock animation is a separate instance. The structure is hidden while it plays and
		// shown again by the completion handler.
		var roomUnlockFX = Resources.Load<RoomUnlockFXController>("room_unlock");

		if (null == roomUnlockFX)
		{
			return;
		}

		var roomInstance = Instantiate(roomUnlockFX, transform);
		roomInstance.transform.localPosition = Vector3.zero;
		roomInstance.transform.localScale = roomUnlockFX.transform.localScale;

		m_CurrRoomStructure.gameObject.SetActive(false);
		roomInstance.OnUnlockFXCompleted += HandleUnlockFXController_OnUnlockFXCompleted;

		roomInstance.StartAnimation();
	}

	void HandleUnlockFXController_OnUnlockFXCompleted(RoomUnlockFXController controller)
	{
		// The FX object is destroyed first, so it is removed even when the room has since been
		// torn down.
		Destroy(controller.gameObject);

		if (null == m_CurrRoomStructure || null == m_UnlockRoomManager || m_RoomController == null)
		{
			return;
		}

		m_CurrRoomStructure.gameObject.SetActive(true);
		m_UnlockRoomManager.UpdateObjectsVisibility();

		GuestRoom.AddRoomController(m_UnlockRoomManager.roomLocalId, m_RoomController);
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.GUESTROOM_UNLOCKED);
	}
	#endregion

	#region UPGRADE_FX
	void DoRoomStructureUpgradeFX()
	{
		if (m_RoomController == null)
		{
			Debug.LogWarning("Missing room controller.");
			return;
		}

		// Every early exit goes through HandleUpgradeFXCompleted without a controller. That
		// destroys the old structure and shows the new one, but skips the UpgradeFXEnded event.
		if (null == m_PrevRoomStructure || null == m_CurrRoomStructure)
		{
			Debug.LogWarning("Missing prev or curr room structures.");
			HandleUpgradeFXCompleted();
			return;
		}

		#region UPGRADE_FX
		var prevUpgradeFX = m_PrevRoomStructure.GetComponent<RoomUpgradeFXController>();
		var currUpgradeFX = m_CurrRoomStructure.GetComponent<RoomUpgradeFXController>();

		if (null == prevUpgradeFX)
		{
			Debug.LogWarning("Missing upgrade fx controller.");
			HandleUpgradeFXCompleted();
			return;
		}

		m_RoomController.SetAllDecoVisible(false);

		// The previous structure's controller drives the animation and is given the new
		// structure's controller.
		var started = prevUpgradeFX.StartAnimation(currUpgradeFX);

		if (!started)
		{
			Debug.LogWarning("Failed to start upgrade fx.");
			HandleUpgradeFXCompleted();
			return;
		}

		OnAnimationEvent(AnimationEventType.UpgradeFXStarted);
		// Completion is awaited on the new structure's controller; removing the handler first
		// avoids subscribing it twice.
		currUpgradeFX.OnUpgradeFXCompleted -= HandleUpgradeFXCompleted;
		currUpgradeFX.OnUpgradeFXCompleted += HandleUpgradeFXCompleted;

		#endregion
	}

	void HandleUpgradeFXCompleted(RoomUpgradeFXController obj = null)
	{
		// Only a real completion passes a controller, so only that path unsubscribes and raises
		// UpgradeFXEnded.
		if (obj)
		{
			obj.OnUpgradeFXCompleted -= HandleUpgradeFXCompleted;
			OnAnimationEvent(AnimationEventType.UpgradeFXEnded);
		}

		// Runs before the null check, so the old structure is destroyed even if the current one is
		// missing.
		DestroyPrevRoomStructure();
		if (null == m_CurrRoomStructure || m_RoomController == null)
		{
			Debug.LogWarning("Missing curr room structures.");
			return;
		}

		m_CurrRoomStructure.gameObject.SetActive(true);
		m_RoomController.SetAllDecoVisible(true);

		//Tutorial - Room upgraded
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOM_UPGRADED);

		//Game Tracker
		if(m_RoomController.roomId == 3)
		{
			GameTracker.TrackFunnel("UpgradeRoom", 25, "Upgrades room successfully");
		}
	}
	#endregion UPGRADE_FX
}
