/// <summary>
/// Server quest_type_id 3 is Main, 4 Side and 5 Daily.
/// </summary>
public enum QuestType
{
    Main,
    Side,
    Daily
}

/// <summary>
/// What a quest objective asks for.
/// </summary>
public enum ObjectiveType
{
    Explore,
    Bring,
    Gather,
    Kill,
    Visit
}

/// <summary>
/// What has to be set up in the world before a quest step can be played.
/// </summary>
public enum QuestStepPrepType
{
    None,
    SpawnNPC,
    ActivateNPC,
    ActivateLocation,
    SpawnItem
}
