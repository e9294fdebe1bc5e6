using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// Player-controlled subclass of Character that uses the inherited animator, spriteRenderer,
/// pathFinder, _webSockets and _currentlyFoughtNPC alongside its own fields.
/// </summary>
public class Hero : Character
{
    /// <summary>
    /// Mining controller: mineOre and mineOreAtHeroPosition hand work to it, and its static
    /// OnOreMined event later releases the busy state.
    /// </summary>
    [SerializeField]
    private MineCtrl _mineCtrl;

    /// <summary>
    /// Receives the target NPC or Monstrum before fight() starts a fight; its static OnFightEnded
    /// event reports the resulting animation name back to fightEnded.
    /// </summary>
    [SerializeField]
    private NPCCtrl _NPCCtrl;

    [SerializeField]
    private ActionMenu _actionMenu;

    [SerializeField]
    private PopupManager _popupManager;

    [SerializeField]
    private float speedMultiplier = 2f;

    /// <summary>
    /// Prompt shown when the hero stands on a non-passage location; its IsVisible flag also makes
    /// HandleLeftMouseClick accept clicks up to 2.5 units above the hero.
    /// </summary>
    [SerializeField]
    private EnterLocationPromptCtrl _enterLocationPrompt;

    /// <summary>
    /// Location the hero currently stands on. ShowEnterLocationPrompt sets it and
    /// HideEnterLocationPrompt clears it. EnterCurrentLocation loads it, and
    /// OnQuestDialogStateChanged uses it to decide whether the prompt returns after a dialog.
    /// </summary>
    private Location _currentLocation;
    /// <summary>
    /// While true, ShowEnterLocationPrompt still records the location but keeps the prompt hidden.
    /// </summary>
    private bool _isQuestDialogActive;

    [Header("Designer Mode")]
    [SerializeField]
    [Tooltip("When enabled, movement is never validated or rejected by the server. Use this so map designers can walk around freely without a running backend.")]
    private bool _designerMode = false;

    /// <summary>
    /// Designer mode is read only in persistPlayerPosition and HeroUpdatePositionError; the health
    /// and stamina gates in HandleInput and ProcessPendingMovement still apply.
    /// </summary>
    public bool IsDesignerMode() => _designerMode;




    [Header("Dead Status Animation")]
    [SerializeField]
    [Tooltip("Prefab with an Animator to show above the hero when dead (same prefab stack as NPC chase alert).")]
    private GameObject _deadStatusPrefab;
    [SerializeField]
    [Tooltip("Name of the animation state to play from the prefab's animator when the hero is dead (e.g., 'Stun 1', 'Skull').")]
    private string _deadStatusAnimationName = "Stun 1";
    [SerializeField]
    [Tooltip("Offset position for the dead status animation above the hero.")]
    private Vector3 _deadStatusOffset = new Vector3(0f, 1.5f, 0f);
    /// <summary>
    /// Child object created by ShowDeadStatusAnimation; because that method first calls
    /// HideDeadStatusAnimation, at most one instance exists at a time.
    /// </summary>
    private GameObject _deadStatusInstance;
    private Coroutine _deadStatusCoroutine;

    /// <summary>
    /// Cached in Awake from _actionMenu and shown when right-clicking another hero.
    /// </summary>
    private CanvasGroup _actionMenuCanvasGroup;
    /// <summary>
    /// The asset, map and actions are built in code by initiateInputActions and released in
    /// OnDestroy.
    /// </summary>
    private InputActionAsset _inputActionAsset;
    private InputActionMap _actionMap;
    private InputAction _leftClickAction;
    private InputAction _rightClickAction;
    private InputAction _touchAction;
    private Collider2D _heroCollider;

    /// <summary>
    /// Tilemap found by name in Start; HandleInput drops any click whose raycast lands on it.
    /// </summary>
    private Tilemap _objectsTilemap;

    public GameObject markerPrefab;
    
    RequestHelper currentRequest;

    // Audio player component
    private AudioSource _heroAudioPlayer;
    
    // Sound clips to play
    [SerializeField] private AudioClip _walkingSound;
    [SerializeField] private AudioClip _errorSound;

    private Camera worldCamera;

    /// <summary>
    /// HeroStats singleton cached in Awake; holds the stored position, stamina and health that the
    /// movement checks and reverts read from.
    /// </summary>
    private HeroStats _heroStats;
    /// <summary>
    /// "left" or "right" from NPCIsNextToHero, stored so FightMonstrum can use it after the
    /// confirmation modal, whose callback receives no useful arguments.
    /// </summary>
    private string _currentlyFoughtNPCOrientation;
    
    // Busy state system for solving desynchronized states
    private bool _isBusy = false;
    /// <summary>
    /// Describes what _isBusy is held for; it only appears in log messages.
    /// </summary>
    private string _currentAction = "";
    
    // Location UI references
    private GameObject _shopUIWrapper;
    private GameObject _marketplaceUIPanel;
    private GameObject _productionUIWrapper;
    private GameObject _bankUIWrapper;
    private GameObject _portUIWrapper;
    private GameObject _spotMineUIWrapper;
    /// <summary>
    /// Parent whose direct children are the location entry points scanned by checkForLocationFound.
    /// </summary>
    private GameObject _locationsWrapper;
    
    // Tracking variable to prevent immediate UI closing after opening
    private bool _isShopOpen = false;
    /// <summary>
    /// These open flags are set by EnterCurrentLocation and cleared by checkForLocationFound,
    /// ClearLocationUIFlags and CloseLocationUIs.
    /// </summary>
    private bool _isMarketplaceOpen = false;
    private bool _isProductionOpen = false;
    private bool _isBankOpen = false;
    private bool _isPortOpen = false;
    private bool _isSpotMineOpen = false;
    
    /// <summary>
    /// All subscriptions are to static events, so OnDisable must remove each one to keep a disabled
    /// hero from being called. The two OnHeroDataUpdated handlers run in subscription order:
    /// revival first, then the repositioning check.
    /// </summary>
    void OnEnable()
    {
        MineCtrl.OnOreMined += oreMined;
        NPCCtrl.OnFightEnded += fightEnded;
        HeroStats.OnHeroDataUpdated += tryRessurect;
        HeroStats.OnHeroDataUpdated += OnHeroDataUpdatedHandler;
        UISettings.OnSoundVolumeUpdated += SoundVolumeUpdated;
        WebSockets.OnHeroUpdatePosition += HeroUpdatePositionError;
        QuestTracker.OnQuestDialogStateChanged += OnQuestDialogStateChanged;
    }

    void OnDisable()
    {
        MineCtrl.OnOreMined -= oreMined;
        NPCCtrl.OnFightEnded -= fightEnded;
        HeroStats.OnHeroDataUpdated -= tryRessurect;
        HeroStats.OnHeroDataUpdated -= OnHeroDataUpdatedHandler;
        UISettings.OnSoundVolumeUpdated -= SoundVolumeUpdated;
        WebSockets.OnHeroUpdatePosition -= HeroUpdatePositionError;
        QuestTracker.OnQuestDialogStateChanged -= OnQuestDialogStateChanged;
    }

