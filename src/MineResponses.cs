using System.Collections.Generic;

/// <summary>
/// How many ores a mine has and how many are taken. timestamp (unix seconds) is when an exhausted
/// mine fills again.
/// </summary>
[System.Serializable]
public class MineStatus
{
    public int total;
    public int collected;
    public long timestamp;
}

/// <summary>
/// The hero's mining state: tools in the baggage, the tool's wear and the occupation's progress.
/// Keys are camelCase here (baggageTaken), unlike HeroFullData.
/// </summary>
[System.Serializable]
public class HeroDataMining
{
    public int toolCount;
    public int occupationExp;
    public int occupationLevel;
    /// <summary>
    /// Experience at which the current level started.
    /// </summary>
    public int occupationExpCurrentLevel;
    public int occupationExpNextLevel;
    public int toolDurability;
    public int toolDurabilityMax;
    public int baggageTaken;
}

/// <summary>
/// An ore lying in an area mine; id is the ore item's guid.
/// </summary>
[System.Serializable]
public class OreLoadedFromAPI
{
    public string id;
    public int x;
    public int y;
}

/// <summary>
/// Reply of /mine/loadMine, /mine/regenerateOres and /mine/regenerateOresForMM (which also sends
/// the hero's new MM total, new_mm). errorMessage may be text or an object, so it is only shown
/// through ToString().
/// </summary>
[System.Serializable]
public class LoadMineResponse
{
    public bool success;
    public MineStatus mineStatus;
    public HeroDataMining heroData;
    public List<OreLoadedFromAPI> ores;
    public int new_mm;
    public object errorMessage;
}

/// <summary>
/// Reply of POST /mine/mineOre. inventoryChanges maps item guids to quantity changes;
/// minedOreHeroItem is the stack the mined ore went to.
/// </summary>
[System.Serializable]
public class MineOreResponse
{
    public bool success;
    public MinedOre minedOre;
    public MineStatus mineStatus;
    public HeroDataMining heroData;
    public int expGained;
    public int staminaUsed;
    public object errorMessage;
    public Dictionary<string, int> inventoryChanges;
    public HeroItem minedOreHeroItem;
    public ToolUsageInfo toolUsageInfo;
    /// <summary>
    /// Set only when the mining occupation reached a new level.
    /// </summary>
    public OccupationLevelUp occupationLevelUp;
}

/// <summary>
/// minedInFull means the ore is used up and disappears.
/// </summary>
[System.Serializable]
public class MinedOre
{
    public string id;
    public int amount;
    public bool minedInFull;
}

[System.Serializable]
public class ToolUsageInfo
{
    public bool toolConsumed;
    public int durabilityRemaining;
}

[System.Serializable]
public class OccupationLevelUp
{
    public string name;
    public int level;
}

/// <summary>
/// Reply of POST /hero/learnOccupation.
/// </summary>
[System.Serializable]
public class LearnOccupationResponse
{
    public bool success;
    public string message;
}
