using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Sea-journey countdown. Ticks once a second and, on arrival, fetches the new position from the
/// server and reloads the world.
/// </summary>
public class JourneyInfo : MonoBehaviour
{
    private IEnumerator coroutine;
    private bool _arrivalStarted = false;
    private CanvasGroup _canvasGroup;

    [SerializeField] private TextMeshProUGUI journeyMessageText;
    [SerializeField] private TextMeshProUGUI realTimeText;

    // Minimap and Camp Start Button references (to hide during travel)
    [SerializeField] private GameObject minimapWrapper;
    [SerializeField] private GameObject campStartButton;

    void Awake()
    {
        // Expects a CanvasGroup on this object.
        _canvasGroup = GetComponent<CanvasGroup>();

        // ALWAYS check heroStats for occupation state
        string occupation = HeroStats.Instance.GetOccupiedWith();
        int arrivalTimestamp = PlayerPrefs.GetInt("ArrivalTime", 0);

        // Both checks are needed: the occupation comes from the hero, and the arrival time from
        // PlayerPrefs, which survives scene reloads.
        if (occupation == "journey" && arrivalTimestamp > 0)
        {
            Debug.Log($"[JourneyInfo] Hero is traveling, showing journey UI");
            UIHelper.Show(_canvasGroup);
            HideMinimapAndCampButton();

            TextUpdate();
            StartCoroutine(Print());
            // Coroutine will handle showing minimap/button on arrival
        }
        else
        {
            UIHelper.Hide(_canvasGroup);
            Debug.Log($"[JourneyInfo] Not traveling - occupied_with: {occupation}");
        }
    }

    /// <summary>
    /// Refreshes the countdown every second and never stops on its own.
    /// </summary>
    IEnumerator Print()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            TextUpdate();
        }
    }

    /// <summary>
    /// Entry point when a journey starts in this session.
    /// </summary>
    public void ShowJourneyUI()
    {
        Debug.Log($"[JourneyInfo] ShowJourneyUI called");
        UIHelper.Show(_canvasGroup);
        HideMinimapAndCampButton();

        // Reset arrival started flag and update the text immediately
        _arrivalStarted = false;

        Debug.Log($"[JourneyInfo] Starting countdown coroutine");
        TextUpdate();
        StartCoroutine(Print());
    }

    private void HideMinimapAndCampButton()
    {
        if (minimapWrapper != null)
        {
            minimapWrapper.SetActive(false);
        }
        if (campStartButton != null)
        {
            campStartButton.SetActive(false);
        }
    }

    private void ShowMinimapAndCampButton()
    {
        if (minimapWrapper != null)
        {
            minimapWrapper.SetActive(true);
        }
        if (campStartButton != null)
        {
            campStartButton.SetActive(true);
        }
    }

    void TextUpdate()
    {
        // ALWAYS read arrival time from PlayerPrefs (persists across scene reloads)
        int arrivalTimestamp = PlayerPrefs.GetInt("ArrivalTime", 0);

        // 0 marks "no journey" and is what arrival writes back.
        if (arrivalTimestamp == 0)
        {
            // No journey in progress
            return;
        }

        // Unix seconds. For example, arrival 1000 with now 940 leaves 60; zero or below means
        // arrived.
        int secsLeft = arrivalTimestamp - (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        Debug.Log($"[JourneyInfo] Updating journey info text, secsLeft: {secsLeft}");

        // Both texts take the same seconds: one real-time and one in game time.
        if (secsLeft > 0)
        {
            // Format real-time (seconds) for display
            string realTimeFormatted = DatetimeFormatter.FormatDurationCompact(secsLeft);

            // Convert to game time
            string gameTimeFormatted = GameTimeFormatter.FormatGameTime(secsLeft);

            // Update main text with game time
            if (journeyMessageText != null)
            {
                journeyMessageText.text = "Destination: " + PlayerPrefs.GetString("DestinationPort") +
                                          "<br>Arriving in: " + gameTimeFormatted;
            }

            // Update small real-time text underneath
            if (realTimeText != null)
            {
                realTimeText.text = "(" + realTimeFormatted + " real time)";
            }
        }
        else
        {
            if (journeyMessageText != null)
            {
                journeyMessageText.text = "Destination: " + PlayerPrefs.GetString("DestinationPort") +
                                          "<br>Arrived, please wait...";
            }

            // Only one arrival request at a time; a failed one clears the flag
            if (_arrivalStarted) return;

            _arrivalStarted = true;

            // Call .Then() to get HeroEssentials with FRESH position from server
            // CRITICAL: Wait for server response before loading scene!
            StartCoroutine(ArriveAtDestination());
        }
    }

    /// <summary>
    /// The request is asynchronous, so this yields at once. The work below runs only in the server
    /// callback.
    /// </summary>
    private IEnumerator ArriveAtDestination()
    {
        Debug.Log("[JourneyInfo] Arrived at destination, loading world...");
        RestClient.Get(Globals.apiBasePath + "/hero/getEssentialData").Then(res =>
        {
            Debug.Log($"[JourneyInfo] API Response: {res.Text}");
            var response = JsonConvert.DeserializeObject<EssentialDataResponse>(res.Text);
            // Server values replace local state, so the scene loads at the server's position.
            HeroEssentials heroEssentials = response.heroData;
            Debug.Log($"[JourneyInfo] Received arrival data - World: {heroEssentials.world}, Position: ({heroEssentials.x}, {heroEssentials.y}), Occupied: {heroEssentials.occupied_with}");

            // Store new world location
            HeroStats.Instance.SetCurrentWorldId(heroEssentials.world);
            HeroStats.Instance.SetPosition(heroEssentials.x, heroEssentials.y);
            HeroStats.Instance.SetOccupiedWith(heroEssentials.occupied_with);

            // Clear travel data
            PlayerPrefs.SetInt("ArrivalTime", 0);
            PlayerPrefs.SetString("DestinationPort", "");
            PlayerPrefs.SetString("StartingWorld", "");
            // Saved now so a reload or quit does not restart the finished journey.
            PlayerPrefs.Save();

            // Hide journey UI
            UIHelper.Hide(_canvasGroup);

            // Show minimap and camp button again
            ShowMinimapAndCampButton();

            // Update UI and reload world
            UIManager.Instance.UpdateWorldName();

            // Found by name; if "Game" or its SceneLoader is missing, no reload happens.
            GameObject game = GameObject.Find("Game");
            if (game != null)
            {
                SceneLoader sceneLoader = game.GetComponent<SceneLoader>();
                if (sceneLoader != null)
                {
                    // LoadSceneWithReinit handles position reload and scene transition
                    sceneLoader.LoadSceneWithReinit();
                }
            }
        }).Catch(err =>
        {
            // The next tick of the countdown asks again.
            _arrivalStarted = false;
        });

        yield return null;
    }
}
