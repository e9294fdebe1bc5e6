using System;

/// <summary>
/// Text for dates and real-time durations shown in the UI.
/// </summary>
public static class DatetimeFormatter
{
    /// <summary>
    /// The game calendar date, e.g. day 12 of month 3 in year 1 with "Year" gives "12.3. Year 1".
    /// </summary>
    public static string GetFormattedDate(int days, int month, int year, string yearTranslated)
    {
        return days + "." + month + ". " + yearTranslated + " " + year;
    }

    /// <summary>
    /// Shortest readable form of a duration in seconds: 35 gives "35s", 250 gives "4m 10s" and
    /// 3900 gives "1h 5m".
    /// </summary>
    public static string FormatDurationCompact(int seconds)
    {
        int hours = seconds / 3600;
        int minutes = seconds % 3600 / 60;
        int secs = seconds % 60;

        if (hours > 0)
        {
            return hours + "h " + minutes + "m";
        }
        if (minutes > 0)
        {
            return minutes + "m " + secs + "s";
        }
        return secs + "s";
    }

    /// <summary>
    /// Time left until a unix timestamp (seconds) as hh:mm:ss, e.g. 3725 seconds ahead gives
    /// "01:02:05". A timestamp in the past gives "00:00:00".
    /// </summary>
    public static string GetRemainingTimeInHoursMinutesSeconds(long timestamp)
    {
        long remaining = Math.Max(0, timestamp - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        return string.Format("{0:00}:{1:00}:{2:00}", remaining / 3600, remaining % 3600 / 60, remaining % 60);
    }
}
