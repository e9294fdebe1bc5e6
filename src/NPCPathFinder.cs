/*
 * Runs A* over an explicit graph of Vertex objects, whose Neighbors lists define the edges.
 * Straight-line distance serves as both the edge cost and the heuristic. PriorityQueue keeps its
 * entries sorted so that Dequeue returns the lowest f score. FindStrollPath returns the route as a
 * stack whose top is the first step after the start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Vertex
{
    public int X { get; set; }
    public int Y { get; set; }
    public List<Vertex> Neighbors { get; private set; }

    public Vertex(int x, int y)
    {
        X = x;
        Y = y;
        Neighbors = new List<Vertex>();
    }

    public double DistanceTo(Vertex other)
    {
        return System.Math.Sqrt(System.Math.Pow(X - other.X, 2) + System.Math.Pow(Y - other.Y, 2));
    }

    public override string ToString()
    {
        return $"({X}, {Y})";
    }

    public int GetX()
    {
        return X;
    }

    public int GetY()
    {
        return Y;
    }
}

/// <summary>
/// The whole list is re-sorted on every Enqueue, so the front always holds the lowest priority.
/// Items are not deduplicated, so the same item can be queued more than once.
/// </summary>
public class PriorityQueue<T>
{
    private List<(T Item, double Priority)> elements = new List<(T Item, double Priority)>();

    public int Count => elements.Count;

    public void Enqueue(T item, double priority)
    {
        elements.Add((item, priority));
        elements.Sort((x, y) => x.Priority.CompareTo(y.Priority));
    }

    /// <summary>
    /// Indexing element 0 throws when the queue is empty, so callers check Count first.
    /// </summary>
    public T Dequeue()
    {
        var bestItem = elements[0].Item;
        elements.RemoveAt(0);
        return bestItem;
    }

    public bool Contains(T item)
    {
        return elements.Any(e => EqualityComparer<T>.Default.Equals(e.Item, item));
    }
}

public class NPCPathFinder
{
    private List<Vertex> vertices;

    public NPCPathFinder(List<Vertex> vertices)
    {

        this.vertices = vertices;

        foreach (Vertex v in vertices)
        {

        }
    }

    public Stack<Vertex> FindStrollPath(Vertex start, Vertex goal)
    {
        var openList = new PriorityQueue<Vertex>();
        var cameFrom = new Dictionary<Vertex, Vertex>();
        var gScore = new Dictionary<Vertex, double>();
        var fScore = new Dictionary<Vertex, double>();

        // Every vertex reachable from start must be in this list, because gScore[neighbor] is read
        // directly and a missing key throws.
        foreach (var vertex in vertices)
        {
            gScore[vertex] = double.MaxValue;
            fScore[vertex] = double.MaxValue;
        }

        gScore[start] = 0;
        fScore[start] = start.DistanceTo(goal);
        openList.Enqueue(start, fScore[start]);

        while (openList.Count > 0)
        {
            Vertex current = openList.Dequeue();

            if (current == goal)
            {
                return ReconstructPath(cameFrom, current);
            }

            foreach (Vertex neighbor in current.Neighbors)
            {
                double tentativeGScore = gScore[current] + current.DistanceTo(neighbor);

                // There is no closed set here: a vertex is re-queued whenever a cheaper route to
                // it is found. Its older queue entries are still expanded later, but they use the
                // stored best gScore, so those repeats find nothing cheaper.
                if (tentativeGScore < gScore[neighbor])
                {
                    cameFrom[neighbor] = current;
                    gScore[neighbor] = tentativeGScore;
                    fScore[neighbor] = gScore[neighbor] + neighbor.DistanceTo(goal);
                    openList.Enqueue(neighbor, fScore[neighbor]);
                }
            }
        }

        Debug.LogWarning("No path found.");
        return null;
    }



    /// <summary>
    /// Walks cameFrom back from the goal and pushes each vertex, so the start ends on top and is
    /// then popped off. When start equals goal, the returned stack is empty.
    /// </summary>
    private Stack<Vertex> ReconstructPath(Dictionary<Vertex, Vertex> cameFrom, Vertex current)
    {
        Stack<Vertex> path_stack = new Stack<Vertex>();
        path_stack.Push(current);

        while (cameFrom.ContainsKey(current))
        {
            current = cameFrom[current];
            path_stack.Push(current);
        }
        path_stack.Pop(); // remove starting point. NPC do not have to move towards it :)

        return path_stack;
    }
}
