/*
 * Runs a game clock and drives the scene's 2D lighting from it. Awake reads the hero's world type,
 * finds the vignette and sets the clock from the server start timestamp. Full setup waits for
 * Initialize, which the minimap-generated event calls or, failing that, a one-second fallback.
 * After that, each fixed step advances and displays the clock and handles debug keys. During game
 * hours 6 and 21 it also ramps the global light, location lights, fogs and vignette between day
 * and night. Underground and interior worlds keep fixed lighting.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using TMPro;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class DayNight : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI dateDisplay;
    [SerializeField] private TextMeshProUGUI timeDisplay;

    [SerializeField] private Volume _ppv;
    [SerializeField] private Light2D _globalLight;
    /// <summary>
    /// Global light intensity at night. The day level is whatever the light has in the scene,
    /// captured in InitializeAwake. The vignette formula divides by the difference of the two, so
    /// they must differ.
    /// </summary>
    [SerializeField] private float _nightTimeGlobalLightIntensity = 0.3f;
    /// <summary>
    /// Hour the clock is pinned to while day mode is forced, both by the toggle key and when
    /// parsing the server time.
    /// </summary>
    [SerializeField] private int _forcedDayTimeHour = 12;

    [SerializeField] private Key _toggleDayModeKey = Key.F5;
    [SerializeField] private Key _reloadHeroDataKey = Key.F6;

    private SceneLoader sceneLoader;
    private Vignette vignette;
    private bool _isInitialized = false;

    private float seconds = 0f;
    /// <summary>
    /// Game seconds added per real second. With 60, one real second of fixed steps is one game
    /// minute, matching the 1440-second day used in parseServerStartTime.
    /// </summary>
    private float tick = 60f;
    private int mins = 0;
    private int hours = 0;
    private int days = 0;
    private int month = 1;
    private int year = 0;

    private float _initialGlobalLightIntensity;
    /// <summary>
    /// Holds the half-minute step (0 to 119) at which the hour-6 or hour-21 ramp last ran.
    /// FixedUpdate compares the current step with it so each step triggers the ramp once.
    /// </summary>
    private int lastStepUpdated = -1; // its to prevent multiple updates per minute
    private bool _isNormalScene = true;

    [SerializeField] private LocalizedString yearTranslation;
    private string yearTranslated;

    [Header("Debug Override")]
    [SerializeField] private bool _forceDayMode = false;

    /// <summary>
    /// Value of _forceDayMode seen on the previous fixed step, so a change made in the Inspector
    /// during play is noticed and applied.
    /// </summary>
    private bool _lastForceDayModeState = false;
    /// <summary>
    /// Whether location lights count as on. The ramps check it so each half-past switch happens
    /// once per transition.
    /// </summary>
    private bool _locationLightsOn = false;

    private bool _currentWorldIsUnderground = false;
    private bool _currentWorldIsInterior = false;

    private GameObject _fireLightsWrapper;
    private GameObject _locationLightsWrapper;
    
    /// <summary>
    /// Filled by initializeLightsAndFogs. These lists stay empty until Initialize runs, so
    /// switching lights before then only records the state.
    /// </summary>
    private List<Light2D> _fireLights;
    private List<Light2D> _locationLights;
    private List<FogAnimate> _fogs;
    private List<SpriteRenderer> _shopWindowSprites;


    public int GetHours() { return hours; }
    public int GetMins() { return mins; }
    public int GetDays() { return days; }
    public int GetMonth() { return month; }
    public int GetYear() { return year; }


    private void Awake()
    {
        // Do minimal setup in Awake, defer heavy stuff to Initialize()
        InitializeAwake();
    }

    /// <summary>
    /// Captures the scene's global light intensity before SetInitialPostProcessing can lower it.
    /// Every later day-level value is computed from this capture, so running this after the light
    /// was dimmed would treat the dimmed value as day.
    /// </summary>
    public void InitializeAwake()
    {
        sceneLoader = gameObject.GetComponent<SceneLoader>();
        _initialGlobalLightIntensity = _globalLight.intensity;
        _currentWorldIsUnderground = WorldProps.Instance.IsHeroWorldUnderground();
        _currentWorldIsInterior = WorldProps.Instance.IsHeroWorldInterior();

        // Initialize lists for multi-frame initialization
        _fireLights = new List<Light2D>();
        _locationLights = new List<Light2D>();
        _fogs = new List<FogAnimate>();
        _shopWindowSprites = new List<SpriteRenderer>();

        // The volume profile must contain a Vignette override, since every vignette setter writes
        // through this reference.
        _ppv.profile.TryGet(out vignette);

        // The location light list is still empty here, so this only marks the lights as off.
        switchLocationLights(false);
        SetInitialPostProcessing();
    }

    /// <summary>
    /// Gives the scene its night or day look right after Awake, before Initialize. With no
    /// timestamp the clock keeps its field default of hour 0, which counts as night.
    /// </summary>
    private void SetInitialPostProcessing()
    {
        var serverStartTimestamp = WorldProps.Instance.GetServerStartTimestamp();
        if (!string.IsNullOrEmpty(serverStartTimestamp))
        {
            parseServerStartTime(serverStartTimestamp);
        }

        setGlobalLightIntensity();
        setVigneteIntensity();
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps a disabled instance from being
    /// initialized by the event.
    /// </summary>
    private void OnEnable()
    {
        // Subscribe to minimap awakening event - it will call Initialize() after awake completes
        MinimapGenerator.OnMinimapGenerated += Initialize;
    }

    private void OnDisable()
    {
        MinimapGenerator.OnMinimapGenerated -= Initialize;
    }

    private void OnDestroy()
    {
        yearTranslation.StringChanged -= OnStringChanged;
    }

    private void Start()
    {
        // Fallback: if minimap-based initialization doesn't trigger within 1 second, initialize anyway
        if(!_isInitialized)
            Invoke(nameof(InitializeFallback), 1f);
    }

    private void InitializeFallback()
    {
        // Re-checked because the minimap event may have initialized the component during the
        // one-second wait.
        if (!_isInitialized)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Collects lights, fogs and shop windows, rereads the world type, resets the clock from the
    /// server timestamp and applies all lighting at once. It then sets up the localized year label.
    /// Setting _isInitialized last is what lets FixedUpdate start advancing the clock.
    /// </summary>
    public void Initialize()
    {
        // Initialize lights and fogs if not already done
        initializeLightsAndFogs();
        
        // Initialize flags
        _currentWorldIsUnderground = WorldProps.Instance.IsHeroWorldUnderground();
        _currentWorldIsInterior = WorldProps.Instance.IsHeroWorldInterior();

        // Log world status
        if (_currentWorldIsUnderground)
        {
            Debug.Log("[DayNight] This world is underground - day/night cycle will be disabled");
        }
        else if (_currentWorldIsInterior)
        {
            Debug.Log("[DayNight] This world is interior - day/night cycle will be disabled (normal lighting)");
        }
        else
        {
            Debug.Log("[DayNight] This world is above ground - day/night cycle enabled");
        }

        var serverStartTimestamp = WorldProps.Instance.GetServerStartTimestamp();
        Debug.Log($"[DayNight] Server start timestamp received: '{serverStartTimestamp}' (is null: {serverStartTimestamp == null}, is empty: {string.IsNullOrEmpty(serverStartTimestamp)})");
        // Unlike SetInitialPostProcessing, a null or empty timestamp goes through the parser here,
        // which falls back to year 1, month 1, day 1, 12:00.
        parseServerStartTime(serverStartTimestamp);

        setGlobalLightIntensity();
        setVigneteIntensity();
        switchLightsBasedOnTime();
        setFogsIntensity();

        yearTranslation.TableReference = "Game UI Strings";
        yearTranslation.TableEntryReference = "Year";
        // Reads the current translation immediately. StringChanged then keeps yearTranslated up to
        // date when the locale changes.
        yearTranslated = LocalizationSettings.StringDatabase.GetLocalizedString("Game UI Strings", "Year").ToString();

        yearTranslation.StringChanged += OnStringChanged;

        _isInitialized = true;
    }

    /// <summary>
    /// Above ground from 06:00 to 21:59 the intensity is left unchanged. The hour-6 and hour-21
    /// ramps in FixedUpdate move it between the two levels.
    /// </summary>
    private void setGlobalLightIntensity()
    {
        if (_currentWorldIsUnderground)
        {
            // Force dark lighting for underground worlds
            _globalLight.intensity = 0.4f;
        }
        else if (_currentWorldIsInterior)
        {
            // Interior worlds use normal lighting
            _globalLight.intensity = _initialGlobalLightIntensity;
        }
        else if (hours >= 22 || hours < 6)
        {
            _globalLight.intensity = _nightTimeGlobalLightIntensity;
        }
    }

    /// <summary>
    /// Above ground the vignette follows the light linearly, from 0 at the day level to 0.5 at the
    /// night level. For example, with a day level of 1 and night 0.3, a light of 0.65 gives 0.5 *
    /// (-0.35) / (-0.7) = 0.25. The light must therefore be set before this is called.
    /// </summary>
    private void setVigneteIntensity()
    {
        if (_currentWorldIsUnderground)
        {
            // Force vignette for underground worlds
            vignette.intensity.value = 0.5f;
        }
        else if (_currentWorldIsInterior)
        {
            // Interior worlds have no vignette
            vignette.intensity.value = 0f;
        }
        else
        {
            vignette.intensity.value = 0.5f * (_globalLight.intensity - _initialGlobalLightIntensity) / (_nightTimeGlobalLightIntensity - _initialGlobalLightIntensity);
        }
    }

    /// <summary>
    /// Pins the clock to the configured hour and restores the day-level light. calcTime stops
    /// advancing while _forceDayMode is set, so the clock stays frozen there. Underground worlds
    /// keep their fixed 0.4.
    /// </summary>
    private void ApplyForcedDayMode()
    {
        hours = _forcedDayTimeHour;
        mins = 0;
        seconds = 0f;

        // Force underground worlds to keep dark lighting even in forced day mode
        if (_currentWorldIsUnderground)
        {
            _globalLight.intensity = 0.4f;
        }
        // Force interior worlds to keep normal lighting
        else if (_currentWorldIsInterior)
        {
            _globalLight.intensity = _initialGlobalLightIntensity;
        }
        else
        {
            _globalLight.intensity = _initialGlobalLightIntensity;
        }

        switchLocationLights(false);
        setFogsIntensity();
        setVigneteIntensity();
    }

    /// <summary>
    /// Runs when _reloadHeroDataKey is pressed. Each system is skipped when its instance is absent.
    /// </summary>
    private void ReloadHeroData()
    {
        Debug.Log("[F6] Reloading hero stats, inventory, and quests from API...");

        // Reload hero stats (level, xp, energy, gold, etc.)
        if (HeroStats.Instance != null)
        {
            HeroStats.Instance.RefreshFromAPI();
        }

        // Reload hero inventory (items, equipment feedback, inventory weight)
        if (HeroInventory.Instance != null)
        {
            HeroInventory.Instance.ReLoadHeroInventory();
        }

        // Reload quests
        InitQuests questSystem = FindObjectOfType<InitQuests>();
        if (questSystem != null)
        {
            questSystem.ReloadQuests();
        }
        else
        {
            Debug.LogWarning("[F6] InitQuests not found in scene, skipping quest reload.");
        }

        Debug.Log("[F6] Hero data and quests reload initiated.");
    }

    /// <summary>
    /// Sets every location light and the tracked flag together. The name-based switches below leave
    /// the flag to their callers.
    /// </summary>
    private void switchLocationLights(bool state)
    {
        _locationLightsOn = state;

        foreach (Light2D light in _locationLights)
        {
            light.enabled = state;
        }
    }

    /// <summary>
    /// Toggles every location light except those whose GameObject name exactly matches one of
    /// excludeNames.
    /// </summary>
    private void switchLocationLightsExcept(bool state, params string[] excludeNames)
    {
        foreach (Light2D light in _locationLights)
        {
            bool shouldExclude = false;
            foreach (string excludeName in excludeNames)
            {
                if (light.name == excludeName)
                {
                    shouldExclude = true;
                    break;
                }
            }

            if (!shouldExclude)
            {
                light.enabled = state;
            }
        }
    }

    /// <summary>
    /// Toggles only the location lights whose GameObject name exactly matches an entry in
    /// includeNames.
    /// </summary>
    private void switchSpecificLights(bool state, params string[] includeNames)
    {
        foreach (Light2D light in _locationLights)
        {
            foreach (string includeName in includeNames)
            {
                if (light.name == includeName)
                {
                    light.enabled = state;
                    break;
                }
            }
        }
    }

    private void switchShopWindowSprites(bool state)
    {
        foreach (SpriteRenderer sprite in _shopWindowSprites)
        {
            sprite.enabled = state;
        }
    }

    /// <summary>
    /// Fog alpha scales with the light's share of its day level. With a day level of 1 and night
    /// 0.3, fogs get 0.3 at night and 1 by day. Underground and interior worlds always get 1.
    /// </summary>
    private void setFogsIntensity()
    {
        float fogAlphaDecrease = 1f;
        if (!_currentWorldIsUnderground && !_currentWorldIsInterior)
        {
            fogAlphaDecrease = _globalLight.intensity / _initialGlobalLightIntensity;
        }
        foreach (FogAnimate fog in _fogs)
        {
            fog.SetAlphaDecrease(fogAlphaDecrease);
        }
    }

    private void OnStringChanged(string translatedYear)
    {
        yearTranslated = translatedYear;
    }

    /// <summary>
    /// Appends to the lists rather than replacing them. Lights are the direct children of the
    /// objects tagged FireLightsWrapper and LocationLightsWrapper. A missing wrapper just leaves
    /// its list empty.
    /// </summary>
    private void initializeLightsAndFogs()
    {
        _fireLightsWrapper = GameObject.FindWithTag("FireLightsWrapper");
        _locationLightsWrapper = GameObject.FindWithTag("LocationLightsWrapper");

        GameObject[] fogObjects = GameObject.FindGameObjectsWithTag("Fog");

        // Add to instance lists instead of local variables
        if (_fireLightsWrapper)
        {
            foreach (Transform fireLight in _fireLightsWrapper.transform)
            {
                _fireLights.Add(fireLight.GetComponent<Light2D>());
            }
        }

        if (_locationLightsWrapper)
        {
            foreach (Transform locationLight in _locationLightsWrapper.transform)
            {
                _locationLights.Add(locationLight.GetComponent<Light2D>());
            }
        }

        foreach (GameObject fog in fogObjects)
        {
            _fogs.Add(fog.GetComponent<FogAnimate>());
        }

        // Find shop window sprites in MapObjects
        GameObject mapObjects = GameObject.FindWithTag("MapObjects");
        if (mapObjects)
        {
            // Only direct children of MapObjects are checked: those named with the Shop-window-lit
            // prefix that carry a SpriteRenderer.
            foreach (Transform child in mapObjects.transform)
            {
                if (child.name.StartsWith("Shop-window-lit"))
                {
                    SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
                    if (spriteRenderer != null)
                    {
                        _shopWindowSprites.Add(spriteRenderer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Derives the calendar from real seconds elapsed since the server start: 60 per game hour,
    /// 1440 per game day, 60 days per month and 7 months per year, with date fields counted from 1.
    /// Empty input or any parse failure falls back to year 1, month 1, day 1, 12:00.
    /// </summary>
    private void parseServerStartTime(string serverStartTime)
    {
        if (string.IsNullOrEmpty(serverStartTime))
        {
            Debug.LogWarning("[DayNight] Server start timestamp is null or empty. Using default time.");
            // Set default values to prevent crashes
            year = 1;
            month = 1;
            days = 1;
            hours = 12;
            mins = 0;
            seconds = 0f;
            return;
        }

        try
        {
            // Parse the server start time
            var serverStart = System.DateTime.Parse(serverStartTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
            var serverStartUnix = ((System.DateTimeOffset)serverStart).ToUnixTimeSeconds();

            // Get current time in UTC
            var currentTimeUTC = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Calculate the difference in seconds
            var diffSeconds = (int)(currentTimeUTC - serverStartUnix);

            // One real second is one game minute, so a game day lasts 1440 seconds
            int totalDays = diffSeconds / 1440;
            int secondsOfDay = diffSeconds % 1440;
            int hoursOfDay = secondsOfDay / 60;
            int minutesOfHour = secondsOfDay % 60;

            // A month has 60 days and a year has 7 months
            int totalMonths = totalDays / 60;
            int dayOfMonth = totalDays % 60;
            int totalYears = totalMonths / 7;

            year = totalYears + 1;
            month = totalMonths % 7 + 1;
            days = dayOfMonth % 60 + 1;

            hours = hoursOfDay;
            mins = minutesOfHour;

            // Forced day mode keeps the derived date but replaces the time of day.
            if (_forceDayMode)
            {
                hours = _forcedDayTimeHour;
                mins = 0;
            }

        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[DayNight] Failed to parse server start time: {ex.Message}");
            // Set default values to prevent crashes
            year = 1;
            month = 1;
            days = 1;
            hours = 12;
            mins = 0;
            seconds = 0f;
        }
    }

    private void switchLightsBasedOnTime()
    {
        // No location lights for underground or interior worlds
        if (_currentWorldIsUnderground || _currentWorldIsInterior)
        {
            switchLocationLights(false);
            return;
        }

        // Location lights are on from 21:30 through 06:29, matching the half-past switch points of
        // the ramps.
        if (hours >= 22 || hours < 6 || (hours == 21 && mins >= 30 || hours == 6 && mins < 30))
        {
            switchLocationLights(true);
        }
        else
        {
            switchLocationLights(false);
        }
    }

    private void FixedUpdate()
    {
        // Nothing runs until Initialize has collected lights and set the clock.
        if (!_isInitialized) return;

        calcTime();
        displayTime();

        // F6 reload works in ALL worlds (normal, underground, interior)
        if (Keyboard.current != null && Keyboard.current[_reloadHeroDataKey].wasPressedThisFrame)
        {
            ReloadHeroData();
            UIManager.Instance.ShowInfoBubble("Debug: Reloading hero data & quests... (F6)");
        }

        // F5 day/night toggle only works in normal worlds (not underground or interior)
        if (!_isNormalScene || _currentWorldIsUnderground || _currentWorldIsInterior) return;

        // F5 Toggle day/night (normal worlds only)
        if (Keyboard.current != null && Keyboard.current[_toggleDayModeKey].wasPressedThisFrame)
        {
            _forceDayMode = !_forceDayMode;
            if (_forceDayMode)
            {
                ApplyForcedDayMode();
                UIManager.Instance.ShowInfoBubble("Debug: Day mode enabled (F5)");
            }
            else
            {
                // Restore natural day/night behavior after debug override, from the server's time.
                parseServerStartTime(WorldProps.Instance.GetServerStartTimestamp());
                setGlobalLightIntensity();
                switchLightsBasedOnTime();
                setFogsIntensity();
                setVigneteIntensity();
                UIManager.Instance.ShowInfoBubble("Debug: Day mode disabled (F5)");
            }
        }

        // Catches changes to _forceDayMode made in the Inspector during play. After a toggle-key
        // press it also fires, reapplying day mode once more.
        if (_forceDayMode != _lastForceDayModeState)
        {
            _lastForceDayModeState = _forceDayMode;
            if (_forceDayMode)
            {
                ApplyForcedDayMode();
            }
        }

        // Half-minute index from 0 at mm:00 to 119 in the second half of mm:59. Comparing it with
        // lastStepUpdated makes each ramp update at most twice per game minute instead of on every
        // fixed step.
        var currentStep = mins * 2 + (seconds >= 30 ? 1 : 0);

        if (hours == 6 && currentStep != lastStepUpdated)
        {
            lastStepUpdated = currentStep;
            startDayMode();
        }

        if (hours == 21 && currentStep != lastStepUpdated)
        {
            lastStepUpdated = currentStep;
            startNightMode();
        }
    }

    /// <summary>
    /// Like parseServerStartTime, days run from 1 to 60 and months from 1 to 7.
    /// </summary>
    private void calcTime()
    {
        if (_forceDayMode) return;

        // Each fixed step adds fixedDeltaTime * 60 game seconds. Each unit rolls over into the
        // next once it reaches its limit, cascading up to the year within one call.
        seconds += Time.fixedDeltaTime * tick;

        if (seconds >= 60)
        {
            seconds = 0;
            mins += 1;
        }

        if (mins >= 60)
        {
            mins = 0;
            hours += 1;
        }


        if (hours >= 24)
        {
            hours = 0;
            days += 1;
        }

        if (days > 60)
        {
            days = 1;
            month += 1;
        }

        if (month >= 8)
        {
            month = 1;
            year += 1;
        }
    }

    private void displayTime()
    {
        if (timeDisplay != null)
        {
            // Zero-padded HH:mm, so hours 6 and mins 5 show as 06:05.
            timeDisplay.text = string.Format("{0:00}:{1:00}", hours, mins);
        }

        if (dateDisplay != null)
        {
            dateDisplay.text = DatetimeFormatter.GetFormattedDate(days, month, year, yearTranslated);
        }
    }

    /// <summary>
    /// Runs during hour 6. The light climbs linearly from the night level toward the day level as
    /// mins goes from 0 to 59, e.g. 0.3 + 0.7 * 30 / 60 = 0.65 at 06:30 with a day level of 1. At
    /// 06:30 every location light except the two shop-window lights goes off, and at 06:38 those
    /// lights and the lit window sprites follow.
    /// </summary>
    private void startDayMode()
    {
        _globalLight.intensity =
            _nightTimeGlobalLightIntensity +
            (_initialGlobalLightIntensity - _nightTimeGlobalLightIntensity) * mins / 60;
        if (_locationLightsOn)
        {
            if (mins == 30)
            {
                switchLocationLightsExcept(false, "Shop Window Left", "Shop Window Right");
            }
            if (mins == 38)
            {
                switchSpecificLights(false, "Shop Window Left", "Shop Window Right");
                switchShopWindowSprites(false);
                _locationLightsOn = false;
            }
        }
        setFogsIntensity();
        setVigneteIntensity();
    }

    /// <summary>
    /// Mirror of startDayMode for hour 21. The light falls from the day level at 21:00 toward the
    /// night level, e.g. 0.3 + 0.7 * 0.75 = 0.825 at 21:15. Lights come on at 21:30, except the
    /// shop windows, which follow with their sprites at 21:38.
    /// </summary>
    private void startNightMode()
    {
        _globalLight.intensity =
            _nightTimeGlobalLightIntensity +
            (_initialGlobalLightIntensity - _nightTimeGlobalLightIntensity) * (1 - (float)mins / 60);

        if (!_locationLightsOn)
        {
            if (mins == 30)
            {
                switchLocationLightsExcept(true, "Shop Window Left", "Shop Window Right");
            }
            if (mins == 38)
            {
                switchSpecificLights(true, "Shop Window Left", "Shop Window Right");
                switchShopWindowSprites(true);
                _locationLightsOn = true;
            }
        }

        setFogsIntensity();
        setVigneteIntensity();
    }

    private void increasePPV()
    {
        // Volume weight rises from 1 at 07:00 by 0.2 over 240 game minutes, reaching 1.2 at 11:00.
        int diff = (hours - 7) * 60 + mins;
        _ppv.weight = 1 + 0.2f * diff / 240f;
    }

    private void decreasePPV()
    {
        // Volume weight falls from 1.2 at 17:00 back to 1 at 21:00.
        int diff = (hours - 17) * 60 + mins;
        _ppv.weight = 1.2f - 0.2f * diff / 240f;
    }
}
