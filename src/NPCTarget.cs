using UnityEngine;

/// <summary>
/// Marks a child of the locations wrapper that is only an NPC stroll target, not a location;
/// DisableGraphLights switches its light off.
/// </summary>
public class NPCTarget : MonoBehaviour
{
}
