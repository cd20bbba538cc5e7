namespace Grand.Tracker
{
	/// <summary>
	/// How a deco placement ended; the name is the "result" column of the DecoPosition event.
	/// </summary>
	public enum DecoTrackerPlaceResult
	{
		Buy,
		Fail,
		FailCap,
		Move,
		Archive,
		PlaceExisting,
		ExitBuy,
		ExitPlaceExisting,
		ExitUndo
	}

	/// <summary>
	/// Where a moved deco ended up; the name is the "placement" column of the DecoPosition event.
	/// </summary>
	public enum DecoTrackerPlaceType
	{
		NA,
		SamePlace,
		DifferentLocation
	}
}
