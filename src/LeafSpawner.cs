/*
 * Periodically spawns animated leaf objects above this object's position and hands each one to a
 * FallingLeaf component for its descent. When autoSpawn is set, Start launches an endless
 * coroutine that waits a random delay and calls SpawnLeaf, which can also be called directly. Each
 * leaf gets a random horizontal offset, one of two animation states picked at random, and the
 * shared fall, sway and rotation settings. OnDrawGizmos draws the spawn line and an approximate
 * fall line in the editor.
 */
using UnityEngine;

public class LeafSpawner : MonoBehaviour
{
    [Header("Leaf Prefabs")]
    [Tooltip("Prefab for the falling leaf with an Animator component")]
    [SerializeField] private GameObject leafPrefab;
    
    [Header("Animation Settings")]
    [Tooltip("Name of the first leaf animation state (e.g., 'Leaf_01')")]
    [SerializeField] private string leafAnimation1 = "Leaf_01";
    [Tooltip("Name of the second leaf animation state (e.g., 'Leaf_02')")]
    [SerializeField] private string leafAnimation2 = "Leaf_02";

    [Header("Spawn Settings")]
    [Tooltip("Minimum delay between spawning leaves (in seconds)")]
    [SerializeField] private float spawnDelayMin = 2f;
    [Tooltip("Maximum delay between spawning leaves (in seconds)")]
    [SerializeField] private float spawnDelayMax = 6f;
    [Tooltip("Area to spawn leaves (relative to this GameObject's position)")]
    [SerializeField] private Vector2 spawnAreaSize = new Vector2(5f, 3f);
    [Tooltip("Offset above the spawn area center (so leaves start above trees)")]
    [SerializeField] private float spawnHeightOffset = 2f;
    
    [Header("Leaf Behavior")]
    [Tooltip("How long the leaf takes to fall (in seconds)")]
    [SerializeField] private float fallDuration = 3f;
    [Tooltip("Horizontal sway amount (left/right oscillation)")]
    [SerializeField] private float swayAmount = 0.5f;
    [Tooltip("Speed of rotation while falling")]
    [SerializeField] private float rotationSpeed = 45f;
    [Tooltip("Randomize rotation direction")]
    [SerializeField] private bool randomRotationDirection = true;
    
    [Header("Debug")]
    [SerializeField] private bool drawSpawnArea = true;
    /// <summary>
    /// Read only once, in Start, so toggling it later neither starts nor stops the coroutine.
    /// </summary>
    [SerializeField] private bool autoSpawn = true;

    private void Start()
    {
        if (autoSpawn)
        {
            StartCoroutine(SpawnLeavesRoutine());
        }
    }

    private System.Collections.IEnumerator SpawnLeavesRoutine()
    {
        // Runs until Unity stops the coroutine, which happens when this GameObject is deactivated
        // or destroyed. Re-enabling it does not restart the loop, because Start runs only once.
        while (true)
        {
            // Random delay between spawns
            float delay = Random.Range(spawnDelayMin, spawnDelayMax);
            yield return new WaitForSeconds(delay);
            
            SpawnLeaf();
        }
    }

    public void SpawnLeaf()
    {
        if (leafPrefab == null)
        {
            Debug.LogWarning("[LeafSpawner] Cannot spawn leaf - leafPrefab is not assigned!");
            
            return;
        }

        // Random position within spawn area
        Vector3 spawnPosition = transform.position;
        // Only x is randomized: with the default width of 5 the offset lies between -2.5 and 2.5.
        // The y value is always the fixed height offset, so spawnAreaSize.y does not affect
        // spawning.
        spawnPosition.x += Random.Range(-spawnAreaSize.x / 2f, spawnAreaSize.x / 2f);
        spawnPosition.y += spawnHeightOffset;

        // Instantiate the leaf
        GameObject leafInstance = Instantiate(leafPrefab, spawnPosition, Quaternion.identity);
        
        // Get animator and randomly choose between the two leaf animations
        Animator animator = leafInstance.GetComponent<Animator>();
        // The integer overload of Random.Range excludes its upper bound, so the pick below yields
        // 0 or 1.
        if (animator != null)
        {
            // 50/50 chance between the two animations
            string animationToPlay = Random.Range(0, 2) == 0 ? leafAnimation1 : leafAnimation2;
            animator.Play(animationToPlay);
            
            Debug.Log("[LeafSpawner] Spawned leaf with animation: " + animationToPlay);
        }
        else
        {
            Debug.LogWarning("[LeafSpawner] Leaf prefab has no Animator component!");
        }

        // Add the FallingLeaf component which handles the falling motion
        FallingLeaf fallingLeaf = leafInstance.GetComponent<FallingLeaf>();
        // Reuses a FallingLeaf already on the prefab and adds one otherwise, so Initialize always
        // has a component to configure.
        if (fallingLeaf == null)
        {
            fallingLeaf = leafInstance.AddComponent<FallingLeaf>();
        }
        
        // Configure the falling behavior
        fallingLeaf.Initialize(fallDuration, swayAmount, rotationSpeed, randomRotationDirection);
    }

    private void OnDrawGizmos()
    {
        if (drawSpawnArea)
        {
            Gizmos.color = new Color(0.3f, 0.8f, 0.3f, 0.3f);
            Vector3 spawnCenter = transform.position;
            spawnCenter.y += spawnHeightOffset;
            // The box is a flat outline at the spawn height, drawn 0.5 units tall for visibility,
            // and it does not reflect spawnAreaSize.y.
            Gizmos.DrawWireCube(spawnCenter, new Vector3(spawnAreaSize.x, 0.5f, 0f));
            
            // Draw a line showing where leaves fall to
            Gizmos.color = Color.yellow;
            Vector3 fallTarget = spawnCenter - new Vector3(0f, 2f, 0f); // Approximate fall distance
            Gizmos.DrawLine(spawnCenter, fallTarget);
        }
    }
}
