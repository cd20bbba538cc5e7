/*
 * Turns a DateTime into whole Unix seconds.
 */
namespace ValleMex.Unity
{
    using System;

    public static class DateTimeExtension
    {
        private static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToEpochTimeStampUtc(this DateTime dateTime)
        {
            // The time is converted to UTC first, and the cast truncates, so 1.9 seconds after the
            // epoch gives 1.
            return (long)(dateTime.ToUniversalTime() - s_Epoch).TotalSeconds;
        }
    }
}
