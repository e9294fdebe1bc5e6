using Newtonsoft.Json;
using Proyecto26;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for the passage UI panel
/// Now uses SO-based title and description generation
/// </summary>
public class PassageCtrl : MonoBehaviour
{
    private Transform passageDetails;
    private Passage foundLocation;
    private TextMeshProUGUI titleText;
    private TextMeshProUGUI descriptionText;

    // Start is called before the first frame update
    void Start()
    {
        // Hiding goes through the CanvasGroup, so the object stays active and later loadLocation
        // calls need no reactivation.
        gameObject.transform.Find("Top Bar/CloseButton").gameObject.GetComponent<Button>().onClick.AddListener(HidePanel);

        // Find the title and description TextMeshProUGUI components from scene hierarchy
        titleText = gameObject.transform.Find("OpsWrapper/PassageDetails").Find("Title")?.gameObject.GetComponent<TextMeshProUGUI>();
        descriptionText = gameObject.transform.Find("OpsWrapper/PassageDetails").Find("Text")?.gameObject.GetComponent<TextMeshProUGUI>();

        // Missing Title or Text nodes are tolerated: loadLocation skips whichever reference is
        // null instead of throwing.
        if (titleText == null)
        {
            Debug.LogWarning("[PassageCtrl] Title TextMeshProUGUI component not found at OpsWrapper/PassageDetails/Title");
        }
        if (descriptionText == null)
        {
            Debug.LogWarning("[PassageCtrl] Description TextMeshProUGUI component not found at OpsWrapper/PassageDetails/Text");
        }

        HidePanel();
    }

    private void HidePanel()
    {
        UIHelper.Hide(gameObject.GetComponent<CanvasGroup>());
    }

    /// <summary>
    /// Opens the panel for a passage. A hero level below the requirement does not stop the panel
    /// from opening. It only triggers the LocationLocked tutorial, and WalkThru repeats the check
    /// and refuses.
    /// </summary>
    public void loadLocation(Passage foundLocation)
    {
        this.foundLocation = foundLocation;
        
        // Check if hero can use passage before showing UI
        if (HeroStats.Instance != null)
        {
            int heroLevel = HeroStats.Instance.GetData().level;
            int requiredLevel = foundLocation.PassageLocationSO?.GetLevelRequirement() ?? 0;
            
            if (heroLevel < requiredLevel)
            {
                // Show locked message - TutorialManager will handle the warning bubble
                TutorialManager.Instance?.CheckAndShowTutorial("LocationLocked");
                Debug.Log($"[PassageCtrl] Hero level {heroLevel} too low for passage (requires {requiredLevel}). Showing LocationLocked tutorial.");
                // The WalkThru() method will also check and show warning bubble
            }
        }
        
        // Show the CanvasGroup first
        UIHelper.Show(gameObject.GetComponent<CanvasGroup>());

        // The top bar shows the location asset name. The separate title below is a question built
        // from world config.
        gameObject.transform.Find("Top Bar/Title").gameObject.GetComponent<TextMeshProUGUI>().text = foundLocation.locationSO.name;

        // Get title and description from SO (new system)
        string passageTitle = foundLocation.locationSO.GetTitle();
        string passageDescription = foundLocation.locationSO.GetDescription();

        // If title is empty, generate it from PassageSO
        if (string.IsNullOrEmpty(passageTitle))
        {
            // The generated title can also be empty, when there is no PassageSO or no name for the
            // destination world. The title object is then hidden below.
            passageTitle = GeneratePassageTitle(foundLocation.PassageLocationSO);
        }

        // Set title if the component was found
        if (titleText != null)
        {
            if (!string.IsNullOrEmpty(passageTitle))
            {
                titleText.text = passageTitle;
                titleText.gameObject.SetActive(true);
            }
            else
            {
                // Hide title object
                titleText.gameObject.SetActive(false);
            }
        }

        // Set description if the component was found
        if (descriptionText != null)
        {
            // An empty description clears the previous passage's text.
            descriptionText.text = passageDescription;
        }

        Button walkThruButton = gameObject.transform.Find("OpsWrapper/WalkThruButton").gameObject.GetComponent<Button>();
        // Removing before adding keeps exactly one WalkThru listener however many times
        // loadLocation runs on this panel.
        walkThruButton.onClick.RemoveListener(WalkThru);
        walkThruButton.onClick.AddListener(WalkThru);
    }

