using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NPC built at runtime from a CharacterSO: adds its visual, physics and behaviours, places itself,
/// and owns the chase alert and quest dialog icons shown above it.
/// </summary>
public class NPCdynamic : Character
{
    [SerializeField]
    [Tooltip("For manually placed NPCs in hierarchy - assign the Animal/NPC ScriptableObject here")]
    private CharacterSO _manualNPCSO;

    [SerializeField]
    [Tooltip("For manually placed NPCs - leave empty for random facing, or set: left, right, random")]
    private string _manualFacing = "random";

    [Header("Chase Alert Animation")]
    [SerializeField]
    [Tooltip("Name of the animation state to play from the animator controller (e.g., 'Rage', 'Stun 1'). Leave empty to use default state.")]
    private string chaseAlertAnimationName = "Rage";

    [SerializeField]
    [Tooltip("Prefab or GameObject with animation to show above NPC when chasing starts (e.g., exclamation mark). Must have an Animator component.")]
    private GameObject chaseAlertPrefab;

    [SerializeField]
    [Tooltip("Offset position for the alert animation above the NPC")]
    private Vector3 chaseAlertOffset = new Vector3(0, 1.5f, 0);

    [SerializeField]
    [Tooltip("TEST MODE: If enabled, shows the alert animation permanently (doesn't auto-hide). Disable for normal gameplay.")]
    private bool testModeKeepVisible = false;

    [Header("Quest Dialog Animation")]
    [SerializeField]
    [Tooltip("Name of the animation state to play (e.g., 'Dialog', 'Quest'). Leave empty to use the animator's default state.")]
    private string questDialogAnimationName = "Dialog";

    [SerializeField]
    [Tooltip("Offset position for the dialog icon above the NPC")]
    private Vector3 questDialogOffset = new Vector3(0, 2f, 0);
    
    // Track previous NPC state to detect transitions
    private string _lastNpcState = "idle";

    private string _UUID;
    private CharacterSO _NPCSO;
    private Vector3 _spawnPosition; // Store spawn position for animals
    private EnemyHealthBar _healthBar; // Health bar for enemies
    private bool _isBeingFought = false; // Track if player is fighting this enemy

    private GameObject _chaseAlertInstance;
    private Coroutine _chaseAlertCoroutine;
    private GameObject _questDialogInstance;
    private SpriteRenderer _questDialogSpriteRenderer;
    private SpriteRenderer _chaseAlertSpriteRenderer;

    public void SetBeingFought(bool value) => _isBeingFought = value;
    public bool IsBeingFought() => _isBeingFought;

    private void Awake()
    {
        // Set in Awake so it is already true before Start or any spawner calls Init.
        isDynamicallyGenerated = true;
    }

    private void Start()
    {
        // Initialize manually placed NPCs in scene
        if (_manualNPCSO != null && _NPCSO == null)
        {
            // Coordinates are truncated to ints, so a manually placed NPC snaps toward zero onto
            // the tile grid, e.g. (3.7, -2.4) becomes (3, -2).
            Vector3 pos = transform.position;
            // Initialize with manual settings (with behaviors)
            Init(
                NPCSO: _manualNPCSO,
                UUID: null,
                x: (int)pos.x,
                y: (int)pos.y,
                facing: _manualFacing,
                addBehaviors: true
            );
        }
    }

    public CharacterSO GetNPCSO()
    {
        return _NPCSO;
    }

    // Called by AI when setting a predetermined path
    public void SetPathSteps(List<Vector2> pathSteps)
    {
        this.pathSteps = pathSteps;
        initiateMovement(true);
    }

