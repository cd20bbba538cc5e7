/// <summary>
/// What the overview shows for one room: its guest (0 or less = none) and what the room is doing.
/// </summary>
public struct RoomStatusInfo
{
	public enum RoomStatus
	{
		EMPTY = 0,	// the default: no guest
		GUEST,
		CLEANING,
		WAITING_TO_CHECK_IN,
		WAITING_TO_CHECK_OUT,
		WAITING_TO_CLEAN,
	}

	public int roomId;
	public int guestId;
	public RoomStatus roomStatus;
	public PersistentTimer cleaningTimer;
}
