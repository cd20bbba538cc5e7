namespace Grand.Tracker
{
	/// <summary>
	/// The columns of the DecoPosition analytics event.
	/// </summary>
	public struct DecoTrackerInfo
	{
		public int playerLevel;
		public int decoId;
		public string result;
		public int hc;
		public int sc;
		public string placement;
		public int rotation;
	}
}
