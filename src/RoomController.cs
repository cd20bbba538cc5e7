using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A guest room on a grid of GameConfig.GRID_WIDTH cells filling the box collider of its current
/// structure (cell 0 at the box's minimum corner). A deco may go where its cells lie inside its
/// surface (floor, carpet, ceiling or one wall) and touch no other deco on that surface, and while
/// the room is under its furniture cap. A deco that stacks on others may stand on one that takes
/// stacking when it lies within that deco's cells; it then stands on that deco's top.
/// </summary>
public class RoomController : RoomAdapter
{
	private const float EPSILON = 0.001f;
	private const float OVERLAY_HIDE_DELAY_SECONDS = 0.5f;

	/// <summary> Cells a deco takes: x and z on the floor and ceiling, x along a wall (z unused there), y up. </summary>
	protected struct DecoCells
	{
		public DecoStaticData.PlaceCategory surface;
		public Direction wall;
		public float xMin, xMax, yMin, yMax, zMin, zMax;
		public bool canStackOnOther;
		public bool canStackByOther;
	}

	private readonly List<IDecoController> m_Collisions = new List<IDecoController>();
	private RoomGridRenderer m_GridRenderer;

	public Vector3 gridOrigin { get { return roomBounds.min; } }

	public float gridWidth { get { return GameConfig.GRID_WIDTH; } }

	private Vector3 gridCellCount
	{
		get
		{
			Vector3 size = roomBounds.size / gridWidth;
			return new Vector3(Mathf.Floor(size.x + EPSILON), Mathf.Floor(size.y + EPSILON), Mathf.Floor(size.z + EPSILON));
		}
	}

	#region Setup

	public override void Initialize(Camera roomCamera, RoomPieceRefs roomComponents)
	{
		base.Initialize(roomCamera, roomComponents);

		// The grid renderer draws on the selection pieces of the structure; without them there is
		// no overlay.
		m_GridRenderer = null;
		RoomGridRenderer gridRenderer = GetComponent<RoomGridRenderer>();
		if (gridRenderer && null != roomComponents && roomComponents.selectionRenderer && roomComponents.selectionCeilRenderer)
		{
			gridRenderer.Initialize(this);
			m_GridRenderer = gridRenderer;
		}
	}

	/// <summary> After the structure grew, decos are put back on the grid and walls. </summary>
	public override void AdjustDecoPositionsForUpgrade()
	{
		for (int i = 0; i < m_Decos.Count; ++i)
		{
			DecoController deco = m_Decos[i] as DecoController;
			if (null == deco)
			{
				continue;
			}

			Vector3 position = deco.transform.position;
			Vector3 gridPoint = WorldToGridPoint(position);
			switch (deco.placeCategory)
			{
				case DecoStaticData.PlaceCategory.Wall:
					{
						Vector3 worldPoint = GridToWorldPoint(gridPoint);
						switch (deco.data.direction)
						{
							case Direction.Right:	position.x = roomBounds.min.x; position.z = worldPoint.z; break;
							case Direction.Left:	position.x = roomBounds.max.x; position.z = worldPoint.z; break;
							default:				position.z = roomBounds.max.z; position.x = worldPoint.x; break;
						}
						position.y = worldPoint.y;
					}
					break;
				default:
					{
						Vector3 size = deco.GetGridSize();
						gridPoint = ConstrainWithinFloorGridBounds(gridPoint, new Rect(0f, 0f, size.x, size.z));
						Vector3 worldPoint = GridToWorldPoint(gridPoint);
						position.x = worldPoint.x;
						position.z = worldPoint.z;
						if (DecoStaticData.PlaceCategory.Ceiling == deco.placeCategory)
						{
							position.y = roomBounds.max.y;
						}
					}
					break;
			}
			deco.transform.position = position;
		}
	}

	#endregion

	#region Grid math and raycasts

