using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reply of POST /map/passage and /map/port/{guid}: where the hero is now. Note the camelCase
/// errorMessage.
/// </summary>
[System.Serializable]
public class MapActionResponse
{
    public bool success;
    public HeroEssentials playerData;
    public string errorMessage;

    public static MapActionResponse CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<MapActionResponse>(jsonString);
    }
}

/// <summary>
/// Reply of GET /map/loadNpcs: the NPCs and monstra of the hero's world. Its keys are camelCase,
/// unlike the WebSocket NPC messages.
/// </summary>
[System.Serializable]
public class LoadNPCsResponse
{
    public bool success;
    public List<LoadedNpc> npcs;
    public List<LoadedMonstrum> monstra;
}

/// <summary>
/// An NPC instance. Without x and y the NPC picks its own position.
/// </summary>
[System.Serializable]
public class LoadedNpc
{
    /// <summary>
    /// The instance's UUID.
    /// </summary>
    public string id;
    /// <summary>
    /// The NPC type's guid (CharacterSO.guid).
    /// </summary>
    public string typeId;
    public int? x;
    public int? y;
    public string facing;
}

/// <summary>
/// A monstrum is dead while lastKilledBy is set and birthTime (unix seconds, when it comes back)
/// is still ahead.
/// </summary>
[System.Serializable]
public class LoadedMonstrum
{
    /// <summary>
    /// The MonstrumSO guid, which also serves as the instance's id.
    /// </summary>
    public string id;
    public string lastKilledBy;
    public int birthTime;
    public string facing;
}
