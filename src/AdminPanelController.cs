/*
 * Builds two debug dropdowns and a tutorial reset button. One dropdown lists teleport targets
 * taken from the children of the object tagged LocationsWrapper, and the other lists worlds from
 * WorldProps. Each list is rebuilt into a name-keyed dictionary and copied into its dropdown
 * whenever the panel is enabled or Initialize is called, while the listeners are attached once in
 * Start. Picking a location moves the hero at once, stores the truncated position in PlayerPrefs
 * and HeroStats, and posts it to the adminTeleport endpoint. Picking a different world records the
 * new id, sends it with position (0, 0) through WebSocketsMapMovement, then reloads scenes via
 * CombinedLoader and leaves an AdminWorldTeleportHelper to place the hero afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;

public class AdminPanelController : MonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown locationsDropdown;
    [SerializeField]
    private TMP_Dropdown worldsDropdown;
    [SerializeField]
    private Button resetTutorialButton;
    [SerializeField]
    private Hero hero;

    /// <summary>
    /// Keyed by object name, so two children with the same name collapse into one entry, and the
    /// later child's position wins.
    /// </summary>
    private Dictionary<string, Vector3> locationsData = new Dictionary<string, Vector3>();
    private Dictionary<string, ushort> worldsData = new Dictionary<string, ushort>();
    
    /// <summary>
    /// Placeholder entries that both selection handlers skip by comparing option text, so choosing
    /// them moves nothing.
    /// </summary>
    private string _chooseLocation = "--- choose ---";
    private string _chooseWorld = "--- choose world ---";

    void Start()
    {
        // Listeners are attached only once here; on the first activation OnEnable runs before
        // Start, so the first population happens before any listener exists.
        locationsDropdown.onValueChanged.AddListener(OnDropdownValueChanged);
        worldsDropdown.onValueChanged.AddListener(OnWorldDropdownValueChanged);
        resetTutorialButton.onClick.AddListener(OnResetTutorialButtonClicked);
    }

    void OnEnable()
    {
        // Refresh each time panel becomes active to capture newly instantiated locations
        PopulateLocationsData();
        PopulateDropdown();
        PopulateWorldsData();
        PopulateWorldsDropdown();
    }
    
    /// <summary>
    /// Repeats the four rebuild steps of OnEnable for outside callers; each data method must run
    /// before its dropdown method because the dropdowns copy the dictionary keys.
    /// </summary>
    public void Initialize()
    {
        PopulateLocationsData();
        PopulateDropdown();
        PopulateWorldsData();
        PopulateWorldsDropdown();
    }
    
    private void OnResetTutorialButtonClicked()
    {
        TutorialManager.Instance.ResetTutorialProgress();
    }
    
    private void PopulateLocationsData()
    {
        // The placeholder is re-added right after clearing, so with no LocationsWrapper the
        // dropdown still shows exactly one option.
        locationsData.Clear();
        locationsData[_chooseLocation] = new Vector3(0, 0, 0);
        
        GameObject locationsWrapper = GameObject.FindWithTag("LocationsWrapper");
        if (locationsWrapper == null)
        {
            return;
        }

        foreach (Transform child in locationsWrapper.transform)
        {
            // A child counts as a location only if it carries at least one MonoBehaviour; bare
            // transforms are left out.
            MonoBehaviour[] scripts = child.GetComponents<MonoBehaviour>();
            if (scripts.Length > 0)
            {
                locationsData[child.name] = child.position;
            }
        }
    }
    
    private void PopulateDropdown()
    {
        locationsDropdown.ClearOptions();
        // Each option's text is later used as the dictionary lookup key, so the text must match
        // the key exactly.
        List<string> locationNames = new List<string>(locationsData.Keys);
        locationsDropdown.AddOptions(locationNames);
    }
    
    private void OnDropdownValueChanged(int index)
    {
        // The selection is looked up by its displayed text, not by index. Setting value to 0
        // elsewhere calls this again with the placeholder, which falls through with no effect.
        string locationName = locationsDropdown.options[index].text;
        if (locationsData.TryGetValue(locationName, out Vector3 pos) && locationName != _chooseLocation)
        {
            if (locationsData.Count <= 1)
            {
                Debug.LogWarning("Locations not loaded yet, cannot teleport");
                locationsDropdown.value = 0;
                return;
            }

            Debug.Log("Teleporting to: " + locationName);
            // Casts truncate toward zero. A location at (12.7, -3.4) is saved and sent as (12,
            // -3), while the hero transform gets the unrounded (12.7, -3.4).
            int x = (int)pos.x;
            int y = (int)pos.y;
            PlayerPrefs.SetInt("pos_x", x);
            PlayerPrefs.SetInt("pos_y", y);
            hero.transform.position = new Vector3(pos.x, pos.y, 0);
            
            HeroStats.Instance.SetPosition(x, y);
            // The local move has already happened by this point; the server call follows, and its
            // outcome is only logged.
            UpdateAPIPosition(x, y);
        }
    }
    
    private void UpdateAPIPosition(int x, int y)
    {
        int worldId = HeroStats.Instance.GetCurrentWorldId();
        
        Debug.Log($"[AdminPanel] Calling adminTeleport API: world={worldId}, x={x}, y={y}");
        
        // Posts worldId, x and y to the adminTeleport path under Globals.apiBasePath. Success and
        // failure only write log lines, with no retry and no undo of the local move.
        Proyecto26.RestClient.Post(new Proyecto26.RequestHelper
        {
            Uri = Globals.apiBasePath + "/hero/adminTeleport",
            EnableDebug = true,
            Body = new { worldId, x, y }
        }).Then(res => {
            Debug.Log($"[AdminPanel] Admin teleport successful: {res.Text}");
        }).Catch(err => {
            Debug.LogError($"[AdminPanel] Admin teleport failed: {err.Message}");
        });
    }
    
    private void UpdateWorldInRedisBeforeSceneChange(int worldId)
    {
        // The world switch goes out with position (0, 0); AdminWorldTeleportHelper sends the real
        // spawn point once the new scene is up.
        int posX = 0;
        int posY = 0;
        Debug.Log($"[AdminPanel] Updating Redis via WebSocket: world={worldId}, position=({posX}, {posY})");
        
        WebSocketsMapMovement webSocketMovement = FindObjectOfType<WebSocketsMapMovement>();
        if (webSocketMovement != null)
        {
            if (webSocketMovement.updateHeroWorld(worldId, posX, posY))
            {
                Debug.Log("[AdminPanel] World synced to Redis via WebSocket, now reloading scene...");
            }
            else
            {
                Debug.LogWarning("[AdminPanel] Failed to sync world via WebSocket");
            }
        }
        else
        {
            Debug.LogError("[AdminPanel] WebSocketsMapMovement not found, world not synced!");
        }
        
        // Reloading happens whether or not the WebSocket call returned true or the component was
        // found at all.
        ReloadSceneForNewWorld(worldId);
    }

    private void PopulateWorldsData()
    {
        worldsData.Clear();
        // The placeholder maps to id 0, which the world handler also rejects.
        worldsData[_chooseWorld] = 0;
        
        var allWorldConfigs = WorldProps.Instance.GetAllWorldConfigs();
        foreach (var world in allWorldConfigs)
        {
            // Worlds that share a name overwrite each other, keeping the last config's id.
            worldsData[world.worldName] = world.worldId;
        }
    }

    private void PopulateWorldsDropdown()
    {
        worldsDropdown.ClearOptions();
        List<string> worldNames = new List<string>(worldsData.Keys);
        worldsDropdown.AddOptions(worldNames);
    }

    private void OnWorldDropdownValueChanged(int index)
    {
        string worldName = worldsDropdown.options[index].text;
        if (worldsData.TryGetValue(worldName, out ushort worldId) && worldName != _chooseWorld && worldId > 0)
        {
            int currentWorldId = HeroStats.Instance.GetCurrentWorldId();
            // Re-selecting the current world returns early, so there is no reload and no network
            // call.
            if (currentWorldId == worldId)
            {
                Debug.Log($"Already in world {worldId}, skipping reload");
                return;
            }
            
            Debug.Log($"Teleporting to world: {worldName} (ID: {worldId})");
            
            // Setting value to 0 re-enters OnDropdownValueChanged with the placeholder, which does
            // nothing. The list is then cut down to the placeholder because its entries belong to
            // the world being left; it is refilled on the next enable.
            locationsDropdown.value = 0;
            locationsDropdown.ClearOptions();
            locationsDropdown.AddOptions(new List<string> { _chooseLocation });
            
            HeroStats.Instance.SetCurrentWorldId(worldId);
            
            Debug.Log($"[AdminPanel] ABOUT TO CALL UpdateWorldInRedisBeforeSceneChange for world {worldId}");
            UpdateWorldInRedisBeforeSceneChange(worldId);
        }
    }

    private void ReloadSceneForNewWorld(int worldId)
    {
        CombinedLoader combinedLoader = FindObjectOfType<CombinedLoader>();
        if (combinedLoader != null)
        {
            Debug.Log("[AdminPanel] Reloading scene for new world...");
            
            // InitiateLoader runs first, then the helper is created and started, and LoadScenes
            // runs last, so the helper's coroutine is already waiting when loading begins.
            combinedLoader.InitiateLoader();
            
            GameObject helperObj = new GameObject("AdminWorldTeleportHelper");
            // DontDestroyOnLoad keeps the helper, and its running coroutine, alive across the
            // load; the helper destroys itself when it finishes.
            DontDestroyOnLoad(helperObj);
            AdminWorldTeleportHelper helper = helperObj.AddComponent<AdminWorldTeleportHelper>();
            helper.StartPositioning(worldId);
            
            combinedLoader.LoadScenes();
        }
        else
        {
            // Nothing reloads here, although the world id has already been changed in HeroStats
            // and sent over the WebSocket.
            Debug.LogError("[AdminPanel] CombinedLoader not found in scene!");
        }
    }
}
