/// <summary>
/// Price in MM (Maeteria Medallions) of finishing a wait at once.
/// </summary>
public static class SpeedUpCalculatorMinutes
{
    /// <summary>
    /// One MM per started minute still to wait: 1 to 60 seconds cost 1, 61 cost 2, and 0 seconds
    /// cost nothing.
    /// </summary>
    public static int GetSpeedUpCost(int secondsRemaining)
    {
        return (secondsRemaining + 59) / 60;
    }
}
