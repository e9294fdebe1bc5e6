/*
 * Makes a 2D URP light flicker by driving its intensity, falloff and optionally its outer radius
 * from Perlin noise each frame. Start finds the Light2D, adopts its current values as bases where
 * the inspector defaults were left unchanged, and picks a random noise row per channel. Update
 * then moves each value around its base.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class TorchFlicker : MonoBehaviour
{
    [Header("Intensity Settings")]
    [SerializeField] private float baseIntensity = 1.0f;
    [SerializeField] private float intensityFlickerAmount = 0.2f;
    [SerializeField] private float intensityFlickerSpeed = 3f;

    [Header("Falloff Settings")]
    [SerializeField] private float baseFalloff = 0.5f;
    [SerializeField] private float falloffFlickerAmount = 0.15f;
    [SerializeField] private float falloffFlickerSpeed = 2f;

    [Header("Optional: Outer Radius Flicker")]
    [SerializeField] private bool flickerRadius = false;
    [SerializeField] private float baseOuterRadius = 3f;
    [SerializeField] private float radiusFlickerAmount = 0.3f;
    [SerializeField] private float radiusFlickerSpeed = 2.5f;

    private Light2D torchLight;
    private float intensityNoiseOffset;
    private float falloffNoiseOffset;
    private float radiusNoiseOffset;

    void Start()
    {
        torchLight = GetComponent<Light2D>();
        
        if (torchLight == null)
        {
            Debug.LogError("TorchFlicker: No Light2D component found on " + gameObject.name);
            enabled = false;
            return;
        }

        // A field still at its default value counts as unset, so the light's own setting becomes
        // the base.
        if (baseIntensity == 1.0f)
        {
            baseIntensity = torchLight.intensity;
        }

        if (baseFalloff == 0.5f)
        {
            baseFalloff = torchLight.falloffIntensity;
        }

        if (flickerRadius && baseOuterRadius == 3f)
        {
            baseOuterRadius = torchLight.pointLightOuterRadius;
        }

        // Separate random rows keep the channels, and separate torches, from flickering in step.
        intensityNoiseOffset = Random.Range(0f, 100f);
        falloffNoiseOffset = Random.Range(0f, 100f);
        radiusNoiseOffset = Random.Range(0f, 100f);
    }

    void Update()
    {
        if (torchLight == null) return;

        float time = Time.time;

        float intensityNoise = Mathf.PerlinNoise(time * intensityFlickerSpeed, intensityNoiseOffset);
        // Noise in 0 to 1 is centred and doubled into plus or minus the amount; noise 0.75 with
        // amount 0.2 adds 0.1.
        float intensityOffset = (intensityNoise - 0.5f) * intensityFlickerAmount * 2f;
        // Intensity and radius are floored at 0.1 and falloff is clamped to 0 to 1.
        torchLight.intensity = Mathf.Max(0.1f, baseIntensity + intensityOffset);

        float falloffNoise = Mathf.PerlinNoise(time * falloffFlickerSpeed, falloffNoiseOffset);
        float falloffOffset = (falloffNoise - 0.5f) * falloffFlickerAmount * 2f;
        torchLight.falloffIntensity = Mathf.Clamp(baseFalloff + falloffOffset, 0f, 1f);

        if (flickerRadius)
        {
            float radiusNoise = Mathf.PerlinNoise(time * radiusFlickerSpeed, radiusNoiseOffset);
            float radiusOffset = (radiusNoise - 0.5f) * radiusFlickerAmount * 2f;
            torchLight.pointLightOuterRadius = Mathf.Max(0.1f, baseOuterRadius + radiusOffset);
        }
    }
}
