/*
 * Supplies game-wide lookups of ScriptableObject data and scene objects. WorldProps is an eagerly
 * created singleton whose constructor loads items, characters, monsters, occupations and world
 * configs from Resources once. World questions go first to WorldConfigSO assets keyed by a ushort
 * ID and fall back to the obsolete enum-keyed tables when no configs loaded or the ID is absent.
 * Scene lookups cache location GameObjects by guid under a tagged wrapper, and server-set flags
 * for underground, interior and minimap state read false until set.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

// OBSOLETE: Use WorldConfigSO ScriptableObjects instead of this enum
[System.Obsolete("Use WorldConfigSO ScriptableObjects instead. This class is kept only for backward compatibility.")]
public static class WorldMiningLocations
{
    /// <summary>
    /// Mining flag per enum world, consulted only when a world ID has no WorldConfigSO.
    /// </summary>
    public static Dictionary<WorldName, bool> MiningLocations = new Dictionary<WorldName, bool> {
        { WorldName.NaggaroesLanding, false },
        { WorldName.CaveNaggaroeLevel1, true },
        { WorldName.WaterwayRoomNaggaroe, false },
        { WorldName.SouthYobos, false },
        { WorldName.YobosMine, true },
        { WorldName.CaveYobosLevel1, true },
        { WorldName.CaveYobosLevel2, false },
        { WorldName.FairyCove, false },
        { WorldName.FairyCaveLevel1, false },
        { WorldName.FairyCaveLevel2, false },
    };
}

// OBSOLETE: Use WorldConfigSO ScriptableObjects instead of this enum
[System.Obsolete("Use WorldConfigSO ScriptableObjects instead. This class is kept only for backward compatibility.")]
public static class WorldMinimapConfig
{
    /// <summary>
    /// Minimap camera vector per enum world, read only as a fallback by GetMinimapCameraSettings.
    /// </summary>
    public static Dictionary<WorldName, Vector3> MinimapCameraSettings = new Dictionary<WorldName, Vector3> {
        { WorldName.NaggaroesLanding, new Vector3(70f, 13f, 131f) },
        { WorldName.CaveNaggaroeLevel1, new Vector3(100f, 100f, 100f) },
        { WorldName.WaterwayRoomNaggaroe, new Vector3(100f, 100f, 100f) },
        { WorldName.SouthYobos, new Vector3(56.2f, -30.5f, 105.2f) },
        { WorldName.YobosMine, new Vector3(100f, 100f, 100f) },
        { WorldName.CaveYobosLevel1, new Vector3(100f, 100f, 100f) },
        { WorldName.CaveYobosLevel2, new Vector3(100f, 100f, 100f) },
        { WorldName.FairyCove, new Vector3(100f, 100f, 100f) },
        { WorldName.FairyCaveLevel1, new Vector3(100f, 100f, 100f) },
        { WorldName.FairyCaveLevel2, new Vector3(100f, 100f, 100f) },
    };
}

public class WorldProps
{
    private ItemSO[] items;

    // characters
    private CharacterSO[] NPCs;
    private CharacterSO[] casualNPCs;
    private CharacterSO[] heroCharacters;
    private CharacterSO[] characters;
    private MonstrumSO[] monstra;
    
    // occupations - for dialog purposes
    private Dictionary<string, OccupationSO> occupations = new Dictionary<string, OccupationSO>();
    
    /// <summary>
    /// Tagged parent of the location objects in the current scene.
    /// </summary>
    private GameObject _cachedLocationsWrapper;
    /// <summary>
    /// Location guid to scene GameObject; null means not yet built or invalidated.
    /// </summary>
    private Dictionary<string, GameObject> _cachedLocations;

    private static readonly WorldProps instance = new WorldProps();
    
    // World configuration system
    private Dictionary<ushort, WorldConfigSO> worldConfigs = new Dictionary<ushort, WorldConfigSO>();
    /// <summary>
    /// Cleared by loadWorldConfigs when no config assets exist, which routes every world lookup to
    /// the enum tables.
    /// </summary>
    private bool useNewWorldSystem = true; // Set to false to always use the old system
    private string _serverStartTimestamp;
    
    // World type flags
    private bool _isCurrentWorldUnderground;
    /// <summary>
    /// Each world-type flag has a paired checked flag; until its setter runs, the getter returns
    /// false whatever the value field holds.
    /// </summary>
    private bool _hasCheckedUndergroundStatus;
    
    private bool _isCurrentWorldInterior;
    private bool _hasCheckedInteriorStatus;
    
    private bool _isMinimapDisabledForCurrentWorld;
    private bool _hasCheckedMinimapDisabledStatus;

    /// <summary>
    /// Loads every asset set once, when the static instance is initialized, and never again.
    /// </summary>
    private WorldProps() {
        loadAllItems();
        loadAllNPCs();
        loadCasualNPCs();
        loadMonstra();
        loadHeroCharacters();
        loadOccupations();
        loadWorldConfigs();
    }
    
    public void SetServerStartTimestamp(string serverStartTimestamp) {
        _serverStartTimestamp = serverStartTimestamp;
    }

    /// <summary>
    /// Marks the flag as known, so IsHeroWorldUnderground stops defaulting to false.
    /// </summary>
    public void SetUndergroundStatus(bool isUnderground) {
        _isCurrentWorldUnderground = isUnderground;
        _hasCheckedUndergroundStatus = true;
    }

    public void SetInteriorStatus(bool isInterior) {
        _isCurrentWorldInterior = isInterior;
        _hasCheckedInteriorStatus = true;
    }

    public void SetMinimapDisabledStatus(bool isMinimapDisabled) {
        _isMinimapDisabledForCurrentWorld = isMinimapDisabled;
        _hasCheckedMinimapDisabledStatus = true;
    }

    public string GetServerStartTimestamp() {
        return _serverStartTimestamp;
    }

    private void loadAllItems() {
        items = Resources.LoadAll<ItemSO>("ScriptableObjects/Items");
    }

    private void loadAllCharacters() {
        characters = Resources.LoadAll<CharacterSO>("ScriptableObjects/Characters");
    }

    private void loadAllNPCs() {
        NPCs = Resources.LoadAll<CharacterSO>("ScriptableObjects/Characters/NPCs");
    }

    private void loadCasualNPCs() {
        casualNPCs = Resources.LoadAll<CharacterSO>("ScriptableObjects/Characters/NPCs/Casual");
    }

    private void loadMonstra() {
        monstra = Resources.LoadAll<MonstrumSO>("ScriptableObjects/Characters/NPCs/Enemies/Monstra");
    }
    
    private void loadHeroCharacters() {
        heroCharacters = Resources.LoadAll<CharacterSO>("ScriptableObjects/Characters/Heroes");
    }
    
    private void loadOccupations() {
        // Guids must be unique: Dictionary.Add throws on a repeat, unlike world configs, where
        // duplicates are skipped.
        var occupationSos = Resources.LoadAll<OccupationSO>("ScriptableObjects/Occupations");
        foreach (var occupationSo in occupationSos) {
            occupations.Add(occupationSo.guid, occupationSo);
        }
    }

    private void loadWorldConfigs() {
        WorldConfigSO[] configs = Resources.LoadAll<WorldConfigSO>("ScriptableObjects/Worlds");
        
        // With no config assets at all, the enum system handles every world lookup for the
        // session.
        if (configs.Length == 0) {
            Debug.LogWarning("[WorldProps] No WorldConfigSO assets found! Falling back to old enum system. " +
                           "Use Tools > Dragon Lords > World Creator to create world configs.");
            useNewWorldSystem = false;
            return;
        }
        
        foreach (WorldConfigSO config in configs) {
            // On duplicate IDs the first asset returned by LoadAll wins, and later ones are logged
            // and skipped.
            if (worldConfigs.ContainsKey(config.worldId)) {
                Debug.LogError($"[WorldProps] Duplicate world ID {config.worldId}! " + 
                             $"'{worldConfigs[config.worldId].worldName}' and '{config.worldName}' have the same ID. " +
                             $"Using first one encountered.");
                continue;
            }
            
            worldConfigs.Add(config.worldId, config);
        }
        
        Debug.Log($"[WorldProps] Loaded {worldConfigs.Count} world configurations dynamically.");
    }

    // Get world config by ID
    public WorldConfigSO GetWorldConfig(ushort worldId) {
        if (worldConfigs.TryGetValue(worldId, out WorldConfigSO config)) {
            return config;
        }
        return null;
    }

    // Get world config by scene name (useful for migration)
    public WorldConfigSO GetWorldConfigBySceneName(string sceneName) {
        // Linear scan returning the first config whose sceneName matches exactly, or null.
        foreach (WorldConfigSO config in worldConfigs.Values) {
            if (config.sceneName == sceneName) {
                return config;
            }
        }
        return null;
    }

    // Get all configured worlds
    public WorldConfigSO[] GetAllWorldConfigs() {
        // ToArray builds a new array, so callers can't alter the dictionary through it.
        return worldConfigs.Values.ToArray();
    }

    public static WorldProps Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Returns the loaded array itself, not a copy.
    /// </summary>
    public ItemSO[] getAllItems() {
        return items;
    }

    public string getSceneNameByHeroWorld() {
        var heroesWorldId = HeroStats.Instance.GetCurrentWorldId();
        Debug.Log("HeroStats.Instance.GetCurrentWorldId(): " + heroesWorldId);
        
        // Try new system first
        if (useNewWorldSystem && worldConfigs.TryGetValue((ushort)heroesWorldId, out WorldConfigSO config)) {
            Debug.Log($"[WorldProps] Scene name for world {heroesWorldId}: {config.sceneName} (from WorldConfigSO)");
            return config.sceneName;
        }
        
        // Fallback to old system
        string sceneName = System.Enum.GetName(typeof(WorldName), heroesWorldId);
        // An ID found in neither system is logged and mapped to the SouthYobos scene.
        if (string.IsNullOrEmpty(sceneName)) {
            Debug.LogError($"[WorldProps] Failed to get scene name for world ID: {heroesWorldId}. Not found in WorldConfigs or enum.");
            return "SouthYobos"; // default fallback
        }
        
        Debug.Log($"[WorldProps] Scene name for world {heroesWorldId}: {sceneName} (from old enum - consider migrating to WorldConfigSO)");
        return sceneName;
    }
    
    public bool heroIsInMiningLocation() {
        // checked makes an ID outside 0 to 65535 throw OverflowException instead of wrapping to
        // another world.
        var heroesWorldId = checked((ushort)HeroStats.Instance.GetCurrentWorldId());
        
        // Try new system first
        if (useNewWorldSystem && worldConfigs.TryGetValue(heroesWorldId, out WorldConfigSO config)) {
            return config.isMiningLocation;
        }
        
        // Fallback to old system
        if (System.Enum.IsDefined(typeof(WorldName), heroesWorldId)) {
            WorldName worldName = (WorldName)heroesWorldId;
            if (WorldMiningLocations.MiningLocations.TryGetValue(worldName, out bool isMiningLocation)) {
                return isMiningLocation;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Takes the world ID as an argument, unlike the hero-based lookups above.
    /// </summary>
    public Vector3 GetMinimapCameraSettings(ushort worldId) {
        // Try new system first
        if (useNewWorldSystem && worldConfigs.TryGetValue(worldId, out WorldConfigSO config)) {
            return config.minimapCameraSettings;
        }
        
        // Fallback to old system
        if (System.Enum.IsDefined(typeof(WorldName), worldId)) {
            WorldName worldName = (WorldName)worldId;
            if (WorldMinimapConfig.MinimapCameraSettings.TryGetValue(worldName, out Vector3 cameraSettings)) {
                return cameraSettings;
            }
        }
        // Same vector the obsolete table gives most worlds, returned for unknown IDs.
        return new Vector3(100f, 100f, 100f);
    }

    /// <summary>
    /// Checks if the current world is underground (cave). Returns the cached value from server data.
    /// </summary>
    public bool IsHeroWorldUnderground() {
        if (!_hasCheckedUndergroundStatus) {
            return false;
        }
        return _isCurrentWorldUnderground;
    }

    /// <summary>
    /// Checks if the current world is an interior (house/building). Returns the cached value from server data.
    /// </summary>
    public bool IsHeroWorldInterior()
    {
        if (!_hasCheckedInteriorStatus) {
            return false;
        }
        return _isCurrentWorldInterior;
    }
    
    /// <summary>
    /// Checks if the minimap is disabled for the current world. Returns the cached value from server data.
    /// </summary>
    public bool IsMinimapDisabled() {
        if (!_hasCheckedMinimapDisabledStatus) {
            return false;
        }
        return _isMinimapDisabledForCurrentWorld;
    }

    // --- getters ---

    public ItemSO getItemById(string guid) {
        // Linear search by guid over the loaded items, first match or null; getNPCById and
        // getMonstrumById follow the same pattern.
        foreach (var itemSo in items) {
            if (itemSo.guid == guid) {
                return itemSo;
            }
        }

        return null;
    }

    public CharacterSO getNPCById(string guid) {
        foreach (var npcSo in NPCs) {
            if (npcSo.guid == guid) {
                return npcSo;
            }
        }

        return null;
    }

    public MonstrumSO getMonstrumById(string guid) {
        foreach (var monstrumSo in monstra) {
            if (monstrumSo.guid == guid) {
                return monstrumSo;
            }
        }

        return null;
    }

    public CharacterSO[] GetAllCasualNPCs() {
        return casualNPCs;
    }

    public HeroSO getHeroCharacterByRaceId(int raceId) {
        // Race IDs 1 to 6 each map to one fixed hero guid; other IDs take the default arm.
        string guid = raceId switch {
            1 => "8b8ce714-baf4-42c5-bdea-c55b217ea80c",
            2 => "6b114af9-87df-4343-9879-94d552839ccf",
            3 => "63b003a7-463b-494f-97a6-ba3f6f9c58e2",
            4 => "7549749c-072e-439c-b016-eccce8043bdb",
            5 => "29d4d445-d965-4d4d-9e4d-8f04724fff4a",
            6 => "110c4dbc-cd16-473d-bf4c-614556bd4f5c",
            _ => ""
        };

        // foreach casts each loaded CharacterSO to HeroSO, so every asset in the Heroes folder
        // must be a HeroSO or the loop throws InvalidCastException.
        foreach (HeroSO characterSo in heroCharacters) {
            if (characterSo.guid == guid) {
                return characterSo;
            }
        }

        return null;
    }

    public OccupationSO GetOccupation(string guid) {
        // The indexer throws KeyNotFoundException for a guid that was never loaded.
        return occupations[guid];
    }

    // --- getters ---

    private GameObject GetLocationsWrapper() {
        // Unity's null check also treats a destroyed wrapper as null, so after a scene change the
        // tag search runs again.
        if (_cachedLocationsWrapper == null) {
            _cachedLocationsWrapper = GameObject.FindWithTag("LocationsWrapper");
            if (_cachedLocationsWrapper == null) {
                Debug.LogError("LocationsWrapper not found in the scene.");
            }
        }

        return _cachedLocationsWrapper;
    }

    /// <summary>
    /// Builds a hashmap of location guid -> GameObject for O(1) lookup.
    /// </summary>
    private void BuildLocationCache() {
        // A fresh dictionary is assigned even when the wrapper is missing, leaving an empty cache
        // rather than null.
        _cachedLocations = new Dictionary<string, GameObject>();
        GameObject wrapper = GetLocationsWrapper();
        if (wrapper == null) {
            return;
        }

        // Only direct children of the wrapper are indexed; children without a Location component
        // or a guid are skipped.
        foreach (Transform child in wrapper.transform) {
            Location locationComponent = child.GetComponent<Location>();
            if (locationComponent == null) {
                continue;
            }

            LocationSO locationSo = locationComponent.locationSO;
            if (locationSo != null && !string.IsNullOrEmpty(locationSo.guid)) {
                // On a repeated guid the first child keeps the slot and the later one is only
                // logged.
                if (_cachedLocations.ContainsKey(locationSo.guid)) {
                    Debug.LogWarning($"Duplicate location guid found: {locationSo.guid} ({locationSo.name})");
                }
                else {
                    _cachedLocations[locationSo.guid] = child.gameObject;
                }
            }
        }
        
        Debug.Log($"[WorldProps] Built location cache with {_cachedLocations.Count} locations.");
    }
    
    /// <summary>
    /// Invalidates the location cache, forcing a rebuild on next lookup.
    /// Call this when locations are added/removed from the scene.
    /// </summary>
    public void InvalidateLocationCache() {
        // GetLocationBySO and IsAtBuildingLocation both rebuild when this is null.
        _cachedLocations = null;
    }
    
    /// <summary>
    /// Reinitializes all caches. Should be called when switching scenes/worlds
    /// to ensure caches point to objects in the current active scene.
    /// </summary>
    public void ReinitializeCache() {
        // Clearing the wrapper too forces a fresh tag search on the next build.
        _cachedLocationsWrapper = null;
        _cachedLocations = null;
        Debug.Log("[WorldProps] Cache reinitialized for new world");
    }

    /// <summary>
    /// Finds a location GameObject in the current scene using O(1) hashmap lookup.
    /// </summary>
    [CanBeNull]
    public static GameObject GetLocationBySO(LocationSO locationSO) {
        // Build cache on first access, and again once the scene it indexed is gone
        if (Instance._cachedLocations == null || Instance._cachedLocationsWrapper == null) {
            Instance.BuildLocationCache();
        }

        // locationSO must be non-null; its guid is read directly.
        if (Instance._cachedLocations != null && Instance._cachedLocations.TryGetValue(locationSO.guid, out GameObject locationObj)) {
            return locationObj;
        }

        Debug.LogWarning($"Location '{locationSO.name}' not found in the scene.");
        return null;
    }

    [CanBeNull]
    public static GameObject GetAreaMineBySO(MineSO mineSO) {
        // A null MineSO is logged as an error and yields null before any scene search.
        if(mineSO == null) {
            Debug.LogError("MineSO is null, cannot find area mine.");
            return null;
        }
        
        // The true argument includes inactive objects; the first mine whose MineSO guid matches is
        // returned.
        AreaMine[] areaMines = Object.FindObjectsOfType<AreaMine>(true);
        foreach (AreaMine areaMine in areaMines) {
            MineSO mine = areaMine.GetMineInfo();
            if(mine != null && mine.guid == mineSO.guid) {
                return areaMine.gameObject;
            }
        }
        
        Debug.LogWarning($"Area mine '{mineSO.name}' not found in the scene.");
        return null;
    }
    
    [CanBeNull]
    public static GameObject GetSceneNPCBySO(QuestNPCSO target) {
        // Matches by asset reference rather than guid, includes inactive NPCs, and returns null
        // without logging on a miss.
        WorldNPC[] worldNPCs = Object.FindObjectsOfType<WorldNPC>(true);
        foreach (WorldNPC worldNPC in worldNPCs) {
            if (worldNPC.questNpcSO == target) {
                return worldNPC.gameObject;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Checks if the given world coordinates are at a building location (store/guild).
    /// Mining spots are excluded - you can place items on mining spots.
    /// </summary>
    public static bool IsAtBuildingLocation(int x, int y) {
        // Unlike GetLocationBySO, this rebuilds only when the cache is null, not when the wrapper
        // was destroyed.
        if (Instance._cachedLocations == null) {
            Instance.BuildLocationCache();
        }

        if (Instance._cachedLocations != null) {
            foreach (GameObject locObj in Instance._cachedLocations.Values) {
                if (locObj != null && locObj.activeInHierarchy) {
                    // Positions are rounded to whole tiles before comparing: a location at (3.4,
                    // -1.6) matches x 3, y -2.
                    int locX = Mathf.RoundToInt(locObj.transform.position.x);
                    int locY = Mathf.RoundToInt(locObj.transform.position.y);
                    if (x == locX && y == locY) {
                        // The first active location on the tile decides the answer; inactive ones
                        // are ignored.
                        if (locObj.GetComponent<AreaMine>() != null || locObj.GetComponent<SpotMine>() != null) {
                            return false;
                        }
                        return true;
                    }
                }
            }
        }

        return false;
    }

}
