/// <summary>
/// One order place of the room service: the guest's order, whether it has been delivered (its
/// reward waits to be collected), and the countdown after a refresh before the order comes back.
/// </summary>
public class OrderSlot
{
	[Persister.CloudSerialized]
	public Order order;

	[Persister.CloudSerialized]
	public bool isDelivered;

	/// <summary> Runs while a refreshed order recovers; idle (0 left) otherwise. </summary>
	[Persister.CloudSerialized]
	public PersistentTimer deletionTimer = new PersistentTimer();

	/// <summary> Respawn seconds from the guest's rarity; set again on load, not saved. </summary>
	public int timerLengthSec;
}
