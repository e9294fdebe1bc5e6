/*
 * Spawns a world's casual NPCs on distinct walkable tiles. Nothing happens until Initialize is
 * called after construction. Initialize first loads the tile cache saved for the active scene's
 * name into a list of grid positions. Then, for every entry in the world's casual NPC config, it
 * requests spawnCount free tiles. Each spawn hands the NPC type guid, the tile and a random left
 * or right facing to the supplied callback. NPCs that find no tile are logged and skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldNPCSpawner
{
    private World world;
    /// <summary>
    /// Receives each spawn. The npcId argument is always null here, and x and y are tile
    /// coordinates from the cache.
    /// </summary>
    private CreateNPCDelegate _createNPCCallback;
    private List<Vector2Int> _accessiblePositions = new List<Vector2Int>();

    public delegate void CreateNPCDelegate(string npcId, string npcTypeId, int? x, int? y, string facing);

    public WorldNPCSpawner(World world, CreateNPCDelegate createNPCCallback)
    {
        this.world = world;
        _createNPCCallback = createNPCCallback;
    }

    /// <summary>
    /// Order matters: spawning reads _accessiblePositions, which stays empty unless the cache
    /// loaded first.
    /// </summary>
    public void Initialize()
    {
        Debug.Log("[WorldNPCSpawner] Initializing");
        LoadAccessiblePositions();
        SpawnWorldCasualNPCs();
    }

    private void LoadAccessiblePositions()
    {
        Debug.Log("[WorldNPCSpawner] Loading accessible positions");

        if (world == null)
        {
            Debug.LogWarning("[WorldNPCSpawner] World component not found, cannot load accessible positions");
            return;
        }

        // Get scene name to load correct cache file
        string sceneName = SceneManager.GetActiveScene().name;
        Debug.Log($"[WorldNPCSpawner] Loading positions for scene: {sceneName}");

        // Load from scene-specific cache file
        AccessiblePositionsCache cache = AccessiblePositionsCache.LoadFromFile(sceneName);

        if (cache == null)
        {
            Debug.LogWarning($"[WorldNPCSpawner] No accessible positions cache found for scene '{sceneName}'");
            return;
        }

        Debug.Log($"[WorldNPCSpawner] Cache loaded with {cache.accessiblePositions.Count} positions");

        // Convert cached positions to Vector2Int
        _accessiblePositions.Clear();
        foreach (var serializablePos in cache.accessiblePositions)
        {
            _accessiblePositions.Add(new Vector2Int(serializablePos.x, serializablePos.y));
        }

        Debug.Log($"[WorldNPCSpawner] Successfully loaded {_accessiblePositions.Count} accessible positions for scene '{sceneName}'");
    }

    private void SpawnWorldCasualNPCs()
    {
        Debug.Log("[WorldNPCSpawner] Spawning casual NPCs from World config");

        if (world == null)
        {
            Debug.LogWarning("[WorldNPCSpawner] World component not found, cannot spawn casual NPCs");
            return;
        }

        List<WorldNPCSpawnData> casualNPCs = world.GetCasualNPCs();
        Debug.Log($"[WorldNPCSpawner] Retrieved casualNPCs list: {(casualNPCs == null ? "null" : casualNPCs.Count + " entries")}");

        if (casualNPCs == null || casualNPCs.Count == 0)
        {
            Debug.Log("[WorldNPCSpawner] No casual NPCs configured for this world");
            return;
        }

        if (_accessiblePositions.Count == 0)
        {
            Debug.LogWarning("[WorldNPCSpawner] No accessible positions available, cannot spawn casual NPCs");
            return;
        }

        // Scoped to this pass: tiles taken by earlier NPC types count as used for later ones, but
        // NPCs placed by other code are not known here.
        HashSet<Vector2Int> usedPositions = new HashSet<Vector2Int>();
        int totalSpawned = 0;

        foreach (WorldNPCSpawnData spawnData in casualNPCs)
        {
            if (spawnData.npcSO == null)
            {
                Debug.LogWarning("[WorldNPCSpawner] Skipping null NPC in casualNPCs list");
                continue;
            }

            Debug.Log($"[WorldNPCSpawner] Spawning {spawnData.spawnCount}x '{spawnData.npcSO.name}' (guid: {spawnData.npcSO.guid})");

            // Example: with 3 free tiles and one entry whose spawnCount is 5, three NPCs spawn and
            // two warnings are logged.
            for (int i = 0; i < spawnData.spawnCount; i++)
            {
                Vector2Int? freePosition = GetRandomAccessiblePosition(usedPositions);
                // Null is the "no free tile" result, so a walkable tile at (0,0) is used too.
                if (freePosition != null)
                {
                    Vector2Int randomPosition = freePosition.Value;
                    usedPositions.Add(randomPosition);

                    string[] facings = { "left", "right" };
                    // Random.Range with int bounds excludes the upper bound, so the index is 0 or
                    // 1.
                    string randomFacing = facings[Random.Range(0, facings.Length)];

                    Debug.Log($"[WorldNPCSpawner] Spawning '{spawnData.npcSO.name}' #{i + 1}/{spawnData.spawnCount} at position ({randomPosition.x}, {randomPosition.y}) facing {randomFacing}");
                    _createNPCCallback?.Invoke(
                        null,
                        spawnData.npcSO.guid,
                        randomPosition.x,
                        randomPosition.y,
                        randomFacing
                    );
                    totalSpawned++;
                }
                else
                {
                    Debug.LogWarning($"[WorldNPCSpawner] Could not find available position for NPC {spawnData.npcSO.name} #{i + 1}/{spawnData.spawnCount}, spawned {totalSpawned} total so far");
                }
            }
        }

        Debug.Log($"[WorldNPCSpawner] ===== SPAWNING COMPLETE: Spawned {totalSpawned} casual NPCs from {casualNPCs.Count} different types =====");
    }

    /// <summary>
    /// Tries up to 100 random picks, which is quick while most tiles are free. Once the list is
    /// crowded it falls back to a scan in list order, so it returns null only when every tile is
    /// used. Tiles found by the scan are the first free ones in cache order, not random ones.
    /// </summary>
    private Vector2Int? GetRandomAccessiblePosition(HashSet<Vector2Int> usedPositions)
    {
        if (_accessiblePositions.Count == 0)
        {
            return null;
        }

        int attempts = 100;
        while (attempts > 0)
        {
            int randomIndex = Random.Range(0, _accessiblePositions.Count);
            Vector2Int position = _accessiblePositions[randomIndex];

            if (!usedPositions.Contains(position))
            {
                return position;
            }

            attempts--;
        }

        foreach (Vector2Int position in _accessiblePositions)
        {
            if (!usedPositions.Contains(position))
            {
                return position;
            }
        }

        return null;
    }
}
