/*
 * Gives the current UTC time as whole milliseconds since the Unix epoch, with fractions truncated.
 */
using System;

public static class DateTimeExtensions
{
    private static DateTime Jan1st1970 = new DateTime
            (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long CurrentTimeMillis()
    {
        return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
    }
}
