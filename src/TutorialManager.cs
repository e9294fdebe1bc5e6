/*
 * Keeps a single TutorialManager alive across scenes and shows each known hint at most once. A
 * call first checks PlayerPrefs, then looks the key up in a fixed table, then finds the
 * PopupManager on the object tagged UI and queues a small or a large popup there. Only after that
 * does it write 1 under the prefixed key. The table is static, so every instance reads the same
 * hints, and a reset deletes the stored value of each key in it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persistent singleton that shows each tutorial hint once per player. A shown key is remembered in
/// PlayerPrefs under "Tutorial_" plus the key; the options and admin panels can forget them all.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake by the first instance, and later copies never replace it.
    /// </summary>
    public static TutorialManager Instance { get; private set; }

    private const string PrefsKeyPrefix = "Tutorial_";

    private class Tutorial
    {
        public string title;
        public string description;
        /// <summary>
        /// Short hints use the small popup.
        /// </summary>
        public bool small;
    }

    /// <summary>
    /// The keys are the strings callers pass in, and the stored prefs name adds the prefix, so
    /// BaggageFull is saved as Tutorial_BaggageFull. An entry with small set goes to
    /// AddTutorialSmallPopup, and every other entry goes to AddTutorialPopup.
    /// </summary>
    private static readonly Dictionary<string, Tutorial> _tutorials = new Dictionary<string, Tutorial>
    {
        { "PathfindingFailed", new Tutorial { small = true, title = "No way there",
            description = "Your hero can't find a path to that spot. Pick a walkable tile you can see on the screen." } },
        { "HealthZero", new Tutorial { title = "Too wounded",
            description = "Your health is at zero, so your hero can't move. Eat something or make camp to recover health." } },
        { "StaminaZero", new Tutorial { title = "Too tired",
            description = "Your stamina is at zero, so your hero can't move. Every step costs one point of stamina. Drink something or make camp to recover it." } },
        { "ShouldCamp", new Tutorial { title = "Make camp",
            description = "You carry nothing that would help you recover. Open the menu and start camping: health and stamina come back slowly while you rest." } },
        { "FirstXP", new Tutorial { title = "Experience",
            description = "You gained your first experience points! Fighting, mining and crafting earn experience, and enough of it raises your level." } },
        { "LocationLocked", new Tutorial { small = true, title = "Locked",
            description = "Your level is too low to go there yet. Come back when you have more experience." } },
        { "PortTravel", new Tutorial { title = "Travel by sea",
            description = "Choose a destination to sail there. The voyage costs gold and takes some time; you arrive when the journey ends." } },
        { "Quest", new Tutorial { title = "Quests",
            description = "Someone nearby has a quest for you. Walk up to the character with the quest icon to talk to them." } },
        { "FollowTheMarker", new Tutorial { title = "Follow the marker",
            description = "Quest accepted! Follow the marker on the map and the arrow on the minimap to find your next goal." } },
        { "BaggageFull", new Tutorial { small = true, title = "Baggage full",
            description = "Your baggage has no room left. Sell, drop or use some items to make space." } },
    };

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps this object through scene loads, so Instance still refers to a live object
            // after the first scene unloads.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Destroys the whole duplicate GameObject, not just this component, so any other
            // components on it are removed too.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Queues the hint in the PopupManager on the "UI" object unless it was seen before. Without a
    /// PopupManager (welcome scene) nothing is shown and the key stays unseen.
    /// </summary>
    public void CheckAndShowTutorial(string key)
    {
        // The seen check comes before the table lookup, so a key already stored as 1 returns
        // quietly even if it is not in the table.
        if (HasSeenTutorial(key))
        {
            return;
        }

        if (!_tutorials.TryGetValue(key, out Tutorial tutorial))
        {
            Debug.LogWarning($"[TutorialManager] Unknown tutorial key: {key}");
            // Unknown keys are never written to PlayerPrefs, so they log this warning on every
            // call.
            return;
        }

        // The UI object is searched on every call, so the search covers whichever scene is loaded
        // at that moment.
        GameObject ui = GameObject.FindGameObjectWithTag("UI");
        PopupManager popupManager = ui != null ? ui.GetComponent<PopupManager>() : null;
        if (popupManager == null)
        {
            return;
        }

        if (tutorial.small)
        {
            popupManager.AddTutorialSmallPopup(tutorial.title, tutorial.description);
        }
        else
        {
            popupManager.AddTutorialPopup(tutorial.title, tutorial.description);
        }

        // Stored only on the path that queued a popup, and 1 is the exact value HasSeenTutorial
        // tests for.
        PlayerPrefs.SetInt(PrefsKeyPrefix + key, 1);
    }

    public bool HasSeenTutorial(string key)
    {
        // A missing key reads as the default 0, and any stored value other than 1 also counts as
        // unseen.
        return PlayerPrefs.GetInt(PrefsKeyPrefix + key, 0) == 1;
    }

    public void ResetTutorialProgress()
    {
        // Only keys in the table are deleted. Because unknown keys are never stored, this covers
        // every value this class writes.
        foreach (string key in _tutorials.Keys)
        {
            PlayerPrefs.DeleteKey(PrefsKeyPrefix + key);
        }
    }
}
