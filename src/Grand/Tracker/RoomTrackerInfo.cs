namespace Grand.Tracker
{
	/// <summary>
	/// The columns of the EnterRoom/LeaveRoom analytics events.
	/// </summary>
	public struct RoomTrackerInfo
	{
		public int playerLevel;
		public int roomId;
		public int roomSize;
		public int decoAmount;
		public int roomRating;
		public int guestOccupy;
	}
}