    /// <summary>
    /// x and y must both be non-null to force a position; otherwise casual NPCs pick a random
    /// target and animals stay where they are. Facing accepts "left", "right", "random" or "dead";
    /// any other value leaves facing unchanged.
    /// </summary>
    public void Init(CharacterSO NPCSO, string UUID, int? x, int? y, string facing, bool addBehaviors = true)
    {
        //assign properties
        _UUID = UUID;
        _NPCSO = NPCSO;

        //create visual
        characterVisual = Instantiate(NPCSO.GetVisual(), this.transform);
        // The visual sits 0.1 below the root so the sprite's pivot, used for sorting, lines up
        // slightly under the tile centre.
        characterVisual.transform.localPosition = new Vector2(0f, -0.1f);
        animator = characterVisual.GetComponent<Animator>();
        spriteRenderer = characterVisual.GetComponent<SpriteRenderer>();
        // Sorting by pivot lets characters further down the screen draw in front of those above
        // them.
        spriteRenderer.spriteSortPoint = SpriteSortPoint.Pivot;

        //create rigidbody & collider
        if(GetComponent<Rigidbody2D>() == null)
        {
            Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();
            // Kinematic with no gravity, so movement comes only from script and the top-down world
            // does not pull the NPC down.
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.gravityScale = 0;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        }

        if(GetComponent<Collider2D>() == null)
        {
            // Non-trigger collider so the NPC physically blocks other bodies.
            CircleCollider2D col = gameObject.AddComponent<CircleCollider2D>();
            col.radius = 0.3f;
            col.isTrigger = false;
        }

        //add behaviours (only for dynamically spawned NPCs, not manually placed ones)
        if(NPCSO is AnimalSO && addBehaviors)
        {
            gameObject.AddComponent<AnimalBehaviour>();   
        }

        if(NPCSO is CasualNPCSO && addBehaviors)
        {
            gameObject.AddComponent<CasualNPCBehaviour>();
            randomizeCharacterColorTint();
        }

        // Enemies get a health bar whether or not behaviours are added, so manually placed enemies
        // can still show health.
        if(NPCSO is EnemySO)
        {
            _healthBar = GetComponent<EnemyHealthBar>();
            if(_healthBar == null)
            {
                _healthBar = gameObject.AddComponent<EnemyHealthBar>();
            }
        }

        if (NPCSO is MonstrumSO)
        {
            // Assumes the monstrum visual's animator has a state named "Idle".
            animator.Play("Idle");
        }

        //set position
        if(x != null && y != null)
        {
            transform.position = new Vector3((int)x, (int)y, 0);
        }else if (NPCSO is CasualNPCSO)
        {
            setCasualNPCPosition((CasualNPCSO)NPCSO);
        }else if (NPCSO is AnimalSO)
        {
            setAnimalPosition((AnimalSO)NPCSO);
        }

        // Store spawn position for animals (after position is set)
        if (NPCSO is AnimalSO)
        {
            // Recorded after positioning so wandering in SetRandomPath is centred on where the
            // animal actually appeared.
            _spawnPosition = transform.position;
        }

        //set facing
        if (facing == "random") facing = UnityEngine.Random.Range(0, 2) == 0 ? "left" : "right"; 

        if(facing == "left" || facing == "right")
        {
            SetFacing(facing);
        }else if (facing == "dead")
        {
            // Normalized time 1 jumps straight to the last frame, so the NPC appears already dead
            // rather than playing the fall.
            animator.Play("Dying", 0, 1f);
        }

    }

    /// <summary>
    /// Starts from white and lowers up to two random channels, 0.05 to 0.1 each; e.g. two hits on
    /// red of 0.07 and 0.08 give (0.85, 1, 1). Zero hits leaves the sprite untinted.
    /// </summary>
    private void randomizeCharacterColorTint()
    {
        Color tint = new Color(1f, 1f, 1f, 1f);
        int times = Random.Range(0, 3);

        Color currentResultingColor = tint;

        for (int i = 0; i < times; i++)
        {
            int channelIndex = Random.Range(0, 3);
            float amount = Random.Range(0.05f, 0.1f);

            if (channelIndex == 0) currentResultingColor.r = Mathf.Clamp01(currentResultingColor.r - amount);
            if (channelIndex == 1) currentResultingColor.g = Mathf.Clamp01(currentResultingColor.g - amount);
            if (channelIndex == 2) currentResultingColor.b = Mathf.Clamp01(currentResultingColor.b - amount);

        }

        spriteRenderer.color = ColorUtils.ChangeAlpha(currentResultingColor, 1f);
    }

