using System.Collections.Generic;

public static class TimeFormatter
{
	static readonly int[] UNIT_SECONDS = { 86400, 3600, 60, 1 };
	static readonly string[] UNIT_NAMES = { "d", "h", "m", "s" };

	/// <summary>
	/// The largest non-zero unit of a duration and the one after it when that is non-zero:
	/// 5400 gives "1h 30m", 3600 gives "1h", 75 gives "1m 15s", 0 gives "0s".
	/// </summary>
	public static string GetMostSignificantValuesFromRawTime(int seconds)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}
		var parts = new List<string>();
		for (int i = 0; i < UNIT_SECONDS.Length; ++i)
		{
			int value = seconds / UNIT_SECONDS[i];
			seconds %= UNIT_SECONDS[i];
			if (parts.Count > 0)
			{
				if (value > 0)
				{
					parts.Add(value + UNIT_NAMES[i]);
				}
				break;
			}
			if (value > 0)
			{
				parts.Add(value + UNIT_NAMES[i]);
			}
		}
		return parts.Count == 0 ? "0s" : string.Join(" ", parts.ToArray());
	}
}
