/*
 * The controller of one placed decoration and the drag cycle that moves it. Initialize takes the
 * saved data, looks up its static row, turns the deco to its stored facing and puts its own parts
 * on the layer of that row. During a drag, Drag raycasts the finger onto the floor, ceiling or a
 * wall, snaps the hit to the room grid and moves the deco there. EndDrag repeats that step, checks
 * the spot and tweens the deco into place. PackStack parents the decos resting on this one to it
 * so they move along, and UnpackStack hands them back. SaveLastDragPosition stores a pose that
 * UndoLastDragPosition and HasChangedPosition then read.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Grand.Tracker;
using UnityEngine;

/// <summary>
/// A decoration in a room (one prefab per DecoStaticData.prefabName). It takes m_GridSize cells
/// (x wide, y high, z deep when facing down; a quarter turn swaps x and z) from its grid point, the
/// cell corner its transform sits on. Floor decos that others may stand on carry them along while
/// packed (PackStack .. UnpackStack).
/// </summary>
public class DecoController : MonoBehaviour, IDecoController
{
	/// <summary>
	/// Chooses the tween length in Drop: Rotate takes 0.05 s, Place 0.15 s.
	/// </summary>
	public enum DropType
	{
		Place,
		Rotate,
	}

	private const float DROP_DURATION = 0.15f;
	private const float ROTATE_DROP_DURATION = 0.05f;
	private const float ZOOM_POP_DURATION = 0.3f;

	[SerializeField] private DecoData m_Data;
	[SerializeField] private Transform m_PivotTransform;
	[SerializeField] private Vector3 m_GridSize = Vector3.one;
	[SerializeField] private Animator m_Animator;

	/// <summary>
	/// Filled by Initialize or lazily by staticData; staticData hands out DecoStaticData.Empty
	/// instead of null.
	/// </summary>
	private DecoStaticData m_StaticData;
	/// <summary>
	/// The decos parented under this one by PackStack; UnpackStack empties it.
	/// </summary>
	private readonly List<DecoController> m_Stack = new List<DecoController>();

	/// <summary>
	/// The saved pose below is read only while this flag is set.
	/// </summary>
	private bool m_HasLastDragPosition;
	private Vector3 m_LastDragPosition;
	private DecoData.OrientationType m_LastOrientation;
	private Direction m_LastDirection;

	private bool m_Interacting;
	/// <summary>
	/// Captured in Awake; the zoom pop grows the deco back to this scale.
	/// </summary>
	private Vector3 m_BaseScale = Vector3.one;

	#region Properties

	public DecoData data { get { return m_Data; } }

	public DecoStaticData staticData
	{
		get
		{
			if (null == m_StaticData && null != m_Data)
			{
				m_StaticData = DecoStaticData.Get(m_Data.typeId);
			}
			return m_StaticData ?? DecoStaticData.Empty;
		}
	}

	public Transform pivotTransform { get { return m_PivotTransform ? m_PivotTransform : transform; } }

	/// <summary>
	/// The row's id goes through a byte before it becomes the enum.
	/// </summary>
	public DecoStaticData.PlaceCategory placeCategory { get { return (DecoStaticData.PlaceCategory)(byte)staticData.placeCategoryId; } }

	/// <summary> Size in cells as the deco faces now: x wide, y high, z deep (for a wall deco z is its depth off the wall). </summary>
	public Vector3 GetGridSize()
	{
		// Null data counts as facing Down. Example: a floor deco of (2,1,3) facing Right or Left
		// reports (3,1,2). A wall deco keeps its size, because its facing comes from the wall.
		Vector3 size = GetBaseGridSize();
		DecoData.OrientationType orientation = null == m_Data ? DecoData.OrientationType.Down : m_Data.orientation;
		bool quarterTurned = DecoData.OrientationType.Right == orientation || DecoData.OrientationType.Left == orientation;
		if (quarterTurned && DecoStaticData.PlaceCategory.Wall != placeCategory)
		{
			return new Vector3(size.z, size.y, size.x);
		}
		return size;
	}

	protected virtual Vector3 GetBaseGridSize()
	{
		return m_GridSize;
	}

	#endregion

	#region MonoBehaviour events

	private void Awake()
	{
		m_BaseScale = transform.localScale;
	}

	#endregion

	#region Setup

	public void Initialize(DecoData data)
	{
		// Null data becomes DecoData.Empty, so later m_Data reads need no null check. The static
		// row is looked up again, replacing any cached one.
		m_Data = data ?? DecoData.Empty;
		m_StaticData = DecoStaticData.Get(m_Data.typeId);
		ApplyRotation();
		SetLayer(GetDecoLayer());
	}

	/// <summary> A quarter turn on the floor. </summary>
	public void Rotate()
	{
		// Steps through the orientations and wraps to 0 at Max. ApplyRotation then turns the deco
		// 90 degrees per step.
		m_Data.orientation = (DecoData.OrientationType)(((int)m_Data.orientation + 1) % (int)DecoData.OrientationType.Max);
		ApplyRotation();
		GameTrackerHelper.AddDecoRotateCount();
	}

	/// <summary> Turns a wall deco to face out of the wall whose normal is direction. </summary>
	public void SetWallDirection(Direction direction)
	{
		m_Data.direction = direction;
		ApplyRotation();
	}

	/// <summary> Moves to worldPosition, then calls onComplete. </summary>
	public void Drop(Vector3 worldPosition, Action onComplete, DropType dropType)
	{
		// Completing the running tween first lets an earlier drop finish and fire its callback
		// before the new tween starts.
		transform.DOKill(true);
		float duration = DropType.Rotate == dropType ? ROTATE_DROP_DURATION : DROP_DURATION;
		transform.DOMove(worldPosition, duration).OnComplete(() => {
			if (null != onComplete) { onComplete(); }
		});
	}

	#endregion

	#region IDecoController

	public Vector3 GetPivotWorldPosition()
	{
		return pivotTransform.position;
	}

	public Rect CalculateStackFloorRect()
	{
		// Footprint in cells relative to this deco's grid point: its own size joined with each
		// stacked deco's rounded cell offset and size. Example: own size (2,1,2) and a 1x1 deco
		// one cell to the left give Rect(-1, 0, 3, 2).
		Vector3 size = GetGridSize();
		float xMin = 0f, zMin = 0f, xMax = size.x, zMax = size.z;

		float gridWidth = GameConfig.GRID_WIDTH;
		for (int i = 0; i < m_Stack.Count; ++i)
		{
			Vector3 offset = (m_Stack[i].transform.position - transform.position) / gridWidth;
			Vector3 stackedSize = m_Stack[i].GetGridSize();
			float x = Mathf.Round(offset.x);
			float z = Mathf.Round(offset.z);
			xMin = Mathf.Min(xMin, x);
			zMin = Mathf.Min(zMin, z);
			xMax = Mathf.Max(xMax, x + stackedSize.x);
			zMax = Mathf.Max(zMax, z + stackedSize.z);
		}

		return new Rect(xMin, zMin, xMax - xMin, zMax - zMin);
	}

	public void GetStackList(List<IDecoController> output, bool includeSelf)
	{
		// With nothing stacked, output is left untouched even when includeSelf is set.
		if (0 == m_Stack.Count)
		{
			return;
		}

		if (includeSelf)
		{
			output.Add(this);
		}
		output.AddRange(m_Stack.ConvertAll(x => (IDecoController)x));
	}

	public void PackStack(IRoomController room)
	{
		// Releases the previous stack first, so no deco stays parented here once it has left the
		// list. Only a RoomController can refill it.
		UnpackStack(transform.parent);

		RoomController roomController = room as RoomController;
		if (null == roomController)
		{
			return;
		}

		roomController.GetDecosStackedOn(this, m_Stack);
		for (int i = 0; i < m_Stack.Count; ++i)
		{
			// Keeping the world pose leaves stacked decos where they are; from then on they follow
			// this transform.
			m_Stack[i].transform.SetParent(transform, true);
		}
	}

	public void UnpackStack(Transform parent)
	{
		for (int i = 0; i < m_Stack.Count; ++i)
		{
			// Stacked decos destroyed in the meantime are skipped.
			if (m_Stack[i])
			{
				m_Stack[i].transform.SetParent(parent, true);
			}
		}
		m_Stack.Clear();
	}

	public void BeginDrag(IRoomController room, Vector3 screenPos, Vector3 worldOffset, bool fromInventory)
	{
		// Completing the tween lets the drag start from where a running drop would end. A deco
		// from the inventory is moved under the room, keeping its world pose.
		transform.DOKill(true);
		if (fromInventory && null != room)
		{
			transform.SetParent(room.roomTransform, true);
		}
	}

	/// <summary>
	/// Follows the finger on the deco's surface, snapped to the room's grid and kept inside it; the
	/// grid overlay shows whether it may be placed there.
	/// </summary>
	public void Drag(IRoomController room, Vector3 screenPos, Vector3 worldOffset)
	{
		if (null == room || null == room.roomCamera)
		{
			return;
		}

		Ray ray = room.roomCamera.ScreenPointToRay(screenPos);
		RoomController roomController = room as RoomController;

		switch (placeCategory)
		{
			case DecoStaticData.PlaceCategory.Floor:
			case DecoStaticData.PlaceCategory.Carpet:
			case DecoStaticData.PlaceCategory.Ceiling:
				{
					bool onCeiling = DecoStaticData.PlaceCategory.Ceiling == placeCategory;
					Vector3 hitPoint;
					bool hit = onCeiling ? room.RaycastCeil(ray, out hitPoint) : room.RaycastFloor(ray, out hitPoint);
					if (!hit)
					{
						return;
					}

					// The footprint is measured before clamping, so the whole stack, not only this
					// deco, stays inside the floor bounds.
					Rect floorRect = CalculateStackFloorRect();
					Vector3 gridPoint = room.WorldToGridPoint(hitPoint + worldOffset);
					gridPoint = room.ConstrainWithinFloorGridBounds(gridPoint, floorRect);
					Vector3 worldPosition = room.GridToWorldPoint(gridPoint);

					// Floor decos may rest on another deco: CheckDecoFloorStack replaces the floor
					// height with the height it finds. Carpets and ceiling decos keep the room's
					// floor or ceiling height.
					float height = onCeiling ? room.roomBounds.max.y : room.roomBounds.min.y;
					if (null != roomController && DecoStaticData.PlaceCategory.Floor == placeCategory)
					{
						roomController.CheckDecoFloorStack(this, worldPosition, out height);
					}
					worldPosition.y = height;
					transform.position = worldPosition;

					if (null != roomController)
					{
						bool collides = !room.CanPlaceDeco(this, worldPosition);
						// Turns the height into grid rows so the overlay is drawn at the stack's
						// level. Example: height 1.5, grid origin y 0 and cell width 0.5 give row
						// 3.
						gridPoint.y = (height - roomController.gridOrigin.y) / roomController.gridWidth;
						roomController.ShowFloorGridOverlay(gridPoint, floorRect, collides, onCeiling);
					}
				}
				break;
			case DecoStaticData.PlaceCategory.Wall:
				{
					RaycastHit hit;
					Direction wallDirection;
					if (!room.RaycastWall(ray, out hit, out wallDirection))
					{
						return;
					}

					// The wall facing is set before the offset is converted, so TransformPoint
					// uses the new rotation.
					SetWallDirection(wallDirection);
					// The offset is kept in the deco's local space (see RoomDecoTouchManager).
					Vector3 worldPoint = hit.point + (transform.TransformPoint(worldOffset) - transform.position);
					Vector3 gridPoint = room.WorldToGridPoint(worldPoint);
					Vector3 worldPosition = room.GridToWorldPoint(gridPoint);
					// The deco stays on the wall's plane.
					if (Direction.Down == wallDirection) { worldPosition.z = hit.point.z; }
					else { worldPosition.x = hit.point.x; }
					transform.position = worldPosition;

					room.CanPlaceDeco(this, worldPosition);
				}
				break;
		}
	}

	public void EndDrag(IRoomController room, Vector3 screenPos, Vector3 worldOffset, Action<bool> onComplete)
	{
		// Running Drag once more makes the final position match where the finger was released.
		Drag(room, screenPos, worldOffset);

		bool canPlace = null != room && room.CanPlaceDeco(this, transform.position, false);
		if (!canPlace)
		{
			// A spot that fails the check gets no tween; the callback runs at once with false.
			onComplete(false);
			return;
		}

		Drop(transform.position, () => onComplete(true), DropType.Place);
	}

	public void SaveLastDragPosition(IRoomController room)
	{
		// Position, orientation and direction are saved together, so an undo restores all three.
		m_HasLastDragPosition = true;
		m_LastDragPosition = transform.position;
		m_LastOrientation = m_Data.orientation;
		m_LastDirection = m_Data.direction;
	}

	public void UndoLastDragPosition(IRoomController room)
	{
		if (!m_HasLastDragPosition)
		{
			return;
		}

		// Killing without completing stops a drop tween where it is, so its end position cannot
		// overwrite the restored one.
		transform.DOKill(false);
		m_Data.orientation = m_LastOrientation;
		m_Data.direction = m_LastDirection;
		ApplyRotation();
		transform.position = m_LastDragPosition;
	}

	public void ClearLastDragPosition()
	{
		m_HasLastDragPosition = false;
	}

	public bool HasChangedPosition(IRoomController room)
	{
		if (!m_HasLastDragPosition)
		{
			return false;
		}
		// True as soon as any of the three saved values differs.
		return transform.position != m_LastDragPosition
			|| m_Data.orientation != m_LastOrientation
			|| m_Data.direction != m_LastDirection;
	}

	public void ToggleInteraction()
	{
		m_Interacting = !m_Interacting;
		if (m_Animator)
		{
			m_Animator.SetBool("interact", m_Interacting);
		}
	}

	public void PlayBounceAnimation()
	{
		if (m_Animator)
		{
			m_Animator.SetTrigger("bounce");
		}
	}

	/// <summary>
	/// Shown to the room camera on the deco's own layer, or hidden on the transparent layer like the
	/// pieces of an inactive room; animate pops it in from nothing.
	/// </summary>
	public void SetVisibleForZoom(bool visible, bool animate)
	{
		// SetLayer ignores the -1 that NameToLayer returns for an unknown layer name.
		SetLayer(visible ? GetDecoLayer() : LayerMask.NameToLayer(StringConsts.Layers.TRANSPARENT_FX));

		if (visible && animate)
		{
			// Finishes any running tween, then grows the deco from zero to its base scale over 0.3
			// s.
			transform.DOKill(true);
			transform.localScale = Vector3.zero;
			transform.DOScale(m_BaseScale, ZOOM_POP_DURATION);
		}
	}

	#endregion

	#region Private methods

	private void ApplyRotation()
	{
		if (DecoStaticData.PlaceCategory.Wall == placeCategory)
		{
			// The deco's forward is turned opposite to the wall normal; floor decos instead turn
			// about y.
			transform.localRotation = Quaternion.LookRotation(-GetWallNormal(m_Data.direction));
			return;
		}
		transform.localRotation = Quaternion.Euler(0f, 90f * (int)m_Data.orientation, 0f);
	}

	/// <summary>
	/// Up gives +z, Right +x, Left -x; Down and any other value give -z.
	/// </summary>
	public static Vector3 GetWallNormal(Direction direction)
	{
		switch (direction)
		{
			case Direction.Right:	return Vector3.right;
			case Direction.Left:	return Vector3.left;
			case Direction.Up:		return Vector3.forward;
			default:				return Vector3.back;
		}
	}

	private int GetDecoLayer()
	{
		// The lowest set bit of the mask names the layer; for example, mask 8 gives layer 3. An
		// empty mask gives the Default layer.
		int mask = staticData.GetLayerMask();
		for (int layer = 0; layer < 32; ++layer)
		{
			if (0 != (mask & (1 << layer)))
			{
				return layer;
			}
		}
		return LayerMask.NameToLayer(StringConsts.Layers.DEFAULT);
	}

	private void SetLayer(int layer)
	{
		if (0 > layer)
		{
			return;
		}

		// Inactive children are included as well.
		Transform[] transforms = GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < transforms.Length; ++i)
		{
			// Decos stacked on this one keep their own layer.
			DecoController owner = transforms[i].GetComponentInParent<DecoController>();
			if (owner == this)
			{
				transforms[i].gameObject.layer = layer;
			}
		}
	}

	#endregion
}
