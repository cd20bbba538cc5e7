/*
 * A cloud-serialized snapshot of one unlock room manager: its local id, its room type and state
 * stored as enum names, its timer completion time and total duration, and its placement slot. The
 * empty constructor leaves every field at its default.
 */
using static Persister;

public class UnlockRoomManagerData
{
	[CloudSerialized]
	public int roomLocalId;

	[CloudSerialized]
	public string roomType;

	[CloudSerialized]
	public double completionTime;

	[CloudSerialized]
	public float totalDuration;

	[CloudSerialized]
	public string currentState;

	[CloudSerialized]
	public int placementSlotId;

	public UnlockRoomManagerData()
	{
	}

	public UnlockRoomManagerData(UnlockRoomManager target)
	{
		this.roomLocalId = target.roomLocalId;
		this.roomType = target.roomType.ToString();
		// A manager with no timer saves 0 for both completion time and total duration.
		this.completionTime = null == target.timer ? 0 : target.timer.completionTimeIfRunning;
		this.totalDuration = null == target.timer ? 0 : target.timer.TotalDuration;
		this.currentState = target.currentState.ToString();
		this.placementSlotId = target.placementSlotId;
	}
}