    private void setCasualNPCPosition(CasualNPCSO NPCSO)
    {
        // Get NPC target positions
        List<Vector2Int> possiblePositions = NPCPathFinderMenager.Instance.GetNPCTargets();

        // With no targets the NPC still spawns, at the origin, so the game keeps running.
        if (possiblePositions == null || possiblePositions.Count == 0)
        {
            Debug.LogError($"[NPCdynamic] No NPC targets found! Make sure MovementGraph GameObject exists with children. Placing NPC '{NPCSO.name}' at (0,0).");
            transform.position = Vector3.zero;
            return;
        }

        // Range with int bounds excludes the upper bound, so every index in the list is valid.
        int randomIndex = Random.Range(0, possiblePositions.Count);
        Vector2Int pos = possiblePositions[randomIndex];
        transform.position = new Vector3(pos.x, pos.y, 0);

        // Check for initial collision after a short delay (on the next frame)
        StartCoroutine(CheckInitialCollisionAfterFrame());
    }

    private IEnumerator CheckInitialCollisionAfterFrame()
    {
        // Waiting one frame lets the CasualNPCBehaviour added in Init and the other colliders
        // finish setting up before overlap is resolved.
        yield return null; // Wait one frame to ensure all systems are initialized

        // Try to find CasualNPCBehaviour on this GameObject
        var behaviour = GetComponent<CasualNPCBehaviour>();
        if (behaviour != null)
        {
            behaviour.CheckAndResolveCollision();
        }
    }

    private void setAnimalPosition(AnimalSO NPCSO)
    {
        // Animals keep their existing transform position
    }

    public bool IsMoving()
    {
        // A zero current step means no movement is in progress; the path methods below refuse to
        // start while this is false.
        return currentStep != Vector2.zero;
    }

    // Called by AI for detailed movement paths
    public void SetRandomPath()
    {
        // Safety check: don't override if NPC is already moving
        if (currentStep != Vector2.zero)
        {
            return;
        }

        if (WorldMap.Instance == null)
        {
            return;
        }
        
        // Non-animal NPCs wander within 5 tiles of where they stand; animals use their own radius
        // around the spawn point so they stay near home.
        int searchRadius = 5; // Default search radius
        AnimalSO animalSO = _NPCSO as AnimalSO;
        if (animalSO != null)
        {
            searchRadius = animalSO.GetSearchRadius();
        }
        
        // For animals, use spawn position as center; for other NPCs use current position
        Vector3 centerPosition = (_NPCSO is AnimalSO) ? _spawnPosition : transform.position;
        
        // Find a random walkable tile within the search radius of the center position
        // Retry up to 5 times to find a walkable tile
        int randomX = 0;
        int randomY = 0;
        bool foundWalkableTile = false;
        
        // At most five random tiles are tried; if none is walkable the NPC simply stays put this
        // time.
        for (int attempt = 0; attempt < 5 && !foundWalkableTile; attempt++)
        {
            // Range(-r, r + 1) is inclusive of both edges, so with r = 5 each axis offset is -5 to
            // 5.
            randomX = (int)centerPosition.x + Random.Range(-searchRadius, searchRadius + 1);
            randomY = (int)centerPosition.y + Random.Range(-searchRadius, searchRadius + 1);
            
            if (WorldMap.Instance.isPositionWalkable(randomX, randomY))
            {
                foundWalkableTile = true;
            }
        }
        
        if (!foundWalkableTile)
        {
            return;
        }
        
        // Create a pathfinder that can reach this destination
        int minx = Mathf.Min((int)transform.position.x, randomX, (int)centerPosition.x) - searchRadius - 5;
        int miny = Mathf.Min((int)transform.position.y, randomY, (int)centerPosition.y) - searchRadius - 5;
        int maxx = Mathf.Max((int)transform.position.x, randomX, (int)centerPosition.x) + searchRadius + 5;
        int maxy = Mathf.Max((int)transform.position.y, randomY, (int)centerPosition.y) + searchRadius + 5;
        
        pathFinder = new PathFinder(minx, miny, maxx, maxy);
        
        // Set the path to the random position
        setPath(pathFinder, randomX, randomY);
    }

