using System.Collections.Generic;

/// <summary>
/// Reply of GET /hero/occupations: the experience the hero has in each occupation it learned.
/// </summary>
[System.Serializable]
public class HeroOccupationsResponse
{
    public bool success;
    public List<HeroOccupationEntry> data;
}

[System.Serializable]
public class HeroOccupationEntry
{
    /// <summary>
    /// The occupation's guid (OccupationSO.guid).
    /// </summary>
    public string id;
    public int experience;
}
