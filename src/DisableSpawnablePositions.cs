using UnityEngine;

/// <summary>
/// Added by World to the locations wrapper, beside DisableGraphLights, to keep the location tiles
/// out of the spawnable positions. Nothing in the game reads spawnable positions from the scene
/// (casual NPCs spawn on the cached accessible positions), so it holds no state.
/// </summary>
public class DisableSpawnablePositions : MonoBehaviour
{
}
