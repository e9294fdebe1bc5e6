using Cinemachine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene-level entry point for the shared HUD, reached through Instance; every public method checks
/// its serialized reference first, so a missing one only logs a warning.
/// </summary>
public class UIManager : MonoBehaviour
{
    [SerializeField] private InfoBubble _infoBubble;

    [SerializeField] private GameObject _minimap;

    [SerializeField] private UIWorldName _worldNameUI;

    public static UIManager Instance { get; private set; }
    private UIManager () {}

    /// <summary>
    /// The first instance to wake becomes the singleton and any later copy destroys its own
    /// GameObject, so exactly one UIManager survives when a scene holding another copy loads.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Event triggered when dialogue bubble is clicked/dismissed
    /// </summary>
    public event System.Action OnDialogBubbleClicked
    {
        // The event forwards straight to the bubble, so subscribing while _infoBubble is
        // unassigned throws instead of logging like the Show methods do.
        add => _infoBubble.OnClicked += value;
        remove => _infoBubble.OnClicked -= value;
    }

    /// <summary>
    /// Show a player dialog bubble with a message
    /// </summary>
    public void ShowPlayerDialogBubble(string message, float? displayDuration = null)
    {
        if (_infoBubble != null)
        {
            _infoBubble.ShowPlayerDialog(message, displayDuration);
        }
        else
        {
            Debug.LogWarning("infoBubble is not assigned in UIManager.");
        }
    }
    /// <summary>
    /// Show a dialog bubble with a message
    /// </summary>
    public void ShowDialogBubble(string message, float? displayDuration = null)
    {
        if (_infoBubble != null)
        {
            _infoBubble.ShowDialog(message, displayDuration);
        }
        else
        {
            Debug.LogWarning("infoBubble is not assigned in UIManager.");
        }
    }
    /// <summary>
    /// Show an informational bubble with a message
    /// </summary>
    public void ShowInfoBubble(string message)
    {
        if (_infoBubble != null)
        {
            _infoBubble.ShowInfo(message);
        }
        else
        {
            Debug.LogWarning("infoBubble is not assigned in UIManager.");
        }
    }
    /// <summary>
    /// Show a warning bubble with a message
    /// </summary>
    public void ShowWarningBubble(string message)
    {
        if (_infoBubble != null)
        {
            _infoBubble.ShowWarning(message);

            // Trigger baggage full tutorial if message indicates inventory is full
            Debug.Log($"[UIManager] ShowWarningBubble called with message: {message}");
            // The tutorial fires only when the text names the baggage or inventory and also
            // mentions lack of room; rewording a server warning can silently stop it. Matching is
            // case-sensitive, apart from the capitalised "Baggage".
            if (message != null && (message.Contains("baggage") || message.Contains("Baggage")
                || message.Contains("inventory")) &&
                (message.Contains("Not enough room") || message.Contains("full")
                || message.Contains("space")))
            {
                Debug.Log($"[UIManager] Detected baggage full error, checking BaggageFull tutorial");
                if (TutorialManager.Instance != null)
                {
                    TutorialManager.Instance.CheckAndShowTutorial("BaggageFull");
                }
            }
        }
        else
        {
            Debug.LogWarning("infoBubble is not assigned in UIManager.");
        }
    }

    /// <summary>
    /// Hide the dialog bubble
    /// </summary>
    public void HideDialogBubble()
    {
        if (_infoBubble != null)
        {
            _infoBubble.Hide();
        }
    }

    /// <summary>
    /// Manually trigger click on the dialog bubble (useful for tutorials)
    /// </summary>
    public void TriggerDialogBubbleClick()
    {
        if (_infoBubble != null)
        {
            _infoBubble.SimulateClick();
        }
    }

    public void DisableMinimap()
    {
        if (_minimap != null)
        {
            _minimap.SetActive(false);
        }
        else
        {
            Debug.LogWarning("minimap is not assigned in UIManager.");
        }
    }

    public void EnableMinimap()
    {
        if (_minimap != null)
        {
            _minimap.SetActive(true);
        }
        else
        {
            Debug.LogWarning("minimap is not assigned in UIManager.");
        }
    }

    public void HideUI()
    {
        // Deactivating this GameObject also stops any coroutines running on the UI's own
        // components.
        gameObject.SetActive(false);

        // Disable the Shared scene's AudioListener so only WorldSystem's listener is active
        AudioListener sharedAudioListener = GetComponentInChildren<AudioListener>();
        if (sharedAudioListener != null)
        {
            sharedAudioListener.enabled = false;
            Debug.Log("[UIManager] Disabled Shared scene audio listener");
        }

        Debug.Log("[UIManager] UI hidden for journey");
    }

    /// <summary>
    /// Activation comes first so that inactive children are not skipped when the listener is looked
    /// up.
    /// </summary>
    public void ShowUI()
    {
        gameObject.SetActive(true);

        // Re-enable the Shared scene's AudioListener
        AudioListener sharedAudioListener = GetComponentInChildren<AudioListener>();
        if (sharedAudioListener != null)
        {
            sharedAudioListener.enabled = true;
            Debug.Log("[UIManager] Enabled Shared scene audio listener");
        }

        Debug.Log("[UIManager] UI shown after journey");
    }


    /// <summary>
    /// Update the world name display based on current journey state
    /// </summary>
    public void UpdateWorldName()
    {
        if (_worldNameUI != null)
        {
            _worldNameUI.UpdateWorldName();
        }
    }
}
