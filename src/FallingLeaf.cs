/*
 * Animates a leaf falling for a set time, then destroys it. Nothing moves until Initialize is
 * called. Initialize stores the settings and start position and starts the coroutine, which each
 * frame sets the position from elapsed time and spins the leaf.
 */
using System.Collections;
using UnityEngine;

public class FallingLeaf : MonoBehaviour
{
    private float fallDuration = 3f;
    private float swayAmount = 0.5f;
    private float rotationSpeed = 45f;
    private bool randomRotationDirection = true;

    private Vector3 startPosition;
    private float elapsedTime;
    private float rotationDirection = 1f;
    private bool isInitialized = false;

    public void Initialize(float duration, float sway, float rotation, bool randomRotation)
    {
        fallDuration = duration;
        swayAmount = sway;
        rotationSpeed = rotation;
        randomRotationDirection = randomRotation;

        startPosition = transform.position;

        if (randomRotationDirection)
        {
            rotationDirection = Random.Range(0, 2) == 0 ? 1f : -1f;
        }

        isInitialized = true;
        StartCoroutine(FallRoutine());
    }

    private IEnumerator FallRoutine()
    {
        while (elapsedTime < fallDuration)
        {
            elapsedTime += Time.deltaTime;

            float progress = elapsedTime / fallDuration;

            // Accelerating descent (starts slow, speeds up)
            float fallOffset = Mathf.Lerp(0, -4f, progress * progress);

            // Sway motion
            float swayOffset = Mathf.Sin(progress * Mathf.PI * 3f) * swayAmount;

            // Update position
            transform.position = startPosition + new Vector3(swayOffset, fallOffset, 0);

            // Update rotation speed as it falls
            float currentRotationSpeed = rotationSpeed * rotationDirection * Time.deltaTime;
            transform.Rotate(0f, 0f, currentRotationSpeed);

            yield return null;
        }

        Destroy(gameObject);
    }
    void OnDestroy()
{
    StopAllCoroutines();
}
}
