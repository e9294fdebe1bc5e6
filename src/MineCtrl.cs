/*
 * Runs mining for the hero. Entering a world, spot or area mine records the mine, reads the
 * required tool count from the local inventory and loads the mine's status and ore list from the
 * REST API; for mines that are not spot mines, it rebuilds ore objects under the wrapper
 * transform. A mining attempt can start from MineOreAtHeroPosition, MineOre or the spot-mine
 * event. Each attempt checks the tool, plays the pickaxe animation and posts to the server. The
 * response is then applied to inventory, occupation experience and hero stats, and gain effects
 * play once the animation ends. _mineDataLoaded blocks mining until a load succeeds, and
 * OnOreMined marks the end of an attempt, whether it succeeded, was refused or failed.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

public class MineCtrl : MonoBehaviour {

    //Events
    public delegate void MineStatusUpdate(MineStatus mineStatus, HeroDataMining heroData);
    /// <summary>
    /// Raised after each mine load and after each server-confirmed strike once its animation ends.
    /// After learning an occupation it is raised with locally built level-1 data.
    /// </summary>
    public static event MineStatusUpdate OnMineStatusUpdated;
    public delegate void OreMined();
    /// <summary>
    /// Raised when a strike succeeds, when the server refuses it, when a request errors, when the
    /// tool is missing and after a debug strike, so listeners treat it as the end of any attempt.
    /// </summary>
    public static event OreMined OnOreMined;

    [SerializeField] Ore _orePrefab;
    [SerializeField] PopupManager _popupManager;
    [SerializeField] MiningPickaxeAnimator _pickaxeAnimator;

    // Debug Mining Mode
    [Header("Debug Mining Settings")]
    [SerializeField] bool useDebugMining = false;
    /// <summary>
    /// With useDebugMining on, no mineOre request is sent. When this id is null or empty, the debug
    /// run takes the item of the ore being mined, or else only the mine's name.
    /// </summary>
    [Tooltip("Item ID to mine in debug mode (e.g., iron ore, coal, etc.)")]
    [SerializeField] string debugMineItemId = "";
    /// <summary>
    /// Shown in the gain text and fly effect and reported to quests; a debug strike never changes
    /// the inventory.
    /// </summary>
    [SerializeField] int debugMineAmount = 1;

    /// <summary>
    /// Colour of the "+amount name" text, used by both server and debug strikes.
    /// </summary>
    [Header("Mining FX")]
    [SerializeField] Color _miningGainTextColor = new Color(0.2f, 0.6f, 1f);

    //Instances
    WorldProps worldProps;
    HeroStats heroStats;
    UIManager uiManager;
    HeroOccupations HeroOccupations;
    
    //Transforms
    Transform _heroTransform;
    Transform _oresWrapper;

    //Ore
    GameObject _currentlyMinedOre;
    /// <summary>
    /// Fallback position for effects when no ore object is being mined. Being nullable, an unset
    /// value falls back to the hero position, or to the origin if there is no hero.
    /// </summary>
    Vector3? _lastMinedWorldPos;

    //Mine
    MineSO _mineInfo;
    bool _isMiningLocation;
    /// <summary>
    /// In spot mines no ore objects are spawned or destroyed, and a strike at the hero's position
    /// goes ahead with no ore under the hero.
    /// </summary>
    bool _isSpotMine;
    bool _isAreaMine;
    bool _mineDataLoaded; // Tracks if API call completed
    MineStatus _mineStatus;
    /// <summary>
    /// Quantity of the mine's required tool. It is read from the inventory before each attempt and
    /// replaced by the server's count after a successful strike.
    /// </summary>
    int toolCount;

    void Awake()
    {
    }

    void Start()
    {
        Initialize();
    }

    /// <summary>
    /// GameObject.FindWithTag throws UnityException when the tag is not defined, so callers get
    /// null instead and keep a null transform.
    /// </summary>
    static GameObject SafeFindWithTag(string tag)
    {
        try
        {
            return GameObject.FindWithTag(tag);
        }
        catch (UnityException)
        {
            return null; // tag not defined on this project — safe fallback
        }
    }

    /// <summary>
    /// Caches the singletons, looks up the hero and ore wrapper and clears the mine-type flags. If
    /// the hero already stands in a mining location, it enters the world mine at once. _mineInfo
    /// and _mineDataLoaded are left as they were.
    /// </summary>
    public void Initialize()
    {
        worldProps = WorldProps.Instance;
        heroStats = HeroStats.Instance;
        uiManager = UIManager.Instance;
        HeroOccupations = global::HeroOccupations.Instance;
        
        // Tags may not exist on this project (Player / MiningOresWrapper) — use SafeFindWithTag
        GameObject heroObject = SafeFindWithTag("Player");
        _heroTransform = heroObject != null ? heroObject.transform : null;
        GameObject oresWrapperObject = SafeFindWithTag("MiningOresWrapper");
        _oresWrapper = oresWrapperObject != null ? oresWrapperObject.transform : null;

        _isMiningLocation = false;
        _isSpotMine = false;
        _isAreaMine = false;
        _currentlyMinedOre = null;

        if(WorldProps.Instance.heroIsInMiningLocation()) {
            UIManager.Instance.DisableMinimap();
            // The world mine comes from the World component on the object tagged "World", looked
            // up without the try/catch used above.
            _mineInfo = GameObject.FindWithTag("World").GetComponent<World>().GetMineInfo();
            EnterMine(_mineInfo, "World mine entered");   
        }
    }

    void OnEnable()
    {
        // Handlers are static-event subscriptions and are removed in OnDisable, so a disabled
        // controller stops reacting to mine entries and inventory changes.
        SpotMineCtrl.OnSpotMineEntered += spotMineEntered;
        SpotMineCtrl.OnMineOreSpotMine += mineOreSpotMine;
        AreaMine.OnMineEnter += areaMineEntered;
        HeroInventory.OnInventoryUpdated += OnInventoryChanged;
    }

    void OnDisable()
    {
        SpotMineCtrl.OnSpotMineEntered -= spotMineEntered;
        SpotMineCtrl.OnMineOreSpotMine -= mineOreSpotMine;
        AreaMine.OnMineEnter -= areaMineEntered;
        HeroInventory.OnInventoryUpdated -= OnInventoryChanged;
    }

    void InitializeToolCount()
    {
        // When the mine needs no tool, the count is 0, and CheckHasRequiredTool then skips its
        // test, so 0 does not block mining.
        ToolSO requiredTool = _mineInfo.GetTool();
        if (requiredTool != null)
        {
            toolCount = HeroInventory.Instance.GetItemQuantityByItemId(requiredTool.guid);
            Debug.Log($"<color=green>[MineCtrl] Initialized toolCount from local inventory: {toolCount}</color>");
        }
        else
        {
            toolCount = 0;
            Debug.Log($"<color=yellow>[MineCtrl] No tool required for this mine</color>");
        }
    }

    void OnInventoryChanged()
    {
        // Only update tool count if mine is initialized (don't override API data)
        if (_mineInfo == null || !_mineDataLoaded) return;

        // Only the field is refreshed. No event is raised, so listeners see the new count with the
        // next mine status update.
        int oldCount = toolCount;
        InitializeToolCount();

        if (toolCount != oldCount)
        {
            Debug.Log($"<color=cyan>[MineCtrl] Tool count changed: {oldCount} → {toolCount} (will be reflected after next mining action)</color>");
        }
    }

    /// <summary>
    /// The loaded flag is reset before the request so that mining is refused until this mine's
    /// response arrives. The tool count is read first so the load response can be compared against
    /// it.
    /// </summary>
    private void EnterMine (MineSO mineInfo, string mineTypeName)
    {
        _mineInfo = mineInfo;
        _isMiningLocation = true;
        _mineDataLoaded = false; // Reset - waiting for fresh API data
        InitializeToolCount();
        Debug.Log($"<color=cyan>[MineCtrl] {mineTypeName} - Mine: {_mineInfo.name}, toolCount (local): {toolCount}</color>");
        loadMineFromAPI();
    }

    /// <summary>
    /// _isAreaMine is left unchanged here; only the spot flag drives behaviour.
    /// </summary>
    private void spotMineEntered(MineSO mineInfo) {
        _isSpotMine = true;
        EnterMine(mineInfo, "spotMineEntered");
    }

    private void areaMineEntered(MineSO mineInfo) {
        // Clearing the spot flag makes the coming load spawn ore objects for this mine.
        _isAreaMine = true;
        _isSpotMine = false;
        EnterMine(mineInfo, "areaMineEntered");
    }

    /// <summary>
    /// Sends a GET with the mine id. A success parses the response and spawns ores. This is also
    /// called again from MineOreAtHeroPosition while data is not loaded.
    /// </summary>
    private void loadMineFromAPI () {

        Debug.Log($"<color=cyan>[MineCtrl] loadMineFromAPI - Mine: {_mineInfo.name} (ID: {_mineInfo.guid}), Required tool: {_mineInfo.GetTool()?.name}</color>");

        RequestHelper request = new RequestHelper {
            Uri = Globals.apiBasePath + "/mine/loadMine",
            Params = new Dictionary<string, string>() { { "id", _mineInfo.guid } },
            EnableDebug = true
        };

        RestClient.Get(request)
        .Then(res => {

            // Log raw API response
            Debug.Log("<color=cyan>=== RAW API RESPONSE (loadMine) ===</color>");
            Debug.Log(res.Text);
            Debug.Log("<color=cyan>=== END RAW API RESPONSE ===</color>");

        	initializeMineWithAPIResponse(res.Text);
        })
        .Catch(err => {
            // A failed load or an unreadable response leaves _mineDataLoaded false; the player is
            // told here, and the next attempt to mine loads the mine again.
            Debug.LogError("<color=red>[MineCtrl] Loading mine API error: " + (err?.Message ?? "Unknown error") + "</color>");
            uiManager.ShowWarningBubble("Mining failed.\nPlease try again.");
        });
    }

    /// <summary>
    /// Shared by the initial load and both regeneration requests. Mismatches against local data are
    /// only logged, never corrected. The flag is set before listeners are notified and ores are
    /// rebuilt.
    /// </summary>
    private void initializeMineWithAPIResponse (string responseText) {
        var response = JsonConvert.DeserializeObject<LoadMineResponse>(responseText);

        _mineStatus = response.mineStatus;
        HeroDataMining heroData = response.heroData;

        // Log parsed response details
        Debug.Log("<color=cyan>=== PARSED API RESPONSE DATA (loadMine) ===");
        Debug.Log($"  • mineStatus.total: {_mineStatus.total}");
        Debug.Log($"  • mineStatus.collected: {_mineStatus.collected}");
        Debug.Log($"  • response.ores.Count: {response.ores.Count}");
        Debug.Log($"  • heroData.toolCount: {heroData.toolCount} (API value - for verification)");
        Debug.Log($"  • Current toolCount (from local inventory): {toolCount}");
        Debug.Log($"  • heroData.occupationExp: {heroData.occupationExp}");
        Debug.Log($"  • heroData.occupationLevel: {heroData.occupationLevel}");
        Debug.Log("<color=cyan>=== END PARSED DATA ===</color>");

        if (heroData.toolCount != toolCount)
        {
            Debug.LogWarning($"⚠️ MISMATCH: API toolCount ({heroData.toolCount}) doesn't match local inventory ({toolCount})");
        }

        // For example, 12 ores against a total of 15 only logs a warning; all 12 ores are still
        // spawned.
        if (response.ores.Count != _mineStatus.total)
        {
            Debug.LogWarning($"⚠️ MISMATCH: API sent {response.ores.Count} ores but mineStatus.total is {_mineStatus.total}");
        }

        _mineDataLoaded = true;
        Debug.Log($"<color=green>[MineCtrl] ✓ Mine data loaded from API, _mineDataLoaded = true. toolCount was already set to {toolCount} from local inventory.</color>");

        OnMineStatusUpdated.Invoke(_mineStatus, heroData);

        // Spot mines keep their scene objects untouched.
        if (!_isSpotMine) {
            if (_oresWrapper == null)
            {
                Debug.LogError("_oresWrapper is null!");
                return;
            }

            // Unity destroys these at the end of the frame, so the old children still exist during
            // the rest of this frame alongside the new ones.
            foreach (Transform child in _oresWrapper) {
                Destroy(child.gameObject);
            }

            foreach (OreLoadedFromAPI o in response.ores) {
                createOre(o.id, o.x, o.y);
            }
        }

    }

    /// <summary>
    /// Instantiates the prefab before the item lookup and destroys it again when the id is unknown.
    /// Ores sit at integer x,y with z 0, which is the position GetOreAtHeroPosition compares
    /// against.
    /// </summary>
    private void createOre(string itemId, int x, int y) {
        Ore ore = Instantiate(_orePrefab, _oresWrapper);
        ItemSO itemInfo = worldProps.getItemById(itemId);
        
        if (itemInfo == null)
        {
            Debug.LogError($"[MineCtrl] Could not find item with ID: {itemId}");
            Destroy(ore.gameObject);
            return;
        }

        ore.name = itemInfo.name;
        ore.transform.position = new Vector3(x, y, 0);
        ore.Init(itemInfo);
    }

    /// <summary>
    /// Returns true only when a mineOre request was started, with no one-second delay. Checks run
    /// in order: mine set, data loaded (which also triggers a reload), tool present, then ore under
    /// the hero. Spot mines skip the last check.
    /// </summary>
    public bool MineOreAtHeroPosition (Vector2 heroPosition) {
        if (_mineInfo == null)
        {
            return false;
        }

        if (!_mineDataLoaded)
        {
            Debug.LogWarning("<color=yellow>[MineCtrl] Mining blocked - waiting for mine data (ores) to load from API</color>");
            uiManager.ShowWarningBubble("Loading mine data...\nPlease wait.");
            // Asked again, so that a load that failed does not block mining until the mine is
            // entered again.
            loadMineFromAPI();
            return false;
        }

        if (!CheckHasRequiredTool())
        {
            return false;
        }

        // Recorded before the ore lookup so effects still have a position when no ore object is
        // found.
        _lastMinedWorldPos = new Vector3(heroPosition.x, heroPosition.y, 0f);
        _currentlyMinedOre = GetOreAtHeroPosition(heroPosition);

        if (_currentlyMinedOre == null && !_isSpotMine)
        {
            return false;
        }

        MineOreAPIRequest(true);
        return true;
    }


    /// <summary>
    /// Unity's Vector2 == allows only a tiny tolerance. An ore at (3,4) matches a hero at (3,4) but
    /// not at (3.01,4), so the hero must stand on the ore's position.
    /// </summary>
    private GameObject GetOreAtHeroPosition(Vector2 heroPosition) {
        if (_oresWrapper != null) {
            foreach (Transform child in _oresWrapper) {
                if ((Vector2)child.position == heroPosition) {
                    return child.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Refreshes toolCount from the inventory each time. On refusal it shows a warning and raises
    /// OnOreMined, so callers only need to return.
    /// </summary>
    private bool CheckHasRequiredTool()
    {

        ToolSO requiredTool = _mineInfo.GetTool();
        if (requiredTool != null) {
            toolCount = HeroInventory.Instance.GetItemQuantityByItemId(requiredTool.guid);

            if (toolCount <= 0) {
                string toolName = requiredTool.name;

                Debug.LogWarning($"<color=red>[MineCtrl] Mining BLOCKED - no {toolName}</color>");
                Debug.LogWarning($"  • toolCount: {toolCount}");
                Debug.LogWarning($"  • Required tool: {toolName} (ID: {requiredTool.guid})");
                Debug.LogWarning($"  • Mine: {_mineInfo.name} (ID: {_mineInfo.guid})");

                uiManager.ShowWarningBubble($"Can't mine.\nYou need a {toolName}.");

                OnOreMined(); // To enable the mining again. Should not be right to call an event to do something like this.
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Entry point for striking a given ore. A null ore keeps the previous _lastMinedWorldPos.
    /// Unlike MineOreAtHeroPosition, it does not check whether mine data has loaded.
    /// </summary>
    public void MineOre(GameObject minedOre) {
        if (!CheckHasRequiredTool())
        {
            return;
        }

        _currentlyMinedOre = minedOre;
        if (_currentlyMinedOre != null) {
            _lastMinedWorldPos = _currentlyMinedOre.transform.position;
        }
        StartCoroutine (mining());
    }


    void mineOreSpotMine() {
        Debug.Log($"mineOreSpotMine called - _isSpotMine: {_isSpotMine}, _mineInfo: {_mineInfo?.guid}");

        if (!CheckHasRequiredTool())
        {
            return;
        }

        Debug.Log($"<color=green>[MineCtrl] Tool check passed - toolCount: {toolCount}, starting mining...</color>");

        // Spot mines have no ore object, so the hero's position is used for effects.
        if (_heroTransform != null) {
            _lastMinedWorldPos = _heroTransform.position;
        }
        StartCoroutine (mining());
    }

    /// <summary>
    /// Waits one second, then sends the request; the false argument is only logged.
    /// </summary>
    private IEnumerator mining () {
        yield return new WaitForSeconds(1f);
        MineOreAPIRequest(false);
    }


    /// <summary>Resolves the world position for FX/loot, plays the tool sound and the pickaxe animation. Returns whether the server request should follow, the pickaxe animation duration in seconds (0 if animator is unavailable) and the FX position.</summary>
    private (bool success, float pickaxeDuration, Vector3 fxWorldPos) PrepareAndPlayMiningAnimation() {
        // Effect position order: the ore being mined, then the last recorded position, then the
        // hero, then the origin.
        Vector3 fxWorldPos = _currentlyMinedOre != null
            ? _currentlyMinedOre.transform.position
            : (_lastMinedWorldPos ?? (_heroTransform != null ? _heroTransform.position : Vector3.zero));

        // A mine that needs no tool plays no tool sound.
        AdHocSoundPlayer.Instance.PlaySound(_mineInfo.GetTool()?.GetSound(), 3, 0.5f);

        // Defaults to "right" when there is no Player-tagged object or it has no Character.
        string facingDirection = "right";
        GameObject heroGameObject = GameObject.FindGameObjectWithTag("Player");
        if (heroGameObject != null) {
            Character heroChar = heroGameObject.GetComponent<Character>();
            if (heroChar != null) {
                facingDirection = heroChar.GetFacing();
            }
        }

        float pickaxeDuration = 0f;
        // A duration of 0 makes the gain effects appear as soon as the server answers.
        if (_pickaxeAnimator != null && MiningPickaxeAnimator.Instance != null) {
            pickaxeDuration = MiningPickaxeAnimator.Instance.PlayMiningAnimation(fxWorldPos, facingDirection);
        }

        // If debug mode is enabled, skip API call and process mining locally
        if (useDebugMining) {
            // The debug coroutine raises OnOreMined itself. Returning false makes
            // MineOreAPIRequest stop before any request is sent.
            Debug.Log($"<color=yellow>[DEBUG MODE] Mining without server interaction</color>");
            StartCoroutine(ProcessDebugMiningAfterAnimation(pickaxeDuration, fxWorldPos));
            return (false, pickaxeDuration, fxWorldPos);
        }

        return (true, pickaxeDuration, fxWorldPos);
    }

    /// <summary>
    /// The parameter only appears in the log. The animation plays before the request, so even a
    /// refused strike shows a swing.
    /// </summary>
    private void MineOreAPIRequest(bool mineAtHeroPosition = false) {
        Debug.Log($"MineOreAPIRequest - _currentlyMinedOre: {_currentlyMinedOre}, _isSpotMine: {_isSpotMine}, mineAtHeroPosition: {mineAtHeroPosition}");

        if (_mineInfo == null )
        {
            uiManager.ShowWarningBubble($"Can't mine.\nNot in a mining location...");

            OnOreMined(); // To enable the mining again. Should not be right to call an event to do something like this.
            return;
        }

        var (success, pickaxeDuration, fxWorldPos) = PrepareAndPlayMiningAnimation();

        if (!success) {
            return;
        }

        // Only the mine id is sent; the server picks what is mined, not the hero's position or ore
        // object.
        RequestHelper request = new RequestHelper {
            Uri = Globals.apiBasePath + "/mine/mineOre",
            Params = new Dictionary<string, string>() { { "id", _mineInfo.guid } },
            EnableDebug = true
        };
        Debug.Log($"Mining in mine ID: {_mineInfo.guid} - _isSpotMine: {_isSpotMine}");

        RestClient.Post(request)
        .Then(res => {
            Debug.Log($"<color=yellow>=== RAW API RESPONSE (mineOre) ===</color>");
            Debug.Log(res.Text);
            Debug.Log($"<color=yellow>=== END RAW API RESPONSE ===</color>");

            MineOreResponse response = JsonConvert.DeserializeObject<MineOreResponse>(res.Text);

            if (response.success) {
                MinedOre mined = response.minedOre;
                ItemSO minedItem = WorldProps.Instance.getItemById(mined.id);
                string minedName = minedItem != null ? minedItem.name : "Unknown";

                // Log parsed response details
                Debug.Log($"<color=yellow>=== PARSED MINING RESPONSE ===</color>");
                Debug.Log($"  • Mined: {mined.amount}x {minedName} (ID: {mined.id})");
                Debug.Log($"  • Mined in full: {mined.minedInFull}");
                Debug.Log($"  • Mine status: {response.mineStatus.collected}/{response.mineStatus.total}");
                Debug.Log($"  • heroData.toolCount: {response.heroData.toolCount}");
                Debug.Log($"  • heroData.occupationExp: {response.heroData.occupationExp}");
                Debug.Log($"  • Exp gained: {response.expGained}, Stamina used: {response.staminaUsed}");
                Debug.Log($"<color=yellow>=== END PARSED DATA ===</color>");

                if(uiManager == null)
                {
                    Debug.LogError("uiManager NOT INITIALIZED...");
                };
                
                ProcessMiningSuccess(mined, minedItem, response);

                // Game state is applied at once by the call above, while the gain text, status
                // event and quest report wait for the pickaxe animation.
                StartCoroutine(ShowMiningVisualEffects(pickaxeDuration, mined.amount, minedName, minedItem, fxWorldPos, response.mineStatus, response.heroData));

            } else {
                Debug.Log("Could not mine. Error: " + response.errorMessage?.ToString());

                uiManager.ShowWarningBubble("Can't mine.\n"+response.errorMessage?.ToString());
                OnOreMined(); // To enable the mining again. Should not be right to call an event to do something like this.
                // The ore object is forgotten but not destroyed, so it stays in the scene.
                _currentlyMinedOre = null;
            }            
        })
        .Catch(err => {
            Debug.LogError("<color=red>[MineCtrl] Mining API error: " + (err?.Message ?? "Unknown error") + "</color>");
            uiManager.ShowWarningBubble("Mining failed.\nPlease try again.");

            OnOreMined(); // To enable the mining again. Should not be right to call an event to do something like this.
        });
    }
    
    /// <summary>
    /// Processes successful mining by updating game state based on API response
    /// </summary>
    private void ProcessMiningSuccess(MinedOre mined, ItemSO minedItem, MineOreResponse response) {
        // A partial strike (minedInFull false) leaves the ore in place for another hit. Spot mines
        // never destroy here.
        if (!_isSpotMine && mined.minedInFull) {
            Destroy(_currentlyMinedOre);
            _currentlyMinedOre = null;
        }

        OccupationSO occupation = _mineInfo.GetOccupation();
        if (occupation != null) {
            // The server's total experience replaces the local value rather than being added to
            // it.
            HeroOccupations.setOccupationExp(occupation.guid, response.heroData.occupationExp);
        }

        // Apply inventory changes from API instead of local calculation
        if (response.inventoryChanges != null && response.inventoryChanges.Count > 0) {
            Debug.Log("<color=cyan>[MineCtrl] Applying inventory changes from API:</color>");
            foreach (var change in response.inventoryChanges) {
                ItemSO item = WorldProps.Instance.getItemById(change.Key);
                string itemName = item != null ? item.name : change.Key;
                // A change of 3 logs "+3", -1 logs "-1" and 0 logs "0".
                string sign = change.Value > 0 ? $"+{change.Value}" : change.Value.ToString();
                Debug.Log($"  • {sign}x {itemName} (ID: {change.Key})");
            }
            // Apply new item data to inventory
            Dictionary<string, HeroItem> itemDataToApply = new Dictionary<string, HeroItem>();
            // Only the mined ore gets full HeroItem data; other changes carry amounts only. When
            // inventoryChanges is empty, this item data is not applied either.
            if (response.minedOreHeroItem != null) {
                itemDataToApply[mined.id] = response.minedOreHeroItem;
                Debug.Log($"<color=green>[MineCtrl] Including new item data for {mined.id} (hero_item_id: {response.minedOreHeroItem.hero_item_id})</color>");
            }
            HeroInventory.Instance.BatchAmendInventoryByItemIds(response.inventoryChanges, itemDataToApply);
        }

        ToolSO tool = _mineInfo.GetTool();
        if (tool != null) {
            int oldToolCount = toolCount;
            // The server's tool count overwrites the count read from the inventory.
            toolCount = response.heroData.toolCount;

            if (response.toolUsageInfo != null) {
                Debug.Log($"<color=yellow>[MineCtrl] Tool usage:</color>");
                Debug.Log($"  • Tool: {tool.name}");
                Debug.Log($"  • Count: {oldToolCount} → {toolCount}");
                Debug.Log($"  • Tool consumed: {response.toolUsageInfo.toolConsumed}");
                Debug.Log($"  • Durability remaining: {response.toolUsageInfo.durabilityRemaining}");
            }
        }

        // Baggage is set to the server's absolute value. Stamina is lowered by the amount used (2
        // used gives an increment of -2), and experience is raised by the gain.
        heroStats.updateNumericStat("baggage_taken", response.heroData.baggageTaken);
        heroStats.incrementNumericStat("stamina", -1 * response.staminaUsed);
        heroStats.incrementNumericStat("experience", response.expGained);

        if(response.occupationLevelUp != null) {
            Debug.Log("!!!!!!!!! occupationLevelUp : "+response.occupationLevelUp.name+", lvl: "+response.occupationLevelUp.level);
            // Prefers the mine's occupation name over the name the server sent.
            string occupationName = _mineInfo.GetOccupation() != null ? _mineInfo.GetOccupation().name : response.occupationLevelUp.name;
            _popupManager.AddLevelUpPopup("Gained new level as " + occupationName + ":", response.occupationLevelUp.level.ToString());
        }

        OnOreMined(); // To enable the mining again. Should not be right to call an event to do something like this.
    }

    /// <summary>
    /// Posts the regeneration and handles the reply like a mine load, without checking a success
    /// flag. Errors only reach the log.
    /// </summary>
    public void RegenerateOres(){
        Debug.Log("regenerateOres!!!!");
        RequestHelper request = new RequestHelper {
            Uri = Globals.apiBasePath + "/mine/regenerateOres",
            Params = new Dictionary<string, string>() { { "id" , _mineInfo.guid } },
            EnableDebug = true
        };

        RestClient.Post(request)
        .Then(res => {
            Debug.Log("Response: " + res.Text);
            this.initializeMineWithAPIResponse(res.Text);
        })
        .Catch(err => Debug.Log(err.Message));
    }

    /// <summary>
    /// The two parameters are not read. On success, the MM stat is set to the server's new_mm and
    /// the same text is parsed again as a full mine load. On failure a popup shows the server
    /// message.
    /// </summary>
    public void RegenerateOresForMMConfirmed(object nothing, object nothing2) {
        Debug.Log("regenerateOresForMMConfirmed!!!!");
        RequestHelper request = new RequestHelper {
            Uri = Globals.apiBasePath + "/mine/regenerateOresForMM",
            Params = new Dictionary<string, string>() { { "id" , _mineInfo.guid } },
            EnableDebug = true
        };

        RestClient.Post(request)
        .Then(res => {
            Debug.Log("Response: " + res.Text);

            var response = JsonConvert.DeserializeObject<LoadMineResponse>(res.Text);
            if (response.success) {
                HeroStats.Instance.updateNumericStat("MM", response.new_mm);
                this.initializeMineWithAPIResponse(res.Text);
            } else {
                _popupManager.AddGenericSmallPopup("Regeneration Failed", response.errorMessage?.ToString() ?? "Unknown error", null);
            }
        })
        .Catch(err => Debug.Log(err.Message));
    }

    /// <summary>
    /// Posts the mine's occupation id. On success it builds level-1 data locally (experience 1,
    /// next level at 100, current local tool count) instead of reading it from the response.
    /// Default request params are cleared whether or not it succeeded.
    /// </summary>
    public void LearnOccupationConfirmed(object nothing, object nothing2) {
        Debug.Log("learnOccupationConfirmed !!!!!!!!!!!!");
        RequestHelper request = new RequestHelper {
            Uri = Globals.apiBasePath + "/hero/learnOccupation",
            Params = new Dictionary<string, string>() { { "occupation_id" , _mineInfo.GetOccupation().guid.ToString()} },
            EnableDebug = true
        };

        RestClient.Post(request)
        .Then(res => {
            Debug.Log(res.Text);

            var response = JsonConvert.DeserializeObject<LearnOccupationResponse>(res.Text);
            if (response.success) {
                Debug.Log("SUCCESS: you've learned the occupation "+_mineInfo.GetOccupation().name);
                _popupManager.AddLevelUpPopup("Gained new level as " + _mineInfo.GetOccupation().name + ":", "1");

                HeroDataMining newHeroDataMining = new HeroDataMining();
                
                newHeroDataMining.occupationExp = 1;
                newHeroDataMining.occupationLevel = 1;
                newHeroDataMining.occupationExpNextLevel = 100;
                newHeroDataMining.toolCount = toolCount;      

                Debug.Log("1");
                HeroOccupations.setOccupationExp(_mineInfo.GetOccupation().guid, 1);
                Debug.Log("2");
                OnMineStatusUpdated(_mineStatus, newHeroDataMining);

            } else {
                Debug.Log("ERROR: "+response.message);
            }

            RestClient.ClearDefaultParams();
        })
        .Catch(err => Debug.Log(err.Message));
    }

    // Debug mining - process mining after pickaxe animation completes
    private IEnumerator ProcessDebugMiningAfterAnimation(float pickaxeDuration, Vector3 fxWorldPos) {
        // Wait for pickaxe animation to complete
        if (pickaxeDuration > 0f) {
            yield return new WaitForSeconds(pickaxeDuration);
        }

        // Create a mock item for FX and inventory updates
        ItemSO mockItem = null;
        // The item is chosen in order: the debug id, then the mined ore's item, then only the
        // mine's name. With no item, the fly effect and quest report are skipped.
        string mockName = "Unknown";
        
        // Try to get item from debug item ID
        if (!string.IsNullOrEmpty(debugMineItemId)) {
            mockItem = WorldProps.Instance.getItemById(debugMineItemId);
            if (mockItem != null) {
                mockName = mockItem.name;
            }
        }
        
        // If no debug item ID, try to get from mined ore
        if (mockItem == null && _currentlyMinedOre != null) {
            Ore oreComponent = _currentlyMinedOre.GetComponent<Ore>();
            if (oreComponent != null) {
                mockItem = oreComponent.GetItemSO();
                mockName = mockItem != null ? mockItem.name : "Unknown";
            }
        }
        
        // As last resort, use mine info
        if (mockItem == null && _mineInfo != null) {
            mockName = _mineInfo.name;
        }

        // The same amount is used every time, whatever the ore.
        int mockAmount = debugMineAmount;
        Debug.Log($"<color=yellow>[DEBUG MODE] Mined: {mockAmount} {mockName}</color>");

        // Show visual effects (same as normal mining)
        if (DamageTextSpawner.Instance != null) {
            DamageTextSpawner.Instance.SpawnCustomText(
                "+" + mockAmount.ToString() + " " + mockName,
                fxWorldPos, _miningGainTextColor);
        }

        if (InventoryFlyFxSpawner.Instance != null && mockItem != null && mockItem.image != null) {
            InventoryFlyFxSpawner.Instance.Fly(mockItem.image, fxWorldPos, mockAmount);
        }

        // Destroy ore if mining in location mode
        if (!_isSpotMine && _currentlyMinedOre != null) {
            // Unlike a server strike, the ore is always removed, since there is no minedInFull
            // value to check.
            Destroy(_currentlyMinedOre);
            _currentlyMinedOre = null;
        }

        // Notify that ore was mined (this will enable mining input again)
        OnOreMined();

        // Report to quest system if applicable
        if (mockItem != null && QuestTracker.Instance != null && 
            QuestTracker.Instance.IsItemBeingTrackedForGather(mockItem)) {
            // Quest progress is counted even though no item was added to the inventory.
            QuestTracker.Instance.ReportObjectiveProgress(mockItem, mockAmount);
        }

        Debug.Log($"<color=yellow>[DEBUG MODE] Mining visual effects complete (no server updates)</color>");
    }

    /// <summary>
    /// Runs after ProcessMiningSuccess has already changed state. A strike of 2 gives "+2 "
    /// followed by the item name, then the status event and a quest report when the item is
    /// tracked.
    /// </summary>
    private IEnumerator ShowMiningVisualEffects(float pickaxeDuration, int minedAmount, string minedName, ItemSO minedItem, Vector3 fxWorldPos, MineStatus mineStatus, HeroDataMining heroData) {
        if (pickaxeDuration > 0f) {
            yield return new WaitForSeconds(pickaxeDuration);
        }

        if (DamageTextSpawner.Instance != null) {
            DamageTextSpawner.Instance.SpawnCustomText(
                "+" + minedAmount.ToString() + " " + minedName,
                fxWorldPos, _miningGainTextColor);
        }

        if (InventoryFlyFxSpawner.Instance != null && minedItem != null && minedItem.image != null) {
            InventoryFlyFxSpawner.Instance.Fly(minedItem.image, fxWorldPos, minedAmount);
        }

        // Listeners get the mine status and hero data from this strike's response, not from the
        // earlier load.
        OnMineStatusUpdated(mineStatus, heroData);

        if (minedItem != null && QuestTracker.Instance != null &&
            QuestTracker.Instance.IsItemBeingTrackedForGather(minedItem)) {
            QuestTracker.Instance.ReportObjectiveProgress(minedItem, minedAmount);
        }
    }
}
