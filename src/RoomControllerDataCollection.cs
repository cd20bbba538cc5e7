using System.Collections.Generic;
using static Persister;

/// <summary>
/// Saved state of the hotel's rooms (HotelManager.HOTEL_MANAGER_FILE_NAME), keyed by room id.
/// </summary>
public class RoomControllerDataCollection
{
	[CloudSerialized]
	public Dictionary<int, RoomControllerData> proxies = new Dictionary<int, RoomControllerData>();

	public RoomControllerDataCollection()
	{
	}

	/// <summary>
	/// One entry per room, holding the room's current state; rooms sharing an id keep the last one.
	/// </summary>
	public RoomControllerDataCollection(IRoomController[] rooms)
	{
		foreach (IRoomController room in rooms)
		{
			this.proxies[room.roomId] = new RoomControllerData(room);
		}
	}
}
