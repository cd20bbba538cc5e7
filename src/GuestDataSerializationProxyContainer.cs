/*
 * Wraps a GuestData dictionary keyed by int in one cloud-serialized field, so the persister saves
 * and loads it as one object.
 */
using System.Collections.Generic;

public class GuestDataSerializationProxyContainer
{
	[Persister.CloudSerialized] public Dictionary<int, GuestData> guestData = new Dictionary<int, GuestData>(); 

	public GuestDataSerializationProxyContainer() { }

	public GuestDataSerializationProxyContainer(Dictionary<int, GuestData> guestData) { this.guestData = guestData; }
}
