/*
 * Builds a pathfinding grid of PathNode objects over a rectangle of world tiles, asking the
 * WorldMap singleton for each tile's walkability and terrain cost. Array indices start at zero,
 * and offsetX and offsetY shift them to world coordinates. The conversion methods and the Vector3
 * lookup add or remove that shift. Index lookups outside the array return null instead of
 * throwing.
 */
using System;
using UnityEngine;

public class Grid
{
    private int offsetX;
    private int offsetY;
    private int width;
    private int height;
    private PathNode[,] gridArray;
    WorldMap worldMap;

    /// <summary>
    /// xMax and yMax are exclusive: xMin 10 and xMax 15 give width 5, covering world x 10 to 14.
    /// </summary>
    public Grid(int xMin, int yMin, int xMax, int yMax)
    {
        worldMap = WorldMap.Instance;
        this.offsetX = xMin;
        this.offsetY = yMin;
        this.width = xMax - xMin;
        this.height = yMax - yMin;
        this.gridArray = new PathNode[width, height];

        // Populate grid
        int intersectionTiles = 0;
        int otherWalkableTiles = 0;
        // Each cell is queried at its world position, so node i,j describes world tile (i +
        // offsetX, j + offsetY).
        for (int i = 0; i < gridArray.GetLength(0); i++)
        {
            for (int j = 0; j < gridArray.GetLength(1); j++)
            {
                int worldPositionX = gridArrayIndexToWorldPositionX(i);
                int worldPositionY = gridArrayIndexToWorldPositionY(j);
                bool walkable = worldMap.isPositionWalkable(worldPositionX, worldPositionY, false);
                int terrainCost = worldMap.GetTerrainCost(worldPositionX, worldPositionY); // Get terrain cost
                gridArray[i, j] = new PathNode(this, i, j, walkable, terrainCost); // Pass terrain cost
                if (walkable)
                {
                    // Walkable tiles with terrain cost exactly 1 are counted apart from every
                    // other walkable tile.
                    if (terrainCost == 1)
                        intersectionTiles++;
                    else
                        otherWalkableTiles++;
                }
            }
        }

        showDebugGrid();
    }

    public int gridArrayIndexToWorldPositionX(int x)
    {
        return x + offsetX;
    }

    public int gridArrayIndexToWorldPositionY(int y)
    {
        return y + offsetY;
    }

    /// <summary>
    /// Shifts the given node's own x and y in place and returns that same instance, so calling it
    /// twice on one node adds the offset twice.
    /// </summary>
    public PathNode translateToWorldPosition(PathNode node)
    {
        node.x = node.x + offsetX;
        node.y = node.y + offsetY;

        return node;
    }


    public void test(int x, int y)
    {
    }

    // Get Width
    public int GetWidth()
    {
        return this.width;
    }

    // Get Height
    public int GetHeight()
    {
        return this.height;
    }

    public Vector3 GetWorldPosition(int x, int y)
    {
        return new Vector3(x, y);
    }

    public void GetXY(Vector3 worldPosition, out int x, out int y)
    {
        // Flooring sends negative fractions downward, so -0.5 becomes -1, which GetGridObject then
        // rejects as out of range.
        x = Mathf.FloorToInt(worldPosition.x);
        y = Mathf.FloorToInt(worldPosition.y);
    }

    // Get Grid Object
    public PathNode GetGridObject(int x, int y)
    {
        if (x >= 0 && y >= 0 && x < width && y < height)
        {
            return gridArray[x, y];
        }
        else
        {
            return null;
        }
    }

    public PathNode GetGridObject(Vector3 worldPosition)
    {
        // Removes the offset before flooring and drops z: with offset (10, 20), world (12.7, 21.2)
        // becomes (2.7, 1.2) and then cell (2, 1).
        worldPosition = new Vector3(worldPosition.x - offsetX, worldPosition.y - offsetY, 0);
        int x, y;
        GetXY(worldPosition, out x, out y);

        return GetGridObject(x, y);
    }

    private void showDebugGrid()
    {
        for (int i = 0; i < gridArray.GetLength(0); i++)
        {
            for (int j = 0; j < gridArray.GetLength(1); j++)
            {
            }
        }
    }
}
