namespace King.Core
{
	/// <summary>
	/// A game event that also carries which kind of that event it is.
	/// </summary>
	public abstract class SubTypeGameEvent<T> : IGameEvent
	{
		public readonly T SubType;

		protected SubTypeGameEvent(T subType)
		{
			this.SubType = subType;
		}
	}
}