	public override Vector3 WorldToGridPoint(Vector3 worldPoint)
	{
		Vector3 cells = (worldPoint - gridOrigin) / gridWidth;
		return new Vector3(Mathf.Floor(cells.x + EPSILON), Mathf.Floor(cells.y + EPSILON), Mathf.Floor(cells.z + EPSILON));
	}

	public override Vector3 GridToWorldPoint(Vector3 gridPoint)
	{
		return gridOrigin + gridPoint * gridWidth;
	}

	/// <summary> Moves the grid point so that floorRect (cells around it) lies on the floor; y is kept. </summary>
	public override Vector3 ConstrainWithinFloorGridBounds(Vector3 gridPoint, Rect floorRect)
	{
		Vector3 cells = gridCellCount;
		gridPoint.x = Mathf.Max(Mathf.Min(gridPoint.x, cells.x - floorRect.xMax), -floorRect.xMin);
		gridPoint.z = Mathf.Max(Mathf.Min(gridPoint.z, cells.z - floorRect.yMax), -floorRect.yMin);
		return gridPoint;
	}

	public override bool RaycastFloor(Ray ray, out Vector3 hitPoint)
	{
		return RaycastHorizontal(ray, roomBounds.min.y, out hitPoint);
	}

	public override bool RaycastCeil(Ray ray, out Vector3 hitPoint)
	{
		return RaycastHorizontal(ray, roomBounds.max.y, out hitPoint);
	}

	/// <summary> A hit on one of this room's wall colliders; the wall is the side of the room nearest the hit. </summary>
	public override bool RaycastWall(Ray ray, out RaycastHit hit, out Direction wallDirection)
	{
		wallDirection = Direction.Down;
		int wallMask = LayerMask.GetMask(StringConsts.Layers.ROOM_WALL);
		if (!Physics.Raycast(ray, out hit, Mathf.Infinity, wallMask) || !hit.collider.transform.IsChildOf(roomTransform))
		{
			return false;
		}

		float toLeft = Mathf.Abs(hit.point.x - roomBounds.min.x);
		float toRight = Mathf.Abs(hit.point.x - roomBounds.max.x);
		float toBack = Mathf.Abs(hit.point.z - roomBounds.max.z);
		if (toBack <= toLeft && toBack <= toRight)
		{
			wallDirection = Direction.Down;
		}
		else
		{
			wallDirection = toLeft <= toRight ? Direction.Right : Direction.Left;
		}
		return true;
	}

	private bool RaycastHorizontal(Ray ray, float height, out Vector3 hitPoint)
	{
		hitPoint = Vector3.zero;
		Plane plane = new Plane(Vector3.up, new Vector3(0f, height, 0f));
		float enter;
		if (!plane.Raycast(ray, out enter))
		{
			return false;
		}
		hitPoint = ray.GetPoint(enter);
		return true;
	}

	#endregion

	#region Placement

	/// <summary>
	/// Within the furniture cap (for a deco not yet in the room), inside its surface and touching no
	/// other deco there. With checkStoreCollisions the decos it touches are kept until ClearCollision.
	/// </summary>
	public override bool CanPlaceDeco(IDecoController deco, Vector3 worldPosition, bool checkStoreCollisions = true)
	{
		if (checkStoreCollisions)
		{
			m_Collisions.Clear();
		}

		if (null == deco || null == deco.staticData)
		{
			return false;
		}

		if (!ContainsDeco(deco) && IsFull())
		{
			return false;
		}

		DecoCells cells;
		if (!TryGetCells(deco, worldPosition, deco.CalculateStackFloorRect(), out cells) || !IsInside(cells))
		{
			return false;
		}

		List<IDecoController> stack = new List<IDecoController>();
		deco.GetStackList(stack, true);

		bool canPlace = true;
		for (int i = 0; i < m_Decos.Count; ++i)
		{
			IDecoController other = m_Decos[i];
			if (other == deco || stack.Contains(other))
			{
				continue;
			}

			DecoCells otherCells;
			if (!TryGetCells(other, other.transform.position, GetOwnFloorRect(other), out otherCells) || !Collides(cells, otherCells))
			{
				continue;
			}

			canPlace = false;
			if (!checkStoreCollisions)
			{
				break;
			}
			m_Collisions.Add(other);
		}

		return canPlace;
	}

