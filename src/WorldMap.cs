using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walkability grid and road costs used for pathfinding.
/// </summary>
public class WorldMap
{
    public int width = 0;
    public int height = 0;
    public int offsetX = 0;
    public int offsetY = 0;

    // world bounds
    public int xMin, xMax, yMin, yMax;

    // index = [x - offsetX, y - offsetY]; 0 = walkable, 1 = unwalkable
    public int[,] gridArray;

    private WorldMap() { }
    /// <summary>
    /// One instance serves every scene. Each initWorldMap call replaces the grid and drops the road
    /// costs.
    /// </summary>
    static readonly WorldMap instance = new WorldMap();
    public static WorldMap Instance => instance;

    private Dictionary<Vector2Int, int> roadCosts = new Dictionary<Vector2Int, int>();

    public void initWorldMap(int xMin, int yMin, int xMax, int yMax)
    {
        this.xMin = xMin; this.xMax = xMax; this.yMin = yMin; this.yMax = yMax;

        offsetX = xMin;
        offsetY = yMin;
        // Max bounds are exclusive. For example, xMin -20 and xMax 30 give width 50, with indices
        // 0..49 covering world x -20..29.
        width = xMax - xMin;
        height = yMax - yMin;

        gridArray = new int[width, height];
        setGridToAllZeroes();
        // Road costs belong to the grid they were read with, so an earlier world's roads go too.
        roadCosts.Clear();
    }

    public void setPositionAsWalkable(int x, int y)
    {
        // Positions outside the grid are ignored without error.
        if (x - offsetX >= 0 && x - offsetX < width && y - offsetY >= 0 && y - offsetY < height)
        {
            gridArray[x - offsetX, y - offsetY] = 0;
        }
    }

    public void setPositionAsUnWalkable(int x, int y)
    {
        if (x - offsetX >= 0 && x - offsetX < width && y - offsetY >= 0 && y - offsetY < height)
        {
            gridArray[x - offsetX, y - offsetY] = 1;
        }
    }

    public bool isPositionWalkable(int worldX, int worldY, bool debug = false)
    {
        // Before initWorldMap, and outside the grid, every position counts as unwalkable.
        if (gridArray == null) return false;

        int x = worldPositionXToGridArrayIndex(worldX);
        int y = worldPositionYToGridArrayIndex(worldY);

        if (x < 0 || y < 0 || x >= gridArray.GetLength(0) || y >= gridArray.GetLength(1))
        {
            return false;
        }

        if (debug)
        {
            Debug.Log("x=" + x + ", y=" + y);
            Debug.Log("width=" + width + ", h=" + height);
            Debug.Log("worldX=" + worldX + ", worldY=" + worldY);
            Debug.Log("offsetX=" + offsetX + ", offsetY=" + offsetY);
        }
        return gridArray[x, y] == 0;
    }

    private int worldPositionXToGridArrayIndex(int worldX)
    {
        return worldX - offsetX;
    }

    private int worldPositionYToGridArrayIndex(int worldY)
    {
        return worldY - offsetY;
    }

    private void setGridToAllZeroes()
    {
        for (int i = 0; i < gridArray.GetLength(0); ++i)
        {
            for (int j = 0; j < gridArray.GetLength(1); ++j)
            {
                gridArray[i, j] = 0;
            }
        }
    }
    
    /// <summary>
    /// Keys are world coordinates, not grid indices. A repeated position keeps the last cost.
    /// </summary>
    public void addRoadPosition(int x, int y, int cost)
    {
        roadCosts[new Vector2Int(x, y)] = cost;
    }

    // Used by CityTraversal
    public int GetTerrainCost(int worldX, int worldY)
    {
        // Walkability is not considered here. Any position without a road entry costs 10, even one
        // that is unwalkable or outside the grid.
        Vector2Int pos = new Vector2Int(worldX, worldY);

        if (roadCosts.ContainsKey(pos))
            return roadCosts[pos]; // 1 on intersections, 5 elsewhere
        else
            return 10; // walkable grass or dirt
    }
}