    /// <summary>
    /// Returns false when already moving or when no stroll with at least two nodes is available.
    /// The renderer is re-enabled first so an NPC hidden in a building reappears.
    /// </summary>
    public bool StartStroll()
    {
        _mostRecentAction = "stroll";
        enableRenderer(true);

        // Safety check: if already moving, do nothing
        if (currentStep != Vector2.zero)
        {
            return false;
        }

        // Get a valid stroll from the NPCPathFinderMenager
        List<PathNode> strollPath = NPCPathFinderMenager.Instance.GetRandomStroll((int)transform.position.x, (int)transform.position.y);

        if (strollPath == null || strollPath.Count <= 1)
        {
            return false;
        }

        // Convert PathNode list to Vector2 direction steps
        pathSteps = new List<Vector2>();

        // Nodes are turned into per-step deltas, so n nodes give n - 1 steps; e.g. (2,3) then
        // (3,3) becomes (1,0).
        for (int i = 0; i < strollPath.Count - 1; i++)
        {
            Vector2 direction = new Vector2(
                strollPath[i + 1].x - strollPath[i].x,
                strollPath[i + 1].y - strollPath[i].y
            );
            pathSteps.Add(direction);
        }

        initiateMovement();
        return true;
    }

    /// <summary>
    /// Only accepts the current tile or one of its eight neighbours, diagonals included; a target
    /// equal to the current tile queues a zero step.
    /// </summary>
    public bool MoveToAdjacentTile(int targetX, int targetY)
    {
        if (currentStep != Vector2.zero)
        {
            return false;
        }

        int currentX = (int)transform.position.x;
        int currentY = (int)transform.position.y;
        int dx = Mathf.Abs(targetX - currentX);
        int dy = Mathf.Abs(targetY - currentY);

        if (dx > 1 || dy > 1)
        {
            return false;
        }

        pathSteps = new List<Vector2>();
        Vector2 direction = new Vector2(targetX - currentX, targetY - currentY);
        pathSteps.Add(direction);

        initiateMovement();
        return true;
    }

    protected override void stopStroll()
    {
        // Get current tile position (NPCs are remapped to tile grid centers)
        Vector3 currentPos = transform.position;
        // Rounded, not truncated, because the NPC may end a stroll slightly off a tile centre.
        int tileX = Mathf.RoundToInt(currentPos.x);
        int tileY = Mathf.RoundToInt(currentPos.y);
        
        // Check if we're at a building entrance
        if (WorldProps.IsAtBuildingLocation(tileX, tileY))
        {
            enableRenderer(false);
            // The state field is set directly instead of calling ChangeState, so the hidden NPC
            // stays idle without the usual idle transition.
            _currentState = "idle"; // Keep in idle state
        }
        else
        {
            ChangeState("idle");
        }
    }


    public override void SetFacing(string facing)
    {
        base.SetFacing(facing);

        // Keep the quest dialog icon flipped in sync with the NPC's actual facing
        // (the icon is a child, so it doesn't inherit spriteRenderer.flipX)
        if (_questDialogSpriteRenderer != null)
        {
            // The icons are children with their own renderers, so flipping the body's sprite does
            // not flip them.
            _questDialogSpriteRenderer.flipX = (facing == "left");
        }

        // Same for the chase alert animation
        if (_chaseAlertSpriteRenderer != null)
        {
            _chaseAlertSpriteRenderer.flipX = (facing == "left");
        }
    }