	public override void ClearCollision()
	{
		m_Collisions.Clear();
	}

	/// <summary>
	/// The world height where a deco dropped at dropWorldPosition lands: the top of the highest deco
	/// it may stand on there, else the floor.
	/// </summary>
	public void CheckDecoFloorStack(IDecoController deco, Vector3 dropWorldPosition, out float dropOffset)
	{
		dropOffset = roomBounds.min.y;
		if (null == deco || !deco.staticData.canStackOnOther)
		{
			return;
		}

		DecoCells cells;
		dropWorldPosition.y = roomBounds.min.y;
		if (!TryGetCells(deco, dropWorldPosition, GetOwnFloorRect(deco), out cells))
		{
			return;
		}

		for (int i = 0; i < m_Decos.Count; ++i)
		{
			DecoController other = m_Decos[i] as DecoController;
			DecoCells otherCells;
			if (null == other || other == (deco as DecoController)
				|| !TryGetCells(other, other.transform.position, GetOwnFloorRect(other), out otherCells)
				|| !CanStandOn(cells, otherCells))
			{
				continue;
			}

			float top = other.transform.position.y + other.GetGridSize().y * gridWidth;
			dropOffset = Mathf.Max(dropOffset, top);
		}
	}

	/// <summary> The floor decos standing on top of below. </summary>
	public void GetDecosStackedOn(DecoController below, List<DecoController> output)
	{
		output.Clear();

		DecoCells belowCells;
		if (!below.staticData.canStackByOther || !TryGetCells(below, below.transform.position, GetOwnFloorRect(below), out belowCells))
		{
			return;
		}

		float top = below.transform.position.y + below.GetGridSize().y * gridWidth;
		for (int i = 0; i < m_Decos.Count; ++i)
		{
			DecoController other = m_Decos[i] as DecoController;
			DecoCells otherCells;
			if (null == other || other == below || Mathf.Abs(other.transform.position.y - top) > EPSILON
				|| !TryGetCells(other, other.transform.position, GetOwnFloorRect(other), out otherCells)
				|| !CanStandOn(otherCells, belowCells))
			{
				continue;
			}
			output.Add(other);
		}
	}

	/// <summary> Red or green footprint of floorRect (cells around gridPoint) on the floor, or on the ceiling too. </summary>
	public void ShowFloorGridOverlay(Vector3 gridPoint, Rect floorRect, bool collides, bool showOnCeiling)
	{
		if (null == m_GridRenderer)
		{
			return;
		}

		Vector3 corner = gridPoint + new Vector3(floorRect.x, 0f, floorRect.y);
		m_GridRenderer.ShowSelectionRect(true, showOnCeiling);
		m_GridRenderer.SetSelectionRect(corner, floorRect.size, gridWidth, collides);
	}

	/// <summary> hideAll hides the footprint at once; otherwise it stays a moment after the drop. </summary>
	public override void HideOverlayGrid(bool hideAll)
	{
		if (null == m_GridRenderer)
		{
			return;
		}

		if (hideAll)
		{
			m_GridRenderer.HideSelectionRect();
		}
		else
		{
			m_GridRenderer.HideSelectionRectWithDelay(OVERLAY_HIDE_DELAY_SECONDS);
		}
	}

	/// <summary> Two decos on the same surface touch when their cells overlap, unless the first may stand on the second. </summary>
	protected virtual bool Collides(DecoCells deco, DecoCells other)
	{
		if (!IsSameSurface(deco, other))
		{
			return false;
		}

		if (DecoStaticData.PlaceCategory.Wall == deco.surface)
		{
			return Overlaps(deco.xMin, deco.xMax, other.xMin, other.xMax) && Overlaps(deco.yMin, deco.yMax, other.yMin, other.yMax);
		}

		bool overlaps = Overlaps(deco.xMin, deco.xMax, other.xMin, other.xMax) && Overlaps(deco.zMin, deco.zMax, other.zMin, other.zMax);
		return overlaps && !CanStandOn(deco, other);
	}

