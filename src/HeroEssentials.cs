using System.Collections.Generic;

/// <summary>
/// The state of a hero that others in the world need to show it, also sent for the player's own
/// hero after a passage or port journey. Public fields, since JsonUtility reads it inside
/// MapActionResponse.
/// </summary>
[System.Serializable]
public class HeroEssentials
{
    public int id;
    public string name;
    public int race_id;
    public int level;
    public int experience;
    public int gold;
    public int world;
    public int x;
    public int y;
    public int health;
    public int stamina;
    public int mana;
    public int energy;
    public int baggage_taken;
    public int baggage_max;
    public int baggage_extra;
    public string occupied_with;
    /// <summary>
    /// Unix seconds; for a journey occupation_finish is the arrival time.
    /// </summary>
    public int occupation_start;
    public int occupation_finish;
    public string facing;
    /// <summary>
    /// Character state, e.g. "idle", "walking", "camping" or "dead".
    /// </summary>
    public string state;
    public string step_init;
    public string previous_position;
    public string path;
}

/// <summary>
/// Reply of GET /hero/getEssentialData: the player's hero and the other heroes in its world.
/// </summary>
[System.Serializable]
public class EssentialDataResponse
{
    public HeroEssentials heroData;
    public List<HeroEssentials> activeHeroes;
}
