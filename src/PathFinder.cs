/*
 * Implements grid A* over a rectangular block of PathNodes created for the given bounds, with
 * integer costs of 10 per straight step and 14 per diagonal step. FindPath resets every node's
 * search fields, repeatedly expands the lowest-fCost node from a list, then follows cameFromNode
 * links back from the goal. The nodes come back in start-to-goal order after passing through the
 * grid's translateToWorldPosition. A node's movementCost scales the cost of stepping into it, but
 * the heuristic ignores it. Search state lives in the nodes and the two list fields, so each
 * search on an instance overwrites the previous one.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathFinder
{
    /// <summary>
    /// 10 and 14 are 1 and roughly the square root of 2, scaled by ten, which keeps diagonal costs
    /// in integers.
    /// </summary>
    private const int MOVE_ADJACENT_COST = 10;
    private const int MOVE_DIAGONAL_COST = 14;
    private const bool ENABLE_DEBUG_LOGGING = false; // Set to true for detailed pathfinding debug logs

    private Grid grid;
    private List<PathNode> openList;
    private HashSet<PathNode> closedList;

    public PathFinder(int xMin, int yMin, int xMax, int yMax)
    {
        grid = new Grid(xMin, yMin, xMax, yMax);
    }

    public Grid GetGrid()
    {
        return grid;
    }

    public void test(int x, int y)
    {
        Debug.Log("test in PathFinder: x = " + x + ", y= " + y);
        grid.test(x, y);
    }

    public List<PathNode> FindPath(int startX, int startY, int endX, int endY)
    {
        // The endpoints are looked up through the Vector3 overload. The reset loop and the
        // neighbour search use the int overload, with indices from 0 up to the grid's width and
        // height.
        PathNode start = grid.GetGridObject(new Vector3(startX, startY));
        PathNode end = grid.GetGridObject(new Vector3(endX, endY));


        // A start or end with no node in the grid, or an unwalkable end, returns null before any
        // search work is done.
        if (start == null || end == null)
        {
            return null;
        }

        if(!end.isWalkable)
        {
            return null;
        }

        openList = new List<PathNode> { start };
        closedList = new HashSet<PathNode>();

        // Resets every node's gCost to int.MaxValue and clears its parent link. Nodes keep these
        // values from earlier searches on the same grid, and stale ones would block or misroute
        // relaxation.
        for (int y = 0; y < grid.GetHeight(); y++)
        {
            for (int x = 0; x < grid.GetWidth(); x++)
            {
                PathNode pathNode = grid.GetGridObject(x, y);
                pathNode.gCost = int.MaxValue;
                pathNode.cameFromNode = null;
                pathNode.CalculateFCost();
            }
        }

        start.gCost = 0;
        start.hCost = CalculateDistanceCost(start, end);
        start.CalculateFCost();


        // Each pass expands exactly one node, so a search that needs more than 1000 expansions
        // returns null even when a path exists.
        int loopBreaker = 0;
        int maxIter = 1000;
        while (openList.Count > 0)
        {
            loopBreaker += 1;
            if(loopBreaker > maxIter)
            {
                return null;
            }
            PathNode currentNode = GetLowestFCostNode(openList);

            // The goal is tested when it is taken from the open list, not when it is first
            // reached. A cheaper route found in between still replaces its parent link.
            if (currentNode == end)
            {
                return CalculatePath(end);
            }

            openList.Remove(currentNode);
            closedList.Add(currentNode);

            var neighbourList = GetNeighbourList(currentNode);
            int walkableNeighbours = 0;
            int notWalkableNeighbours = 0;

            foreach (PathNode neighbourNode in neighbourList)
            {
                if (closedList.Contains(neighbourNode))
                {
                    continue;
                }
                // An unwalkable neighbour is added to the closed set so that later expansions skip
                // it at the first check.
                if (!neighbourNode.isWalkable)
                {
                    notWalkableNeighbours++;
                    closedList.Add(neighbourNode);
                    continue;
                }

                walkableNeighbours++;

                int stepDistanceCost = CalculateDistanceCost(currentNode, neighbourNode);
                // The step cost is scaled by movementCost over the base of 10, using integer
                // division. A diagonal step (14) into a cell of cost 15 adds 210 / 10 = 21, and a
                // straight step into a cell of cost 10 adds 10.
                int newGCost = currentNode.gCost + (stepDistanceCost * neighbourNode.movementCost) / MOVE_ADJACENT_COST;
                
                if (newGCost < neighbourNode.gCost)
                {
                    neighbourNode.cameFromNode = currentNode;
                    neighbourNode.gCost = newGCost;
                    // hCost is the plain octile distance, without any movementCost scaling.
                    neighbourNode.hCost = CalculateDistanceCost(neighbourNode, end);
                    neighbourNode.CalculateFCost();

                    if (!openList.Contains(neighbourNode))
                    {
                        openList.Add(neighbourNode);
                        
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Octile distance: diagonal moves cover the shorter axis and straight moves cover the rest.
    /// From (0,0) to (3,1) this gives 14 * 1 + 10 * 2 = 34.
    /// </summary>
    private int CalculateDistanceCost(PathNode a, PathNode b)
    {
        int xDistance = Mathf.Abs(a.x - b.x);
        int yDistance = Mathf.Abs(a.y - b.y);
        int remaining = Mathf.Abs(xDistance - yDistance);

        return (MOVE_DIAGONAL_COST) * Mathf.Min(xDistance, yDistance)
            + (MOVE_ADJACENT_COST) * remaining;
    }

    /// <summary>
    /// A linear scan. On ties, the node earlier in the list wins because the comparison is strict.
    /// </summary>
    private PathNode GetLowestFCostNode(List<PathNode> pathNodeList)
    {
        PathNode lowestFCostNode = pathNodeList[0];

        foreach (PathNode pathNode in pathNodeList)
        {
            if (pathNode.fCost < lowestFCostNode.fCost)
            {
                lowestFCostNode = pathNode;
            }
        }

        return lowestFCostNode;
    }



    /// <summary>
    /// The end node is added first and each parent after it, then the list is reversed so that
    /// index 0 is the start. A path whose end is the start has one element.
    /// </summary>
    private List<PathNode> CalculatePath(PathNode endNode)
    {
        List<PathNode> path = new List<PathNode>();

        path.Add(grid.translateToWorldPosition(endNode));

        PathNode currentNode = endNode;

        while (currentNode.cameFromNode != null)
        {
            path.Add(grid.translateToWorldPosition(currentNode.cameFromNode)); 
            currentNode = currentNode.cameFromNode;
        }

        path.Reverse();


        return path;
    }





    

    /// <summary>
    /// Straight neighbours are added regardless of walkability, leaving that check to FindPath. A
    /// diagonal is added only when both cells beside it along x and y are walkable, so a path never
    /// cuts a blocked corner.
    /// </summary>
    private List<PathNode> GetNeighbourList(PathNode currentNode)

    {
        var neighbourList = new List<PathNode>();

        if (currentNode.x - 1 >= 0)
        {
            PathNode leftNode = GetNode(currentNode.x - 1, currentNode.y);
            if (leftNode != null) neighbourList.Add(leftNode);

            if (currentNode.y - 1 >= 0 && IsWalkable(currentNode.x - 1, currentNode.y) && IsWalkable(currentNode.x, currentNode.y - 1))
            {
                PathNode leftDownNode = GetNode(currentNode.x - 1, currentNode.y - 1);
                if (leftDownNode != null) neighbourList.Add(leftDownNode);
            }
            if (currentNode.y + 1 < grid.GetHeight() && IsWalkable(currentNode.x - 1, currentNode.y) && IsWalkable(currentNode.x, currentNode.y + 1))
            {
                PathNode leftUpNode = GetNode(currentNode.x - 1, currentNode.y + 1);
                if (leftUpNode != null) neighbourList.Add(leftUpNode);
            }
        }

        if (currentNode.x + 1 < grid.GetWidth())
        {
            PathNode rightNode = GetNode(currentNode.x + 1, currentNode.y);
            if (rightNode != null) neighbourList.Add(rightNode);


            if (currentNode.y - 1 >= 0 && IsWalkable(currentNode.x + 1, currentNode.y) && IsWalkable(currentNode.x, currentNode.y - 1))
            {
                PathNode rightDownNode = GetNode(currentNode.x + 1, currentNode.y - 1);
                if (rightDownNode != null) neighbourList.Add(rightDownNode);
            }

            if (currentNode.y + 1 < grid.GetHeight() && IsWalkable(currentNode.x + 1, currentNode.y) && IsWalkable(currentNode.x, currentNode.y + 1))
            {
                PathNode rightUpNode = GetNode(currentNode.x + 1, currentNode.y + 1);
                if (rightUpNode != null) neighbourList.Add(rightUpNode);
            }
        }

        if (currentNode.y - 1 >= 0)
        {
            PathNode downNode = GetNode(currentNode.x, currentNode.y - 1);
            if (downNode != null) neighbourList.Add(downNode);
        }

        if (currentNode.y + 1 < grid.GetHeight())
        {
            PathNode upNode = GetNode(currentNode.x, currentNode.y + 1);
            if (upNode != null) neighbourList.Add(upNode);
        }

        return neighbourList;
    }

    // Safe method to check if a node is walkable
    private bool IsWalkable(int x, int y)
    {
        PathNode node = GetNode(x, y);
        return node != null && node.isWalkable;
    }

    public PathNode GetNode(int x, int y)
    {
        return grid.GetGridObject(x, y);
    }

    /// <summary>
    /// Each code in the switch equals dx + 200 * dy, so 200 is one step up and -199 is one step
    /// right and down; any other code yields (0, 0). "200;1" gives (0,1) then (1,0). int.Parse
    /// throws FormatException on an empty or non-numeric piece, such as the one after a trailing
    /// ';'.
    /// </summary>
    public static List<Vector2> getPathStepsFromWebSocket(string path)
    {
        string[] pathSteps = path.Split(';');
        var steps = new List<Vector2>();
        foreach (string pathStep in pathSteps)
        {
            int stepCode = int.Parse(pathStep);
            int x, y;
            switch (stepCode)
            {
                case -200:
                    x = 0;
                    y = -1;
                    break;
                case -1:
                    x = -1;
                    y = 0;
                    break;
                case -199:
                    x = 1;
                    y = -1;
                    break;
                case -201:
                    x = -1;
                    y = -1;
                    break;
                case 1:
                    x = 1;
                    y = 0;
                    break;
                case 200:
                    x = 0;
                    y = 1;
                    break;
                case 199:
                    x = -1;
                    y = 1;
                    break;
                case 201:
                    x = 1;
                    y = 1;
                    break;
                default:
                    x = 0;
                    y = 0;
                    break;

            }
            steps.Add(new Vector2(x, y));
        }

        return steps;
    }

    private void LogGridAreaDebug(int centerX, int centerY, string label, int radius = 2)
    {
        if (!ENABLE_DEBUG_LOGGING)
            return;
    }
}