    public string GetUUID()
    {
        return _UUID;
    }

    public void Action(string actionName)
    {

        //check if action is possible
        int layer = 0;
        // Unknown state names are ignored instead of letting CrossFade log a missing-state
        // warning; zero duration makes the switch instant.
        if (!animator.HasState(layer, Animator.StringToHash(actionName)))
        {
            return;
        }
        animator.CrossFade(actionName, 0, layer);
    }

    protected override IEnumerator dying()
    {
        // Hide health bar if this is an enemy
        if (_healthBar != null)
        {
            _healthBar.Hide();
        }

        // One second lets the death animation play before the object is removed.
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }


    // Health Bar Methods for Enemies

    public void ShowHealthBar(int currentHealth, int maxHealth)
    {
        Debug.Log($"[NPCdynamic] ShowHealthBar called with currentHealth={currentHealth}, maxHealth={maxHealth}");
        if (_healthBar != null)
        {
            Debug.Log($"[NPCdynamic] Showing health bar for NPC '{_NPCSO.name}' with health {currentHealth}/{maxHealth}");
            _healthBar.Show(transform, currentHealth, maxHealth);
        }
    }

    public void UpdateHealthBar(int newHealth)
    {
        if (_healthBar != null)
        {
            _healthBar.UpdateHealth(newHealth);
        }
    }

    public void HideHealthBar()
    {
        if (_healthBar != null)
        {
            // The bar lingers 1.5 seconds after a fight ends instead of vanishing at once.
            _healthBar.ScheduleHide(1.5f);
        }
    }

    /// <summary>
    /// Update NPC state and show alert animations on state transitions
    /// </summary>
    public void UpdateState(string newState)
    {
        // Null or empty states are ignored and do not reset the remembered state.
        if (string.IsNullOrEmpty(newState)) return;

        string oldState = _lastNpcState;
        _lastNpcState = newState;

        // Show chase alert only when transitioning TO chasing state (from idle/wandering)
        if (oldState != "chasing" && newState == "chasing")
        {
            ShowChaseAlert();
            Debug.Log($"[NPCdynamic] State changed: {oldState} -> {newState} (showing chase alert)");
        }
        // Hide alert when transitioning FROM chasing to another state
        else if (oldState == "chasing" && newState != "chasing")
        {
            HideStatusAnimation();
            Debug.Log($"[NPCdynamic] State changed: {oldState} -> {newState} (hiding chase alert)");
        }
    }

    /// <summary>
    /// Get the current cached NPC state
    /// </summary>
    public string GetCurrentState()
    {
        return _lastNpcState;
    }
    
    /// <summary>
    /// Show a status animation (chase, idle, fear, etc.) above the NPC
    /// </summary>
    /// <param name="animationName">State name in the animator to play</param>
    /// <param name="duration">How long to show the animation (in seconds)</param>
    /// <param name="prefabOverride">Optional: use a specific prefab instead of the default chase alert</param>
    public void ShowStatusAnimation(string animationName, float duration = 2f, GameObject prefabOverride = null)
    {
        if (string.IsNullOrEmpty(animationName))
        {
            Debug.LogWarning("[NPCdynamic] ShowStatusAnimation called with empty animation name");
            return;
        }

        // Passing a prefab overrides the inspector prefab for this call only.
        GameObject prefab = prefabOverride != null ? prefabOverride : chaseAlertPrefab;
        if (prefab == null)
        {
            Debug.LogWarning($"[NPCdynamic] No prefab assigned for status animation '{animationName}'");
            return;
        }

        // Stop any existing coroutine
        if (_chaseAlertCoroutine != null)
        {
            StopCoroutine(_chaseAlertCoroutine);
            _chaseAlertCoroutine = null;
        }

        // Destroy old alert instance if it exists
        if (_chaseAlertInstance != null)
        {
            Destroy(_chaseAlertInstance);
            _chaseAlertInstance = null;
            _chaseAlertSpriteRenderer = null;
        }

        _chaseAlertCoroutine = StartCoroutine(ShowStatusAnimationCoroutine(animationName, duration, prefab));
    }

