/*
 * Holds one grid cell's walkability, movement cost and A* bookkeeping. fCost is stored rather than
 * computed, so CalculateFCost must run after gCost or hCost changes. A movementCost of 10 matches
 * the straight-step base cost, and higher values make the cell dearer to enter.
 */
using UnityEngine;

public class PathNode
{
    private Grid grid;
    public int x;
    public int y;

    public int gCost;
    public int hCost;
    public int fCost;

    public bool isWalkable;
    public PathNode cameFromNode;
    public int movementCost = 10; // Default movement cost


    public PathNode(Grid grid, int x, int y, bool isWalkable, int movementCost = 10)
    {
        this.grid = grid;
        this.x = x;
        this.y = y;
        this.isWalkable = isWalkable;
        this.movementCost = movementCost;
    }

    public void CalculateFCost()
    {
        fCost = gCost + hCost;
    }

    public override string ToString()
    {
        return x + "," + y;
    }

}
