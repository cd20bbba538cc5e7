using System;

/// <summary>
/// TimeExtensions' ToUnixTime in the global namespace, for the files that call it without
/// importing TimeExtensions.
/// </summary>
public static class UnixTimeExtensions
{
	public static double ToUnixTime(this DateTime time)
	{
		return TimeExtensions.DateTimeExtensions.ToUnixTime(time);
	}
}
