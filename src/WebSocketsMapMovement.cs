/*
 * Builds JSON packets about the hero's path, position and world and hands them to the shared
 * WebSockets sender. Each method wraps a small data object in a WebSocketPacket with an action
 * name. Newtonsoft serializes the public fields under their own names, so these field names are
 * the keys the receiver sees. The hero ID is read from HeroStats at send time.
 */
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class WebSocketNewPathData
{
    public int heroID;
    public string path;
    public int startX;
    public int startY;
}

public class WebSocketHeroPositionData
{
    public int heroID;
    public int x;
    public int y;
}

public class WebSocketHeroChangeWorldData
{
    public int heroID;
    public int from;
    public int to;
}

public class WebSocketsMapMovement : MonoBehaviour
{
    WebSockets webSockets;

    void Start()
    {
        // registerNewPath and changeWorld use this field without a null check, so they depend on
        // Start having run. The other two methods fetch the instance themselves while it is still
        // null.
        webSockets = WebSockets.Instance;
    }

    public void registerNewPath(string path)
    {
        var pos = HeroStats.Instance.GetPosition();
        // The int casts below truncate toward zero, so a position of 2.7 sends 2 and -0.5 sends 0,
        // unlike the flooring GridMovementTest uses for cells.
        var data = new WebSocketNewPathData
        {
            heroID = HeroStats.Instance.GetID(),
            path = path,
            startX = (int)pos.x,
            startY = (int)pos.y
        };
        WebSocketPacket packet = new()
        {
            action = "registerNewPath",
            data = data
        };
        string json = JsonConvert.SerializeObject(packet);
        webSockets.Send(json);
    }

    public bool updateHeroPosition(int x, int y)
    {
        if (webSockets == null)
        {
            webSockets = WebSockets.Instance;
            if (webSockets == null)
            {
                Debug.LogError("WebSockets.Instance is null - cannot update position");
                return false;
            }
        }
        
        var data = new WebSocketHeroPositionData
        {
            heroID = HeroStats.Instance.GetID(),
            x = x,
            y = y
        };
        WebSocketPacket packet = new()
        {
            action = "updateHeroPosition",
            data = data
        };
        string json = JsonConvert.SerializeObject(packet);
        
        // Returns whatever Send reports, or false when no WebSockets instance exists.
        return webSockets.Send(json);
    }

    public bool updateHeroWorld(int worldId, int x, int y)
    {
        if (webSockets == null)
        {
            webSockets = WebSockets.Instance;
            if (webSockets == null)
            {
                Debug.LogError("WebSockets.Instance is null - cannot update world");
                return false;
            }
        }
        
        // An anonymous object serializes like the named data classes, giving the keys heroID,
        // worldId, x and y.
        var data = new {
            heroID = HeroStats.Instance.GetID(),
            worldId = worldId,
            x = x,
            y = y
        };
        
        Debug.Log($"[WebSocket] Updating hero world to {worldId} at position ({x}, {y})");
        
        WebSocketPacket packet = new()
        {
            action = "updateHeroWorld",
            data = data
        };
        string json = JsonConvert.SerializeObject(packet);
        return webSockets.Send(json);
    }

    public void changeWorld(int from, int to)
    {
        var data = new WebSocketHeroChangeWorldData
        {
            heroID = HeroStats.Instance.GetID(),
            from = from,
            to = to
        };
        WebSocketPacket packet = new()
        {
            action = "changeWorld",
            data = data
        };
        string json = JsonConvert.SerializeObject(packet);
        webSockets.Send(json);
    }

}
