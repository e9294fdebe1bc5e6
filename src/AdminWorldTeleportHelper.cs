/*
 * Places the hero after an admin world switch. A helper object that survives the scene load waits
 * 2.5 seconds, then picks a spawn point from the LocationsWrapper children present at that moment.
 * It moves the hero there, records the truncated position in HeroStats and PlayerPrefs, and sends
 * the stored world id with that position through WebSocketsMapMovement. If there is no spawn
 * point, it sends the position HeroStats already holds. Every branch ends by destroying the
 * helper's own GameObject.
 */
using UnityEngine;
using System.Collections;

public class AdminWorldTeleportHelper : MonoBehaviour
{
    private int worldId;
    
    /// <summary>
    /// Must be called right after AddComponent; the world id saved here is what the later WebSocket
    /// update sends.
    /// </summary>
    public void StartPositioning(int worldId)
    {
        this.worldId = worldId;
        StartCoroutine(WaitAndPositionHero());
    }
    
    private IEnumerator WaitAndPositionHero()
    {
        Debug.Log("[AdminWorldTeleportHelper] Waiting for scene to load...");
        
        // The wait is a fixed 2.5 seconds of scaled game time with no load-complete check, so the
        // lookup below sees whichever scene objects exist when it ends.
        yield return new WaitForSeconds(2.5f);
        
        Debug.Log("[AdminWorldTeleportHelper] Scene loaded, finding spawn location...");
        
        Vector3? spawnLocation = FindSpawnLocation();
        
        if (spawnLocation.HasValue)
        {
            // Truncated toward zero: a spawn at (4.9, -7.2) becomes (4, -7), and the hero is
            // placed at those integer coordinates.
            int x = (int)spawnLocation.Value.x;
            int y = (int)spawnLocation.Value.y;
            
            Debug.Log($"[AdminWorldTeleportHelper] Setting hero position to spawn location: ({x}, {y})");
            
            Hero hero = FindObjectOfType<Hero>();
            if (hero != null)
            {
                hero.transform.position = new Vector3(x, y, 0);
                HeroStats.Instance.SetPosition(x, y);
                PlayerPrefs.SetInt("pos_x", x);
                PlayerPrefs.SetInt("pos_y", y);
                
                UpdateAPIPositionOnly(x, y);
            }
            else
            {
                Debug.LogError("[AdminWorldTeleportHelper] Hero not found!");
            }
        }
        else
        {
            Debug.Log("[AdminWorldTeleportHelper] No spawn location found, syncing position to API");
            // HeroStats' position was not changed by the world switch, so this sends the
            // pre-switch position together with the new world id.
            Vector2 currentPos = HeroStats.Instance.GetPosition();
            UpdateAPIPositionOnly((int)currentPos.x, (int)currentPos.y);
        }
        
        // Needed because DontDestroyOnLoad would otherwise keep this object through every later
        // scene load.
        Destroy(gameObject);
    }
    
    private Vector3? FindSpawnLocation()
    {
        GameObject locationsWrapper = GameObject.FindWithTag("LocationsWrapper");
        if (locationsWrapper == null)
        {
            Debug.LogWarning("[AdminWorldTeleportHelper] LocationsWrapper not found");
            return null;
        }
        
        Transform wrapper = locationsWrapper.transform;
        Debug.Log($"[AdminWorldTeleportHelper] Found LocationsWrapper with {wrapper.childCount} children");
        
        foreach (Transform child in wrapper)
        {
            Debug.Log($"[AdminWorldTeleportHelper] Checking location: {child.name}");
            // Order of preference is the first child whose name contains "%Exit", else the first
            // child of any name, else null.
            if (child.name.Contains("%Exit"))
            {
                Debug.Log($"[AdminWorldTeleportHelper] Found exit location: {child.name} at {child.position}");
                return child.position;
            }
        }
        
        if (wrapper.childCount > 0)
        {
            Transform firstLocation = wrapper.GetChild(0);
            Debug.Log($"[AdminWorldTeleportHelper] No exit found, using first location: {firstLocation.name} at {firstLocation.position}");
            return firstLocation.position;
        }
        
        Debug.LogWarning("[AdminWorldTeleportHelper] No locations found in LocationsWrapper");
        return null;
    }
    
    private void UpdateAPIPositionOnly(int x, int y)
    {
        Debug.Log($"[AdminWorldTeleportHelper] Updating position via WebSocket: world={worldId}, x={x}, y={y}");
        
        WebSocketsMapMovement webSocketMovement = FindObjectOfType<WebSocketsMapMovement>();
        if (webSocketMovement != null)
        {
            // The boolean result is only logged; nothing retries.
            if (webSocketMovement.updateHeroWorld(worldId, x, y))
            {
                Debug.Log("[AdminWorldTeleportHelper] Position synced successfully");
            }
            else
            {
                Debug.LogWarning("[AdminWorldTeleportHelper] Failed to sync position via WebSocket");
            }
        }
        else
        {
            Debug.LogWarning("[AdminWorldTeleportHelper] WebSocketsMapMovement not found");
        }
    }
}
