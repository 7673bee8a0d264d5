/*
 * Treats the value as Unix seconds and returns the UTC clock time as a DateTime whose Kind is
 * Unspecified.
 */
using System;

namespace Lernplattform.Core;

public static class LongExtension
{
    public static DateTime ToDateTime(this long timestamp)
    {
        return DateTimeOffset.FromUnixTimeSeconds(timestamp).DateTime;
    }
}
