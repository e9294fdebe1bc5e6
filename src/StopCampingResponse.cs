/// <summary>
/// Reply of POST /hero-actions/stop-camping: the hero's health and stamina after resting.
/// </summary>
[System.Serializable]
public class StopCampingResponse
{
    public bool success;
    public int health;
    public int stamina;
    public string message;
}
