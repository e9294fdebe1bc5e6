/// <summary>
/// One WebSocket frame, both ways: {"action": "...", "data": {...}}. data is any object, or null.
/// </summary>
public class WebSocketPacket
{
    public string action;
    public object data;
}

/// <summary>
/// A shoutbox line as the server sends it; ts is unix seconds.
/// </summary>
public class ChatMessage
{
    public string uname;
    public string msg;
    public long ts;
}

/// <summary>
/// The server refused a step of the player's hero: the hero goes back to posX, posY and error is
/// shown.
/// </summary>
public class WebSocketUpdateHeroPositionData
{
    public string error;
    public int posX;
    public int posY;
}

/// <summary>
/// A hero entered or left a world; hero is only needed when it enters.
/// </summary>
public class WebSocketHeroWorldData
{
    public int world_id;
    public int hero_id;
    public HeroEssentials hero;
}

/// <summary>
/// birth_time is when the monstrum comes back (unix seconds).
/// </summary>
public class WebSocketMonstrumKilledData
{
    public string monstrum_id;
    public int world_id;
    public string last_killed_by;
    public int birth_time;
}

/// <summary>
/// An NPC fought a hero (npc_fight_result).
/// </summary>
public class WebSocketNpcFightResultData
{
    public int hero_id;
    public string npc_instance_id;
    public string npc_type_id;
    public int world_id;
    public FightResponse fight_data;
}

/// <summary>
/// An NPC (re)appeared. Without x and y the NPC picks its own position.
/// </summary>
public class WebSocketNpcSpawnedData
{
    public int world_id;
    public string npc_id;
    /// <summary>
    /// The NPC type's guid (CharacterSO.guid).
    /// </summary>
    public string type_id;
    public int? x;
    public int? y;
    public string facing;
}

/// <summary>
/// Server-driven NPC movement. x and y are where the NPC is; target_x and target_y, when set, where
/// it walks to.
/// </summary>
public class WebSocketNpcUpdateData
{
    public string npc_id;
    public int world_id;
    public int? x;
    public int? y;
    public int? target_x;
    public int? target_y;
    public string facing;
    /// <summary>
    /// "idle", "attacking" or "chasing".
    /// </summary>
    public string state;
}