    /// <summary>
    /// Called when hero data is updated.
    /// Repositions the hero if their position differs from the new data.
    /// </summary>
    private void OnHeroDataUpdatedHandler()
    {
        // Snaps the hero to the stored position only when it is more than two units away. For
        // example, with the hero at (10,5), data at (13,5) gives distance 3 and a snap, while data
        // at (11,5) gives 1 and the hero keeps its local position. Returns quietly while stats or
        // data are missing.
        if (_heroStats == null)
        {
            return;
        }

        HeroFullData data = _heroStats.GetData();
        if (data != null)
        {
            Vector2 newPosition = new Vector2(data.x, data.y);
            float distance = Vector2.Distance(transform.position, newPosition);
            
            // Only reposition if the distance is significant (more than 2 tiles)
            // This prevents constant repositioning from small movements being tracked locally
            if (distance > 2f)
            {
                Debug.Log($"[Hero.OnHeroDataUpdated] Repositioning hero from {transform.position} to ({data.x}, {data.y}), distance: {distance:F2}");
                transform.position = newPosition;
            }
        }
    }

    /// <summary>
    /// Handles a position update reported over the WebSocket as an error; the payload carries the
    /// error text and the position to fall back to. The work is queued onto the main thread because
    /// it touches Unity objects.
    /// </summary>
    private void HeroUpdatePositionError(WebSocketUpdateHeroPositionData updateHeroPositionData)
    {
        // Ignore server move rejections if dev mode is on
        if (_designerMode)
        {
            Debug.Log("[DesignerMode] Server move rejection ignored.");
            return;
        }

        Debug.Log("updateHeroPositionData: " + updateHeroPositionData.error);
        Debug.Log("updateHeroPositionData.posX, updateHeroPositionData.posY: " + updateHeroPositionData.posX.ToString() + "," + updateHeroPositionData.posY.ToString());

        MainThreadQueue.ExecuteOnMainThread(() =>
        {
            // Stops the current walk and gives back the stamina point persistPlayerPosition took
            // for the rejected step. It then puts both HeroStats and the transform on the server's
            // position before showing the error text.
            endStroll();

            _heroStats.incrementNumericStat("stamina", 1);

            _heroStats.SetPosition(updateHeroPositionData.posX, updateHeroPositionData.posY);

            transform.position = new Vector2(updateHeroPositionData.posX, updateHeroPositionData.posY);

            UIManager.Instance.ShowWarningBubble(updateHeroPositionData.error);
        });
    }

    void SoundVolumeUpdated(int volume)
    {
        // Volume arrives as an integer scaled by ten; for example, 7 becomes 0.7.
        _heroAudioPlayer.volume = (float)volume / 10;
    }

    /// <summary>
    /// Handler for MineCtrl.OnOreMined: returns the animator to Idle and releases the busy state
    /// set by mineOre or mineOreAtHeroPosition.
    /// </summary>
    void oreMined()
    {
        animator.CrossFade("Idle", 0f, 0);
        
        // Release hero from busy state
        _isBusy = false;
        _currentAction = "";
        Debug.Log("[Hero] Mining completed, hero is now available for new actions");
    }

    /// <summary>
    /// Handler for NPCCtrl.OnFightEnded; the argument is the animation for the hero's outcome.
    /// "Dying" switches to the dead state and shows the status marker; any other name is
    /// cross-faded to. Both paths clear the fight target and the busy state.
    /// </summary>
    void fightEnded(String animation)
    {
        Debug.Log("fightEnded: " + animation);
        _currentlyFoughtNPC = null;

        if (animation == "Dying")
        {
            // Hero died in fight - enter dead state, show dead status animation, wait until restored
            Debug.Log("[Hero] Hero died in fight - entering dead state");
            _isBusy = false;
            _currentAction = "";
            ChangeState("dead");
            ShowDeadStatusAnimation();
        }
        else
        {
            animator.CrossFade(animation, 0f, 0);
            _isBusy = false;
            _currentAction = "";
            Debug.Log("[Hero] Fight completed, hero is now available for new actions");
        }
    }

    /// <summary>
    /// Set the hero's busy state with an action description
    /// </summary>
    public void SetBusy(string action)
    {
        // Null or empty clears the busy state; any other text sets it and is kept for log
        // messages.
        if (string.IsNullOrEmpty(action))
        {
            _isBusy = false;
            _currentAction = "";
            Debug.Log("[Hero] Cleared busy state");
        }
        else
        {
            _isBusy = true;
            _currentAction = action;
            Debug.Log($"[Hero] Set busy with action: {action}");
        }
    }

    /// <summary>
    /// Check if the hero is currently busy
    /// </summary>
    public bool IsBusy()
    {
        return _isBusy;
    }

