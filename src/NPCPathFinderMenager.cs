/*
 * Holds one lazily created instance that picks random stroll destinations for NPCs from the
 * collected target points and runs grid pathfinding to them. Because the instance outlives scenes,
 * the targets and the world map reference are refreshed whenever a scene loads. Each stroll builds
 * a fresh PathFinder over a padded box around the start and goal, clipped to the world map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NPCPathFinderMenager
{
    private static NPCPathFinderMenager _instance;

    public static NPCPathFinderMenager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NPCPathFinderMenager();
            }
            return _instance;
        }
    }

    private List<Vector2Int> npcTargets;
    private System.Random random;
    private WorldMap worldMap;

    private NPCPathFinderMenager()
    {
        npcTargets = NPCPathVertexCollector.CollectNPCTargets();
        this.random = new System.Random();
        this.worldMap = WorldMap.Instance;

        // Subscribing here means the targets are collected again after every scene load without
        // callers having to ask.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        npcTargets = NPCPathVertexCollector.CollectNPCTargets();
        worldMap = WorldMap.Instance;
    }

    public List<PathNode> GetRandomStroll(int startX, int startY)
    {
        // Collects once more before giving up, which covers the case where this instance was
        // created before the tagged objects existed.
        if (npcTargets == null || npcTargets.Count == 0)
        {
            npcTargets = NPCPathVertexCollector.CollectNPCTargets();
        }

        if (npcTargets == null || npcTargets.Count == 0)
        {
            Debug.LogError("[NPCPathFinderMenager] No NPC targets available! Make sure MovementGraph GameObject exists with children.");
            return null;
        }

        var randomTarget = npcTargets[random.Next(npcTargets.Count)];
        return GetStrollPath(startX, startY, randomTarget.x, randomTarget.y);
    }


    private List<PathNode> GetStrollPath(int startX, int startY, int goalX, int goalY)
    {
        // For start (10, 5) and goal (30, -2), the box before clamping is x from -40 to 80 and y
        // from -52 to 55. The padding lets a path detour outside the tight box between the two
        // points.
        const int PADDING = 50; // Add padding to ensure both points are within grid
        
        // Calculate bounding box that encompasses both start and goal with padding
        int minX = Mathf.Min(startX, goalX) - PADDING;
        int minY = Mathf.Min(startY, goalY) - PADDING;
        int maxX = Mathf.Max(startX, goalX) + PADDING;
        int maxY = Mathf.Max(startY, goalY) + PADDING;
        
        // Clamp to world map bounds
        minX = Mathf.Max(minX, worldMap.xMin);
        minY = Mathf.Max(minY, worldMap.yMin);
        maxX = Mathf.Min(maxX, worldMap.xMax);
        maxY = Mathf.Min(maxY, worldMap.yMax);
        
        var pathFinder = new PathFinder(minX, minY, maxX, maxY);
        
        var path = pathFinder.FindPath(startX, startY, goalX, goalY);
        
        // Debug: warn if path is null
        if (path == null)
        {
            Debug.LogWarning($"[NPCPathFinderMenager] No path found from ({startX}, {startY}) to ({goalX}, {goalY})");
        }
        
        return path;
    }


    public List<Vector2Int> GetNPCTargets()
    {
        return npcTargets;
    }

}