    /// <summary>
    /// Hide the current status animation (if any)
    /// </summary>
    public void HideStatusAnimation()
    {
        if (_chaseAlertCoroutine != null)
        {
            StopCoroutine(_chaseAlertCoroutine);
            _chaseAlertCoroutine = null;
        }

        if (_chaseAlertInstance != null)
        {
            Destroy(_chaseAlertInstance);
            _chaseAlertInstance = null;
            _chaseAlertSpriteRenderer = null;
            Debug.Log($"[NPCdynamic] Manually cleared status animation");
        }
    }

    /// <summary>
    /// TEST METHOD: Manually trigger the chase alert animation (for debugging)
    /// </summary>
    [ContextMenu("Test - Show Chase Alert")]
    private void TestShowChaseAlert()
    {
        if (chaseAlertPrefab == null)
        {
            Debug.LogWarning($"[NPCdynamic] Cannot test - no chase alert prefab assigned!");
            return;
        }

        if (!Application.isPlaying)
        {
            Debug.LogWarning($"[NPCdynamic] Test requires Play mode to be active!");
            return;
        }

        // Temporarily enable test mode to keep it visible
        bool originalTestMode = testModeKeepVisible;
        testModeKeepVisible = true;
        ShowChaseAlert();
        testModeKeepVisible = originalTestMode;
    }

    [ContextMenu("Test - Hide Chase Alert")]
    private void TestHideChaseAlert()
    {
        HideStatusAnimation();
    }


    /// <summary>
    /// The instance is parented to the NPC, so it follows the NPC and the offset is local.
    /// </summary>
    private IEnumerator ShowStatusAnimationCoroutine(string animationName, float duration, GameObject prefab)
    {
        // Create the alert/status at the specified offset
        _chaseAlertInstance = Instantiate(prefab, transform);
        _chaseAlertInstance.transform.localPosition = chaseAlertOffset;
        _chaseAlertInstance.name = $"StatusAnimation_{animationName}";

        // Try to find and play the animator
        Animator alertAnimator = _chaseAlertInstance.GetComponent<Animator>();
        if (alertAnimator != null)
        {
            // Make sure animator is enabled
            alertAnimator.enabled = true;

            // Play the requested animation state
            if (HasAnimationState(alertAnimator, animationName))
            {
                alertAnimator.Play(animationName);
                Debug.Log($"[NPCdynamic] Playing status animation: {animationName} for {duration}s");
            }
            else
            {
                Debug.LogWarning($"[NPCdynamic] Animation state '{animationName}' not found in animator. Using default state.");
            }
        }

        // Make sure the alert is on top of the NPC
        _chaseAlertSpriteRenderer = _chaseAlertInstance.GetComponent<SpriteRenderer>();

        if (_chaseAlertSpriteRenderer != null)
        {
            _chaseAlertSpriteRenderer.flipX = (_facing == "left");
            Debug.Log($"[NPCdynamic] {(_NPCSO != null ? _NPCSO.name : gameObject.name)} chase alert CREATED with flipX={_chaseAlertSpriteRenderer.flipX}, _facing={_facing}");
            
            if (spriteRenderer != null)
            {
                _chaseAlertSpriteRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
                // Plus 10 keeps the icon above the NPC's sprite on the same sorting layer.
                _chaseAlertSpriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 10;
            }
        }
        else
        {
            Debug.LogWarning($"[NPCdynamic] {(_NPCSO != null ? _NPCSO.name : gameObject.name)} chase alert has no SpriteRenderer!");
        }

        // In test mode, keep the animation visible until manually removed
        if (testModeKeepVisible)
        {
            Debug.Log($"[NPCdynamic] TEST MODE: Status animation will stay visible permanently");
            // The coroutine reference is cleared so a later call does not stop an already finished
            // coroutine; the instance stays until HideStatusAnimation.
            _chaseAlertCoroutine = null;
            yield break; // Don't auto-destroy in test mode
        }

        
        
        // Wait for animation to complete
        yield return new WaitForSeconds(duration);

        // Clean up
        if (_chaseAlertInstance != null)
        {
            Destroy(_chaseAlertInstance);
            _chaseAlertInstance = null;
            _chaseAlertSpriteRenderer = null;
        }

        _chaseAlertCoroutine = null;
    }

