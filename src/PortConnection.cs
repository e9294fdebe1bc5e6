using System;
using Newtonsoft.Json;
using Proyecto26;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row in the port panel for a single sea route. It shows destination, travel time and cost,
/// and starts the voyage when its button is pressed.
/// </summary>
public class PortConnection : MonoBehaviour
{
    [SerializeField] Transform _destination;
    [SerializeField] Transform _duration;
    [SerializeField] Transform _cost;
    [SerializeField] Button _startButton;

    private PortConnectionSO _connection;
    private RequestHelper currentRequest;
    public void loadConnectionData(PortConnectionSO portConnection)
    {
        _connection = portConnection;

        _destination.GetComponent<TextMeshProUGUI>().text = "To: " + _connection.GetDestinationName();
        _duration.GetComponent<TextMeshProUGUI>().text = GameTimeFormatter.FormatGameTime(_connection.GetTravelTime());
        _cost.GetComponent<TextMeshProUGUI>().text = _connection.GetCost() + "gp";
        
        _startButton.onClick.AddListener(StartJourney);
    }

    private void StartJourney()
    {
        Debug.Log("Starting journey to " + _connection.GetDestinationName() + ", guid: " + _connection.guid);

        // Check for designer mode
        Hero hero = FindObjectOfType<Hero>();
        // Designer mode is checked before the level and gold checks, so it travels regardless of
        // level or gold.
        if (TryStartJourneyDesignerMode(hero))
        {
            return;
        }

        int heroLevel = HeroStats.Instance.GetData().level;
        int requiredLevel = _connection.GetLevelRequirement();
        if (heroLevel < requiredLevel)
        {
            UIManager.Instance.ShowWarningBubble($"Reach Level {requiredLevel} to use this port.");
            Debug.Log($"Hero level {heroLevel} is too low to use this port connection. Level {requiredLevel} required.");
            return;
        }

        // Gold pre-check: Ensure player has enough gold to afford the travel
        int currentGold = HeroStats.Instance.GetData().gold;
        int travelCost = _connection.GetCost();
        // This only spares a request. The server response still decides whether the voyage starts.
        if (currentGold < travelCost)
        {
            Debug.Log("Not enough gold for travel. Need: " + travelCost + ", Have: " + currentGold);
            UIManager.Instance.ShowWarningBubble($"Not enough gold to travel to {_connection.GetDestinationName()}.\nNeed: {travelCost} gold, Have: {currentGold} gold.");
            return;
        }

        this.currentRequest = new RequestHelper()
        {
            Uri = Globals.apiBasePath + "/map/port/" + _connection.guid,
            EnableDebug = true
        };

        RestClient.Post(this.currentRequest).Then(res =>
        {
            MapActionResponse resData = MapActionResponse.CreateFromJSON(res.Text);

            if (resData.success)
            {
                HeroEssentials playerEssentials = resData.playerData;
                // Journey details are kept in PlayerPrefs under these keys. ArrivalTime holds the
                // server's occupation_finish value.
                PlayerPrefs.SetString("StartingWorld", _connection.GetStartingPort().GetWorldName().ToString());
                PlayerPrefs.SetString("DestinationWorld", _connection.GetDestinationPort().GetWorldName().ToString());
                PlayerPrefs.SetString("DestinationPort", _connection.GetDestinationName());
                PlayerPrefs.SetInt("ArrivalTime", playerEssentials.occupation_finish);
                
                HeroStats.Instance.SetOccupiedWith(playerEssentials.occupied_with);
                HeroStats.Instance.SetCurrentWorldId(playerEssentials.world);
                HeroStats.Instance.SetPosition(playerEssentials.x, playerEssentials.y);

                // Close port panel
                PortCtrl portCtrl = FindObjectOfType<PortCtrl>();
                if (portCtrl != null)
                {
                    portCtrl.gameObject.SetActive(false);
                }
                
                // Show journey UI
                Debug.Log("[PortConnection] Searching for JourneyInfo...");
                // Passing true lets the search find a JourneyInfo whose object is inactive.
                JourneyInfo journeyInfo = FindObjectOfType<JourneyInfo>(true);
                if (journeyInfo != null)
                {
                    Debug.Log("[PortConnection] JourneyInfo found, calling ShowJourneyUI()");
                    journeyInfo.ShowJourneyUI();
                }
                else
                {
                    Debug.LogError("[PortConnection] JourneyInfo not found!");
                }

                // Update UI to reflect new world
                UIManager.Instance.UpdateWorldName();
            }
            else
            {
                Debug.Log("Can't use port. Error: " + resData.errorMessage);
            }

            // This runs after both success and failure responses; Catch does the same when the
            // request itself fails.
            RestClient.ClearDefaultParams();
        }).Catch(err =>
        {
            Debug.Log(err.Message);
            UIManager.Instance.ShowWarningBubble("Can't use port. Error: " + err.Message);
            RestClient.ClearDefaultParams();
        });

    }

    /// <summary>
    /// Attempts to handle journey start in designer mode (instant travel, no time)
    /// </summary>
    /// <param name="hero">The hero instance to check for designer mode</param>
    /// <returns>True if designer mode was handled, false if normal mode should continue</returns>
    private bool TryStartJourneyDesignerMode(Hero hero)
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

        Debug.Log("[DesignerMode] Skipping journey, instant travel to destination");

        // Get destination port from port connection
        PortSO destinationPort = _connection.GetDestinationPort();
        if (destinationPort == null)
        {
            Debug.LogError("[DesignerMode] Destination port is null");
            UIManager.Instance.ShowWarningBubble("Port configuration error");
            return true; // Handled but with error
        }

        // Get world ID from destination port
        int worldId = (ushort)destinationPort.GetWorldName();
        Debug.Log($"[DesignerMode] Traveling to {destinationPort.name} in world {worldId}");

        // Immediately complete journey - no time passage
        // Update HeroStats to reflect destination
        HeroStats.Instance.SetCurrentWorldId(worldId);
        HeroStats.Instance.SetOccupiedWith("");

        // Clear PlayerPrefs journey data
        PlayerPrefs.SetInt("ArrivalTime", 0);
        PlayerPrefs.SetString("DestinationPort", "");
        PlayerPrefs.SetString("StartingWorld", "");
        // Save writes the cleared values to disk immediately instead of waiting for exit.
        PlayerPrefs.Save();

        // Close port panel
        PortCtrl portCtrl = FindObjectOfType<PortCtrl>();
        if (portCtrl != null)
        {
            portCtrl.gameObject.SetActive(false);
        }

        // Load new world scene
        UIManager.Instance.ShowInfoBubble($"Traveling to {destinationPort.name}...");
        
        // Find CombinedLoader and call LoadScenes
        GameObject game = GameObject.Find("Game");
        if (game != null)
        {
            var loader = game.GetComponent<CombinedLoader>();
            if (loader != null)
            {
                loader.InitiateLoader();
                loader.LoadScenes();
            }
            else
            {
                Debug.LogError("[DesignerMode] CombinedLoader not found on Game object");
            }
        }
        else
        {
            Debug.LogError("[DesignerMode] Game object not found");
        }

        return true; // Designer mode handled
    }
}
