using UnityEngine;

/// <summary>
/// Swings a UI element around Z with a sine wave: angle = sin((time + offset) * speed) *
/// rockingAngle, so 15 gives a range of -15 to 15 degrees.
/// </summary>
public class ShipRockingAnimation : MonoBehaviour
{
    [Header("Rocking Settings")]
    [SerializeField] private float rockingAngle = 15f; // Maximum rotation angle in degrees
    [SerializeField] private float rockingSpeed = 1f; // Speed of rocking motion
    [SerializeField] private bool rockOnStart = true; // Whether to start rocking automatically

    private RectTransform rectTransform;
    private bool isRocking = false;
    private float timeOffset; // Random offset to desync multiple ships

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Random time offset so ships don't rock in sync
        timeOffset = Random.Range(0f, 2f * Mathf.PI);
    }

    private void Start()
    {

        if (rockOnStart)
        {
            StartRocking();
        }
    }

    private void Update()
    {
        if (isRocking)
        {
            // Use sine wave for smooth back-and-forth rocking
            float angle = Mathf.Sin((Time.time + timeOffset) * rockingSpeed) * rockingAngle;

            // Apply rotation around Z axis (vertical in 2D UI)
            rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }
    }

    /// <summary>
    /// Starts the rocking animation
    /// </summary>
    public void StartRocking()
    {
        isRocking = true;
    }

    /// <summary>
    /// Stops the rocking animation and resets to zero rotation
    /// </summary>
    public void StopRocking()
    {
        isRocking = false;
        // Resets to identity so a stopped ship is left upright instead of at its last angle.
        rectTransform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Changes the rocking angle at runtime
    /// </summary>
    public void SetRockingAngle(float angle)
    {
        rockingAngle = angle;
    }

    /// <summary>
    /// Changes the rocking speed at runtime
    /// </summary>
    public void SetRockingSpeed(float speed)
    {
        rockingSpeed = speed;
    }
}