    /// <summary>
    /// Runs on every hero data update but only revives a hero whose layer-0 animator state is
    /// "Dying" and who has both stamina and health again. Revival shows the sprite, removes the
    /// dead marker, clears busy and returns to idle.
    /// </summary>
    void tryRessurect()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Dying") &&
            _heroStats.HasStamina() &&
            _heroStats.HasHealth()
        )
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = true;
            }

            HideDeadStatusAnimation();

            _isBusy = false;
            _currentAction = "";
            animator.CrossFade("Idle", 0f, 0);
            ChangeState("idle");
        }
    }

    /// <summary>
    /// Shows the dead status animation above the hero using the assigned prefab (inherits character sorting layer).
    /// </summary>
    private void ShowDeadStatusAnimation()
    {
        // Without a prefab the hero still enters the dead state, just without the marker.
        if (_deadStatusPrefab == null)
        {
            Debug.LogWarning("[Hero] No dead status prefab assigned - skipping dead status animation. Assign it in the Inspector.");
            return;
        }

        // Removing any earlier marker first keeps repeated deaths from stacking instances.
        HideDeadStatusAnimation();

        // Instantiate as child of hero
        _deadStatusInstance = Instantiate(_deadStatusPrefab, transform);
        // Parented to the hero so the marker follows it, placed at the configured offset, which is
        // (0, 1.5, 0) by default.
        _deadStatusInstance.transform.localPosition = _deadStatusOffset;
        _deadStatusInstance.name = "StatusAnimation_Dead";

        // Play specific animation state if available
        Animator statusAnimator = _deadStatusInstance.GetComponent<Animator>();
        if (statusAnimator != null)
        {
            statusAnimator.enabled = true;
            int stateHash = Animator.StringToHash(_deadStatusAnimationName);
            // A missing state name leaves the prefab on its default state instead of calling Play
            // with an unknown name.
            if (statusAnimator.HasState(0, stateHash))
            {
                statusAnimator.Play(_deadStatusAnimationName);
                Debug.Log($"[Hero] Playing dead status animation: {_deadStatusAnimationName}");
            }
            else
            {
                Debug.LogWarning($"[Hero] Animation state '{_deadStatusAnimationName}' not found in dead status prefab animator. Using default state.");
            }
        }

        // Inherit sorting layer from hero but ensure it's visible above hero
        SpriteRenderer statusRenderer = _deadStatusInstance.GetComponent<SpriteRenderer>();
        // Copies the hero's sorting layer and adds 10 to its order so the marker draws over the
        // hero; for example, hero order 5 gives 15. Skipped if either renderer is missing.
        if (statusRenderer != null && spriteRenderer != null)
        {
            statusRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
            statusRenderer.sortingOrder = spriteRenderer.sortingOrder + 10; // Above hero
        }

    }

    /// <summary>
    /// Hides the dead status animation.
    /// </summary>
    private void HideDeadStatusAnimation()
    {
        // Does nothing when no marker or coroutine exists, so revival can call it unconditionally.
        if (_deadStatusCoroutine != null)
        {
            StopCoroutine(_deadStatusCoroutine);
            _deadStatusCoroutine = null;
        }

        if (_deadStatusInstance != null)
        {
            Destroy(_deadStatusInstance);
            _deadStatusInstance = null;
            Debug.Log("[Hero] Dead status animation hidden");
        }
    }

    /// <summary>
    /// Expects an AudioSource, a Collider2D and a WebSocketsMapMovement on the same object, and an
    /// assigned _actionMenu with a CanvasGroup. The HeroStats singleton has to exist before this
    /// Awake for _heroStats to be set.
    /// </summary>
    void Awake()
    {
        _heroStats = HeroStats.Instance;

        initiateInputActions();
        _heroAudioPlayer = GetComponent<AudioSource>();
        _heroAudioPlayer.clip = _walkingSound;

        _heroCollider = GetComponent<Collider2D>();

        _webSockets = gameObject.GetComponent<WebSocketsMapMovement>();
        _actionMenuCanvasGroup = _actionMenu.GetComponent<CanvasGroup>();
    }

    void initiateInputActions()
    {
        // Create action map, kept so that OnDestroy can disable it and free its asset
        _inputActionAsset = new InputActionAsset();
        InputActionMap actionMap = _actionMap = _inputActionAsset.AddActionMap("DefaultMap");

        // Add actions
        _leftClickAction = actionMap.AddAction("LeftClick", binding: "<Mouse>/leftButton");
        
        // Left and right buttons react on press (started), not on release.
        _leftClickAction.started += ctx => HandleLeftMouseClick();
        
        _rightClickAction = actionMap.AddAction("RightClick", binding: "<Mouse>/rightButton");
    
        _rightClickAction.started += ctx => HandleRightMouseClick();
        

        Debug.Log($"Touchscreen active: {Touchscreen.current != null}");

        _touchAction = actionMap.AddAction("Touch");
        // The tap interaction needs a release within 0.5 s and the hold needs 1 s of pressing.
        // Performed fires when either completes, and HandleTouchInput only logs which one it was.
        _touchAction.AddBinding("<Touchscreen>/primaryTouch/tap")
            .WithInteraction("tap(duration=0.5), hold(duration=1.0)");
        _touchAction.performed += ctx => HandleTouchInput(ctx);
  
        // Enable the action map
        actionMap.Enable();
    }

    /// <summary>
    /// Order matters here. The visual comes from the race in HeroStats, the position is applied and
    /// scene references are found. base.Start then runs before the dead-state and location checks
    /// and the UI caching.
    /// </summary>
    void Start()
    {
        if (_heroStats == null)
        {
            Debug.LogError("_heroStats is null!");
        }
        HeroFullData heroData = _heroStats.GetData();
        if (heroData == null)
        {
            Debug.LogError("GetData() returned null!");
        }
        CharacterSO heroCharacter = WorldProps.Instance.getHeroCharacterByRaceId(heroData.race_id);
        
        // Use shared visual from CharacterSO (no global defaults needed)
        characterVisual = Instantiate(heroCharacter.GetVisual(), gameObject.transform);

        
        transform.position = new Vector2(heroData.x, heroData.y);
        
        worldCamera = Camera.main;
        
        // Found by object name; if it is missing, clicks on that tilemap are no longer filtered
        // out.
        GameObject objectsTilemapObj = GameObject.Find("Hero Layer Y-sort");
        if (objectsTilemapObj != null)
        {
            _objectsTilemap = objectsTilemapObj.GetComponent<Tilemap>();
        }
        else
        {
            Debug.LogError("Objects Tilemap not found!");
        }
        
        // Found by tag; without it, checkForLocationFound logs an error and reports no location.
        _locationsWrapper = GameObject.FindWithTag("LocationsWrapper");

        base.Start();

        // If hero has no health (spawned dead from server), enter dead state (lying on last Dying frame)
        if (heroData.health <= 0)
        {
            Debug.Log("[Hero.Start] Hero has no health - entering dead state (lying on last Dying frame)");
            ChangeState("dead");
            ShowDeadStatusAnimation();
        }

        // autoOpenPassage is false so a hero spawned on a passage does not call loadLocation at
        // start; other locations still show the prompt.
        checkForLocationFound(autoOpenPassage: false);
        
        CacheLocationUIReferences();
    }

    /// <summary>
    /// Initialize the hero after HeroStats data has been loaded from the backend.
    /// This should be called after the hero data is properly loaded.
    /// </summary>
    public void Initialize()
    {
        // Repeats the position sync and location check of Start once backend data has loaded.
        // Unlike Start, it returns early on missing data and does not enter the dead state.
        if (_heroStats == null)
        {
            Debug.LogError("[Hero.Initialize] _heroStats is null!");
            return;
        }

        HeroFullData heroData = _heroStats.GetData();
        if (heroData == null)
        {
            Debug.LogError("[Hero.Initialize] GetData() returned null!");
            return;
        }

        Debug.Log($"[Hero.Initialize] Updating hero position to ({heroData.x}, {heroData.y})");
        
        // Update the hero's position with the actual data from backend
        transform.position = new Vector2(heroData.x, heroData.y);
        
        // Check for locations at the new position
        checkForLocationFound(autoOpenPassage: false);
    }

    /// <summary>
    /// Debug helper: F7 plays the attack animation once. Keyboard.current is null when no keyboard
    /// is present.
    /// </summary>
    void Update()
    {
        // Test attack animation with F7 key
        if (Keyboard.current != null && Keyboard.current.f7Key.wasPressedThisFrame)
        {
            TestAttackAnimation();
        }
    }

    /// <summary>
    /// Feedback when a path cannot be found: the PathfindingFailed tutorial is checked before the
    /// error sound plays, and both are skipped if the clip or the sound player is missing.
    /// </summary>
    protected override void PlayPathfindingFailedSound()
    {
        Debug.Log("[Hero] PlayPathfindingFailedSound called");
        
        if (_errorSound == null)
        {
            Debug.LogWarning("[Hero] Error sound is NULL - please assign it in the Inspector");
            return;
        }
        
        if (AdHocSoundPlayer.Instance == null)
        {
            Debug.LogError("[Hero] AdHocSoundPlayer.Instance is NULL");
            return;
        }

        TutorialManager.Instance.CheckAndShowTutorial("PathfindingFailed");

        Debug.Log($"[Hero] Playing error sound via AdHocSoundPlayer (pathfinding failed)");
        AdHocSoundPlayer.Instance.PlaySound(_errorSound);
    }

    private void TestAttackAnimation()
    {
        if (animator == null)
        {
            Debug.LogWarning("[Hero] No animator found");
            return;
        }
        
        Debug.Log("[Hero] Playing test attack animation (F7)");
        StartCoroutine(PlayAttackAndReturnToIdle());
    }

    /// <summary>
    /// Waits for the attack to finish before calling Idle, so Idle does not cut it short.
    /// </summary>
    private IEnumerator PlayAttackAndReturnToIdle()
    {
        // Play the attack
        yield return StartCoroutine(PlayAndWait("Attacking"));

        // After attack finishes, start looping idle
        Idle();
    }

    /// <summary>
    /// Waits one frame after Play because the animator reports the new state only after its next
    /// update. It then polls until normalizedTime reaches 1, the end of one pass through the state.
    /// </summary>
    private IEnumerator PlayAndWait(string stateName)
    {
        animator.Play(stateName);
        yield return null;
        var info = animator.GetCurrentAnimatorStateInfo(0);
        while (info.normalizedTime < 1.0f)
        {
            yield return null;
            info = animator.GetCurrentAnimatorStateInfo(0);
        }
    }

    /// <summary>
    /// Left-click flow: ignored while busy or over blocking UI. A click on the hero's own tile
    /// enters a location or mines, and everything else goes through HandleInput.
    /// </summary>
    private void HandleLeftMouseClick()
    {
        // Check if hero is busy before allowing new actions
        if (_isBusy)
        {
            Debug.Log($"[Hero] Cannot perform action - hero is busy with: {_currentAction}");
            return;
        }
        
        Vector2 position = Mouse.current.position.ReadValue();

        if (isPointerOverUIObject(position)) return;

        Vector3 worldPosition = GetMouseWorldPosition(position);

        // Check if mouse clicked on hero position (or slime if blending)
        bool slimeBlendingVisible = _enterLocationPrompt != null && _enterLocationPrompt.IsVisible;
        
        // Include slime position in valid Y range if slime blending is visible
        float minY = transform.position.y;
        // The hero's hit box spans x in [hx-0.5, hx+0.5) and y from hy up to hy+1, or up to hy+2.5
        // when the prompt is visible. With the hero at (4,7), a click at (4.2, 8.9) counts only
        // when the prompt shows.
        float maxY = slimeBlendingVisible ? transform.position.y + 2.5f : transform.position.y + 1f;  // Slime at +2 tiles, so +2.5 covers it
        
        if (worldPosition.x >= transform.position.x - 0.5f &&
            worldPosition.x < transform.position.x + 0.5f &&
            worldPosition.y >= minY && worldPosition.y < maxY)
        {
            // Check if slime blending should be triggered
            if (slimeBlendingVisible)
            {
                EnterCurrentLocation();
                return;
            }
            // checkForLocationFound here may load a passage or show the prompt. Only when nothing
            // is found does the click mine the hero's tile; otherwise it continues to HandleInput.
            if (!checkForLocationFound())
            {
                mineOreAtHeroPosition(position);
                return;
            }
        }

        HandleInput(position, worldPosition);
    }


    /// <summary>
    /// Right click uses the same busy and UI guards. The own tile mines unless a location is found,
    /// and a click on another hero opens the action menu with that hero's id and text. Other
    /// colliders and empty ground do nothing.
    /// </summary>
    private void HandleRightMouseClick()
    {// Check if hero is busy before allowing new actions
        if (_isBusy)
        {
            Debug.Log($"[Hero] Cannot perform action - hero is busy with: {_currentAction}");
            return;
        }
        
        Vector2 position = Mouse.current.position.ReadValue();

        if (isPointerOverUIObject(position))
        {
            Debug.Log("PointerOverUIObject");
            return;
        }

        Vector3 worldPosition = GetMouseWorldPosition(position);
        Vector2 point = new Vector2(worldPosition.x, worldPosition.y);

        // Clicking the hero's own tile mines there, unless a location entry point is found
        if (worldPosition.x >= transform.position.x - 0.5f &&
            worldPosition.x < transform.position.x + 0.5f &&
            worldPosition.y >= transform.position.y && worldPosition.y < transform.position.y + 1f &&
            !checkForLocationFound())
        {
            mineOreAtHeroPosition(position);
            return;
        }

        // A raycast with a zero direction only returns a collider that overlaps the point itself.
        RaycastHit2D hit = Physics2D.Raycast(point, Vector2.zero);

        if (hit.collider != null)
        {
            HeroDynamic otherHero = hit.transform.gameObject.GetComponent<HeroDynamic>();
            if (otherHero == null)
            {
                Debug.Log("no HeroDynamic, ignoring...");
                return;
            }
            else
            {
                _actionMenu.Init(otherHero.GetId(), otherHero.GetText());
                UIHelper.Show(_actionMenuCanvasGroup);
            }
        }
    }

    /// <summary>
    /// Reads the position from the primary touch rather than from ctx and hands it to HandleInput,
    /// which applies the UI, health and stamina gates.
    /// </summary>
    private void HandleTouchInput(InputAction.CallbackContext ctx)
    {
        if (ctx.interaction is TapInteraction)
        {
            Debug.Log("Tap detected");
        }
        else if (ctx.interaction is HoldInteraction)
        {
            Debug.Log("Hold detected");
        }
        else
        {
            Debug.Log("Other interaction detected");
        }
        Debug.Log("HandleTouchInput");
        
        
        // Get the touch position from the Input System
        Vector2 touchPosition = Touchscreen.current.primaryTouch.position.ReadValue();
        Debug.Log($"Touch Screen Position: {touchPosition}");
        Vector3 worldPosition = GetMouseWorldPosition(touchPosition);
        Debug.Log($"Mouse World Position: {worldPosition}");
        HandleInput(touchPosition, worldPosition);
    }


    /// <summary>
    /// Returns true as soon as any UI hit blocks the click. InfoBubbles block only while their
    /// CanvasGroup blocks raycasts, TextMeshProUGUI name labels never block, and any other UI
    /// element blocks. No UI hits means false.
    /// </summary>
    private bool isPointerOverUIObject(Vector2 position)
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current)
        {
            position = position
        };
        
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        
        // Check if any UI element is blocking (stops raycast)
        foreach (RaycastResult result in results)
        {
            // Check if this is an InfoBubble or part of one
            InfoBubble infoBubble = result.gameObject.GetComponent<InfoBubble>() 
                                   ?? result.gameObject.GetComponentInParent<InfoBubble>();
            
            if (infoBubble != null)
            {
                // Check if the InfoBubble is actually visible and blocking
                CanvasGroup canvasGroup = infoBubble.GetComponent<CanvasGroup>();
                if (canvasGroup != null && canvasGroup.blocksRaycasts)
                {
                    Debug.Log("Hit visible InfoBubble - blocking movement");
                    return true;  // Block movement
                }
                // If it's hidden, allow movement (don't block)
                continue;
            }
            
            // Allow movement on TextMeshProUGUI elements (hero and NPC names)
            TextMeshProUGUI textMeshProUGUI = result.gameObject.GetComponent<TextMeshProUGUI>();
            if (textMeshProUGUI != null)
            {
                // This is a name text - allow movement (don't block)
                continue;
            }
            
            // This is a blocking UI element (not InfoBubble, not TextMeshProUGUI)
            // Hit a blocking UI element
            Debug.Log($"Hit UI: {result.gameObject.name}");
            return true; // Stop processing, UI is handling the pointer
        }
        
        // No blocking UI elements found (only InfoBubbles and/or name texts)
        return false;
    }

    /// <summary>
    /// Central click dispatcher. It checks UI, then health, then stamina, then runs one point
    /// raycast. The hit object decides the action: the objects tilemap is ignored, ore under the
    /// hero is mined, an adjacent NPC is fought, and an adjacent Monstrum is fought after
    /// confirmation. A miss or any other collider walks to the click.
    /// </summary>
    private void HandleInput(Vector2 position, Vector2 worldPosition)
    {
        if (isPointerOverUIObject(position))
        {
            Debug.Log("PointerOverUIObject");
            return;
        }

        // Health is tested before stamina, so a hero lacking both sees only the wounded message.
        if (!_heroStats.HasHealth())
        {
            TutorialManager.Instance.CheckAndShowTutorial("HealthZero");

            // ShouldCamp appears only after HealthZero has been seen, while ShouldCamp itself has
            // not, and when the inventory holds no health-replenishing item.
            if (
                TutorialManager.Instance.HasSeenTutorial("HealthZero") &&
                !TutorialManager.Instance.HasSeenTutorial("ShouldCamp") &&
                !HeroInventory.Instance.HasHealthReplenishingItems()
                )
            {
                TutorialManager.Instance.CheckAndShowTutorial("ShouldCamp");
            }
            
            UIManager.Instance.ShowWarningBubble("Too wounded to move.");
            return;
        }

        if (!_heroStats.HasStamina())
        {

            TutorialManager.Instance.CheckAndShowTutorial("StaminaZero");

            // Same rule as for health, keyed on StaminaZero and stamina-replenishing items.
            if (
                    TutorialManager.Instance.HasSeenTutorial("StaminaZero") &&
                    !TutorialManager.Instance.HasSeenTutorial("ShouldCamp") &&
                    !HeroInventory.Instance.HasStaminaReplenishingItems()
                )
            {
                TutorialManager.Instance.CheckAndShowTutorial("ShouldCamp");
            }
            
            UIManager.Instance.ShowWarningBubble("Too weak to move.");
            return;
        }
        
        // Same point query as in HandleRightMouseClick; only the first collider found is
        // considered.
        RaycastHit2D hit = Physics2D.Raycast(
            new Vector2(worldPosition.x, worldPosition.y), Vector2.zero);

        if (hit.collider != null)
        {
            Debug.Log($"Hit object: {hit.transform.name}");
            Tilemap tilemap = hit.transform.GetComponent<Tilemap>();
            
            if (tilemap != null)
            {
                Debug.Log($"Tilemap found on hit object: {tilemap.name}");
                // If this is the Objects tilemap (map only), ignore the click
                if (tilemap == _objectsTilemap)
                {
                    Debug.Log($"Ignoring click on Tilemap: {tilemap.name}");
                    return;
                }
            }
            
            // The clicked ore is mined only when it lies on the hero's own tile.
            if (heroStandsOnOre(hit.transform))
            {
                Debug.Log($"I AM STANDING ON: {hit.transform.gameObject.name}");
                mineOre(hit.transform.gameObject);
                return;
            }

            // Regular NPCs are tested before Monstrums. Each test returns an empty string unless
            // the object is of that kind and a horizontal neighbour.
            string orientation = NPCIsNextToHero(hit.transform,false);

            if (orientation != "")
            {
                Debug.Log($"[Hero] I AM NEXT TO: {hit.transform.gameObject.name} (NPC is on the {orientation})");
                
                // Check if the NPC is alive and able to fight
                Character npcCharacter = hit.transform.gameObject.GetComponent<Character>();
                // An NPC that cannot fight ends the click with no movement and no message.
                if (npcCharacter != null && !npcCharacter.AbleToFight())
                {
                    Debug.Log($"[Hero] NPC {hit.transform.gameObject.name} is not able to fight (state: {npcCharacter.GetState()})");
                    // Don't show anything when clicking dead NPCs
                    return;
                }
                
                // The target is stored before fightNPC runs, because fightNPC reads
                // _currentlyFoughtNPC to turn the NPC.
                _currentlyFoughtNPC = hit.transform.gameObject;
                _currentlyFoughtNPCOrientation = orientation;
                _NPCCtrl.SetCurrentlyFoughtNPC(_currentlyFoughtNPC);
                Debug.Log($"[Hero] Starting NPC fight - Orientation: {_currentlyFoughtNPCOrientation}");
                fightNPC(orientation);
                return;
            }

            string orientationMonstrum = NPCIsNextToHero(hit.transform,true);

            if (orientationMonstrum != "")
            {
                Debug.Log($"[Hero] I AM NEXT TO Monstrum: {hit.transform.gameObject.name} (Monstrum is on the {orientationMonstrum})");
                
                // Check if the Monstrum is alive and able to fight
                Character monstrumCharacter = hit.transform.gameObject.GetComponent<Character>();
                if (monstrumCharacter != null && !monstrumCharacter.AbleToFight())
                {
                    Debug.Log($"[Hero] Monstrum {hit.transform.gameObject.name} is not able to fight (state: {monstrumCharacter.GetState()})");
                    // Don't show anything when clicking dead Monstrums
                    return;
                }
                
                _currentlyFoughtNPC = hit.transform.gameObject;
                _currentlyFoughtNPCOrientation = orientationMonstrum;
                _NPCCtrl.SetCurrentlyFoughtNPC(_currentlyFoughtNPC);
                Debug.Log($"[Hero] Starting Monstrum fight - Orientation: {_currentlyFoughtNPCOrientation}");
                string monstrumName = _currentlyFoughtNPC.name;
                AdHocSoundPlayer.Instance.PlayAttackMonstrumQuestion();
                // Nothing fights until the player confirms. FightMonstrum is the yes callback and
                // relies on the target and orientation stored just above; this method does not
                // clear them.
                _popupManager.AddYesNoModal(
                    new UnityAction<System.Object, System.Object>(FightMonstrum), 
                    "Attack Monstrum",
                    $"Do you really want to attack {monstrumName}?",
                    "You were warned!",
                    null);
                return;
            }
        }

        // Nothing to interact with - move to wherever clicked
        startHeroMovement(worldPosition);
    }

    /// <summary>
    /// Walks toward a world point. It is blocked while busy, closes any open location UI, then
    /// builds a PathFinder over the grid currently visible through the camera and asks setPath for
    /// the target tile.
    /// </summary>
    void startHeroMovement(Vector2 worldPosition)
    {
        // Check if hero is busy before allowing movement
        if (_isBusy)
        {
            UnityEngine.Debug.Log($"[Hero] Cannot move - hero is busy with: {_currentAction}");
            return;
        }
        
        // Close location UIs when hero starts moving
        CloseLocationUIs();
        
        // Use camera world bounds instead of tilemap bounds (which are not calculated)
        Vector3 cameraBottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 1));
        Vector3 cameraTopRight = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, Camera.main.pixelHeight, 1));
        // Bounds are the floored camera corners. For example, corners (-3.4, 2.1) and (12.7, 10.9)
        // give a grid from (-4, 2) to (12, 10), so an off-screen target lies outside it.
        pathFinder = new PathFinder(Mathf.FloorToInt(cameraBottomLeft.x), Mathf.FloorToInt(cameraBottomLeft.y),
            Mathf.FloorToInt(cameraTopRight.x), Mathf.FloorToInt(cameraTopRight.y));
        int x, y;
        GetXY(worldPosition, out x, out y);
        setPath(pathFinder, x, y, true);
    }

    /// <summary>
    /// Rounds to the nearest tile with halves going up: 3.4 gives 3, 3.5 and 3.6 give 4, and -0.6
    /// gives -1.
    /// </summary>
    public void GetXY(Vector2 worldPosition, out int x, out int y)
    {
        // The hero can stand between two tiles (hence the +0.5)
        x = Mathf.FloorToInt(worldPosition.x + .5f);
        y = Mathf.FloorToInt(worldPosition.y + .5f);
    }

    /// <summary>
    /// Drops z so the result lies on the 2D plane where tiles and colliders are compared.
    /// </summary>
    private static Vector3 GetMouseWorldPosition(Vector2 position)
    {
        Vector3 mouseWorldPosition = GetMouseWorldPositionWithZ(position);
        mouseWorldPosition.z = 0;
        return mouseWorldPosition;
    }

    private static Vector3 GetMouseWorldPositionWithZ(Vector3 screenPosition)
    {
        return Camera.main.ScreenToWorldPoint(screenPosition);
    }

    /// <summary>
    /// Calls through this override open passages immediately.
    /// </summary>
    protected override bool checkForLocationFound()
    {
        return checkForLocationFound(autoOpenPassage: true);
    }

    /// <summary>
    /// Scans active children of _locationsWrapper for one at exactly the hero's x and y; the first
    /// with a Location component wins. A passage is loaded only when autoOpenPassage is true and
    /// never gets the prompt; other types show it. With no match, the shop and marketplace flags in
    /// HeroStats and the open-UI flags are cleared and the prompt is hidden.
    /// </summary>
    private bool checkForLocationFound(bool autoOpenPassage)
    {
        if (_locationsWrapper == null)
        {
            Debug.LogError("_locationsWrapper is null! Make sure it's tagged properly.");
            return false;
        }

        List<GameObject> foundedLocation = new List<GameObject>();
        foreach (Transform locationGameObject in _locationsWrapper.transform)
        {
            // Skip disabled location entry points - they become active only when players reach max level
            if (!locationGameObject.gameObject.activeInHierarchy)
            {
                continue;
            }
            
            // Uses exact float equality: a hero at (5,3) matches an entry at (5,3), but one
            // standing between tiles at (5.5,3) matches nothing.
            if (locationGameObject.position.x == transform.position.x && locationGameObject.position.y == transform.position.y)
            {
                Location location = locationGameObject.GetComponent<Location>();
                if (location == null)
                {
                    continue;
                }
                
                // Shop and marketplace presence is recorded before the passage branch, for every
                // match of those types.
                if (location.type == LocationType.Shop)
                {
                    _heroStats.SetHeroIsInShop(true);
                }
                if (location.type == LocationType.Marketplace)
                {
                    _heroStats.SetHeroIsInMarketplace(true);
                }
                if (location.type == LocationType.Passage)
                {
                    if (autoOpenPassage)
                    {
                        location.loadLocation();
                    }
                    return true;
                }
                ShowEnterLocationPrompt(location);
                return true;
            }
        }
        _heroStats.SetHeroIsInShop(false);
        _heroStats.SetHeroIsInMarketplace(false);
        // Reset all location UI tracking when hero leaves
        _isShopOpen = false;
        _isMarketplaceOpen = false;
        _isProductionOpen = false;
        _isBankOpen = false;
        _isPortOpen = false;
        HideEnterLocationPrompt();
        return false;
    }

    /// <summary>
    /// Records the location even while a quest dialog hides the prompt, so
    /// OnQuestDialogStateChanged can bring the prompt back.
    /// </summary>
    void ShowEnterLocationPrompt(Location location)
    {
        _currentLocation = location;
        
        if (_enterLocationPrompt != null && !_isQuestDialogActive)
        {
            _enterLocationPrompt.Show();
            // Location name is updated by localization system, no need for hardcoded text
        }
    }

    /// <summary>
    /// Clearing _currentLocation makes EnterCurrentLocation only log a warning and stops the prompt
    /// from returning after a quest dialog.
    /// </summary>
    void HideEnterLocationPrompt()
    {
        _currentLocation = null;
        
        if (_enterLocationPrompt != null)
        {
            _enterLocationPrompt.Hide();
        }
    }
    
    /// <summary>
    /// Hides the prompt while a quest dialog is open and shows it again afterwards only if a
    /// location is still recorded.
    /// </summary>
    private void OnQuestDialogStateChanged(bool isDialogActive)
    {
        _isQuestDialogActive = isDialogActive;
        
        if (_enterLocationPrompt == null) return;
        
        if (isDialogActive)
        {
            // Hide prompt when quest dialog is active
            _enterLocationPrompt.Hide();
            Debug.Log("[Hero] EnterLocationPrompt hidden during quest dialog");
        }
        else
        {
            // Restore prompt visibility when dialog closes (if we still have a location nearby)
            if (_currentLocation != null)
            {
                _enterLocationPrompt.Show();
                Debug.Log("[Hero] EnterLocationPrompt restored after quest dialog");
            }
        }
    }

    /// <summary>
    /// Triggered by clicking the hero while the prompt shows. It marks the matching open flag for
    /// shop, marketplace, production, bank or port, then calls loadLocation for every type. With no
    /// current location it only logs a warning.
    /// </summary>
    public void EnterCurrentLocation()
    {
        if (_currentLocation != null)
        {
            Debug.Log($"[Hero] EnterCurrentLocation - type: {_currentLocation.type}");

            switch (_currentLocation.type)
            {
                case LocationType.Shop:
                    _isShopOpen = true;
                    Debug.Log("[Hero] Setting _isShopOpen = true");
                    break;
                case LocationType.Marketplace:
                    _isMarketplaceOpen = true;
                    Debug.Log("[Hero] Setting _isMarketplaceOpen = true");
                    break;
                case LocationType.Production:
                    _isProductionOpen = true;
                    Debug.Log("[Hero] Setting _isProductionOpen = true");
                    break;
                case LocationType.Bank:
                    _isBankOpen = true;
                    Debug.Log("[Hero] Setting _isBankOpen = true");
                    break;
                case LocationType.Port:
                    _isPortOpen = true;
                    Debug.Log("[Hero] Setting _isPortOpen = true");
                    break;
                case LocationType.Mine:
                    break;
                case LocationType.Learning:
                    // Learning location - will be handled by loadLocation()
                    break;
                case LocationType.Monster:
                    // Monster location - will be handled by loadLocation()
                    break;
            }
            
            _currentLocation.loadLocation();
            Debug.Log($"[Hero] Called loadLocation() for {_currentLocation.type}");
        }
        else
        {
            Debug.LogWarning("[Hero] EnterCurrentLocation called but _currentLocation is null!");
        }
    }

    /// <summary>
    /// Public reset of the five open flags that EnterCurrentLocation sets.
    /// </summary>
    public void ClearLocationUIFlags()
    {
        _isShopOpen = false;
        _isMarketplaceOpen = false;
        _isProductionOpen = false;
        _isBankOpen = false;
        _isPortOpen = false;
        Debug.Log("[Hero] Cleared all location UI flags");
    }

    /// <summary>
    /// Override that commits the hero's current position. Designer mode stores it locally and
    /// succeeds. Otherwise, no stamina reverts the transform to the stored position, no health
    /// fails without moving it, and a failed WebSocket send reverts. Each of these cases returns
    /// false.
    /// </summary>
    protected override bool persistPlayerPosition()
    {
        // Designer mode: bypass all stamina/health/busy checks and WebSocket validation
        if (_designerMode)
        {
            // Keep local state in sync so HP/stamina readings stay valid
            _heroStats.SetPosition((int)transform.position.x, (int)transform.position.y);
            return true;
        }

        if (!_heroStats.HasStamina())
        {
            UIManager.Instance.ShowWarningBubble("Too weak to move.");
            transform.position = _heroStats.GetPosition();
            return false;
        }

        if (!_heroStats.HasHealth())
        {
            UIManager.Instance.ShowWarningBubble("Too wounded to move.");
            return false;
        }

        // Casting truncates toward zero; for example, 4.9 becomes 4 and -0.5 becomes 0.
        int posX = (int)transform.position.x;
        int posY = (int)transform.position.y;

        if (_webSockets == null)
        {
            Debug.LogError("_webSockets is null! Cannot update position.");
            return false;
        }

        bool success = _webSockets.updateHeroPosition(posX, posY);
        if (!success)
        {
            // WebSocket is disconnected - revert to last known position and show error
            Vector2 lastKnownPosition = _heroStats.GetPosition();
            Debug.LogWarning($"Cannot update position to ({posX},{posY}): WebSocket disconnected. Reverting to ({lastKnownPosition.x},{lastKnownPosition.y})");
            transform.position = lastKnownPosition;
            return false;
        }

        // Only update local state after a successful send
        _heroStats.incrementNumericStat("stamina", -1);
        // Stamina is spent and the position stored only after the send succeeds;
        // HeroUpdatePositionError refunds the point if the server later rejects the move.
        _heroStats.SetPosition(posX, posY);

        return true;
    }


    /// <summary>
    /// Returns "left" when the target is one tile right of the hero and "right" when it is one tile
    /// left, the side the target would face toward the hero. Anything else, including vertical or
    /// diagonal neighbours, gives an empty string. Example: hero (3,5) and NPC (4,5) give 4-1
    /// equals 3, so "left".
    /// </summary>
    string NPCIsNextToHero(Transform hitTransform, bool monstrum = false)
    {

        // Without monstrum, only NPCdynamic objects that lack CasualNPCBehaviour count; with
        // monstrum, only MonstrumDynamic objects count.
        if  (!monstrum && !hitTransform.gameObject.GetComponent<NPCdynamic>())
        {
            return "";
        }

        // Hero NPC vs background NPC
        if (!monstrum && hitTransform.gameObject.GetComponent<CasualNPCBehaviour>() != null)
        {
            return "";
        }

        if (monstrum && !hitTransform.gameObject.GetComponent<MonstrumDynamic>())
        {
            return "";
        }

        // The target's position is truncated to integers but compared with the hero's float
        // position, so a match needs the hero on whole coordinates.
        int x = (int) hitTransform.position.x;
        int y = (int) hitTransform.position.y;

    
        if (x-1 == transform.position.x && y == transform.position.y)
        {
            return "left";
        }

        if (x+1 == transform.position.x && y == transform.position.y)
        {

            return "right";
        }

        return "";
    }

    /// <summary>
    /// Turns the hero away from the orientation and the NPC toward it, so they face each other. It
    /// then marks the hero busy before asking _NPCCtrl to fight; fightEnded releases the busy
    /// state.
    /// </summary>
    void fightNPC(string NPCorientation)
    {
        Debug.Log($"[Hero.fightNPC] NPCorientation param: {NPCorientation}, _currentlyFoughtNPCOrientation: {_currentlyFoughtNPCOrientation}");
        SetFacingOpposite(NPCorientation);
        Debug.Log($"[Hero.fightNPC] Hero facing set opposite to: {NPCorientation}");
        
        // Set the NPC's facing direction
        NPCdynamic npcDynamic = _currentlyFoughtNPC.GetComponent<NPCdynamic>();
        if (npcDynamic != null)
        {
            Character npcCharacter = npcDynamic.GetComponent<Character>();
            if (npcCharacter != null)
            {
                npcCharacter.SetFacing(NPCorientation);
                Debug.Log($"[Hero.fightNPC] NPC {_currentlyFoughtNPC.name} facing set to: {NPCorientation}");
            }
        }
        
        // Set busy state before starting fight
        _isBusy = true;
        _currentAction = "fighting";
        Debug.Log("[Hero] Started NPC fight, hero is now busy");
        
        _NPCCtrl.fight();
    }

    /// <summary>
    /// Yes callback of the Monstrum modal. Both arguments are ignored; the target and orientation
    /// come from the fields HandleInput stored. Facing and busy handling match fightNPC.
    /// </summary>
    public void FightMonstrum(System.Object dummy1, System.Object dummy2)
    {
        Debug.Log($"[Hero.FightMonstrum] _currentlyFoughtNPCOrientation: {_currentlyFoughtNPCOrientation}");
        SetFacingOpposite(_currentlyFoughtNPCOrientation);
        Debug.Log($"[Hero.FightMonstrum] Hero facing set opposite to: {_currentlyFoughtNPCOrientation}");
        
        // Set the Monstrum's facing direction
        MonstrumDynamic monstrumDynamic = _currentlyFoughtNPC.GetComponent<MonstrumDynamic>();
        if (monstrumDynamic != null)
        {
            Character monstrumCharacter = monstrumDynamic.GetComponent<Character>();
            if (monstrumCharacter != null)
            {
                monstrumCharacter.SetFacing(_currentlyFoughtNPCOrientation);
                Debug.Log($"[Hero.FightMonstrum] Monstrum {_currentlyFoughtNPC.name} facing set to: {_currentlyFoughtNPCOrientation}");
            }
        }
        
        // Set busy state before starting fight
        _isBusy = true;
        _currentAction = "fighting";
        Debug.Log("[Hero] Started Monstrum fight, hero is now busy");
        
        _NPCCtrl.fight();
    }

    /// <summary>
    /// True only for an object with an Ore component whose truncated position equals the hero's
    /// position exactly.
    /// </summary>
    bool heroStandsOnOre(Transform hitTransform)
    {

        if  (!hitTransform.gameObject.GetComponent<Ore>())
        {
            return false;
        }

        int x = (int) hitTransform.position.x;
        int y = (int) hitTransform.position.y;


        if (x == transform.position.x && y == transform.position.y)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Marks the hero busy unconditionally before handing the ore to _mineCtrl; oreMined clears it.
    /// </summary>
    void mineOre(GameObject minedOre)
    {
        // Set busy state before starting mining
        _isBusy = true;
        _currentAction = "mining";
        Debug.Log("[Hero] Started mining, hero is now busy");
        
        _mineCtrl.MineOre(minedOre);
    }

    void mineOreAtHeroPosition(Vector2 mouseScreenPosition)
    {
        if (isPointerOverUIObject(mouseScreenPosition))
        {
            Debug.Log("PointerOverUIObject");
            return;
        }
        
        // Busy is set only when the controller reports that it started mining, so a tile without
        // ore leaves the hero free.
        if (_mineCtrl.MineOreAtHeroPosition(transform.position))
        {
            // Set busy state before starting mining
            _isBusy = true;
            _currentAction = "mining";
            Debug.Log("[Hero] Started mining at hero position, hero is now busy");
        }
    }

    /// <summary>
    /// Disposes the three actions, disables the map and destroys the InputActionAsset built in
    /// initiateInputActions.
    /// </summary>
    void OnDestroy()
    {
        if (_leftClickAction != null) _leftClickAction.started -= ctx => HandleLeftMouseClick();
        if (_rightClickAction != null) _rightClickAction.started -= ctx => HandleRightMouseClick();
        if (_touchAction != null) _touchAction.performed -= ctx => HandleTouchInput(ctx);
        _leftClickAction?.Dispose();
        _rightClickAction?.Dispose();
        _touchAction?.Dispose();
        _actionMap?.Disable();
        if (_inputActionAsset != null) Destroy(_inputActionAsset);
    }

    /// <summary>
    /// Walking away from a tile hides the enter prompt. The clip starts only when it is not already
    /// playing, so it is not restarted.
    /// </summary>
    protected override void walkingSoundStart()
    {
        HideEnterLocationPrompt();

        if (!_heroAudioPlayer.isPlaying)
        {
            _heroAudioPlayer.Play();
        }
    }


    protected override void walkingSoundStop()
    {
        _heroAudioPlayer.Stop();
    }

    public override int GetId()
    {
        return _heroStats.GetID();
    }

    /// <summary>
    /// Ending a stroll only switches to the idle state.
    /// </summary>
    protected override void stopStroll()
    {
        ChangeState("idle");
    }

    /// <summary>
    /// GameObject.FindWithTag returns only active objects, so a UI that is inactive when Start runs
    /// stays null here and CloseLocationUIs skips it.
    /// </summary>
    void CacheLocationUIReferences()
    {
        // Cache the exact GameObjects directly instead of their parents
        // This ensures we only close the specific UI, not the parent "UI" GameObject that contains everything
        _shopUIWrapper = GameObject.FindWithTag("ShopUIWrapper");
        _marketplaceUIPanel = GameObject.FindWithTag("MarketplaceUIPanel");
        _productionUIWrapper = GameObject.FindWithTag("ProductionUIWrapper");
        _bankUIWrapper = GameObject.FindWithTag("BankUIWrapper");
        _portUIWrapper = GameObject.FindWithTag("PortUIWrapper");
        _spotMineUIWrapper = GameObject.FindWithTag("SpotMineUIWrapper");
        
        Debug.Log($"[Hero] Cached UI references:");
        Debug.Log("  Shop: " + (_shopUIWrapper != null ? _shopUIWrapper.name + " (tag: " + _shopUIWrapper.tag + ")" : "NULL"));
        Debug.Log("  Marketplace: " + (_marketplaceUIPanel != null ? _marketplaceUIPanel.name + " (tag: " + _marketplaceUIPanel.tag + ")" : "NULL"));
        Debug.Log("  Production: " + (_productionUIWrapper != null ? _productionUIWrapper.name + " (tag: " + _productionUIWrapper.tag + ")" : "NULL"));
        Debug.Log("  Bank: " + (_bankUIWrapper != null ? _bankUIWrapper.name + " (tag: " + _bankUIWrapper.tag + ")" : "NULL"));
        Debug.Log("  Port: " + (_portUIWrapper != null ? _portUIWrapper.name + " (tag: " + _portUIWrapper.tag + ")" : "NULL"));
        Debug.Log("  SpotMine: " + (_spotMineUIWrapper != null ? _spotMineUIWrapper.name + " (tag: " + _spotMineUIWrapper.tag + ")" : "NULL"));
        
        // Check if any are pointing to the parent UI GameObject
        GameObject parentUI = GameObject.FindWithTag("UI");
        // Logs an error if any cached reference is the parent UI object, since CloseLocationUIs
        // would deactivate it and hide every UI with it.
        if (parentUI != null)
        {
            if (_shopUIWrapper == parentUI || _marketplaceUIPanel == parentUI || 
                _productionUIWrapper == parentUI || _bankUIWrapper == parentUI || 
                _portUIWrapper == parentUI || _spotMineUIWrapper == parentUI)
            {
                Debug.LogError($"[Hero] WARNING: One of the location UI references is pointing to the parent 'UI' GameObject! This will cause all UIs to disappear.");
            }
        }
    }
    
    /// <summary>
    /// Deactivates each cached location UI that is currently active and clears its open flag;
    /// startHeroMovement calls it before a new path is set.
    /// </summary>
    void CloseLocationUIs()
    {
        // Close Shop UI - only if it's a specific UI component and not the parent
        if (_shopUIWrapper != null && _shopUIWrapper.activeInHierarchy)
        {
            Debug.Log($"[Hero] Closing Shop UI: {_shopUIWrapper.name} (tag: {_shopUIWrapper.tag})");
            _shopUIWrapper.SetActive(false);
            _isShopOpen = false;
            Debug.Log("[Hero] Closed Shop UI due to movement");
        }
        
        // Close Marketplace UI - only if it's a specific UI component and not the parent  
        if (_marketplaceUIPanel != null && _marketplaceUIPanel.activeInHierarchy)
        {
            Debug.Log($"[Hero] Closing Marketplace UI: {_marketplaceUIPanel.name} (tag: {_marketplaceUIPanel.tag})");
            _marketplaceUIPanel.SetActive(false);
            _isMarketplaceOpen = false;
            Debug.Log("[Hero] Closed Marketplace UI due to movement");
        }
        
        // Close Production UI - only if it's a specific UI component and not the parent
        if (_productionUIWrapper != null && _productionUIWrapper.activeInHierarchy)
        {
            Debug.Log($"[Hero] Closing Production UI: {_productionUIWrapper.name} (tag: {_productionUIWrapper.tag})");
            _productionUIWrapper.SetActive(false);
            _isProductionOpen = false;
            Debug.Log("[Hero] Closed Production UI due to movement");
        }
        
        // Close Bank UI - only if it's a specific UI component and not the parent
        if (_bankUIWrapper != null && _bankUIWrapper.activeInHierarchy)
        {
            Debug.Log($"[Hero] Closing Bank UI: {_bankUIWrapper.name} (tag: {_bankUIWrapper.tag})");
            _bankUIWrapper.SetActive(false);
            _isBankOpen = false;
            Debug.Log("[Hero] Closed Bank UI due to movement");
        }
        
        // Close Port UI - only if it's a specific UI component and not the parent
        if (_portUIWrapper != null && _portUIWrapper.activeInHierarchy)
        {
            Debug.Log($"[Hero] Closing Port UI: {_portUIWrapper.name} (tag: {_portUIWrapper.tag})");
            _portUIWrapper.SetActive(false);
            _isPortOpen = false;
            Debug.Log("[Hero] Closed Port UI due to movement");
        }
        
        // Close Spot Mine UI - only if it's a specific UI component and not the parent
        if (_spotMineUIWrapper != null && _spotMineUIWrapper.activeInHierarchy)
        {
            Debug.Log($"[Hero] Closing Spot Mine UI: {_spotMineUIWrapper.name} (tag: {_spotMineUIWrapper.tag})");
            _spotMineUIWrapper.SetActive(false);
            _isSpotMineOpen = false;
            Debug.Log("[Hero] Closed Spot Mine UI due to movement");
        }
    }
    
    // Override the virtual method to handle pending movement for Hero
    protected override void ProcessPendingMovement(int x, int y)
    {
        // Check if hero has health before moving
        if (!_heroStats.HasHealth())
        {
            // Override that moves to a queued tile. Health is tested before stamina, and unlike
            // startHeroMovement there is no busy check and no UI closing.
            UIManager.Instance.ShowWarningBubble("Too wounded to move.");
            return;
        }
        
        // Check if hero has stamina before moving
        if (!_heroStats.HasStamina())
        {
            UIManager.Instance.ShowWarningBubble("Too weak to move.");
            return;
        }
        
        // Builds the same camera-bounded grid as startHeroMovement, but passes false as the last
        // argument of setPath.
        Vector3 cameraBottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 1));
        Vector3 cameraTopRight = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, Camera.main.pixelHeight, 1));
        pathFinder = new PathFinder(Mathf.FloorToInt(cameraBottomLeft.x), Mathf.FloorToInt(cameraBottomLeft.y),
            Mathf.FloorToInt(cameraTopRight.x), Mathf.FloorToInt(cameraTopRight.y));
        
        setPath(pathFinder, x, y, false);
    }
}
