/*
 * Resolves a WorldConfigSO for the active scene and, in Awake, copies its underground, interior
 * and minimap-disabled flags into the WorldProps singleton, writing false for each when no config
 * is found. The resolved config is cached in _config, and the inspector reference takes priority
 * over the scene-name lookup. Start then sets the REST client's Authorization header and touches
 * HeroInventory.Instance. It also adds any missing helper components to the object tagged
 * LocationsWrapper and hides the renderer of the Grid/HiddenCollision tilemap. The other getters
 * return the inspector data as stored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

/// <summary>
/// An order of -100 runs this component's Awake and Start ahead of default-order (0) scripts, so
/// the WorldProps flags are already written when their Awake runs.
/// </summary>
[DefaultExecutionOrder(-100)]
public class World : MonoBehaviour {
    [SerializeField] int _NPCSpawnCount = 20;

    [Header("Scene-Specific Configuration")]
    [SerializeField] string _worldName;
    [SerializeField] MineSO _mine;
    [SerializeField] List<WorldEnemyData> _worldEnemies; 
    [SerializeField] List<WorldNPCSpawnData> _casualNPCs;
    [SerializeField] GameObject _locationMarkerPrefab;
    
    [Header("World Configuration (Optional - overrides WorldConfigSO if set)")]
    [Tooltip("Optional: Reference to WorldConfigSO. If not set, will try to find by scene name.")]
    [SerializeField] WorldConfigSO _worldConfig;
    
    /// <summary>
    /// Cache for GetWorldConfig. It stays null when no config is found, so each later call repeats
    /// the scene-name lookup and logs the warning again.
    /// </summary>
    private WorldConfigSO _config;

    // Getters
    public string GetWorldName() { 
        // The name falls back in three steps: a non-empty config.worldName, then a non-empty
        // inspector _worldName, then the active scene's name. For example, with no config and an
        // empty _worldName, the result is the scene name.
        var config = GetWorldConfig();
        return (config != null && !string.IsNullOrEmpty(config.worldName)) 
            ? config.worldName 
            : (!string.IsNullOrEmpty(_worldName) ? _worldName : SceneManager.GetActiveScene().name);
    }

    public MineSO GetMineInfo() { return _mine; }
    public int GetNPCSpawnCount() { return _NPCSpawnCount; }
    public List<WorldEnemyData> GetEnemies() { return _worldEnemies; }
    public List<WorldNPCSpawnData> GetCasualNPCs() { return _casualNPCs; }
    
    // World property getters - now using WorldConfigSO
    public bool IsUndergroundWorld() { 
        var config = GetWorldConfig();
        // A missing config reads as false, the same value Awake writes into WorldProps in that
        // case.
        return config?.isUnderground ?? false;
    }
    public bool IsInteriorWorld() { 
        var config = GetWorldConfig();
        return config?.isInterior ?? false;
    }
    /// <summary>
    /// Reads the same flag as IsMinimapDisabled, so the two methods always return the same value.
    /// </summary>
    public bool IsMiniScene() { 
        var config = GetWorldConfig();
        return config?.isMinimapDisabled ?? false; // Mini scenes have minimap disabled
    }
    public bool IsMinimapDisabled() {
        var config = GetWorldConfig();
        return config?.isMinimapDisabled ?? false;
    }

    private WorldConfigSO GetWorldConfig() {
        if (_config != null) return _config;
        
        // Try to get from inspector first
        if (_worldConfig != null) {
            _config = _worldConfig;
            return _config;
        }
        
        // Auto-find by scene name
        string currentScene = SceneManager.GetActiveScene().name;
        // The lookup uses the active scene's name, not the name of the scene that holds this
        // component.
        _config = WorldProps.Instance.GetWorldConfigBySceneName(currentScene);
        
        if (_config == null) {
            Debug.LogWarning($"[World] No WorldConfigSO found for scene '{currentScene}'. World properties will use defaults.");
        }
        
        return _config;
    }

    private void Awake() {
        var worldProps = WorldProps.Instance;
        // All three WorldProps flags come from one source, either the config or the defaults, so
        // they are never mixed.
        var config = GetWorldConfig();
        
        if (config != null) {
            Debug.Log($"[World] Loading world '{config.worldName}' (ID: {config.worldId}) - Underground: {config.isUnderground}, Interior: {config.isInterior}, Minimap Disabled: {config.isMinimapDisabled}");
            
            // Set the world properties based on the configuration
            worldProps.SetUndergroundStatus(config.isUnderground);
            worldProps.SetInteriorStatus(config.isInterior);
            worldProps.SetMinimapDisabledStatus(config.isMinimapDisabled);
        } else {
            // Each flag is written explicitly as false, rather than left at whatever WorldProps
            // currently holds.
            Debug.LogWarning($"[World] Using default world properties for scene '{SceneManager.GetActiveScene().name}'");
            
            // Set default values
            worldProps.SetUndergroundStatus(false);
            worldProps.SetInteriorStatus(false);
            worldProps.SetMinimapDisabledStatus(false);
        }
    }
    /// <summary>
    /// Before HeroInventory is touched, copies the stored token string into the default headers of
    /// the RestClient library, so later requests through that client carry it.
    /// </summary>
    private void Start() {
        // Add authorization header to the default headers
        Proyecto26.RestClient.DefaultRequestHeaders["Authorization"] = PlayerPrefs.GetString("bearer_token");

        // if this is true, then the player will go straight to a saved map
        // other wise the HeroInventory will init first read on how the player is spawned
        _ = HeroInventory.Instance;

        int sceneCount = SceneManager.sceneCount;
        
        // FindWithTag returns null when no active object has the tag, and then the whole helper
        // setup is skipped.
        GameObject locationsWrapper = GameObject.FindWithTag("LocationsWrapper");
        if (locationsWrapper != null)
        {
            // Each helper is added only when it is missing, so a component already placed in the
            // scene keeps its settings and is never duplicated.
            if (locationsWrapper.GetComponent<CreateLocationMarkers>() == null)
            {
                // AddComponent runs the new component's Awake at once, so the prefab set through
                // reflection below arrives after its Awake but before its Start. If no private
                // field named markerPrefab exists, the null-conditional operator skips the
                // assignment without an error.
                CreateLocationMarkers createMarkers = locationsWrapper.AddComponent<CreateLocationMarkers>();
                
                // Assign the marker prefab from this script to the CreateLocationMarkers component
                if (_locationMarkerPrefab != null)
                {
                    // Use reflection to set the private field since it's SerializeField
                    typeof(CreateLocationMarkers)
                        .GetField("markerPrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        ?.SetValue(createMarkers, _locationMarkerPrefab);
                }
                else
                {
                    Debug.LogWarning("Location Marker Prefab not assigned in World script!");
                }
            }
            if (locationsWrapper.GetComponent<DisableGraphLights>() == null)
            {
                locationsWrapper.AddComponent<DisableGraphLights>();
            }
            if (locationsWrapper.GetComponent<DisableSpawnablePositions>() == null)
            {
                locationsWrapper.AddComponent<DisableSpawnablePositions>();
            }
            if (locationsWrapper.GetComponent<AnimateGraphLights>() == null)
            {
                locationsWrapper.AddComponent<AnimateGraphLights>();
            }
        }
        
        // Hide the collision display tilemap (the one with visual tile)
        HideCollisionTilemap();
    }
    
    /// <summary>
    /// Hides the HiddenCollision tilemap renderer using the TilemapRenderer component
    /// </summary>
    private void HideCollisionTilemap()
    {
        // transform.Find searches this object's hierarchy by path (child Grid, then its child
        // HiddenCollision), not the whole scene.
        Transform hiddenCollisionTransform = transform.Find("Grid/HiddenCollision");
        if (hiddenCollisionTransform == null) return;
        
        TilemapRenderer tilemapRenderer = hiddenCollisionTransform.GetComponent<TilemapRenderer>();
        if (tilemapRenderer != null)
        {
            // Only the renderer is turned off, so the tiles stay in place and WorldMapHandler
            // still finds the tilemap by name and marks its cells unwalkable.
            tilemapRenderer.enabled = false;
        }
    }
}