	protected static bool IsSameSurface(DecoCells a, DecoCells b)
	{
		return a.surface == b.surface && (DecoStaticData.PlaceCategory.Wall != a.surface || a.wall == b.wall);
	}

	protected static bool Overlaps(float aMin, float aMax, float bMin, float bMax)
	{
		return aMin < bMax - EPSILON && bMin < aMax - EPSILON;
	}

	private static bool CanStandOn(DecoCells top, DecoCells below)
	{
		return DecoStaticData.PlaceCategory.Floor == top.surface && DecoStaticData.PlaceCategory.Floor == below.surface
			&& top.canStackOnOther && below.canStackByOther
			&& top.xMin >= below.xMin - EPSILON && top.xMax <= below.xMax + EPSILON
			&& top.zMin >= below.zMin - EPSILON && top.zMax <= below.zMax + EPSILON;
	}

	private bool IsInside(DecoCells cells)
	{
		Vector3 count = gridCellCount;
		if (DecoStaticData.PlaceCategory.Wall == cells.surface)
		{
			float along = (Direction.Down == cells.wall || Direction.Up == cells.wall) ? count.x : count.z;
			return cells.xMin >= -EPSILON && cells.xMax <= along + EPSILON
				&& cells.yMin >= -EPSILON && cells.yMax <= count.y + EPSILON;
		}

		return cells.xMin >= -EPSILON && cells.xMax <= count.x + EPSILON
			&& cells.zMin >= -EPSILON && cells.zMax <= count.z + EPSILON;
	}

	private static Rect GetOwnFloorRect(IDecoController deco)
	{
		DecoController decoController = deco as DecoController;
		if (null == decoController)
		{
			return deco.CalculateStackFloorRect();
		}
		Vector3 size = decoController.GetGridSize();
		return new Rect(0f, 0f, size.x, size.z);
	}

	/// <summary> The cells a deco takes at worldPosition; false for decos that are not placed (wallpaper). </summary>
	private bool TryGetCells(IDecoController deco, Vector3 worldPosition, Rect floorRect, out DecoCells cells)
	{
		cells = new DecoCells();
		DecoController decoController = deco as DecoController;
		Vector3 size = null == decoController ? new Vector3(floorRect.width, 1f, floorRect.height) : decoController.GetGridSize();
		Vector3 gridPoint = WorldToGridPoint(worldPosition);

		cells.surface = (DecoStaticData.PlaceCategory)(byte)deco.staticData.placeCategoryId;
		cells.canStackOnOther = deco.staticData.canStackOnOther;
		cells.canStackByOther = deco.staticData.canStackByOther;
		cells.yMin = gridPoint.y;
		cells.yMax = gridPoint.y + size.y;

		switch (cells.surface)
		{
			case DecoStaticData.PlaceCategory.Floor:
			case DecoStaticData.PlaceCategory.Carpet:
			case DecoStaticData.PlaceCategory.Ceiling:
				cells.xMin = gridPoint.x + floorRect.xMin;
				cells.xMax = gridPoint.x + floorRect.xMax;
				cells.zMin = gridPoint.z + floorRect.yMin;
				cells.zMax = gridPoint.z + floorRect.yMax;
				return true;
			case DecoStaticData.PlaceCategory.Wall:
				cells.wall = null == decoController ? Direction.Down : decoController.data.direction;
				float along = (Direction.Down == cells.wall || Direction.Up == cells.wall) ? gridPoint.x : gridPoint.z;
				cells.xMin = along;
				cells.xMax = along + size.x;
				return true;
			default:
				return false;
		}
	}

	#endregion
}
