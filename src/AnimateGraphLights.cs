/*
 * Animates the falloff intensity of every Light2D under this object, inactive ones included. Each
 * light gets its own endless coroutine that swings between minFalloff and maxFalloff, and each leg
 * lasts duration seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
 
public class AnimateGraphLights : MonoBehaviour
{
    public float minFalloff = 0.3f;
    public float maxFalloff = 0.6f;
    public float duration = 1f;
 
    void Start()
    {
        Light2D[] lights = GetComponentsInChildren<Light2D>(true);
        foreach (Light2D light in lights)
        {
            StartCoroutine(BounceFalloff(light));
        }
    }
 
    IEnumerator BounceFalloff(Light2D light)
    {
        while (true)
        {
            // Yielding the nested coroutine waits for it to finish before the reverse leg starts.
            yield return StartCoroutine(ChangeFalloff(light, minFalloff, maxFalloff, duration));
            yield return StartCoroutine(ChangeFalloff(light, maxFalloff, minFalloff, duration));
        }
    }
 
    IEnumerator ChangeFalloff(Light2D light, float start, float end, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // With the defaults, elapsed 0.5 of duration 1 gives 0.45.
            light.falloffIntensity = Mathf.Lerp(start, end, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        // This snaps to the exact end value, because the last lerp stops short of it. If duration
        // is zero or less, the value jumps straight to end.
        light.falloffIntensity = end;
    }
}