    /// <summary>
    /// Generates a passage title from the PassageSO when the title is empty
    /// </summary>
    private string GeneratePassageTitle(PassageSO passageSO)
    {
        // An empty string means no title could be built, and the caller hides the title object.
        if (passageSO == null) return "";

        // World ids are plain ints here. The lookups below cast them to ushort.
        int currentWorldId = HeroStats.Instance.GetCurrentWorldId();
        int destinationWorldId = passageSO.leadsToWorld;

        string currentWorldName = GetFormattedWorldName(currentWorldId);
        string destinationWorldName = GetFormattedWorldName(destinationWorldId);

        if (string.IsNullOrEmpty(destinationWorldName))
        {
            return "";
        }

        // Check if we're in a mini-scene by finding the World component
        GameObject worldObject = GameObject.FindWithTag("World");
        // Without an object tagged World, both flags stay false, so only the destination
        // comparison decides the wording.
        bool isMiniScene = false;
        bool isUnderground = false;
        bool destinationIsUnderground = false;

        if (worldObject != null)
        {
            World world = worldObject.GetComponent<World>();
            if (world != null)
            {
                isMiniScene = world.IsMiniScene();
                isUnderground = world.IsUndergroundWorld();
            }
        }

        // Check if destination world is underground
        destinationIsUnderground = IsWorldUnderground(destinationWorldId);

        // Generate appropriate title
        if (isMiniScene)
        {
            // If we're in a mini-scene, ask about exiting the current world
            return $"Are you sure you want to exit {currentWorldName}?";
        }
        else if (isUnderground && !destinationIsUnderground)
        {
            // If we're in an underground world, use world name (not mini-scene name)
            // The destination surface world is funneled by the mini-scene in terms of coordinates, but at this moment it's not terms of scene,
            // cos scene hasn't been loaded yet
            return $"Are you sure you want to exit {currentWorldName}?";
        }
        else if (destinationWorldId != currentWorldId)
        {
            // Different world, use world name
            return $"Are you sure you want to enter {destinationWorldName}?";
        }
        else
        {
            // Same world (shouldn't happen for passages, but just in case)
            return $"Are you sure you want to enter {destinationWorldName}?";
        }
    }

    /// <summary>
    /// Checks if a world is underground by getting the WorldConfigSO
    /// </summary>
    private bool IsWorldUnderground(int worldId)
    {
        // The ushort cast wraps out-of-range ids, for example -1 becomes 65535, so the lookup sees
        // a different id rather than failing.
        WorldConfigSO worldConfigSO = WorldProps.Instance.GetWorldConfig((ushort)worldId);
        return worldConfigSO != null && worldConfigSO.isUnderground;
    }

    /// <summary>
    /// Gets a formatted world name from a world ID
    /// </summary>
    private string GetFormattedWorldName(int worldId)
    {
        WorldConfigSO worldConfigSO = WorldProps.Instance.GetWorldConfig((ushort)worldId);
        if (worldConfigSO != null)
        {
            string worldName = worldConfigSO.worldName;
            return FormatWorldName(worldName);
        }
        return "";
    }

    /// <summary>
    /// Formats a world name by adding spaces before capital letters
    /// </summary>
    private string FormatWorldName(string rawName)
    {
        if (string.IsNullOrEmpty(rawName))
            return "";

        string formatted = "";
        // A space goes before an uppercase letter only when the previous character is not
        // uppercase. "DarkForest" gives "Dark Forest", while "NPCTown" stays "NPCTown".
        for (int i = 0; i < rawName.Length; i++)
        {
            // Add space before uppercase letters (except the first character)
            if (i > 0 && char.IsUpper(rawName[i]) && !char.IsUpper(rawName[i - 1]))
            {
                formatted += " ";
            }
            formatted += rawName[i];
        }
        return formatted;
    }

