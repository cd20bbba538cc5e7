using System;

namespace TimeExtensions
{
	/// <summary> Unix time in seconds (UTC), the form the blackboard facts keep times in. </summary>
	public static class DateTimeExtensions
	{
		static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static double ToUnixTime(this DateTime time)
		{
			return (time.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
		}

		public static DateTime FromUnixTime(this double unixTime)
		{
			return UNIX_EPOCH.AddSeconds(unixTime);
		}
	}
}
