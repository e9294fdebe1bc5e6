using UnityEngine;
using Sonity;

/// <summary>
/// Specialized Enemy SO for monsters with spawn location data.
/// </summary>
[CreateAssetMenuAttribute(menuName = "Characters/Monstra")]
public class MonstrumSO : EnemySO
{
    /// <summary>
    /// Spawn tile and world for this monster.
    /// </summary>
    public int worldId;
    public int x;
    public int y;
    /// <summary>
    /// Inactivity window in minutes.
    /// </summary>
    public int minInactive; // minutes
    public int maxInactive; // minutes
}
