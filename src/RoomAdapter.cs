using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// What every guest room shares, whatever its grid: id, level and upgrade (RoomStaticData), the
/// decorations in it and the score they give, save and load. The hotel's floors serialize rooms as
/// RoomAdapter; RoomController and RoomVoxelController add where decorations may go.
/// </summary>
public abstract class RoomAdapter : MonoBehaviour, IRoomController
{
	/// <summary> Used when the room root has no UnlockRoomManager (sandbox scenes). </summary>
	[SerializeField] private int m_RoomId;

	private int m_Level;
	private Camera m_RoomCamera;
	private Bounds m_RoomBounds;

	protected readonly List<IDecoController> m_Decos = new List<IDecoController>();

	private RoomScoreInfo m_ScoreInfo;
	private bool m_ScoreDirty = true;

	public event Action<IRoomController> OnUpgraded = delegate { };
	public event Action<IRoomController> OnDecoAddedOrRemoved = delegate { };

	#region Properties

	/// <summary> The room's UnlockRoomManager.roomLocalId, which is also its RoomStaticData id. </summary>
	public int roomId
	{
		get
		{
			UnlockRoomManager unlockRoomManager = GetComponent<UnlockRoomManager>();
			return unlockRoomManager ? unlockRoomManager.roomLocalId : m_RoomId;
		}
	}

	public int level { get { return m_Level; } }

	public Transform roomTransform { get { return transform; } }

	public Camera roomCamera { get { return m_RoomCamera; } }

	public Bounds roomBounds { get { return m_RoomBounds; } }

	public RoomStaticData staticData { get { return RoomStaticData.Get(roomId); } }

	#endregion

	#region Setup

	public virtual void Initialize(Camera roomCamera, RoomPieceRefs roomComponents)
	{
		m_RoomCamera = roomCamera;
		Resize(roomComponents);
	}

	/// <summary> The room's extent is the box collider of its current structure. </summary>
	public virtual void Resize(RoomPieceRefs roomComponents)
	{
		if (null != roomComponents && null != roomComponents.roomCollider)
		{
			m_RoomBounds = roomComponents.roomCollider.bounds;
		}
	}

	/// <summary> Back to a locked room with nothing in it. </summary>
	public virtual void Reset()
	{
		DestroyAllDecos();
		m_Level = 0;
		m_ScoreDirty = true;
	}

	/// <summary> Level, wallpaper and decorations from the save; the decorations there now are destroyed first. </summary>
	public virtual void Load(RoomControllerData data)
	{
		DestroyAllDecos();
		m_Level = data.roomLevel;
		// The player's wallpaper and decorations count as used again (GameLoop reset the counts); an NPC's leave the stock alone.
		bool countUsed = PlayerDataManager.instance.IsPlayer();

		PaintingManager paintingManager = GetComponent<PaintingManager>();
		if (paintingManager)
		{
			string textureName = 0 < data.wallpaperTypeId ? DecoStaticData.GetPaintingTextureNameFromTypeId(data.wallpaperTypeId) : null;
			paintingManager.Initialize(null == textureName ? null : Resources.Load<Texture2D>(textureName));
			if (countUsed && null != textureName)
			{
				DecoInventory.Instance.UseDeco(data.wallpaperTypeId);
			}
		}

		if (null != data.decos && null != data.decos.proxy)
		{
			foreach (KeyValuePair<int, DecoData> pair in data.decos.proxy.OrderBy(x => x.Key))
			{
				DecoController deco = CreateDeco(pair.Value);
				if (null == deco)
				{
					continue;
				}
				deco.transform.SetParent(roomTransform, false);
				deco.transform.localPosition = pair.Value.position;
				m_Decos.Add(deco);
				if (countUsed)
				{
					DecoInventory.Instance.UseDeco(pair.Value.typeId);
				}
			}
		}

		m_ScoreDirty = true;
	}

	public virtual void Save(RoomControllerData data)
	{
		data.roomId = roomId;
		data.roomLevel = m_Level;

		PaintingManager paintingManager = GetComponent<PaintingManager>();
		data.wallpaperTypeId = paintingManager ? paintingManager.GetWallpaperTypeId() : 0;

		data.decos = new DecoDataProxy();
		int key = 1;
		for (int i = 0; i < m_Decos.Count; ++i)
		{
			DecoController deco = m_Decos[i] as DecoController;
			if (null == deco || null == deco.data)
			{
				continue;
			}

			// Wall decos keep their wall in the one orientation int DecoData takes.
			bool onWall = DecoStaticData.PlaceCategory.Wall == deco.placeCategory;
			int orientation = onWall ? (int)deco.data.direction : (int)deco.data.orientation;
			Vector3 localPosition = roomTransform.InverseTransformPoint(deco.transform.position);
			data.decos.proxy[key] = new DecoData(key, deco.data.typeId, roomId, localPosition, orientation, deco.data.flipped);
			++key;
		}
	}

	/// <summary> A deco object for saved data, from the prefab its static data names. </summary>
	protected virtual DecoController CreateDeco(DecoData data)
	{
		DecoStaticData decoStaticData = DecoStaticData.Get(data.typeId);
		if (null == decoStaticData)
		{
			return null;
		}

		DecoController prefab = Resources.Load<DecoController>(decoStaticData.prefabName);
		if (null == prefab)
		{
			Debug.LogWarning("Missing prefab = " + decoStaticData.prefabName);
			return null;
		}

		DecoController instance = Instantiate<DecoController>(prefab);
		instance.Initialize(data);
		return instance;
	}

	#endregion

	#region Level

