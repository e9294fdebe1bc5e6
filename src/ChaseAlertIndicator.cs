using UnityEngine;

/// <summary>
/// Manages the chase alert indicator that appears above monsters when a player moves to a doorway
/// that will cause the monster to chase the player.
/// </summary>
public class ChaseAlertIndicator : MonoBehaviour
{
    [Header("Animation Settings")]
    [Tooltip("If true, the alert will loop the animation during the 2-second display time")]
    public bool loopAnimation = true;
    [Tooltip("Scale multiplier for the alert (e.g., 1.5 for 150% size)")]
    public float scaleMultiplier = 1.0f;
    
    [Header("Visual Effects")]
    [Tooltip("If true, the alert will bob up and down slightly")]
    public bool enableBobbing = true;
    [Tooltip("How far the alert bobs up and down")]
    public float bobbingAmount = 0.1f;
    [Tooltip("Speed of the bobbing motion")]
    public float bobbingSpeed = 3f;
    
    private Vector3 startPosition;
    private float bobbingTime = 0f;
    
    /// <summary>
    /// Scale is applied once at start, and the resting position is stored after that.
    /// </summary>
    void Start()
    {
        // Apply scale multiplier if specified
        if (scaleMultiplier != 1.0f)
        {
            transform.localScale *= scaleMultiplier;
        }
        
        startPosition = transform.localPosition;
        
        Animator animator = GetComponent<Animator>();
        if (animator != null && animator.runtimeAnimatorController != null)
        {
            // For Unity's Animator:
            // - Ensure the animation clip has enough frames with distinct changes
            // - Set "Loop Time" property on the clip to true if looping is desired
        }
    }
    
    void Update()
    {
        // Apply bobbing effect if enabled
        if (enableBobbing)
        {
            // The phase grows with bobbingSpeed, so the default 3 gives one full bob about every
            // 2.1 seconds, moving ±bobbingAmount around the start.
            bobbingTime += Time.deltaTime * bobbingSpeed;
            float yOffset = Mathf.Sin(bobbingTime) * bobbingAmount;
            transform.localPosition = startPosition + new Vector3(0, yOffset, 0);
        }
    }
}
