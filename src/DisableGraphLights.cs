/*
 * Walks this object's hierarchy depth-first on Start. A Light2D under an object with no
 * MonoBehaviour, an NPCTarget or a LocationPlaceholder is disabled, and any other gets a fixed
 * color, intensity and radius.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class DisableGraphLights : MonoBehaviour
{
    private void Start()
    {
        ProcessTransform(transform);
    }

    private void ProcessTransform(Transform current)
    {
        MonoBehaviour[] components = current.GetComponents<MonoBehaviour>();
        // This may be a descendant's light, and that descendant's own later call decides last.
        Light2D light = current.GetComponentInChildren<Light2D>();

        if (light != null)
        {
            if (components.Length == 0 || current.GetComponent<NPCTarget>() != null ||
                current.GetComponent<LocationPlaceholder>() != null)
            {
                light.enabled = false;
            }
            else
            {
                light.color = new Color32(0, 241, 202, 255);
                light.intensity = 0.9f;
                light.pointLightOuterRadius = 0.56f;
            }
        }

        foreach (Transform child in current)
        {
            ProcessTransform(child);
        }
    }
}