	/// <summary> The next level exists and the player has reached the level it asks for. </summary>
	public bool CanUpgrade()
	{
		if (0 >= m_Level || staticData.MaxLevel <= m_Level)
		{
			return false;
		}

		RoomStaticData.LevelData nextLevelData = staticData.GetLevelData(m_Level + 1);
		int playerLevel = null == ProgressionModel.Instance ? 0 : ProgressionModel.Instance.currentLevel;
		return nextLevelData.upgradeUnlockLevel <= playerLevel;
	}

	/// <summary>
	/// One level up (0 to 1 unlocks the room). The cost is paid by the caller (the upgrade popup, the
	/// unlock flow).
	/// </summary>
	public void Upgrade()
	{
		if (staticData.MaxLevel <= m_Level)
		{
			Debug.LogWarning("Room " + roomId + " is already at max level = " + m_Level);
			return;
		}

		++m_Level;
		m_ScoreDirty = true;
		OnUpgraded(this);
	}

	public abstract void AdjustDecoPositionsForUpgrade();

	#endregion

	#region Score

	public RoomScoreInfo GetScoreInfo(bool forceRecalculate)
	{
		if (forceRecalculate || m_ScoreDirty || null == m_ScoreInfo.styleCounts)
		{
			m_ScoreInfo = CalculateScoreInfo();
			m_ScoreDirty = false;
		}
		return m_ScoreInfo;
	}

	/// <summary> Deco points and style points of every deco in the room and of its wallpaper. </summary>
	private RoomScoreInfo CalculateScoreInfo()
	{
		RoomScoreInfo info = new RoomScoreInfo();
		info.styleCounts = new int[(int)DecoStaticData.StyleCategory.Max];

		List<DecoStaticData> scored = new List<DecoStaticData>();
		for (int i = 0; i < m_Decos.Count; ++i)
		{
			scored.Add(m_Decos[i].staticData);
		}

		PaintingManager paintingManager = GetComponent<PaintingManager>();
		int wallpaperTypeId = paintingManager ? paintingManager.GetWallpaperTypeId() : 0;
		if (0 < wallpaperTypeId)
		{
			scored.Add(DecoStaticData.Get(wallpaperTypeId));
		}

		foreach (DecoStaticData decoStaticData in scored)
		{
			if (null == decoStaticData)
			{
				continue;
			}

			info.totalPoint += decoStaticData.decoStarRating;
			for (int style = 0; style < info.styleCounts.Length; ++style)
			{
				info.styleCounts[style] += decoStaticData.GetStylePoint(style);
			}
		}

		info.starRating = staticData.GetStarRatingFromTotalDecoPoint(info.totalPoint);
		return info;
	}

	public int GetCurrentStarRating()
	{
		return (int)GetScoreInfo(false).starRating;
	}

	/// <summary> An empty room always passes; otherwise the rating must meet the guest's requirement. </summary>
	public bool HasValidStarRatingForGuest()
	{
		int guestId = GuestRoom.GuestIdForRoom(roomId);
		if (0 >= guestId)
		{
			return true;
		}
		return GetCurrentStarRating() >= GuestRoom.GetStarRequiredForGuest(guestId);
	}

	public int GetDecoCount()
	{
		return m_Decos.Count;
	}

	/// <summary> The furniture cap of the room's level. </summary>
	public int GetRoomMaxDecoCount()
	{
		return staticData.GetLevelData(m_Level).furnitureCap;
	}

	public bool IsFull()
	{
		return GetDecoCount() >= GetRoomMaxDecoCount();
	}

	#endregion

	#region Decos

	public void AddDeco(IDecoController deco)
	{
		if (null == deco || ContainsDeco(deco))
		{
			return;
		}

		deco.transform.SetParent(roomTransform, true);
		m_Decos.Add(deco);
		m_ScoreDirty = true;
		OnDecoAddedOrRemoved(this);
	}

	public void RemoveDeco(IDecoController deco)
	{
		if (!m_Decos.Remove(deco))
		{
			return;
		}

		m_ScoreDirty = true;
		OnDecoAddedOrRemoved(this);
	}

	public bool ContainsDeco(IDecoController deco)
	{
		return null != deco && m_Decos.Contains(deco);
	}

	public abstract bool CanPlaceDeco(IDecoController deco, Vector3 worldPosition, bool checkStoreCollisions = true);

	public abstract void ClearCollision();

	public abstract void HideOverlayGrid(bool hideAll);

	public void SetAllDecoVisible(bool value)
	{
		for (int i = 0; i < m_Decos.Count; ++i)
		{
			m_Decos[i].gameObject.SetActive(value);
		}
	}

	public void SetAllDecoVisibleForRoomCamera(bool value)
	{
		for (int i = 0; i < m_Decos.Count; ++i)
		{
			m_Decos[i].SetVisibleForZoom(value, false);
		}
	}

	private void DestroyAllDecos()
	{
		for (int i = 0; i < m_Decos.Count; ++i)
		{
			Component deco = m_Decos[i] as Component;
			if (deco)
			{
				Destroy(deco.gameObject);
			}
		}
		m_Decos.Clear();
	}

	#endregion

	#region Grid

	public abstract Vector3 WorldToGridPoint(Vector3 worldPoint);
	public abstract Vector3 GridToWorldPoint(Vector3 gridPoint);
	public abstract Vector3 ConstrainWithinFloorGridBounds(Vector3 gridPoint, Rect floorRect);
	public abstract bool RaycastFloor(Ray ray, out Vector3 hitPoint);
	public abstract bool RaycastCeil(Ray ray, out Vector3 hitPoint);
	public abstract bool RaycastWall(Ray ray, out RaycastHit hit, out Direction wallDirection);

	#endregion
}
