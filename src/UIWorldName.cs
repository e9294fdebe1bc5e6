using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

/// <summary>
/// Title showing either the current world or, during a journey, the route between two worlds.
/// </summary>
public class UIWorldName : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _worldNameText;
    [SerializeField] private GameObject _worldNameWrapper;

    void Start()
    {
        UpdateWorldName();
    }

    public void UpdateWorldName()
    {
        // If hero is in journey, show the journey (starting and destination) or remove if journey ended.
        string currentOccupation = HeroStats.Instance.GetOccupiedWith();
        // A journey takes its endpoints from PlayerPrefs, so the route stays correct only while
        // those keys are written before this runs; otherwise each side falls back to "Unknown".
        if (currentOccupation == "journey")
        {
            // For a journey, show starting and destination worlds
            string startingWorld = PlayerPrefs.GetString("StartingWorld", "Unknown");
            string destinationWorld = PlayerPrefs.GetString("DestinationWorld", "Unknown");

            startingWorld = FormatWorldName(startingWorld);
            destinationWorld = FormatWorldName(destinationWorld);

            _worldNameText.text = $"{startingWorld} → {destinationWorld}";

            ShowWorldName();
        }
        else
        {
            // create World variable and find World in scene
            World worldScript = GameObject.FindWithTag("World")?.GetComponent<World>();
            if (worldScript != null)
            {
                string worldName = worldScript.GetWorldName();
                if (!string.IsNullOrEmpty(worldName))
                {
                    _worldNameText.text = FormatWorldName(worldName);
                    // Show the title only when no mine is located in this world
                    if (worldScript.GetMineInfo() == null)
                    {
                        ShowWorldName();
                    }
                    else
                    {
                        HideWorldName();
                    }
                }
                else
                {
                    HideWorldName();
                }
            }
            else
            {
                HideWorldName();
            }
        }
    }

    /// <summary>
    /// Subscribe to spot mine events so we can control world name wrapper visibility when entering/exiting mines
    /// </summary>
    private void OnEnable()
    {
        SpotMine.OnMineEnter += OnMineEnter;
        SpotMine.OnMineExit += OnMineExit;
        AreaMine.OnMineEnter += OnMineEnter;
        AreaMine.OnMineExit += OnMineExit;
    }

    private void OnDisable()
    {
        SpotMine.OnMineEnter -= OnMineEnter;
        SpotMine.OnMineExit -= OnMineExit;
        AreaMine.OnMineEnter -= OnMineEnter;
        AreaMine.OnMineExit -= OnMineExit;
    }

    private void OnMineEnter(MineSO mine)
    {
        // Entering a mine should hide the world name UI
        HideWorldName();
    }

    private void OnMineExit()
    {
        // Exiting a mine should show the world name UI again
        ShowWorldName();
    }

    /// <summary>
    /// Show the world name wrapper if available, otherwise enable game object
    /// </summary>
    private void ShowWorldName()
    {
        if (_worldNameWrapper != null)
        {
            CanvasGroup canvas = _worldNameWrapper.GetComponent<CanvasGroup>();
            if (canvas != null)
            {
                UIHelper.Show(canvas);
            }
            else
            {
                _worldNameWrapper.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Trailing digits become a level suffix, then spaces go before inner capitals. For example
    /// "WorldOne12" gives "World One (Lvl 12)", and "Forest" stays "Forest". An all-digit name such
    /// as "7" does not match, because the lazy group needs at least one character.
    /// </summary>
    private string FormatWorldName(string rawName)
    {
        // Extract numbers at the end (ex. WorldOne1 → worldName = "WorldOne", levelSuffix = " (Lvl 1)")
        Match match = Regex.Match(rawName, @"^(.+?)(\d+)$");
        string worldName;
        string levelSuffix = "";

        if (match.Success)
        {
            worldName = match.Groups[1].Value;
            levelSuffix = $" (Lvl {match.Groups[2].Value})";
        }
        else
        {
            worldName = rawName;
        }

        // Add spaces between words (ex. WorldOne → World One)
        string formattedName = Regex.Replace(worldName, @"(\B[A-Z])", " $1");

        return formattedName + levelSuffix;
    }

    private void HideWorldName()
    {
        if (_worldNameWrapper != null)
        {
            CanvasGroup canvas = _worldNameWrapper.GetComponent<CanvasGroup>();
            if (canvas != null)
            {
                UIHelper.Hide(canvas);
            }
            else
            {
                _worldNameWrapper.SetActive(false);
            }
        }
    }
}
