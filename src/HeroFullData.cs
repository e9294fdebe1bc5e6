/// <summary>
/// The player's hero as GET /hero/getFullData sends it. Members are properties, not fields:
/// HeroStats sets numeric stats by name through reflection (updateNumericStat, incrementNumericStat).
/// </summary>
public class HeroFullData
{
    public int id { get; set; }
    public string name { get; set; }
    public int race_id { get; set; }
    public string race_name { get; set; }
    public string profession_name { get; set; }
    public int level { get; set; }
    public int experience { get; set; }
    public int xp_for_next_level { get; set; }
    public int skill_points { get; set; }
    public int wisdom_points { get; set; }
    public int gold { get; set; }
    /// <summary>
    /// Maeteria Medallions, the currency for speeding things up.
    /// </summary>
    public int MM { get; set; }
    public int world { get; set; }
    public int x { get; set; }
    public int y { get; set; }
    public int health { get; set; }
    public int stamina { get; set; }
    public int mana { get; set; }
    public int energy { get; set; }
    public int baggage_taken { get; set; }
    public int baggage_max { get; set; }
    public int baggage_extra { get; set; }
    /// <summary>
    /// What the hero is busy with, e.g. "camping" or "journey"; empty when free.
    /// </summary>
    public string occupied_with { get; set; }
    /// <summary>
    /// Unix seconds.
    /// </summary>
    public int occupation_start { get; set; }
    public int occupation_finish { get; set; }
}

/// <summary>
/// Reply of GET /hero/getFullData. serverStartTime is an ISO-8601 time that the game clock counts
/// from.
/// </summary>
[System.Serializable]
public class HeroFullDataResponse
{
    public HeroFullData heroData;
    public string serverStartTime;
}
