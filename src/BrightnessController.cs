/*
 * Sets screen brightness by writing the post-exposure of a URP ColorAdjustments override on a
 * Volume. A single instance persists across scenes. It finds the Volume and the override in Start,
 * applies the saved UISettings value, and then follows UISettings.OnBrightnessUpdated.
 * ApplyBrightness maps a normalized 0–1 value onto the min/default/max range.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class BrightnessController : MonoBehaviour
{
    public static BrightnessController Instance { get; private set; }

    [Header("Post Processing")]
    [Tooltip("Assign the Global Volume GameObject (or leave empty to auto-find)")]
    public Volume postProcessVolume;

    [Header("Brightness Settings")]
    [Tooltip("Default brightness value")]
    [Range(-2f, 2f)]
    public float defaultBrightness = 0f;

    [Tooltip("Minimum brightness value (darker)")]
    [Range(-2f, 0f)]
    public float minBrightness = -0.5f;

    [Tooltip("Maximum brightness value (brighter)")]
    [Range(0f, 2f)]
    public float maxBrightness = 1f;

    private ColorAdjustments colorAdjustments;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // Only the instance that is kept subscribes, which matches the Instance == this check
            // before unsubscribing in OnDestroy.
            UISettings.OnBrightnessUpdated += ApplyBrightness;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        FindPostProcessingVolume();
        
        float savedBrightness = UISettings.Instance.GetBrightness();
        ApplyBrightness(savedBrightness);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            UISettings.OnBrightnessUpdated -= ApplyBrightness;
        }
    }

    private void FindPostProcessingVolume()
    {
        if (postProcessVolume == null)
        {
            // This falls back to the first active Volume in the scene when none is assigned.
            postProcessVolume = FindObjectOfType<Volume>();
        }

        if (postProcessVolume == null)
        {
            Debug.LogError("[BrightnessController] No Volume found! Please assign Global Volume in inspector or add one to the scene.");
            return;
        }

        if (!postProcessVolume.profile.TryGet<ColorAdjustments>(out colorAdjustments))
        {
            Debug.LogWarning("[BrightnessController] No ColorAdjustments found in Volume profile. Adding one...");
            // The ColorAdjustments is added with its overrides on when the profile has none.
            colorAdjustments = postProcessVolume.profile.Add<ColorAdjustments>(true);
        }

        if (colorAdjustments != null && !colorAdjustments.postExposure.overrideState)
        {
            // Post-exposure only takes effect once its override is on.
            colorAdjustments.postExposure.overrideState = true;
        }
    }

    public void ApplyBrightness(float normalizedBrightness)
    {
        if (colorAdjustments == null)
        {
            Debug.LogWarning("[BrightnessController] ColorAdjustments not initialized. Trying to find volume...");
            FindPostProcessingVolume();
            
            if (colorAdjustments == null)
                return;
        }

        float brightnessValue;
        
        // This is a piecewise mapping: 0 gives min, 0.5 gives default and 1 gives max. With the
        // defaults, 0.25 → Lerp(-0.5, 0, 0.5) = -0.25 and 0.75 → Lerp(0, 1, 0.5) = 0.5. Mathf.Lerp
        // clamps t, so inputs outside 0–1 stay at the ends.
        if (normalizedBrightness < 0.5f)
        {
            brightnessValue = Mathf.Lerp(minBrightness, defaultBrightness, normalizedBrightness * 2f);
        }
        else
        {
            brightnessValue = Mathf.Lerp(defaultBrightness, maxBrightness, (normalizedBrightness - 0.5f) * 2f);
        }

        colorAdjustments.postExposure.value = brightnessValue;
        
        Debug.Log($"[BrightnessController] Brightness set to {brightnessValue:F2} (normalized: {normalizedBrightness:F2})");
    }

    public void SetBrightnessExposure(float exposureValue)
    {
        if (colorAdjustments != null)
        {
            // Unlike ApplyBrightness, this takes a raw exposure value and only clamps it to the
            // min/max range.
            colorAdjustments.postExposure.value = Mathf.Clamp(exposureValue, minBrightness, maxBrightness);
        }
    }

    public void ResetBrightness()
    {
        // An input of 0.5 gives defaultBrightness.
        ApplyBrightness(0.5f);
    }
}
