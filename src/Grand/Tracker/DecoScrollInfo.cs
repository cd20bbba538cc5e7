namespace Grand.Tracker
{
	/// <summary>
	/// One scroll gesture over the deco list: the furthest normalized position it reached and
	/// whether it moved at all.
	/// </summary>
	public struct DecoScrollInfo
	{
		public float maxNormalizedPosition;
		public bool didScroll;
	}
}
