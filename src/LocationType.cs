/// <summary>
/// What a location on the map is, which decides the panel it opens.
/// </summary>
public enum LocationType
{
    Shop,
    Marketplace,
    Production,
    Bank,
    Port,
    Passage,
    Mine,
    Learning,
    Monster
}
