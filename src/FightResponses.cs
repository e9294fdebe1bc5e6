global using FinalStats = InitialStats;

using System.Collections.Generic;

/// <summary>
/// A whole fight as the server computed it: the fighters before and after, who won, and each
/// round. Sent as the reply of a start-fight request and in WebSocket fight messages.
/// </summary>
[System.Serializable]
public class FightResponse
{
    /// <summary>
    /// May be missing; callers then fall back to finalStats.
    /// </summary>
    public InitialStats initialStats;
    public FinalStats finalStats;
    public FightOutcome fightOutcome;
    /// <summary>
    /// May be null or empty; a short fixed animation is played then.
    /// </summary>
    public List<FightRound> fightRounds;
}

/// <summary>
/// Both fighters at one moment of a fight. The same shape serves before the fight (initialStats),
/// after it (finalStats; FinalStats is another name for this class) and after each round
/// (FightRound.newStats, where only health and stamina are sent).
/// </summary>
[System.Serializable]
public class InitialStats
{
    public Fighter attacker;
    public Fighter defender;
}

[System.Serializable]
public class Fighter
{
    /// <summary>
    /// A hero's id as text, or the NPC's id.
    /// </summary>
    public string id;
    /// <summary>
    /// Matches FightRound.attacker and FightRound.defender.
    /// </summary>
    public string name;
    public int level;
    public int damage;
    public int defence;
    public int chanceToHit;
    public int chanceToDodge;
    public int health;
    public int healthMax;
    public int stamina;
    public int staminaMax;
    public int mana;
    public int manaMax;
}

/// <summary>
/// winner is "attacker", "defender" or "draw".
/// </summary>
[System.Serializable]
public class FightOutcome
{
    public string winner;
    public ExperienceGained experienceGained;
}

[System.Serializable]
public class ExperienceGained
{
    public int attacker;
    public int defender;
}

/// <summary>
/// One blow. attacker and defender are the fighters' names, and newStats.attacker is this round's
/// attacker, who may be the fight's defender.
/// </summary>
[System.Serializable]
public class FightRound
{
    public string attacker;
    public string defender;
    /// <summary>
    /// "hit", "critical" or "dodge".
    /// </summary>
    public string outcome;
    public int? damage;
    /// <summary>
    /// The body part hit, if any.
    /// </summary>
    public string hitInto;
    public InitialStats newStats;
}

/// <summary>
/// Reply of a request to start a fight with another hero: only whether the fight was accepted.
/// </summary>
[System.Serializable]
public class FightInitResponse
{
    public bool success;
}
