/// <summary>
/// Room of the voxel sandbox: decos take boxes of cells in height too, so on the same surface two
/// decos touch only when their boxes overlap (a deco may sit above another without stacking rules).
/// </summary>
public class RoomVoxelController : RoomController
{
	protected override bool Collides(DecoCells deco, DecoCells other)
	{
		if (!IsSameSurface(deco, other))
		{
			return false;
		}

		if (DecoStaticData.PlaceCategory.Wall == deco.surface)
		{
			return base.Collides(deco, other);
		}

		return Overlaps(deco.xMin, deco.xMax, other.xMin, other.xMax)
			&& Overlaps(deco.yMin, deco.yMax, other.yMin, other.yMax)
			&& Overlaps(deco.zMin, deco.zMax, other.zMin, other.zMax);
	}
}
