using UnityEngine;

/// <summary>
/// Marks a child of the locations wrapper that only holds a place: it gets no location marker, no
/// minimap icon, and its light is switched off.
/// </summary>
public class LocationPlaceholder : MonoBehaviour
{
}
