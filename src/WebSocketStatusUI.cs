using UnityEngine;
using System.Collections;
using TMPro;

// UI component that shows WebSocket connection status
// Displays "Reconnecting..." banner when connection is lost
public class WebSocketStatusUI : MonoBehaviour
{
    [Header("UI Elements")]
    [Tooltip("Panel/Container that shows when disconnected")]
    public GameObject reconnectingPanel;

    [Tooltip("Text component for status message")]
    public TextMeshProUGUI statusText;

    [Header("Settings")]
    [Tooltip("Show animated dots (Reconnecting...)")]
    public bool animateDots = true;

    [Tooltip("How long to wait after connected before hiding panel")]
    public float hideDelay = 1.0f;

    private Coroutine _animationCoroutine;
    private Coroutine _hideCoroutine;

    void OnEnable()
    {
        // Subscribe to connection events
        WebSockets.OnConnectionStatusChanged += HandleConnectionStatus;
    }

    void OnDisable()
    {
        // Unsubscribe
        WebSockets.OnConnectionStatusChanged -= HandleConnectionStatus;

        if (_animationCoroutine != null)
        {
            StopCoroutine(_animationCoroutine);
        }
    }

    private void HandleConnectionStatus(bool isConnected)
    {
        Debug.Log($"WebSocketStatusUI: HandleConnectionStatus called with isConnected={isConnected}");

        if (reconnectingPanel == null)
        {
            Debug.LogWarning("WebSocketStatusUI: reconnectingPanel is null!");
            return;
        }

        if (!isConnected)
        {
            // Show reconnecting panel; a hide still pending from the last connect must not hide it
            if (_hideCoroutine != null)
            {
                StopCoroutine(_hideCoroutine);
            }
            reconnectingPanel.SetActive(true);

            if (statusText != null)
            {
                // Start animation
                if (animateDots)
                {
                    // Stops any running dot animation first so repeated disconnect events do not
                    // run several animations against the same text.
                    if (_animationCoroutine != null)
                    {
                        StopCoroutine(_animationCoroutine);
                    }
                    _animationCoroutine = StartCoroutine(AnimateReconnectingText());
                }
                else
                {
                    statusText.text = "Connection Lost - Reconnecting...";
                }
            }
            else
            {
                Debug.LogWarning("WebSocketStatusUI: statusText is null! Cannot update UI text.");
            }
        }
        else
        {
            // Connected - stop animation and show "Connected" briefly
            if (_animationCoroutine != null)
            {
                StopCoroutine(_animationCoroutine);
                _animationCoroutine = null;
            }

            if (statusText != null)
                statusText.text = "Connected!";

            // Hide after delay
            _hideCoroutine = StartCoroutine(HideReconnectingPanel());
        }
    }

    private IEnumerator AnimateReconnectingText()
    {
        string[] dots = { "", ".", "..", "..." };
        int index = 0;

        while (true)
        {
            if (statusText != null)
            {
                statusText.text = "Reconnecting" + dots[index];
            }
            else
            {
                Debug.LogWarning("WebSocketStatusUI: statusText became null during animation");
                yield break; // Exit coroutine
            }

            // Cycles through 0 to 3 dots, with one step every half second.
            index = (index + 1) % dots.Length;
            yield return new WaitForSeconds(0.5f); // Animate every 0.5 seconds
        }
    }

    private IEnumerator HideReconnectingPanel()
    {
        yield return new WaitForSeconds(hideDelay);

        if (reconnectingPanel != null)
        {
            reconnectingPanel.SetActive(false);
        }
    }

    // Called when object is initialized
    void Start()
    {
        // Initial state: hide panel
        if (reconnectingPanel != null)
        {
            reconnectingPanel.SetActive(false);

            // Check current connection status after a brief delay
            // This ensures we catch any WebSocket connection established during initial login
            StartCoroutine(CheckInitialConnection());
        }
    }

    /// <summary>
    /// Covers a connection that dropped or never opened before this component subscribed, since no
    /// event would then have reached it. An established connection leaves the panel hidden.
    /// </summary>
    private IEnumerator CheckInitialConnection()
    {
        // Wait a bit for WebSockets to potentially establish
        yield return new WaitForSeconds(1.0f);

        // Check if WebSockets is actually connected
        if (WebSockets.Instance != null && !WebSockets.Instance.IsConnected())
        {
            // Not connected, show the reconnecting panel
            HandleConnectionStatus(false);
        }
    }
}
