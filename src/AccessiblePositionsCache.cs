/*
 * Holds one world's list of grid positions, read from a JSON file, and answers whether a given
 * cell is in that list. SerializableVector2Int is a plain struct with public int fields that
 * JsonUtility can write and read. Its implicit conversions let callers pass or receive Vector2Int
 * directly. LoadFromFile builds the object from the file, and IsPositionAccessible then checks
 * coordinates against the loaded list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct SerializableVector2Int
{
    public int x;
    public int y;

    public SerializableVector2Int(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static implicit operator Vector2Int(SerializableVector2Int s) => new Vector2Int(s.x, s.y);
    public static implicit operator SerializableVector2Int(Vector2Int v) => new SerializableVector2Int(v.x, v.y);
}

[System.Serializable]
public class AccessiblePositionsCache
{
    public string worldName;
    public int worldId;
    public SerializableVector2Int exitPosition;
    public List<SerializableVector2Int> accessiblePositions;
    public int positionCount;
    public string generatedAt;

    public AccessiblePositionsCache()
    {
        accessiblePositions = new List<SerializableVector2Int>();
    }

    /// <summary>
    /// Check if a position is in the cache
    /// </summary>
    public bool IsPositionAccessible(int x, int y)
    {
        // This is a linear scan, so each call costs time in proportion to the list length.
        // Duplicate entries do no harm, and an empty list always returns false.
        foreach (SerializableVector2Int pos in accessiblePositions)
        {
            if (pos.x == x && pos.y == y)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Load cache from JSON file
    /// </summary>
    public static AccessiblePositionsCache LoadFromFile(string worldName)
    {
        // The path is relative, so it resolves against the working directory. worldName is
        // inserted as is; for example "Forest" gives Assets/AccessiblePositions/Forest.json.
        string filePath = $"Assets/AccessiblePositions/{worldName}.json";
        if (System.IO.File.Exists(filePath))
        {
            string json = System.IO.File.ReadAllText(filePath);
            return JsonUtility.FromJson<AccessiblePositionsCache>(json);
        }
        Debug.LogWarning($"[AccessiblePositionsCache] No cache file found for world '{worldName}' at {filePath}");
        // Callers must handle null when the file is missing.
        return null;
    }
}