    /// <summary>
    /// Only enemies show this. With an animation name the icon stays 999 seconds, so in practice it
    /// lasts until the state leaves chasing.
    /// </summary>
    private void ShowChaseAlert()
    {
        // Only show for enemies
        if (!(_NPCSO is EnemySO))
        {
            return;
        }

        if (chaseAlertPrefab == null)
        {
            Debug.LogWarning($"[NPCdynamic] Chase alert prefab not assigned for {_NPCSO.name}. Assign it in the Inspector to see the alert animation.");
            return;
        }

        // Use status animation system
        string animToPlay = !string.IsNullOrEmpty(chaseAlertAnimationName) ? chaseAlertAnimationName : null;
        
        if (!string.IsNullOrEmpty(animToPlay))
        {
            ShowStatusAnimation(animToPlay, duration: 999f, null);
        }
        else
        {
            // Fallback to old system, replacing any alert still shown
            HideStatusAnimation();
            _chaseAlertCoroutine = StartCoroutine(ShowChaseAlertCoroutine());
        }
    }

    private IEnumerator ShowChaseAlertCoroutine()
    {
        // Create the alert at the specified offset using the configured prefab
        _chaseAlertInstance = Instantiate(chaseAlertPrefab, transform);
        _chaseAlertInstance.transform.localPosition = chaseAlertOffset;
        _chaseAlertInstance.name = "ChaseAlert";

        // Try to find and play the animator
        Animator alertAnimator = _chaseAlertInstance.GetComponent<Animator>();
        if (alertAnimator != null)
        {
            // Make sure animator is enabled
            alertAnimator.enabled = true;

            // Play the specified animation state
            if (!string.IsNullOrEmpty(chaseAlertAnimationName))
            {
                if (HasAnimationState(alertAnimator, chaseAlertAnimationName))
                {
                    alertAnimator.Play(chaseAlertAnimationName);
                    Debug.Log($"[NPCdynamic] Playing chase alert animation: {chaseAlertAnimationName}");
                }
                else
                {
                    Debug.LogWarning($"[NPCdynamic] Animation state '{chaseAlertAnimationName}' not found in animator. Using default state.");
                }
            }
        }

        // Make sure the alert is on top of the NPC
        SpriteRenderer alertSpriteRenderer = _chaseAlertInstance.GetComponent<SpriteRenderer>();
        if (alertSpriteRenderer != null && spriteRenderer != null)
        {
            alertSpriteRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
            alertSpriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 10;
        }

        Debug.Log($"[NPCdynamic] Showing chase alert for {_NPCSO.name}");

        // In test mode, keep the animation visible until manually removed
        if (testModeKeepVisible)
        {
            Debug.Log($"[NPCdynamic] TEST MODE: Animation will stay visible permanently");
            _chaseAlertCoroutine = null;
            yield break; // Don't auto-destroy in test mode
        }

        // Show the alert for 2 seconds (or when animation completes)
        yield return new WaitForSeconds(2f);

        // Clean up
        if (_chaseAlertInstance != null)
        {
            Destroy(_chaseAlertInstance);
            _chaseAlertInstance = null;
            _chaseAlertSpriteRenderer = null;
        }

        _chaseAlertCoroutine = null;
    }

