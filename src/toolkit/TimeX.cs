using System;

namespace torvolin.common.toolkit
{
public static class TimeX
{
    static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static long Unix(DateTime time)
    {
        return (long)(time.ToUniversalTime() - Epoch).TotalSeconds;
    }
}
}
