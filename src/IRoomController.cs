using System;
using UnityEngine;

/// <summary>
/// One guest room: its id and level, the decorations in it and where they may go, and the score
/// they give. The hotel finds it with GetComponent(s)&lt;IRoomController&gt;() on the room root.
/// </summary>
public interface IRoomController
{
	event Action<IRoomController> OnUpgraded;
	event Action<IRoomController> OnDecoAddedOrRemoved;

	int roomId { get; }
	/// <summary> 0 = locked, not a guest room yet. </summary>
	int level { get; }
	Transform roomTransform { get; }
	Camera roomCamera { get; }
	Bounds roomBounds { get; }
	RoomStaticData staticData { get; }

	void Initialize(Camera roomCamera, RoomPieceRefs roomComponents);
	void Resize(RoomPieceRefs roomComponents);
	void Reset();
	void Load(RoomControllerData data);
	void Save(RoomControllerData data);

	bool CanUpgrade();
	void Upgrade();
	void AdjustDecoPositionsForUpgrade();

	RoomScoreInfo GetScoreInfo(bool forceRecalculate);
	int GetCurrentStarRating();
	bool HasValidStarRatingForGuest();
	int GetDecoCount();
	int GetRoomMaxDecoCount();
	bool IsFull();

	void AddDeco(IDecoController deco);
	void RemoveDeco(IDecoController deco);
	bool ContainsDeco(IDecoController deco);
	bool CanPlaceDeco(IDecoController deco, Vector3 worldPosition, bool checkStoreCollisions = true);
	void ClearCollision();
	void HideOverlayGrid(bool hideAll);
	void SetAllDecoVisible(bool value);
	void SetAllDecoVisibleForRoomCamera(bool value);

	Vector3 WorldToGridPoint(Vector3 worldPoint);
	Vector3 GridToWorldPoint(Vector3 gridPoint);
	Vector3 ConstrainWithinFloorGridBounds(Vector3 gridPoint, Rect floorRect);
	bool RaycastFloor(Ray ray, out Vector3 hitPoint);
	bool RaycastCeil(Ray ray, out Vector3 hitPoint);
	bool RaycastWall(Ray ray, out RaycastHit hit, out Direction wallDirection);
}