    /// <summary>
    /// Check if an animator has a specific animation state
    /// </summary>
    private bool HasAnimationState(Animator animator, string stateName)
    {
        // Without a controller HasState cannot answer, so the state counts as missing.
        if (animator == null || animator.runtimeAnimatorController == null)
        {
            return false;
        }

        // This is a simple check - Unity doesn't directly expose state names
        // For a more robust check, you would need to inspect the controller asset directly
        try
        {
            int hash = Animator.StringToHash(stateName);
            return animator.HasState(0, hash);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Show a quest dialog icon above the NPC using the character's animation.
    /// Uses chaseAlertPrefab as its default visual.
    /// </summary>
    public void ShowQuestDialogIcon()
    {
        // Only create one instance at a time
        if (_questDialogInstance != null) return;

        if (chaseAlertPrefab == null)
        {
            Debug.LogWarning($"[NPCdynamic] No prefab assigned for quest dialog icon on '{_NPCSO?.name ?? gameObject.name}'. Assign 'Chase Alert Prefab' in the Inspector.");
            return;
        }

        _questDialogInstance = Instantiate(chaseAlertPrefab, transform);
        _questDialogInstance.transform.localPosition = questDialogOffset;
        _questDialogInstance.name = "QuestDialogIcon";

        _questDialogSpriteRenderer = _questDialogInstance.GetComponent<SpriteRenderer>();
        if (_questDialogSpriteRenderer != null)
        {
            _questDialogSpriteRenderer.flipX = (_facing == "left");
            Debug.Log($"[NPCdynamic] {(_NPCSO != null ? _NPCSO.name : gameObject.name)} quest dialog icon CREATED with flipX={_questDialogSpriteRenderer.flipX}, _facing={_facing}");

            if (spriteRenderer != null)
            {
                _questDialogSpriteRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
                _questDialogSpriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 10;
            }
        }
        else
        {
            Debug.LogWarning($"[NPCdynamic] {(_NPCSO != null ? _NPCSO.name : gameObject.name)} quest dialog icon has no SpriteRenderer!");
        }

        // Play the configured animation state on the instantiated prefab
        Animator dialogAnimator = _questDialogInstance.GetComponent<Animator>();
        if (dialogAnimator != null && !string.IsNullOrEmpty(questDialogAnimationName))
        {
            if (HasAnimationState(dialogAnimator, questDialogAnimationName))
            {
                dialogAnimator.Play(questDialogAnimationName);
                Debug.Log($"[NPCdynamic] Quest dialog icon showing animation '{questDialogAnimationName}' on '{_NPCSO?.name ?? gameObject.name}'");
            }
            else
            {
                Debug.LogWarning($"[NPCdynamic] Animation state '{questDialogAnimationName}' not found — using default state for quest dialog icon.");
            }
        }
    }

    /// <summary>
    /// Hide the quest dialog icon above this NPC.
    /// </summary>
    public void HideQuestDialogIcon()
    {
        if (_questDialogInstance != null)
        {
            Destroy(_questDialogInstance);
            _questDialogInstance = null;
            _questDialogSpriteRenderer = null;
            Debug.Log($"[NPCdynamic] Quest dialog icon hidden on '{_NPCSO?.name ?? gameObject.name}'");
        }
    }

    /// <summary>
    /// Icons are children, but they are destroyed explicitly here as well.
    /// </summary>
    private void OnDestroy()
    {
        // Clean up chase alert when NPC is destroyed
        if (_chaseAlertInstance != null)
        {
            Destroy(_chaseAlertInstance);
        }

        // Clean up quest dialog icon when NPC is destroyed
        if (_questDialogInstance != null)
        {
            Destroy(_questDialogInstance);
        }
    }
}
