/*
 * Switches the menu between the welcome, race choice, login and registration pages, and keeps the
 * login state as a bearer_token entry in PlayerPrefs that also decides which welcome buttons show.
 * Guest play sets AsGuest to 1 and email registration sets it to 0 before the race choice page
 * opens; RaceChoice then calls GuestRegistration or OpenRegistrationForm. Each successful path
 * ends in Play, which sends the stored token with a request for the hero's full data. Play hands
 * the reply to the WorldProps and HeroStats singletons and then has CombinedLoader load the
 * scenes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WelcomeScreen : MonoBehaviour
{

    [SerializeField]
    private Transform welcomePage;

    [SerializeField]
    private Transform raceChoicePage;

    [SerializeField]
    private Transform loginPage;

    [SerializeField]
    private Transform registrationPage;

    [SerializeField]
    private Button openLoginFormButton;

    [SerializeField]
    private Button backToHomeFromLoginButton;

    [SerializeField]
    private Button startRegistrationButton;
    
    [SerializeField]
    private Button backToHomeFromRegisterButton;
    
    [SerializeField]
    private Button backToHomeFromRaceChoiceButton;

    [SerializeField]
    private Button submitFromRaceChoiceButton;

    [SerializeField]
    private Button loginButton;

    [SerializeField]
    private Button registerButton;

    [SerializeField]
    private Button playButton;

    [SerializeField]
    private Button playAsGuestButton;

    [SerializeField]
    private Button logoutButton;

    [SerializeField]
    private Button playBorsukButton;

    [SerializeField]
    private Button playSachemButton;

    [SerializeField]
    private Button exitButton;

    [SerializeField]
    private TextMeshProUGUI loggedInAsText;

    [SerializeField]
    private InfoBubble infoBubble;

    private WorldProps _worldProps;
    private HeroStats _heroStats;
    private bool _isLoggedIn = false;

    /// <summary>
    /// The singletons are looked up in Awake, so they are in hand before Start registers the
    /// listeners that lead to Play.
    /// </summary>
    void Awake() {
        _worldProps = WorldProps.Instance;
        _heroStats = HeroStats.Instance;

        playBorsukButton.gameObject.SetActive(false);
        playSachemButton.gameObject.SetActive(false);
    }

    void Start()
    {
        // Resetting the pages first leaves only the welcome page active, whatever state the scene
        // was saved in.
        BackToHome();

        openLoginFormButton.onClick.AddListener(OpenLoginForm);
        startRegistrationButton.onClick.AddListener(StartRegistration);
        backToHomeFromLoginButton.onClick.AddListener(BackToHome);
        backToHomeFromRegisterButton.onClick.AddListener(BackToRaceChoice);
        backToHomeFromRaceChoiceButton.onClick.AddListener(BackToHome);

        playButton.onClick.AddListener(Play);
        playAsGuestButton.onClick.AddListener(PlayAsGuest);
        logoutButton.onClick.AddListener(LogOut);

        playBorsukButton.onClick.AddListener(PlayBorsuk);
        playSachemButton.onClick.AddListener(PlaySachem);

        exitButton.onClick.AddListener(exitGame);

        // Only the presence of the key is checked; the server does not see the token until Play
        // sends it.
        if (PlayerPrefs.HasKey("bearer_token")) {
            Debug.Log("Found bearer_token in PlayerPrefs");
            
            playAsGuestButton.gameObject.SetActive(false);
            openLoginFormButton.gameObject.SetActive(false);
            startRegistrationButton.gameObject.SetActive(false);

            loggedInAsText.text = "Logged in as " + PlayerPrefs.GetString("loggedInAs");

        } else {
            loggedInAsText.gameObject.SetActive(false);
            playButton.gameObject.SetActive(false);
            logoutButton.gameObject.SetActive(false);
        }
    }

    private void OpenLoginForm() {
        welcomePage.gameObject.SetActive(false);
        loginPage.gameObject.SetActive(true);
        // Clears an overlay that may remain from an earlier attempt still awaiting its answer.
        loginPage.gameObject.GetComponent<LoginForm>().DisableLoadingWrapper();
    }

    private void OpenRaceChoicePage() {
        welcomePage.gameObject.SetActive(false);
        raceChoicePage.gameObject.SetActive(true);
    }
    /// <summary>
    /// Public because RaceChoice calls it for email registration; it also hides the race choice
    /// page, which OpenRaceChoicePage left active.
    /// </summary>
    public void OpenRegistrationForm() {
        welcomePage.gameObject.SetActive(false);
        raceChoicePage.gameObject.SetActive(false);
        registrationPage.gameObject.SetActive(true);
        registrationPage.gameObject.GetComponent<RegistrationForm>().DisableLoadingWrapper();
    }

    private void BackToHome() {
        welcomePage.gameObject.SetActive(true);
        loginPage.gameObject.SetActive(false);
        raceChoicePage.gameObject.SetActive(false);
        registrationPage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes the stored token and name and swaps the buttons back to the logged-out set from
    /// Start; AsGuest and race_id stay in PlayerPrefs.
    /// </summary>
    private void LogOut() {
        PlayerPrefs.DeleteKey("bearer_token");
        PlayerPrefs.DeleteKey("loggedInAs");
        
        loggedInAsText.gameObject.SetActive(false);
        playButton.gameObject.SetActive(false);
        logoutButton.gameObject.SetActive(false);
        
        playAsGuestButton.gameObject.SetActive(true);
        openLoginFormButton.gameObject.SetActive(true);
        startRegistrationButton.gameObject.SetActive(true);

        loggedInAsText.text = "";
    }

    /// <summary>
    /// Only these two pages change, because the welcome page is already hidden on this path.
    /// </summary>
    private void BackToRaceChoice() {
        raceChoicePage.gameObject.SetActive(true);
        registrationPage.gameObject.SetActive(false);
    }

    public void PlayBorsuk() {
    }

    public void PlaySachem() {
    }

    public void Play() {
        // The loader is shown before the request, and each outcome below either loads scenes
        // through it or hides it.
        gameObject.GetComponent<CombinedLoader>().InitiateLoader();
        // Set on the client's default headers, so this token goes with every later RestClient
        // request too; the stored value already holds the "Bearer " prefix.
        RestClient.DefaultRequestHeaders["Authorization"] = PlayerPrefs.GetString("bearer_token");
        Debug.Log("Get Essential Data from: " + Globals.apiBasePath + "/hero/getEssentialData");

        RestClient.Get (Globals.apiBasePath + "/hero/getFullData")
        .Then(res => 
            {
                Debug.Log("Welcome.getFullDataFromAPI: " + res.Text);
                HeroFullDataResponse response = JsonConvert.DeserializeObject<HeroFullDataResponse>(res.Text);
                Debug.Log($"[WelcomeScreen] Deserialized serverStartTime: '{response.serverStartTime}' (is null: {response.serverStartTime == null})");

                // The timestamp and hero data are stored before LoadScenes, so they are in place
                // when the scenes load.
                _worldProps.SetServerStartTimestamp(response.serverStartTime);
                _heroStats.SetFullData(response.heroData);
                gameObject.GetComponent<CombinedLoader>().LoadScenes();
            }
        ).Catch(err => 
            {
                Debug.LogError("❌ Error: " + err.Message);
                gameObject.GetComponent<CombinedLoader>().HideLoader();
                infoBubble.ShowWarning("Loading the hero failed.\nPlease try again.");
            }
        );
    }
    
    /// <summary>
    /// Only the flag differs from StartRegistration; RaceChoice reads it on submit.
    /// </summary>
    private void PlayAsGuest() {
        // Run Race Choice first and then register a guest account
        PlayerPrefs.SetInt("AsGuest", 1);
        OpenRaceChoicePage();
    }
    private void StartRegistration() {
        PlayerPrefs.SetInt("AsGuest", 0);
        OpenRaceChoicePage();
    }


    /// <summary>
    /// Called by RaceChoice when AsGuest is 1. The submit button is disabled so a second click
    /// cannot send another guest registration while this one waits.
    /// </summary>
    public void GuestRegistration() {
        if (submitFromRaceChoiceButton != null) {
            submitFromRaceChoiceButton.interactable = false;
        }
        gameObject.GetComponent<CombinedLoader>().InitiateLoader();

        // Only raceId is sent, so logging the request exposes no password; GetInt gives 0 if no
        // race was stored.
        var request = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/auth/registerGuest",
            Params = new Dictionary<string, string> {
                { "raceId", PlayerPrefs.GetInt("race_id").ToString() }
            },
            EnableDebug = true
        };

        RestClient.Post (request)
            .Then(res => 
            {
                Debug.Log(res.Text);

                var response = JsonConvert.DeserializeObject<EmailRegistrationResponse>(res.Text);

                // The server returns the guest's name along with the token, and Play is called
                // directly, reusing the loader already shown.
                if (response.success) {
                    PlayerPrefs.SetString("bearer_token", "Bearer " + response.data.token);
                    PlayerPrefs.SetString("loggedInAs", response.data.name);
                    Play();
                } else {
                    // A refusal hides the loader and re-enables submit without a warning; the race
                    // choice page stays open.
                    gameObject.GetComponent<CombinedLoader>().HideLoader();
                    if (submitFromRaceChoiceButton != null) {
                        submitFromRaceChoiceButton.interactable = true;
                    }
                }
            }
        ).Catch(err => 
            {
                Debug.LogError("❌ Error: " + err.Message);

                // If it's a RequestException, log additional info
                if (err is RequestException requestEx) {
                    Debug.LogError("🔴 Status Code: " + requestEx.StatusCode);
                    Debug.LogError("📄 Response: " + requestEx.Response);
                }

                gameObject.GetComponent<CombinedLoader>().HideLoader();
                infoBubble.ShowWarning("Registration failed.\nPlease try again.");
                // Re-enabled on a refusal or an error, so a retry is possible.
                if (submitFromRaceChoiceButton != null) {
                    submitFromRaceChoiceButton.interactable = true;
                }
            }
        );
    }

    /// <summary>
    /// Application.Quit has no effect while running in the Unity editor.
    /// </summary>
    private void exitGame() {
        Application.Quit();
    }
}
