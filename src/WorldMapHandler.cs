/*
 * Builds the pathfinding data in the WorldMap singleton from the loaded tilemaps and writes the
 * blocking tiles to a JSON file. Initialize collects every Tilemap by name, then saveTilemapData
 * runs three passes. The first sizes the walkability grid from the combined bounds of
 * collider-less tilemaps, the second assigns road costs, and the third marks collider tilemaps and
 * HiddenCollision as unwalkable and collects their tiles. The grid sizing must run first, because
 * WorldMap.initWorldMap resets every cell to walkable and clears all road costs. Start calls
 * Initialize, and it can be called again to rebuild.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// One serialised tilemap: its dictionary key (the GameObject name) and every non-null tile with
/// its cell position.
/// </summary>
[System.Serializable]
public class TilemapData
{
    public string key;
    public List<TileInfo> tiles = new List<TileInfo>();
}

[System.Serializable]
public class TileInfo
{
    public TileBase tile;
    public Vector3Int position;

    public TileInfo(TileBase tile, Vector3Int pos)
    {
        this.tile = tile;
        this.position = pos;
    }
}
public class WorldMapHandler : MonoBehaviour
{
    [SerializeField] string filename = "maeteria.json";
    /// <summary>
    /// Keyed by GameObject name, so two tilemaps with the same name make Dictionary.Add throw,
    /// which stops Initialize before any grid is built.
    /// </summary>
    Dictionary<string, Tilemap> tilemaps = new Dictionary<string, Tilemap>();
    private WorldMap worldMap;

    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();

        // Clearing first lets a repeated Initialize re-add the same names without a duplicate-key
        // exception.
        tilemaps.Clear();
        worldMap = WorldMap.Instance;
        initTilemaps();
        saveTilemapData();

        sw.Stop();
    }

    void initTilemaps()
    {
        // FindObjectsOfType returns active Tilemaps from every loaded scene, not only the one
        // holding this component.
        foreach (Tilemap tilemap in FindObjectsOfType<Tilemap>())
        {
            tilemaps.Add(tilemap.name, tilemap);
        }
    }

    void saveTilemapData()
    {
        List<TilemapData> listOfTilemaps = new List<TilemapData>();

        initWorldMap();

        // Gather all road positions first
        int totalRoads = 0;
        // The set merges cells found on several road layers, so a cell covered twice counts once
        // as a neighbour.
        HashSet<Vector2Int> roadPositions = new HashSet<Vector2Int>();

        // Only collider-less tilemaps whose name contains "Road" are scanned. The match is a
        // case-sensitive substring, so "MainRoads" qualifies and "roads" does not.
        foreach (var entry in tilemaps)
        {
            // Only run this on road tilemaps (can skip collider layer)
            if (entry.Value.GetComponent<TilemapCollider2D>() == null &&
                entry.Key.Contains("Road"))
            {
                int total = 0;

                // allPositionsWithin visits every cell of the bounding box, including empty ones,
                // hence the null check.
                foreach (var pos in entry.Value.cellBounds.allPositionsWithin)
                {
                    if (entry.Value.GetTile(pos) != null)
                    {
                        roadPositions.Add(new Vector2Int(pos.x, pos.y));
                        total++;
                        totalRoads++;
                    }
                }
            }
        }

        int intersections = 0;
        int otherRoadTiles = 0;
        foreach (var roadPosition in roadPositions)
        {
            // A cell with at least 7 of its 8 neighbours on a road costs 1, and every other road
            // cell costs 5. In a straight road three cells wide, a centre-row cell has 8 road
            // neighbours (cost 1) and an edge-row cell has 5 (cost 5). Cells that are not roads
            // get 10 from WorldMap.GetTerrainCost.
            if (CountRoadNeighbors(roadPosition, roadPositions) >= 7)
            {
                worldMap.addRoadPosition(roadPosition.x, roadPosition.y, 1);
                intersections++;
            }
            else
            {
                worldMap.addRoadPosition(roadPosition.x, roadPosition.y, 5);
                otherRoadTiles++;
            }
        }

        foreach (var entry in tilemaps)
        {
            TilemapCollider2D tcollider = entry.Value.GetComponent<TilemapCollider2D>();
            // An exact name match, so this display tilemap is treated as blocking even without a
            // TilemapCollider2D.
            bool isCollisionDisplay = entry.Key == "HiddenCollision";
            
            // Process collision tilemaps OR the HiddenCollision display tilemap
            if (tcollider != null || isCollisionDisplay)
            {
                TilemapData tilemapdata = new TilemapData();
                tilemapdata.key = entry.Key;

                // Save tile data
                foreach (var pos in entry.Value.cellBounds.allPositionsWithin)
                {
                    TileBase tile = entry.Value.GetTile(pos);
                    if (tile != null)
                    {
                        // setPositionAsUnWalkable ignores cells outside the grid. Collider tiles
                        // beyond the bounds of the collider-less tilemaps still go into the JSON
                        // but mark nothing.
                        TileInfo tinfo = new TileInfo(tile, pos);
                        tilemapdata.tiles.Add(tinfo);
                        
                        // Set as unwalkable (always, for both collision and display tilemaps)
                        worldMap.setPositionAsUnWalkable(pos.x, pos.y);
                    }
                }

                listOfTilemaps.Add(tilemapdata);
            }
        }
        // The list holds every collider tilemap and HiddenCollision, and is passed with the
        // inspector filename to FileHandler.SaveToJSON.
        FileHandler.SaveToJSON<TilemapData>(listOfTilemaps, filename);
    }

    /// <summary>
    /// Counts road cells among the 8 surrounding cells, giving a result from 0 to 8.
    /// </summary>
    int CountRoadNeighbors(Vector2Int pos, HashSet<Vector2Int> roadPositions)
    {
        int count = 0;

        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                if (dx == 0 && dy == 0)
                    continue;

                Vector2Int neighbor = new Vector2Int(pos.x + dx, pos.y + dy);
                if (roadPositions.Contains(neighbor))
                    count++;
            }
        }

        return count;
    }





    /// <summary>
    /// The has-flags let the first qualifying bounds seed the extremes even when they are negative.
    /// If no tilemap qualifies, all four stay 0 and WorldMap gets a 0×0 grid, in which every
    /// walkability query returns false.
    /// </summary>
    void initWorldMap()
    {
        bool hasMinX = false, hasMaxX = false, hasMinY = false;
        bool hasMaxY = false;
        int minX = 0, minY = 0, maxX = 0, maxY = 0;

        foreach (var entry in tilemaps)
        {
        Tilemap tilemap = entry.Value;
        BoundsInt bounds = tilemap.cellBounds;

        TilemapCollider2D tcollider = entry.Value.GetComponent<TilemapCollider2D>();
        bool isCollisionDisplay = entry.Key == "HiddenCollision";
        
        // Only include tilemaps without a collider, excluding the HiddenCollision display tilemap
        if (tcollider == null && !isCollisionDisplay)
        {
            if (!hasMinX || bounds.xMin < minX)
            {
                hasMinX = true;
                minX = bounds.xMin;
            }

            // BoundsInt.xMax is exclusive, matching WorldMap's width = xMax - xMin. For example,
            // xMin -5 and xMax 10 give width 15, with indices 0–14 covering cells -5 to 9.
            if (!hasMaxX || bounds.xMax > maxX)
            {
                hasMaxX = true;
                maxX = bounds.xMax;
            }

            if (!hasMinY || bounds.yMin < minY)
            {
                hasMinY = true;
                minY = bounds.yMin;
            }

            if (!hasMaxY || bounds.yMax > maxY)
            {
                hasMaxY = true;
                maxY = bounds.yMax;
            }
        }
        }

        // initiate walkability grid and init centrepoint (based on ranges determined)
        worldMap.initWorldMap(minX, minY, maxX, maxY);
    }
}
