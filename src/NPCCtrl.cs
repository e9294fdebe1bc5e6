/*
 * Manages the NPCs and monstra of the hero's current world and runs the hero's fights against
 * them. Server NPCs and monstra come from a REST load. Casual NPCs are spawned locally. WebSocket
 * spawn, movement, kill and fight-result events are queued through MainThreadQueue and filtered by
 * world. A fight locks one target in _currentlyFoughtNPC: it is set before the fight starts and
 * blocks movement updates and death broadcasts for that NPC. It is cleared by AbortFight or by the
 * end-of-fight code. A tile-claim table keeps NPCs apart, and a coroutine revives dead monstra
 * once their birth time passes.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System;
using System.Collections;
using System.Collections.Generic;
using Proyecto26;
using Newtonsoft.Json;
using System.Linq;
using static CharacterSO;
using static UnityEngine.Input;

/// <summary>
/// Every NPC and monstrum is instantiated as a child of this transform. FindNPCByUUID, npcKilled
/// and Initialize rely on that by walking only the direct children.
/// </summary>
public class NPCCtrl : MonoBehaviour {

    /// <summary>
    /// The argument is the animation name the hero should return to: "Idle" after a win, draw or
    /// abort, and "Dying" after a loss.
    /// </summary>
    public delegate void FightEnded(string animation);
    /// <summary>
    /// Static, so listeners subscribe without holding a reference to this controller.
    /// </summary>
    public static event FightEnded OnFightEnded;

    /// <summary>
    /// Raised with the NPC's CharacterSO only when the hero beats a target carrying NPCdynamic
    /// outside debug mode; monstrum wins do not raise it.
    /// </summary>
    public delegate void PlayerKilledNPC(CharacterSO npcSO);
    public static event PlayerKilledNPC OnPlayerKilledNPC;

    /// <summary>
    /// Instantiated by createNPC for every server, casual, animal and spawner NPC.
    /// </summary>
    [SerializeField] private NPCdynamic _npcDynamicPrefab;
    /// <summary>
    /// Instantiated only by createMonstrum.
    /// </summary>
    [SerializeField] private MonstrumDynamic _monstrumDynamicPrefab;
    
    [Header("Debug Fight Settings")]
    [SerializeField] private bool useLocalFightJson = false;
    /// <summary>
    /// When true and local replay is off, every real fight response is written to
    /// persistentDataPath by DumpFightJson.
    /// </summary>
    [SerializeField] private bool saveDebugFightJson = true;
    /// <summary>
    /// Looked up under Application.persistentDataPath when useLocalFightJson is on. Files written
    /// by DumpFightJson follow the same "last_&lt;label&gt;_fight_&lt;timestamp&gt;.json" pattern,
    /// so a dumped response can be replayed by entering its name here.
    /// </summary>
    [SerializeField] private string localFightJsonFilename = "last_npc_fight_20260206_122234.json";

    // Debug: When using local JSON, track last NPC we know we started a fight against
    // so we can ignore the immediate npc_fight_result echo for that same NPC.
    private string _lastLocalNpcFightUuid = "";
    /// <summary>
    /// Starts far in the past, so the 5-second echo window in handleNpcFightResult cannot match
    /// before any local NPC fight has begun.
    /// </summary>
    private float _lastLocalNpcFightStartedAt = -9999f;

    // NPC currently locked into a fight (by UUID). Used to prevent local movement and WS updates from
    // interrupting the fight sequence.
    private GameObject _currentlyFoughtNPC = null;

    // Store hero stats before debug fight to restore after
    private int _debugFightPreHealth = 0;
    /// <summary>
    /// Filled only in debug mode just before the local JSON is replayed, and written back in
    /// OnFightSequenceComplete so a replayed fight leaves health and stamina as they were.
    /// </summary>
    private int _debugFightPreStamina = 0;

    /// <summary>
    /// createMonstrum puts each monstrum in one of these two lists. monstrumKilled moves it from
    /// alive to dead and CheckMonstraRebirth moves it back.
    /// </summary>
    private List<MonstrumDynamic> _aliveMonstra = new List<MonstrumDynamic>();
    /// <summary>
    /// monstrumKilled searches only the alive list, so a kill message for a monstrum already here
    /// changes nothing.
    /// </summary>
    private List<MonstrumDynamic> _deadMonstra = new List<MonstrumDynamic>();
    
    // Occupied position tracking to prevent NPC overlap
    private Dictionary<Vector2Int, Transform> _npcPositions = new Dictionary<Vector2Int, Transform>();
    private Transform _NPCWrapper;

    /// <summary>
    /// Cached from singletons in Awake. world comes from a scene search and may be null, which
    /// Awake only logs.
    /// </summary>
    private WorldProps worldProps;
    private HeroStats heroStats;
    private World world;
    /// <summary>
    /// Rebuilt on every InitializeNPCs call and given createNPC as the callback it uses to place
    /// NPCs.
    /// </summary>
    private WorldNPCSpawner _worldNPCSpawner;

    /// <summary>
    /// Common exit for a fight that cannot go on. It shows the reason as a warning bubble when a UI
    /// exists and the reason isn't blank. It then tells listeners to put the hero back to "Idle"
    /// and releases the lock on the target if it is an NPC. With no target locked, it still logs,
    /// shows the bubble and raises the event.
    /// </summary>
    void AbortFight(string reason)
    {
        Debug.LogWarning("[NPCCtrl] Fight aborted: " + reason);

        if (UIManager.Instance != null && !string.IsNullOrWhiteSpace(reason))
        {
            UIManager.Instance.ShowWarningBubble(reason);
        }

        OnFightEnded?.Invoke("Idle");

        // Clear NPC fight lock
        _currentlyFoughtNPC?.GetComponent<NPCdynamic>()?.SetBeingFought(false);
        _currentlyFoughtNPC = null;
    }

    /// <summary>
    /// Writes a raw fight response under Application.persistentDataPath so it can be replayed
    /// later. A null or blank label becomes "fight" and spaces become underscores; label "npc"
    /// gives "last_npc_fight_&lt;yyyyMMdd&gt;_&lt;HHmmss&gt;.json". Any IO exception is caught and
    /// logged, so a failed write never stops the fight.
    /// </summary>
    void DumpFightJson(string label, string json)
    {
        try
        {
            string safe = string.IsNullOrWhiteSpace(label) ? "fight" : label.Replace(" ", "_");

            // The timestamp has one-second resolution: two dumps with the same label in the same
            // second get the same name, and File.WriteAllText overwrites the earlier one.
            string ts = DateTimeOffset.Now.ToString("yyyyMMdd_HHmmss");
            string filename = $"last_{safe}_fight_{ts}.json";
            string path = System.IO.Path.Combine(Application.persistentDataPath, filename);
            // A null response is written as an empty file instead of throwing.
            System.IO.File.WriteAllText(path, json ?? string.Empty);
            Debug.Log($"[NPCCtrl] Wrote fight JSON to: {path}");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[NPCCtrl] Failed to write fight JSON to disk: {e.Message}");
        }
    }

    /// <summary>
    /// Runs before Start, so the cached singletons and world are ready when InitializeNPCs first
    /// runs. It expects the WorldProps and HeroStats singletons to exist already.
    /// </summary>
    void Awake() {
        this.worldProps = WorldProps.Instance;
        this.heroStats  = HeroStats.Instance;
        this.world      = FindObjectOfType<World>();

        Debug.Log("[NPCCtrl.Awake] NPCCtrl initialized");
        
        if (this.world == null)
        {
            Debug.LogError("[NPCCtrl.Awake] World component not found in scene!");
        }
        else
        {
            Debug.Log("[NPCCtrl.Awake] World component found: " + this.world.GetWorldName());
        }
    }

    /// <summary>
    /// First-time setup: loads or spawns NPCs, then starts the once-per-second monstra rebirth
    /// loop.
    /// </summary>
    void Start() {
        InitializeNPCs();
        StartCoroutine(CheckMonstraRebirth());
    }

    /// <summary>
    /// Public reset that reloads everything under this controller. StopAllCoroutines ends the
    /// rebirth loop and any pending debug revivals before the lists are cleared, so none of them
    /// touch monstra that are about to go. Destroy is deferred until the end of the frame, so the
    /// old children still exist while InitializeNPCs runs. Server NPCs arrive later through the
    /// asynchronous REST reply.
    /// </summary>
    public void Initialize() {
        Debug.Log("[NPCCtrl.Initialize] Clearing and reloading NPCs");
        StopAllCoroutines();
        _aliveMonstra.Clear();
        _deadMonstra.Clear();
        foreach (Transform child in transform) {
            Destroy(child.gameObject);
        }
        InitializeNPCs();
        // Needed again because StopAllCoroutines above ended the previous loop.
        StartCoroutine(CheckMonstraRebirth());
    }

    private void InitializeNPCs() {
        Debug.Log("[NPCCtrl.InitializeNPCs] Starting NPC initialization");
        // Only sends the request. Its NPCs and monstra are created when the reply arrives, after
        // the spawner has initialised and casual NPCs already exist.
        this.loadNPCs();

        Debug.Log("[NPCCtrl.InitializeNPCs] Initializing WorldNPCSpawner");
        _worldNPCSpawner = new WorldNPCSpawner(this.world, createNPC);
        _worldNPCSpawner.Initialize();
        
        // Only spawn casual NPCs when NOT in underground or other special worlds
        // MiningLocationSpawner is designed specifically for mining locations
        if (!WorldProps.Instance.heroIsInMiningLocation() &&
            !WorldProps.Instance.IsHeroWorldUnderground() &&
            !WorldProps.Instance.IsHeroWorldInterior())
        {
            // Skipped entirely in mining, underground and interior worlds, so those worlds get
            // only server-driven and spawner NPCs.
            this.spawnCasualNPCs();
        }
    }

    /// <summary>
    /// Subscribes to static WebSocket events while enabled. The matching removals in OnDisable
    /// matter because a static event keeps a reference to this instance, which would otherwise keep
    /// receiving messages after being disabled or destroyed.
    /// </summary>
    void OnEnable() {
        WebSockets.OnNpcKilled += OnNpcKilledHandler;
        WebSockets.OnNpcSpawned += OnNpcSpawnedHandler;
        WebSockets.OnNpcUpdate += OnNpcUpdateHandler;
        WebSockets.OnMonstrumKilled += OnMonstrumKilledHandler;
        WebSockets.OnNpcFightResult += OnNpcFightResultHandler;
    }

    void OnDisable() {
        WebSockets.OnNpcKilled -= OnNpcKilledHandler;
        WebSockets.OnNpcSpawned -= OnNpcSpawnedHandler;
        WebSockets.OnNpcUpdate -= OnNpcUpdateHandler;
        WebSockets.OnMonstrumKilled -= OnMonstrumKilledHandler;
        WebSockets.OnNpcFightResult -= OnNpcFightResultHandler;
    }

    /// <summary>
    /// Each handler only queues its work through MainThreadQueue.ExecuteOnMainThread instead of
    /// acting inside the WebSocket callback. The update and fight-result handlers wrap the work in
    /// try/catch. npcSpawned catches its own errors; the kill handlers catch nothing.
    /// </summary>
    private void OnNpcKilledHandler(string uuid, int worldId)
    {
        MainThreadQueue.ExecuteOnMainThread(() => npcKilled(uuid, worldId));
    }
    
    private void OnMonstrumKilledHandler(WebSocketMonstrumKilledData monstrumKilledData)
    {
        MainThreadQueue.ExecuteOnMainThread(() => monstrumKilled(monstrumKilledData));
    }

    private void OnNpcSpawnedHandler(WebSocketNpcSpawnedData data)
    {
        MainThreadQueue.ExecuteOnMainThread(() => npcSpawned(data));
    }

    private void OnNpcUpdateHandler(WebSocketNpcUpdateData data)
    {
        // A failure is logged with its stack trace, so a bad message drops only that one update.
        MainThreadQueue.ExecuteOnMainThread(() => {
            try
            {
                npcUpdate(data);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[NPCCtrl] Error in npcUpdate: {e.Message}\nStack: {e.StackTrace}");
            }
        });
    }

    private void OnNpcFightResultHandler(WebSocketNpcFightResultData data)
    {
        MainThreadQueue.ExecuteOnMainThread(() => {
            try
            {
                handleNpcFightResult(data);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[NPCCtrl] Error in handleNpcFightResult: {e.Message}\nStack: {e.StackTrace}");
            }
        });
    }

    /// <summary>
    /// Plays a server-reported NPC fight for this hero. Checks run in order: missing data, hero id
    /// not ready (0 or less), another hero's fight, an echo of a fight this client just started,
    /// wrong world, unknown NPC, no Hero in the scene, hero unable to fight or busy. Only after all
    /// pass is the hero marked busy, the NPC locked, both sides turned to face each other and the
    /// sequence started. The callback decides win or loss and releases the lock.
    /// </summary>
    private void handleNpcFightResult(WebSocketNpcFightResultData data) {
        if (data == null || data.fight_data == null) {
            Debug.LogError("[NPCCtrl] NPC fight result received with null data");
            return;
        }

        // Only handle fight results for this hero
        int heroId = HeroStats.Instance.GetID();
        if (heroId <= 0)
        {
            Debug.LogWarning("[NPCCtrl] Ignoring NPC fight result - current hero id not ready");
            return;
        }

        if (data.hero_id != heroId)
        {
            Debug.Log($"[NPCCtrl] Ignoring NPC fight result - not for this hero (result for {data.hero_id}, we are {heroId})");
            return;
        }

        // Debug: if we just started a local NPC fight, the server may echo back npc_fight_result.
        // Ignore that echo within a short window to avoid starting a second fight sequence.
        if (!string.IsNullOrEmpty(_lastLocalNpcFightUuid)
            && data.npc_instance_id == _lastLocalNpcFightUuid
            && (Time.realtimeSinceStartup - _lastLocalNpcFightStartedAt) < 5f)
        {
            // For example, a local fight started at realtimeSinceStartup 100.0 makes an echo for
            // the same uuid at 103.2 be dropped. An echo at 105.0 or later, or one for a different
            // NPC, is played.
            Debug.Log($"[NPCCtrl] Ignoring npc_fight_result for NPC {data.npc_instance_id} - local fight already started");
            return;
        }

        // Only handle fight results for current world
        if (HeroStats.Instance.GetCurrentWorldId() != data.world_id)
        {
            Debug.Log("[NPCCtrl] Ignoring NPC fight result - wrong world");
            return;
        }

        Debug.Log($"[NPCCtrl] NPC Fight Result: NPC {data.npc_type_id} ({data.npc_instance_id}) vs Hero {data.hero_id} - Winner: {data.fight_data.fightOutcome.winner}");

        // Find the NPC that initiated the fight
        NPCdynamic npc = FindNPCByUUID(data.npc_instance_id);
        if (npc == null) {
            Debug.LogError($"[NPCCtrl] Cannot find NPC {data.npc_instance_id} to play fight sequence");
            return;
        }

        // Find hero
        Hero heroComponent = FindObjectOfType<Hero>();
        GameObject heroObject = heroComponent != null ? heroComponent.gameObject : null;
        if (heroObject == null) {
            Debug.LogError("[NPCCtrl] Cannot find Hero GameObject to play fight sequence");
            return;
        }

        // Get hero component to mark as busy
        Hero hero = heroObject.GetComponent<Hero>();
        if (hero == null) {
            Debug.LogError("[NPCCtrl] Cannot find Hero component to mark as busy");
            return;
        }

        // A hero that cannot start a new fight ignores the result
        if (!hero.AbleToFight() || hero.IsBusy())
        {
            Debug.LogWarning($"[NPCCtrl] Ignoring NPC fight result – hero cannot start a new fight (state='{hero.GetState()}', busy={hero.IsBusy()})");
            return;
        }

        // Mark hero as busy for the duration of the fight
        hero.SetBusy("fighting_npc");
        // From here npcUpdate and npcKilled leave this NPC alone until the sequence callback or
        // the fallback below clears the lock.
        SetCurrentlyFoughtNPC(npc.gameObject);

        // Determine who is attacker and defender based on fight data
        bool heroIsAttacker = data.fight_data.initialStats.attacker.id == data.hero_id.ToString();
        GameObject attacker = heroIsAttacker ? heroObject : npc.gameObject;
        GameObject defender = heroIsAttacker ? npc.gameObject : heroObject;

        // Set facing direction based on relative positions
        Vector3 npcPos = npc.transform.position;
        Vector3 heroPos = heroObject.transform.position;

        string heroFacing = "";
        string npcFacing = "";

        // Facing is set only when both stand on the same row. An NPC at x=4 and the hero at x=6
        // turn the hero left and the NPC right. Vertical, diagonal or identical positions leave
        // both facings unchanged.
        if (Mathf.Approximately(npcPos.y, heroPos.y))
        {
            if (npcPos.x < heroPos.x)
            {
                heroFacing = "left";
                npcFacing = "right";
            }
            else if (npcPos.x > heroPos.x)
            {
                heroFacing = "right";
                npcFacing = "left";
            }
        }

        if (!string.IsNullOrEmpty(heroFacing) && !string.IsNullOrEmpty(npcFacing))
        {
            Character heroCharacter = heroObject.GetComponent<Character>();
            if (heroCharacter != null)
            {
                heroCharacter.SetFacing(heroFacing);
                Debug.Log($"[NPCCtrl] Hero facing set to: {heroFacing}");
            }

            Character npcCharacter = npc.GetComponent<Character>();
            if (npcCharacter != null)
            {
                npcCharacter.SetFacing(npcFacing);
                Debug.Log($"[NPCCtrl] NPC facing set to: {npcFacing}");
            }
        }

        Debug.Log($"[NPCCtrl] Starting fight sequence - Attacker: {attacker.name}, Defender: {defender.name}");

        if (FightSequencer.Instance != null)
        {
            // The callback runs when the sequencer finishes and uses data, npc and heroIsAttacker
            // captured from this call.
            FightSequencer.Instance.StartFightSequence(attacker, defender, data.fight_data, false, () => {
                Debug.Log("[NPCCtrl] NPC fight sequence completed");

                // Server determines if hero lost: if winner is NOT the hero
                string winner = data.fight_data.fightOutcome.winner;

                // Only these two combinations count as a win. With heroIsAttacker false and winner
                // "defender", the hero won. Any other winner string, including a draw, takes the
                // loss branch and ends with "Dying".
                bool heroWon = (winner == "attacker" && heroIsAttacker) || (winner == "defender" && !heroIsAttacker);

                if (heroWon)
                {
                    Debug.Log("[NPCCtrl] Hero won NPC-initiated fight!");

                    // Trigger NPC-specific achievement tracking
                    NPCdynamic npcDynamic = npc.GetComponent<NPCdynamic>();
                    if (npcDynamic != null)
                    {
                        CharacterSO npcSO = npcDynamic.GetNPCSO();
                        if (npcSO != null)
                        {
                            OnPlayerKilledNPC?.Invoke(npcSO);
                        }
                    }

                    // Play random victory scream
                    if (FightSequencer.Instance != null)
                    {
                        FightSequencer.Instance.PlayVictoryScream();
                    }

                    // Show victory bubble (use server XP value)
                    if (UIManager.Instance != null)
                    {
                        // XP comes from the winning side's entry, which in this branch is always
                        // the hero's side.
                        int xpGained = (winner == "attacker")
                            ? data.fight_data.fightOutcome.experienceGained.attacker
                            : data.fight_data.fightOutcome.experienceGained.defender;
                        UIManager.Instance.ShowInfoBubble("Victory! +" + xpGained.ToString() + " XP");
                    }

                    OnFightEnded?.Invoke("Idle");
                }
                else
                {
                    Debug.Log("[NPCCtrl] Hero lost NPC-initiated fight...");

                    // Play fight lost sound
                    if (AdHocSoundPlayer.Instance != null)
                    {
                        AdHocSoundPlayer.Instance.PlayFightLost();
                    }

                    OnFightEnded?.Invoke("Dying");
                }

                // Clear NPC fight lock
                _currentlyFoughtNPC?.GetComponent<NPCdynamic>()?.SetBeingFought(false);
                _currentlyFoughtNPC = null;
            });
        }
        else
        {
            // No fight plays here. The busy flag set above is cleared with an empty string and the
            // lock released, but OnFightEnded is not raised.
            Debug.LogError("[NPCCtrl] FightSequencer.Instance is null, cannot play fight animation");
            // Fallback: clear busy state
            hero.SetBusy("");

            // Clear NPC fight lock
            _currentlyFoughtNPC?.GetComponent<NPCdynamic>()?.SetBeingFought(false);
            _currentlyFoughtNPC = null;
        }
    }

    /// <summary>
    /// Creates a server-announced NPC only if it belongs to the hero's current world; spawns for
    /// other worlds are dropped without a log. Creation errors are logged here instead of escaping
    /// the queued action.
    /// </summary>
    private void npcSpawned(WebSocketNpcSpawnedData data) {
        try {
            if (HeroStats.Instance == null) {
                Debug.LogWarning("[NPCCtrl] HeroStats.Instance is null in npcSpawned");
                return;
            }
            if (HeroStats.Instance.GetCurrentWorldId() != data.world_id) {
                return;
            }

            this.createNPC(data.npc_id, data.type_id, data.x, data.y, data.facing);
        }
        catch (System.Exception e) {
            Debug.LogError($"[NPCCtrl] Error in npcSpawned: {e.Message}\nStack: {e.StackTrace}");
        }
    }

    // Server -> Client movement sync for NPCs
    // Backwards/forwards compatible: if optional target_x/target_y are missing,
    // the client still applies x,y by inferring a simple step-by-step path.
    private void npcUpdate(WebSocketNpcUpdateData data) {
        // An update is applied only to a known, unlocked NPC in the current world with both x and
        // y present. The NPC is handed a list of unit steps from its rounded current tile instead
        // of being moved directly.
        if (data == null) {
            Debug.LogError("[NPCCtrl] npcUpdate received null data");
            return;
        }

        if (!data.x.HasValue || !data.y.HasValue)
        {
            Debug.LogWarning($"[NPCCtrl] Ignoring npcUpdate for {data.npc_id} because x/y are missing. Data={JsonConvert.SerializeObject(data)}");
            return;
        }

        if (HeroStats.Instance == null) {
            Debug.LogWarning("[NPCCtrl] HeroStats.Instance is null in npcUpdate");
            return;
        }
        if (HeroStats.Instance.GetCurrentWorldId() != data.world_id) {
            return;
        }

        NPCdynamic npc = FindNPCByUUID(data.npc_id);
        if (npc == null) {
            Debug.LogWarning($"[NPCCtrl] NPC update received for unknown NPC: {data.npc_id}");
            return;
        }

        // CRITICAL: If this NPC is currently in a fight, ignore all npcUpdate messages.
        // Fight sequence is locked and authoritative.
        if (_currentlyFoughtNPC != null && _currentlyFoughtNPC == npc.gameObject) {
            Debug.Log($"[NPCCtrl] Ignoring npcUpdate for {data.npc_id} - currently in fight");
            return;
        }

        int targetX = data.x.Value;
        int targetY = data.y.Value;

        // A missing target becomes 0, so a target of (0, 0) cannot be told apart from no target
        // and takes the fallback path to x,y.
        int explicitEndX = data.target_x ?? 0;
        int explicitEndY = data.target_y ?? 0;

        // Current position
        Vector3 current = npc.transform.position;
        // Rounding maps a mid-step world position to the nearest tile: (3.6, 5.2) starts the path
        // at (4, 5).
        int currentX = Mathf.RoundToInt(current.x);
        int currentY = Mathf.RoundToInt(current.y);

        // If server provided an explicit travel target, apply server steps directly.
        if (explicitEndX != 0 || explicitEndY != 0)
        {
            // Build step vectors from current -> explicitEnd
            List<Vector2> serverSteps = new List<Vector2>();
            // Each step moves at most one tile on each axis, so diagonal steps come first until
            // one axis matches. From (3, 5) to (6, 4) the steps are (1, -1), (1, 0), (1, 0).
            int sx = currentX;
            int sy = currentY;

            while (sx != explicitEndX || sy != explicitEndY)
            {
                int stepX = 0;
                int stepY = 0;

                if (sx < explicitEndX) stepX = 1;
                else if (sx > explicitEndX) stepX = -1;

                if (sy < explicitEndY) stepY = 1;
                else if (sy > explicitEndY) stepY = -1;

                // Cannot fire while the loop condition holds, because a differing axis always
                // gives a nonzero step; it only stops an endless loop.
                if (stepX == 0 && stepY == 0) break;

                serverSteps.Add(new Vector2(stepX, stepY));
                sx += stepX;
                sy += stepY;
            }

            if (serverSteps.Count > 0)
            {
                // An NPC already on the target tile produces no steps, so its current path is left
                // as it was.
                npc.SetPathSteps(serverSteps);
            }
        }
        else
        {
            // Fallback: infer path to x,y (ignore explicit target), step-by-step.
            int dx = targetX - currentX;
            int dy = targetY - currentY;

            // Same stepping rule as above, toward x,y. An NPC already there gets no path change.
            if (dx != 0 || dy != 0)
            {
                List<Vector2> steps = new List<Vector2>();
                int px = currentX;
                int py = currentY;

                while (px != targetX || py != targetY)
                {
                    int stepX = 0;
                    int stepY = 0;

                    if (px < targetX) stepX = 1;
                    else if (px > targetX) stepX = -1;

                    if (py < targetY) stepY = 1;
                    else if (py > targetY) stepY = -1;

                    if (stepX == 0 && stepY == 0) break;

                    steps.Add(new Vector2(stepX, stepY));

                    px += stepX;
                    py += stepY;

                    // Safety: extremely long auto-path indicates a desync/resync update.
                    // Do not synthesize a full walk across the world; snap instead.
                    if (steps.Count > 512)
                    {
                        // The check runs after each step is added, so paths of up to 512 steps are
                        // walked. Anything longer snaps straight to x,y, keeping the current z,
                        // and sends no steps.
                        Debug.LogWarning($"[NPCCtrl] Aborting huge resync path for {data.npc_id} (from {currentX},{currentY} to {targetX},{targetY}). Snapping instead.");
                        npc.transform.position = new Vector3(targetX, targetY, npc.transform.position.z);
                        steps.Clear();
                        break;
                    }
                }

                if (steps.Count > 0)
                {
                    npc.SetPathSteps(steps);
                }
            }
        }

        // Apply facing if provided
        if (!string.IsNullOrEmpty(data.facing)) {
            npc.SetFacing(data.facing);
        }

        // Keep existing state handling
        npc.UpdateState(data.state);

        // Only "idle" and "attacking" force an animator state; any other state string leaves the
        // animation to UpdateState. The first Animator on the NPC or its children is used.
        Animator animator = npc.GetComponentInChildren<Animator>();
        if (animator != null) {
            // Simple animation sync based on state
            if (data.state == "idle") {
                animator.Play("Idle");
            } else if (data.state == "attacking") {
                animator.Play("Attack");
            }
        }
    }

    /// <summary>
    /// Linear search over the direct children only. Returns null for an unknown id.
    /// </summary>
    private NPCdynamic FindNPCByUUID(string uuid) {
        foreach (Transform child in transform) {
            NPCdynamic npc = child.GetComponent<NPCdynamic>();
            if (npc != null && npc.GetUUID() == uuid) {
                return npc;
            }
        }
        return null;
    }

    /// <summary>
    /// Asks the API for this world's NPCs and monstra and creates them when the reply arrives. NPCs
    /// go through createNPC with their server id, position and facing, monstra through
    /// createMonstrum. A reply whose success is not true creates nothing.
    /// </summary>
    private void loadNPCs() {
        Debug.Log("LOAD NPCS !!!");
        RestClient.Get($"{Globals.apiBasePath}/map/loadNpcs").Then(res =>
        {
            Debug.Log("load NPCs: ");
            Debug.Log(res.Text);
            LoadNPCsResponse response = JsonConvert.DeserializeObject<LoadNPCsResponse>(res.Text);
            if (response.success == true) {
                foreach (var npc in response.npcs) {
                    Debug.Log("Creating NPC of type: " + npc.typeId + ", object UUID:" + npc.id);
                    createNPC(npc.id, npc.typeId, npc.x, npc.y, npc.facing); 
                }

                foreach (Transform child in transform)
                {
                    NPCdynamic npc = child.GetComponent<NPCdynamic>();
                }

                foreach (var monstrum in response.monstra) {
                    createMonstrum(monstrum.id, monstrum.lastKilledBy, monstrum.birthTime, monstrum.facing);
                }
            }
        });
    }

    /// <summary>
    /// Places eight animals on hard-coded tiles through createAnimal, each without a server id.
    /// </summary>
    private void spawnAnimals() {
        // Rainbow monkies.
        this.createAnimal("e2e412c1-d935-449b-8d75-17db1306e376", 100, 50);
        this.createAnimal("e2e412c1-d935-449b-8d75-17db1306e376", 250, 80);
        this.createAnimal("e2e412c1-d935-449b-8d75-17db1306e376", 150, 120);
        
        // Brown monkies.
        this.createAnimal("59d90a74-c022-4c4d-b152-8eaf9ea1dd16", 200, 100);
        this.createAnimal("59d90a74-c022-4c4d-b152-8eaf9ea1dd16", 210, 105);
        
        // Chickens
        this.createAnimal("bd7c842c-3997-4e63-93c3-b7b50a9bae0f", 180, 90);
        this.createAnimal("bd7c842c-3997-4e63-93c3-b7b50a9bae0f", 185, 95);
        
        // Horses
        this.createAnimal("ddf2e58d-d3c7-43a1-a768-985db632e093", 170, 110);
    }


    /// <summary>
    /// Creates 4 or 5 copies of every casual NPC type, because UnityEngine.Random.Range with int
    /// arguments excludes the upper bound 6.
    /// </summary>
    private void spawnCasualNPCs() {
        foreach (CharacterSO npcSO in worldProps.GetAllCasualNPCs()) {
            this.createCasualNPC(npcSO.guid, UnityEngine.Random.Range(4, 6));
        }
    }

    // Non-client drive NPCs that are randomly moving and cannot be controlled by the player and don't share it's state.
    private void createCasualNPC(string npcTypeId, int amount) {
        for (int i = 0; i < amount; i++) {
            // No id and no position are passed, so NPCdynamic.Init receives null x and y and the
            // "random" facing.
            this.createNPC(null, npcTypeId, null, null, "random");
        }    
    }

    private void createAnimal(string npcTypeId, int x, int y) {
       this.createNPC(null, npcTypeId, x, y, "random");
    }

    /// <summary>
    /// Shared creation path for server, casual, animal and spawner NPCs. The prefab is instantiated
    /// before the type lookup, so an unknown type id destroys the fresh object again and nothing
    /// remains. With a position and a MonstrumSO type, that tile is marked unwalkable in WorldMap.
    /// NPCs created without a position never touch the map.
    /// </summary>
    private void createNPC(string npcId, string npcTypeId, int? x, int? y, string facing) {
        NPCdynamic npc             = Instantiate(_npcDynamicPrefab, transform);
        CharacterSO npcSO          = this.worldProps.getNPCById(npcTypeId);

        // Validate that NPC type was found
        if (npcSO == null) {
            Debug.LogError($"[NPCCtrl.createNPC] Cannot create NPC: NPC type '{npcTypeId}' not found in worldProps");
            Destroy(npc.gameObject);
            return;
        }

        // Named after the type, so several copies of one type share a name; lookups go by uuid
        // instead.
        npc.name                   = npcSO.name;
        npc.Init(npcSO, npcId, x ,y, facing, true);

        // Monstra block their tile on the map
        if (x.HasValue && y.HasValue && npcSO is MonstrumSO)
        {
            WorldMap.Instance.setPositionAsUnWalkable(x.Value, y.Value);
            Debug.Log($"[NPCCtrl.createNPC] Created Monstrum '{npcSO.name}' at ({x.Value}, {y.Value}), marked position as unwalkable");
            return;
        }

        // Log spawn position
        if (x.HasValue && y.HasValue)
        {
            Debug.Log($"[NPCCtrl.createNPC] Created NPC '{npcSO.name}' at ({x.Value}, {y.Value})");
        }
        else
        {
            Debug.Log($"[NPCCtrl.createNPC] Created NPC '{npcSO.name}' at dynamic position");
        }
    }

    /// <summary>
    /// Builds a monstrum from its server record. It counts as dead only if it has a killer and its
    /// birth time is still in the future. For example, birthTime = now + 120 puts it in
    /// _deadMonstra facing "dead", and CheckMonstraRebirth revives it about two minutes later.
    /// Otherwise the tile taken from its MonstrumSO is marked unwalkable and it joins
    /// _aliveMonstra.
    /// </summary>
    private void createMonstrum(string monstrumId, string lastKilledBy, int birthTime, string facing)
    {
        MonstrumDynamic monstrum = Instantiate(_monstrumDynamicPrefab, transform);
        MonstrumSO monstrumSO = this.worldProps.getMonstrumById(monstrumId);
        monstrum.name = monstrumSO.name;

        // Set correct facing direction
        if (!string.IsNullOrEmpty(lastKilledBy) && birthTime > DateTimeOffset.Now.ToUnixTimeSeconds())
        {
            // monstrum is dead
            facing = "dead";
            _deadMonstra.Add(monstrum);
        }
        else
        {
            // monstrum is alive
            // make monstrum position unwalkable in the map
            WorldMap.Instance.setPositionAsUnWalkable(monstrumSO.x, monstrumSO.y);
            _aliveMonstra.Add(monstrum);
        }

        // create monstrum
        monstrum.Init(monstrumSO, monstrumId, lastKilledBy, birthTime, facing);
    }

    /// <summary>
    /// Polls once per second until StopAllCoroutines ends it or the object is deactivated or
    /// destroyed. The loop runs backwards so RemoveAt(i) never shifts an unvisited entry into a
    /// slot already checked. A revived monstrum blocks its tile again and moves to the alive list,
    /// where monstrumKilled can find it.
    /// </summary>
    private IEnumerator CheckMonstraRebirth()
    {
        while (true)
        {
            for (int i = _deadMonstra.Count - 1; i >= 0; i--)
            {
                MonstrumDynamic monstrum = _deadMonstra[i];
                // Both sides are Unix seconds, the same unit createMonstrum compares birth times
                // in.
                if (monstrum.GetBirthTime() <= DateTimeOffset.Now.ToUnixTimeSeconds())
                {
                    // Monstrum is reborn
                    WorldMap.Instance.setPositionAsUnWalkable(monstrum.GetMonstrumSO().x, monstrum.GetMonstrumSO().y);
                    monstrum.Idle(); // Reset to idle state

                    _deadMonstra.RemoveAt(i);
                    _aliveMonstra.Add(monstrum);

                    Debug.Log($"Monstrum reborn: {monstrum.name}");
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Must be called before fight(), which reads this field. Passing null clears the field without
    /// clearing SetBeingFought on any NPC locked earlier.
    /// </summary>
    public void SetCurrentlyFoughtNPC(GameObject npc)
    {
        _currentlyFoughtNPC = npc;
        if (npc != null)
        {
            npc.GetComponent<NPCdynamic>()?.SetBeingFought(true);
        }
    }

    /// <summary>
    /// Starts a hero-initiated fight against the target set by SetCurrentlyFoughtNPC.
    /// </summary>
    public void fight()
    {
        StartCoroutine(fighting());
    }

    /// <summary>
    /// Finishes in its first frame. It picks the request by the component on the locked target,
    /// checking NPCdynamic first, and ends with yield break. A missing target, or one with neither
    /// component, aborts.
    /// </summary>
    IEnumerator fighting()
    {
        if (_currentlyFoughtNPC == null) {
            AbortFight("Fight cancelled (target no longer available)");
            yield break;
        }

        if (_currentlyFoughtNPC.GetComponent<NPCdynamic>()!=null) {
            this.fightNPCAPIRequest();
        } else if (_currentlyFoughtNPC.GetComponent<MonstrumDynamic>()!=null) {
            this.fightMonstrumAPIRequest();
        } else {
            AbortFight("Fight cancelled (invalid target)");
        }
        yield break;
    }

    void fightNPCAPIRequest()
    {
        ProcessFightAPIRequest(false);
    }

    void fightMonstrumAPIRequest()
    {
        ProcessFightAPIRequest(true);
    }
    /// <summary>
    /// Sends or replays the fight for the locked target. Only NPC fights record the uuid and start
    /// time that handleNpcFightResult uses to skip the server's echo. In debug mode the hero's
    /// health and stamina are saved, and a local JSON file is read instead of calling the API; a
    /// missing file aborts the fight.
    /// </summary>
    void ProcessFightAPIRequest(bool isMonstrum)
    {
        // Returns without AbortFight, so no event is raised when the lock is already gone.
        if (_currentlyFoughtNPC == null) {
            return;
        }

        string entityUUID;

        if (isMonstrum) {
            MonstrumDynamic monstrumDynamic = _currentlyFoughtNPC.GetComponent<MonstrumDynamic>();
            if (monstrumDynamic == null) {
                AbortFight("Fight cancelled (invalid monstrum target)");
                return;
            }
            entityUUID = monstrumDynamic.GetUUID();
        } else {
            NPCdynamic npcDynamic = _currentlyFoughtNPC.GetComponent<NPCdynamic>();
            if (npcDynamic == null) {
                AbortFight("Fight cancelled (invalid NPC target)");
                return;
            }
            entityUUID = npcDynamic.GetUUID();

            // Track local NPC fight starts to avoid double-sequencing when server echoes npc_fight_result
            _lastLocalNpcFightUuid = entityUUID;
            _lastLocalNpcFightStartedAt = Time.realtimeSinceStartup;
        }

        Debug.Log($"GUID:{entityUUID}");

        string apiEndpoint = isMonstrum ? "/hero-actions/start-fight-with-monstrum" : "/hero-actions/start-fight-with-npc";
        string fightType = isMonstrum ? "Monstrum" : "NPC";
        string logColor = isMonstrum ? "magenta" : "lime";

        // If using local JSON for debugging
        if (useLocalFightJson) {
            Debug.Log($"<color=yellow>[DEBUG MODE] Using local JSON file: {localFightJsonFilename}</color>");

            // Save current hero stats
            _debugFightPreHealth = HeroStats.Instance.GetData().health;
            _debugFightPreStamina = HeroStats.Instance.GetData().stamina;
            Debug.Log($"<color=yellow>[DEBUG MODE] Saved hero stats - Health: {_debugFightPreHealth}, Stamina: {_debugFightPreStamina}</color>");

            // Read from the same folder DumpFightJson writes to.
            string localPath = System.IO.Path.Combine(Application.persistentDataPath, localFightJsonFilename);
            if (System.IO.File.Exists(localPath)) {
                string jsonText = System.IO.File.ReadAllText(localPath);
                ProcessFightResponse(jsonText, isMonstrum, fightType, logColor);
            } else {
                Debug.LogError($"<color=red>[DEBUG MODE] Local fight JSON not found at: {localPath}</color>");
                AbortFight("Debug JSON file not found: " + localFightJsonFilename);
            }
            return;
        }

        // Normal API call
        RestClient.Post(new RequestHelper {
            Uri = $"{Globals.apiBasePath}{apiEndpoint}",
            Params = new Dictionary<string, string> {
                {"npc_id", entityUUID},
                {"include_fight_rounds", "1"}
            },
            EnableDebug = false
        })
        .Then(res =>
        {
            // The reply is handled asynchronously; by then the lock may have changed, and
            // ProcessFightResponse checks it again.
            ProcessFightResponse(res.Text, isMonstrum, fightType, logColor);
        })
        .Catch(err =>
        {
            Debug.Log(err.Message);
            // Any request error is reported as an unavailable target and ends the fight at "Idle".
            AbortFight("Fight cancelled (target no longer available)");
        });
    }

    /// <summary>
    /// Parses the fight JSON and plays it. Raw replies are dumped only when saving is on and local
    /// replay is off, so a replayed file is never written again. The hero is found by the "Player"
    /// tag and the target is whatever is locked at this moment; if either is missing, the fight
    /// aborts. Without a FightSequencer, the outcome is applied at once.
    /// </summary>
    void ProcessFightResponse(string responseText, bool isMonstrum, string fightType, string logColor)
    {
        Debug.Log("<color=cyan>═══════════════════════════════════════════</color>");
        Debug.Log($"<color={logColor}>Fight {fightType} Response:</color>");
        Debug.Log(responseText);
        Debug.Log("<color=cyan>═══════════════════════════════════════════</color>");

        int len = responseText?.Length ?? 0;
        bool hasFightRounds = !string.IsNullOrEmpty(responseText) && responseText.Contains("\"fightRounds\"");
        Debug.Log($"[NPCCtrl] Raw response length: {len} chars, contains \"fightRounds\": {hasFightRounds}");

        if (!useLocalFightJson && saveDebugFightJson)
        {
            DumpFightJson(isMonstrum ? "monstrum" : "npc", responseText);
        }

        FightResponse response = JsonConvert.DeserializeObject<FightResponse>(responseText);

        Debug.Log($"<color=yellow>[NPCCtrl] Fight response parsed:</color>");
        Debug.Log($"  - Has initialStats: {response.initialStats != null}");
        Debug.Log($"  - Has fightRounds: {response.fightRounds != null}");
        Debug.Log($"  - FightRounds count: {response.fightRounds?.Count ?? 0}");
        Debug.Log($"  - Has finalStats: {response.finalStats != null}");
        Debug.Log($"  - Has fightOutcome: {response.fightOutcome != null}");
        Debug.Log($"  - Winner: {response.fightOutcome?.winner}");

        GameObject heroObject = GameObject.FindGameObjectWithTag("Player");
        GameObject entityObject = _currentlyFoughtNPC;

        // Debug GameObject states
        if (!isMonstrum) {
            Debug.Log($"<color=orange>════════ GAMEOBJECT CHECK ════════</color>");
            Debug.Log($"<color=orange>heroObject is null: {heroObject == null}</color>");
            Debug.Log($"<color=orange>npcObject (_currentlyFoughtNPC) is null: {entityObject == null}</color>");
            if (entityObject != null) {
                Debug.Log($"<color=orange>npcObject name: {entityObject.name}</color>");
            }
            Debug.Log($"<color=orange>═══════════════════════════════════</color>");
        }

        if (heroObject == null || entityObject == null) {
            Debug.LogError($"[NPCCtrl] Cannot find Hero or {fightType} GameObject! Hero null: {heroObject == null}, {fightType} null: {entityObject == null}");
            AbortFight("Fight cancelled (missing combatants)");
            return;
        }

        // Determine attacker/defender for animations (visual only, not for outcome)
        // Always hero attacks for consistency
        GameObject attacker = heroObject;
        GameObject defender = entityObject;
        // The hero is always passed as attacker, matching OnFightSequenceComplete, which reads the
        // hero's stats and XP from the attacker side.
        bool isPlayerAttacker = true;

        // Debug - check state before starting fight sequence
        Debug.Log($"<color=magenta>════════ BEFORE FIGHT SEQUENCE ════════</color>");
        Debug.Log($"<color=magenta>FightSequencer.Instance exists: {FightSequencer.Instance != null}</color>");
        Debug.Log($"<color=magenta>fightRounds count: {response.fightRounds?.Count ?? 0}</color>");
        Debug.Log($"<color=magenta>═══════════════════════════════════════</color>");

        // Play fight animation sequence
        if (FightSequencer.Instance != null)
        {
            Debug.Log($"[NPCCtrl.ProcessFightAPIRequest] Starting {fightType} fight sequence - Attacker: {attacker.name}, Defender: {defender.name}");
            // The outcome is applied only once the animation finishes, so stats and events follow
            // what the player has just watched.
            FightSequencer.Instance.StartFightSequence(attacker, defender, response, isMonstrum, () => {
                OnFightSequenceComplete(response, isPlayerAttacker, useLocalFightJson);
            });
        }
        else
        {
            Debug.LogError("[NPCCtrl] FightSequencer.Instance is null!");
            OnFightSequenceComplete(response, isPlayerAttacker, useLocalFightJson);
        }
    }

    /// <summary>
    /// Applies the fight result once the animation ends. Debug mode gives feedback, and on a hero
    /// win plays the target's death and revives it after 3 seconds. It then restores the saved
    /// health and stamina and returns without granting XP. Otherwise it raises the events and
    /// releases the lock. It then sets health and stamina from finalStats.attacker and adds
    /// experienceGained.attacker.
    /// </summary>
    void OnFightSequenceComplete(FightResponse response, bool isPlayerAttacker, bool isDebugMode)
    {
        Debug.Log("[NPCCtrl] Fight sequence complete");

        string winner = response.fightOutcome.winner;

        if (isDebugMode)
        {
            Debug.Log("<color=yellow>[DEBUG MODE] Playing death animation but not persisting to server</color>");

            // Check who won for UI feedback
            if (winner == "attacker")
            {
                // Hero won - play the defender's death animation
                if (UIManager.Instance != null)
                {
                    UIManager.Instance.ShowInfoBubble("[DEBUG] Victory! (NPC will respawn in 3 seconds)");
                }

                // Find the actual defender (NPC or Monstrum) and play their Dying animation
                if (_currentlyFoughtNPC != null)
                {
                    NPCdynamic npc = _currentlyFoughtNPC.GetComponent<NPCdynamic>();
                    MonstrumDynamic monstrum = _currentlyFoughtNPC.GetComponent<MonstrumDynamic>();

                    if (npc != null)
                    {
                        // Play death animation (this will trigger ChooseRandomDeath and stop movement)
                        npc.Die();

                        // Respawn the NPC after a delay
                        StartCoroutine(RespawnNPCAfterDebugFight(npc, 3f));
                    }
                    else if (monstrum != null)
                    {
                        // Play death animation
                        monstrum.Die();

                        // Respawn the Monstrum after a delay
                        StartCoroutine(RespawnMonstrumAfterDebugFight(monstrum, 3f));
                    }
                }
            }
            else if (winner == "defender")
            {
                if (UIManager.Instance != null)
                {
                    UIManager.Instance.ShowInfoBubble("[DEBUG] Defeated! (no consequences)");
                }
            }

            // Restore hero stats
            Debug.Log($"<color=yellow>[DEBUG MODE] Restoring hero stats - Health: {_debugFightPreHealth}, Stamina: {_debugFightPreStamina}</color>");
            // Writes back the values saved before the replay, so any damage shown in the replayed
            // sequence is undone.
            HeroStats.Instance.updateNumericStat("health", _debugFightPreHealth);
            HeroStats.Instance.updateNumericStat("stamina", _debugFightPreStamina);

            OnFightEnded?.Invoke("Idle");

            // Clear NPC fight lock
            _currentlyFoughtNPC?.GetComponent<NPCdynamic>()?.SetBeingFought(false);
            _currentlyFoughtNPC = null;

            return;
        }

        // Check who won and play appropriate animation
        if (winner == "attacker")
        {
            // Hero won - play death animation for defender
            Debug.Log("YOU HAVE WON!");

            // Trigger NPC-specific achievement tracking
            NPCdynamic npcDynamic = _currentlyFoughtNPC?.GetComponent<NPCdynamic>();
            if (npcDynamic != null)
            {
                CharacterSO npcSO = npcDynamic.GetNPCSO();
                if (npcSO != null)
                {
                    OnPlayerKilledNPC?.Invoke(npcSO);
                }
            }

            // Play random victory scream
            if (FightSequencer.Instance != null)
            {
                FightSequencer.Instance.PlayVictoryScream();
            }

            // Show victory bubble
            if (UIManager.Instance != null)
            {
                UIManager.Instance.ShowInfoBubble("Victory! +" + response.fightOutcome.experienceGained.attacker.ToString() + " XP");
            }

            OnFightEnded?.Invoke("Idle");
        }
        else if (winner == "defender")
        {
            // Defender won - play death animation for hero
            Debug.Log("YOU HAVE LOST...");

            // Play fight lost sound
            if (AdHocSoundPlayer.Instance != null)
            {
                AdHocSoundPlayer.Instance.PlayFightLost();
            }

            // Show defeat bubble
            if (UIManager.Instance != null)
            {
                UIManager.Instance.ShowWarningBubble("Defeated!");
            }

            OnFightEnded?.Invoke("Dying");
        }
        else
        {
            // Draw - maintain idle animations
            Debug.Log("DRAW!");

            // Show draw bubble
            if (UIManager.Instance != null)
            {
                UIManager.Instance.ShowWarningBubble("Draw!");
            }

            // Any winner other than "attacker" or "defender" is handled as a draw.
            OnFightEnded?.Invoke("Idle");
        }

        // Clear NPC fight lock
        _currentlyFoughtNPC?.GetComponent<NPCdynamic>()?.SetBeingFought(false);
        // The lock is released and OnFightEnded has already run before the stats below are
        // written, so listeners still see the pre-fight health and stamina.
        _currentlyFoughtNPC = null;

        // Update hero stats with final values from API
        HeroStats.Instance.updateNumericStat("health", response.finalStats.attacker.health);
        HeroStats.Instance.updateNumericStat("stamina", response.finalStats.attacker.stamina);
        // Experience is added, not set, so the total grows by whatever the server reports for the
        // attacker, even after a loss or draw.
        HeroStats.Instance.incrementNumericStat("experience", response.fightOutcome.experienceGained.attacker);
    }

    /// <summary>
    /// Plays the death of an NPC the server reports killed in the current world. Only the first
    /// child with the matching uuid is handled. A locked NPC is skipped because its fight decides
    /// how it dies. Unknown ids do nothing.
    /// </summary>
    public void npcKilled(string uuid, int worldId) {
        Debug.Log("NPCCtrl.npcKilled: " + uuid + " in world: " + worldId);
        if (HeroStats.Instance.GetCurrentWorldId() != worldId)
        {
            Debug.Log("Skipping, different world...");
            return;
        }
        foreach (Transform child in transform) {
            NPCdynamic npc = child.GetComponent<NPCdynamic>();
            if (npc != null && npc.GetUUID() == uuid) {
                Debug.Log("Found uuid: " + npc.GetUUID());

                // Don't process death if this NPC is being fought (fight sequence controls death animation)
                if (_currentlyFoughtNPC != null && _currentlyFoughtNPC == npc.gameObject) {
                    Debug.LogWarning($"<color=orange>[NPCCtrl] NPC {uuid} is currently being fought - skipping death from WebSocket broadcast</color>");
                    break;
                }

                npc.Die();
                break;
            }
        }
    }

    /// <summary>
    /// Moves the matching alive monstrum to the dead list, stores its killer and next birth time,
    /// and makes its tile walkable again. Removing from _aliveMonstra inside the foreach works only
    /// because the loop breaks right after; continuing would make the enumerator throw.
    /// </summary>
    private void monstrumKilled(WebSocketMonstrumKilledData data) {
        Debug.Log("NPCCtrl.monstrumKilled: " + data.monstrum_id + " in world: " + data.world_id);
        if (HeroStats.Instance.GetCurrentWorldId() != data.world_id)
        {
            Debug.Log("Skipping, different world...");
            return;
        }
        foreach (MonstrumDynamic monstrum in _aliveMonstra) {
            if (monstrum.GetUUID() == data.monstrum_id) {
                Debug.Log("Found uuid: " + monstrum.GetUUID());
                monstrum.Die();
                monstrum.SetLastKilledBy(data.last_killed_by);
                monstrum.SetBirthTime(data.birth_time);
                
                _deadMonstra.Add(monstrum);
                _aliveMonstra.Remove(monstrum);

                // make monstrum position walkable in the map
                WorldMap.Instance.setPositionAsWalkable(monstrum.GetMonstrumSO().x, monstrum.GetMonstrumSO().y);
                break;
            }
        }
    }
    
    // Position claiming methods to prevent NPC overlap
    public bool TryClaimPosition(Transform npcTransform, Vector2Int position)
    {
        // Only block NPC-NPC overlap. Hero position is visual only and does not block NPCs.
        // This lets NPCs path onto the same tile the hero is standing on (even through doors),
        // while still preventing two NPCs from overlapping.
        if (_npcPositions.TryGetValue(position, out Transform occupyingNPC))
        {
            // A null entry means the holder was destroyed, so the tile is taken over. If NPC A
            // held (5, 7) and was destroyed, NPC B's claim succeeds and replaces the entry.
            if (occupyingNPC != null && occupyingNPC != npcTransform)
            {
                // NPC-NPC overlap blocked
                return false;
            }

            // Same NPC or stale/destroyed entry
            _npcPositions[position] = npcTransform;
            return true;
        }

        _npcPositions[position] = npcTransform;
        return true;
    }
    
    /// <summary>
    /// Removes any claim on the tile whoever holds it; UpdateNPCPosition checks ownership before
    /// calling this.
    /// </summary>
    public void ReleasePosition(Vector2Int position)
    {
        _npcPositions.Remove(position);
    }
    
    /// <summary>
    /// True only when another live NPC holds the tile. An empty tile, a destroyed holder or the
    /// asking NPC itself all give false.
    /// </summary>
    public bool IsPositionOccupied(Transform npcTransform, Vector2Int position)
    {
        if (_npcPositions.TryGetValue(position, out Transform occupyingNPC))
        {
            return occupyingNPC != null && occupyingNPC != npcTransform;
        }
        return false;
    }
    
    /// <summary>
    /// Moves a claim when the tile changes; equal positions do nothing. The old tile is released
    /// only if no other live NPC holds it. The result of TryClaimPosition is ignored, so if another
    /// NPC already holds the new tile, this NPC is left with no claim and the other keeps it.
    /// </summary>
    public void UpdateNPCPosition(Transform npcTransform, Vector2Int oldPosition, Vector2Int newPosition)
    {
        if (oldPosition != newPosition)
        {
            // Another NPC's claim on the old tile stays.
            if (!IsPositionOccupied(npcTransform, oldPosition))
            {
                ReleasePosition(oldPosition);
            }
            TryClaimPosition(npcTransform, newPosition);
        }
    }

    // Debug: Respawn NPC after debug fight (without server round-trip)
    IEnumerator RespawnNPCAfterDebugFight(NPCdynamic npc, float delay)
    {
        Debug.Log($"<color=yellow>[DEBUG] NPC {npc.name} will respawn in {delay} seconds</color>");
        yield return new WaitForSeconds(delay);

        // Covers the NPC being destroyed during the delay; Initialize's StopAllCoroutines also
        // cancels this wait.
        if (npc != null)
        {
            Debug.Log($"<color=yellow>[DEBUG] Respawning NPC {npc.name}</color>");
            npc.Idle(); // Revive and restore idle state
        }
    }

    // Debug: Respawn Monstrum after debug fight (without server round-trip)
    IEnumerator RespawnMonstrumAfterDebugFight(MonstrumDynamic monstrum, float delay)
    {
        Debug.Log($"<color=yellow>[DEBUG] Monstrum {monstrum.name} will respawn in {delay} seconds</color>");
        yield return new WaitForSeconds(delay);

        // Covers the monstrum being destroyed during the delay. It is not added back to
        // _aliveMonstra, since debug kills never moved it between lists.
        if (monstrum != null)
        {
            Debug.Log($"<color=yellow>[DEBUG] Respawning Monstrum {monstrum.name}</color>");
            monstrum.Idle(); // Revive and restore idle state
        }
    }
}
