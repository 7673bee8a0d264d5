/*
 * Converts a DateTime to Unix seconds, optionally dropping the time of day first.
 */
using System;

namespace Lernplattform.Core
{
    public static class DateTimeExtension
    {
        public static long ToUnixTimeSeconds(this DateTime dateTime, bool dateOnly = false)
        {
            // Any year before 1970 is clamped to the UTC epoch, which yields 0.
            if (dateTime.Year < 1970)
                dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, 0, DateTimeKind.Utc);
            if (dateOnly)
                return new DateTimeOffset(dateTime.Date).ToUnixTimeSeconds();
            else
                return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }
    }
}
