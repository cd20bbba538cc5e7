/*
 * Saves unlock room managers keyed by room type name plus local id. On load, it restores each
 * manager's state from the matching entry. Managers with no entry are left unchanged.
 */
using System;
using System.Collections.Generic;
using static Persister;

public class UnlockRoomManagerDataCollection
{
	[CloudSerialized]
	public Dictionary<string, UnlockRoomManagerData> proxies = new Dictionary<string, UnlockRoomManagerData>();

	public UnlockRoomManagerDataCollection()
	{
	}

	public UnlockRoomManagerDataCollection(UnlockRoomManager[] managers)
	{
		foreach(UnlockRoomManager manager in managers)
		{
			// The key is the room type name followed by the local id, so SERIAL_MILL with id 3
			// gives "SERIAL_MILL3". A duplicate key overwrites the earlier entry.
			this.proxies[manager.roomType.ToString() + manager.roomLocalId] = new UnlockRoomManagerData(manager);
		}
	}

	public void UpdateManagers(UnlockRoomManager[] managers)
	{
		foreach(UnlockRoomManager manager in managers)
		{
			string key = manager.roomType.ToString() + manager.roomLocalId;

			if(this.proxies.ContainsKey(key))
			{
				UnlockRoomManagerData data = this.proxies[key];
				// Enum.Parse throws if the saved name is not an UnlockState. Only the state is
				// applied here, and the saved timer and slot fields are not.
				var parsedState = (UnlockRoomManager.UnlockState) Enum.Parse(typeof(UnlockRoomManager.UnlockState), data.currentState);
				manager.SetState(parsedState, false, false);
			}
		}
	}
}
