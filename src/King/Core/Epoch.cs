namespace King.Core
{
	using System;

	/// <summary>
	/// Unix time.
	/// </summary>
	public static class Epoch
	{
		private static readonly DateTime s_Origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Seconds since 1970-01-01 UTC.
		/// </summary>
		public static long Current()
		{
			return (long)(DateTime.UtcNow - s_Origin).TotalSeconds;
		}
	}
}
