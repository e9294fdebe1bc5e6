using UnityEngine;

/// <summary>
/// Marks the scene's camera zoom owner; OptionsController only checks that one exists.
/// </summary>
public class CameraZoomController : MonoBehaviour
{
}
