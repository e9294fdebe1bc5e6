using UnityEngine;

/// <summary>
/// Bobs a location or quest marker up and down around the local position it has at Start.
/// </summary>
public class LocationMarker : MonoBehaviour
{
    [SerializeField] private float amplitude = 0.1f; // world units above and below the rest position
    [SerializeField] private float speed = 2f;       // radians per second

    private Vector3 _restPosition;

    // Start, not Awake: QuestTracker moves a freshly added marker onto the location marker's
    // height right after AddComponent, and the bobbing must centre on that position.
    private void Start()
    {
        _restPosition = transform.localPosition;
    }

    private void Update()
    {
        transform.localPosition = _restPosition + new Vector3(0f, amplitude * Mathf.Sin(Time.time * speed), 0f);
    }
}
