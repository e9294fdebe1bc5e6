using System.Collections;
using UnityEngine;

/// <summary>
/// Singleton that shakes the main camera: random local offsets up to intensity world units, fading
/// out over duration seconds, then the camera's local position is restored.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance { get; private set; }

    private Coroutine _shakeCoroutine;
    private Transform _shakenCamera;
    private Vector3 _restPosition;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// A new shake replaces a running one, which first puts the camera back.
    /// </summary>
    public void ShakeCamera(float intensity, float duration)
    {
        if (_shakeCoroutine != null)
        {
            StopCoroutine(_shakeCoroutine);
            _shakenCamera.localPosition = _restPosition;
        }

        _shakenCamera = Camera.main.transform;
        _restPosition = _shakenCamera.localPosition;
        _shakeCoroutine = StartCoroutine(Shake(intensity, duration));
    }

    private IEnumerator Shake(float intensity, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Strength falls linearly to 0, e.g. half way through a 0.3 shake moves at most 0.15.
            float strength = intensity * (1f - elapsed / duration);
            _shakenCamera.localPosition = _restPosition + new Vector3(
                Random.Range(-strength, strength), Random.Range(-strength, strength), 0f);
            elapsed += Time.deltaTime;
            yield return null;
        }

        _shakenCamera.localPosition = _restPosition;
        _shakeCoroutine = null;
    }
}