    /// <summary>
    /// Checks run in this order: health and stamina, level, designer mode, then the server call.
    /// The panel is hidden only after both local checks pass, so a refusal leaves it open.
    /// </summary>
    private void WalkThru()
    {
        Debug.Log("walking thru " + foundLocation.locationSO.name);

        if (!HeroStats.Instance.HasHealth() || !HeroStats.Instance.HasStamina())
        {
            UIManager.Instance.ShowWarningBubble("To weak to use the passage.");
            Debug.Log("To weak to use the passage.");
            return;
        }

        // Level requirement check
        int heroLevel = HeroStats.Instance.GetData().level;
        int requiredLevel = foundLocation.PassageLocationSO?.GetLevelRequirement() ?? 0;
        if (heroLevel < requiredLevel)
        {
            UIManager.Instance.ShowWarningBubble($"Reach Level {requiredLevel} to use this passage.");
            Debug.Log($"Hero level {heroLevel} is too low to use passage. Level {requiredLevel} required.");
            return;
        }

        HidePanel();

        // Check for designer mode
        Hero hero = FindObjectOfType<Hero>();
        Debug.Log($"[PassageCtrl.WalkThru] Hero found: {hero != null}, Designer mode: {(hero != null ? hero.IsDesignerMode().ToString() : "N/A")}");
        // Designer mode still has to pass the health, stamina and level checks above, but it skips
        // the server request.
        if (TryWalkThruDesignerMode(hero))
        {
            return;
        }

        UIManager.Instance.ShowInfoBubble("You are entering the passage...");

        IPromise use = RestClient.Post(new RequestHelper
        {
            Uri = Globals.apiBasePath + "/map/passage",
            EnableDebug = true
        }).Then(res =>
        {
            Debug.Log(res.Text);
            MapActionResponse resData = JsonConvert.DeserializeObject<MapActionResponse>(res.Text);

            if (resData.success)
            {
                Debug.Log($"[PassageCtrl] API response - world: {resData.playerData.world}, position: ({resData.playerData.x}, {resData.playerData.y})");
                
                // Check if we're actually moving to a different world
                int currentWorldId = HeroStats.Instance.GetCurrentWorldId();
                // HeroStats still holds the old world here. The comparison has to happen before
                // the response data is written into HeroStats below.
                bool needsSceneReload = resData.playerData.world != currentWorldId;
                Debug.Log($"[PassageCtrl] Current world: {currentWorldId}, New world: {resData.playerData.world}, Scene reload needed: {needsSceneReload}");
                
                // Only the fields listed here are carried from playerData into HeroStats. A new
                // response field must be added here to be passed on.
                HeroEssentials heroEssentials = new HeroEssentials
                {
                    id = resData.playerData.id,
                    name = resData.playerData.name,
                    race_id = resData.playerData.race_id,
                    health = resData.playerData.health,
                    stamina = resData.playerData.stamina,
                    world = resData.playerData.world,
                    x = resData.playerData.x,
                    y = resData.playerData.y,
                    mana = resData.playerData.mana,
                    energy = resData.playerData.energy,
                    gold = resData.playerData.gold,
                    experience = resData.playerData.experience,
                    level = resData.playerData.level,
                    baggage_taken = resData.playerData.baggage_taken,
                    baggage_max = resData.playerData.baggage_max,
                    baggage_extra = resData.playerData.baggage_extra,
                    occupied_with = resData.playerData.occupied_with,
                    occupation_start = resData.playerData.occupation_start,
                    occupation_finish = resData.playerData.occupation_finish,
                    facing = resData.playerData.facing,
                    state = resData.playerData.state,
                    step_init = resData.playerData.step_init,
                    previous_position = resData.playerData.previous_position,
                    path = resData.playerData.path
                };

                HeroStats.Instance.updateDataWithEssentials(heroEssentials);
                Debug.Log($"[PassageCtrl] Updated HeroStats - world: {HeroStats.Instance.GetCurrentWorldId()}, position from GetData: ({HeroStats.Instance.GetData().x}, {HeroStats.Instance.GetData().y})");

                // Load scenes if we're moving to a different world
                if (needsSceneReload)
                {
                    Debug.Log($"[PassageCtrl] Loading new scene for world {resData.playerData.world}");
                    gameObject.GetComponent<CombinedLoader>().InitiateLoader();
                    gameObject.GetComponent<CombinedLoader>().LoadScenes();
                }
                else
                {
                    Debug.Log($"[PassageCtrl] No scene reload needed - passage within same world");
                }
            }
            else
            {
                Debug.Log("Couldn't use passage. Error: " + resData.errorMessage);
                UIManager.Instance.ShowWarningBubble("Couldn't use passage.\nError: " + resData.errorMessage);
            }
        });

        // Request errors and exceptions thrown in the Then handler end up here.
        use.Catch(err =>
        {
            Debug.Log(err.Message);
            UIManager.Instance.ShowWarningBubble("Couldn't use passage.\nError: " + err.Message);
        });

    }

