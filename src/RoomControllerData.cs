using static Persister;

/// <summary>
/// Saved state of one room: its level, its wallpaper (0 = the default wall) and its decorations,
/// keyed 1..n in the order they were placed.
/// </summary>
public class RoomControllerData
{
	[CloudSerialized]
	public int roomId;

	[CloudSerialized]
	public int roomLevel;

	[CloudSerialized]
	public int wallpaperTypeId;

	[CloudSerialized]
	public DecoDataProxy decos = new DecoDataProxy();

	public RoomControllerData()
	{
	}

	public RoomControllerData(IRoomController room)
	{
		this.roomId = room.roomId;
		room.Save(this);
	}
}
