namespace King.Core
{
	/// <summary>
	/// Marks a class as an event that an EventDispatcher can dispatch.
	/// </summary>
	public interface IGameEvent
	{
	}
}
