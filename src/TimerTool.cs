using System;

/// <summary>
/// Time helpers: Unix time and the countdown formats the screens show.
/// </summary>
public static class TimerTool
{
    private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Unix time in whole seconds; callers multiply by 1000 for milliseconds. A local or
    /// unspecified time is taken as local time.
    /// </summary>
    public static long GetUnixTime(DateTime time)
    {
        return (long)Math.Floor((time.ToUniversalTime() - s_epoch).TotalSeconds);
    }

    /// <summary>
    /// Unix time in milliseconds, as text (the request nonce and the analytics event time).
    /// </summary>
    public static string GetTimeSpan(DateTime time)
    {
        return ((long)Math.Floor((time.ToUniversalTime() - s_epoch).TotalMilliseconds)).ToString();
    }

    /// <summary>
    /// "HH:MM:SS" within a day: 90 gives "00:01:30"; hours wrap at 24 like a clock. Negative
    /// counts show as "00:00:00".
    /// </summary>
    public static string GetHHMMSSTime(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        return Format((seconds / 3600) % 24, seconds / 60 % 60, seconds % 60);
    }

    /// <summary>
    /// "HH:MM:SS" for the 72-hour new-user window: hours are not wrapped, so 72 hours give
    /// "72:00:00".
    /// </summary>
    public static string GetHHMMSSTime72(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        return Format(seconds / 3600, seconds / 60 % 60, seconds % 60);
    }

    private static string Format(int hours, int minutes, int seconds)
    {
        return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
    }
}
