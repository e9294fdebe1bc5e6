using UnityEngine;

/// <summary>
/// Slowly pulses the alpha of a fog sprite. DayNight scales it down with the global light, so fog
/// fades at night.
/// </summary>
public class FogAnimate : MonoBehaviour
{
    [SerializeField] private float pulseAmount = 0.2f; // share of the alpha that pulses away
    [SerializeField] private float pulseSpeed = 0.5f;  // radians per second

    private SpriteRenderer _spriteRenderer;
    private float _baseAlpha;
    private float _alphaDecrease = 1f;

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _baseAlpha = _spriteRenderer.color.a;
    }

    /// <summary>
    /// Multiplier of the fog's alpha, 1 by day, e.g. 0.3 when the light is at 30%.
    /// </summary>
    public void SetAlphaDecrease(float value)
    {
        _alphaDecrease = value;
    }

    private void Update()
    {
        // Pulse between (1 - pulseAmount) and 1 of the base alpha.
        float pulse = 1f - pulseAmount * 0.5f * (1f + Mathf.Sin(Time.time * pulseSpeed));
        Color color = _spriteRenderer.color;
        color.a = _baseAlpha * _alphaDecrease * pulse;
        _spriteRenderer.color = color;
    }
}