    /// <summary>
    /// Attempts to handle passage walkthrough in designer mode (no server validation)
    /// </summary>
    /// <param name="hero">The hero instance to check for designer mode</param>
    /// <returns>True if designer mode was handled, false if normal mode should continue</returns>
    private bool TryWalkThruDesignerMode(Hero hero)
    {
        // Check if hero exists and designer mode is enabled
        if (hero == null)
        {
            Debug.Log("[DesignerMode] Hero not found, continuing with normal mode");
            return false;
        }
        
        if (!hero.IsDesignerMode())
        {
            Debug.Log("[DesignerMode] Designer mode is disabled, continuing with normal mode");
            return false; // Not in designer mode, continue with normal flow
        }

        Debug.Log("[DesignerMode] Using passage without server validation");

        // Get passage destination from PassageSO
        var passageSO = foundLocation.PassageLocationSO;
        // Returning true makes WalkThru stop here instead of falling back to the server request.
        if (passageSO == null)
        {
            Debug.LogError("[DesignerMode] PassageSO is null, cannot use passage");
            UIManager.Instance.ShowWarningBubble("Passage configuration error");
            return true; // Handled but with error
        }

        // Get current and destination world info
        int currentWorldId = HeroStats.Instance.GetCurrentWorldId();
        int destWorldId = passageSO.leadsToWorld;
        // This is compared before SetCurrentWorldId below overwrites the current world.
        bool needsSceneReload = destWorldId != currentWorldId;
        
        Debug.Log($"[DesignerMode] Moving from world {currentWorldId} to world {destWorldId} at ({passageSO.leadsToCoordX}, {passageSO.leadsToCoordY})");

        // Update hero position in HeroStats
        HeroStats.Instance.SetCurrentWorldId(destWorldId);
        // World and position are stored before the branch, so both the reload and the in-place
        // move happen after HeroStats is updated.
        HeroStats.Instance.SetPosition(passageSO.leadsToCoordX, passageSO.leadsToCoordY);

        // Handle scene loading or position update
        if (needsSceneReload)
        {
            UIManager.Instance.ShowInfoBubble("Entering passage...");
            gameObject.GetComponent<CombinedLoader>().InitiateLoader();

            Debug.Log($"[DesignerMode] Loading new scene for world {destWorldId}");
            gameObject.GetComponent<CombinedLoader>().LoadScenes();
        }
        else
        {
            // Within the same world only the hero transform moves. The Vector2 conversion places
            // it at z = 0.
            Debug.Log("[DesignerMode] No scene reload needed - passage within same world");
            // Update hero position directly
            hero.transform.position = new Vector2(passageSO.leadsToCoordX, passageSO.leadsToCoordY);
        }

        return true; // Designer mode handled
    }
}
