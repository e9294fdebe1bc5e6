/*
 * Makes a 2D URP light pulse by sweeping its falloffIntensity from minFalloff to maxFalloff and
 * back forever, each sweep lasting duration seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class QuestLight : MonoBehaviour
{
    public float minFalloff = 0.3f;
    public float maxFalloff = 0.8f;
    public float duration = 1f;
    private UnityEngine.Rendering.Universal.Light2D light;

    void Start()
    {
        light = GetComponent<Light2D>();
        StartCoroutine(BounceFalloff());
    }

    IEnumerator BounceFalloff()
    {
        while (true)
        {
            yield return StartCoroutine(ChangeFalloff(minFalloff, maxFalloff, duration));
            yield return StartCoroutine(ChangeFalloff(maxFalloff, minFalloff, duration));
        }
    }
    
    IEnumerator ChangeFalloff(float start, float end, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // With the defaults, half a second into a rise gives 0.3 + (0.8 - 0.3) * 0.5 = 0.55.
            // The assignment after the loop snaps to end, since elapsed rarely lands exactly on
            // duration.
            light.falloffIntensity = Mathf.Lerp(start, end, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }

        light.falloffIntensity = end;
    }
}
