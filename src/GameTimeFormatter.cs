/// <summary>
/// Turns real seconds into game time. The game clock (DayNight) runs one game minute per real
/// second, so a game day lasts 1440 real seconds.
/// </summary>
public static class GameTimeFormatter
{
    /// <summary>
    /// E.g. 45 real seconds give "45m", 150 give "2h 30m" and 3000 give "2d 2h".
    /// </summary>
    public static string FormatGameTime(int realSeconds)
    {
        int gameMinutes = realSeconds;

        int days = gameMinutes / 1440;
        int hours = gameMinutes % 1440 / 60;
        int minutes = gameMinutes % 60;

        if (days > 0)
        {
            return days + "d " + hours + "h";
        }
        if (hours > 0)
        {
            return hours + "h " + minutes + "m";
        }
        return minutes + "m";
    }
}
