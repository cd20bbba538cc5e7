/// <summary>
/// Facing of a wall (its normal in the room's top view, up = +z) and of a deco on it. DecoData casts
/// the same int into DecoData.OrientationType and Direction, so the values match OrientationType.
/// </summary>
public enum Direction
{
	Down	= 0,	// back wall, facing the camera (-z)
	Right	= 1,	// left wall, facing +x
	Up		= 2,
	Left	= 3,	// right wall, facing -x
}
