/*
 * Runs the in-game shoutbox over the shared WebSockets connection. On start it sends a
 * "shoutboxLoad" request. History comes back through WebSockets.OnShoutboxMessagesLoaded and each
 * live message through OnShoutboxMessageReceived, both subscribed only while this object is
 * enabled. Handlers pass UI work to MainThreadQueue, which spawns one ChatMessageItem per message
 * and keeps at most 300 rows. Sending wraps the typed text and hero ID in a "shoutboxSend" packet,
 * and the open or closed state persists in PlayerPrefs under "ShoutboxOpened".
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static WebSockets;

/// <summary>
/// Serialized by Newtonsoft into the data field of a "shoutboxSend" packet.
/// </summary>
public class SendChatMessage //Used for serialization for messages we SEND
{
    public string userID;
    public string message;
}

public class Shoutbox : MonoBehaviour
{
    [SerializeField] private UIMenu _UIMenu; // Do not remove this gameObject

    [SerializeField] private Button closeButton;
    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private Button sendButton;
    [SerializeField] private Transform contentContainer;
    [SerializeField] private GameObject messagePrefab;
    [SerializeField] private ScrollRect scrollRect;
    /// <summary>
    /// Taken from WebSockets.Instance in Awake, so that singleton must already exist by then.
    /// </summary>
    private WebSockets webSockets;
    private InputAction enterAction;
    /// <summary>
    /// Spawned rows in creation order; AddMessageToUI uses it to find and destroy the oldest once
    /// there are more than 300.
    /// </summary>
    private Queue<GameObject> messageQueue = new Queue<GameObject>();

    private void Awake()
    {
        webSockets = WebSockets.Instance;
        closeButton.onClick.AddListener(closeButtonClicked);
        inputField.onSubmit.AddListener(HandleSubmit);
    }

    private void Start()
    {
        // Without a prefab this returns before history is requested, the send button is wired or
        // the saved closed state is applied.
        if (messagePrefab == null) 
        {
            Debug.LogError("messagePrefab is NULL! Assign it in the Inspector.");
            return;
        }        

        askForRecentMessages();
        sendButton.onClick.AddListener(sendMessage);

        // 0 == hidden, toggled otherwise
        if (PlayerPrefs.GetInt("ShoutboxOpened", 1) == 0)
        {
            // Closing saves 0 again and lets _UIMenu hide the panel.
            closeButtonClicked();
        }
    }

    private void Update()
    {
    }

    private void HandleSubmit(string text)
    {
        sendMessage();
        // Enter sends and then drops focus, so keys typed afterwards, such as D for
        // ToggleDebugLogs, are no longer held back by a focused chat field.
        inputField.DeactivateInputField();
    }
    private void OnEnable()
    {
        WebSockets.OnShoutboxMessagesLoaded += receiveInitialMessageList;
        WebSockets.OnShoutboxMessageReceived += messageReceived;
    }

    /// <summary>
    /// Messages that arrive while this object is disabled are never added to the list.
    /// </summary>
    private void OnDisable()
    {
        WebSockets.OnShoutboxMessagesLoaded -= receiveInitialMessageList;
        WebSockets.OnShoutboxMessageReceived -= messageReceived;
    }

    private void sendMessage()
    {
        Debug.Log("Shoutbox->sendMessage");
        // Empty field -> do nothing!
        if (string.IsNullOrEmpty(inputField.text))
        {
            Debug.Log("Empty field... ignoring");
            return;
        }

        // Only null or empty text is skipped; whitespace-only text is still sent.
        SendChatMessage data = new SendChatMessage()
        {
            userID = HeroStats.Instance.GetID().ToString(),
            message = inputField.text
        };

        WebSocketPacket packet = new WebSocketPacket()
        {
            action = "shoutboxSend",
            data = data
        };
        Debug.Log("WebSocketPacket: " + packet);

        // Send the data to the WebSocket server
        webSockets.Send(JsonConvert.SerializeObject(packet));

        // Clear the drafted message
        inputField.text = "";
    }

    private void askForRecentMessages()
    {
        WebSocketPacket webSocketPacket = new WebSocketPacket()
        {
            action = "shoutboxLoad",
            data = null
        };
        webSockets.Send(JsonConvert.SerializeObject(webSocketPacket));
    }

    private void closeButtonClicked()
    {
        PlayerPrefs.SetInt("ShoutboxOpened", 0);
        _UIMenu.ShoutboxButtonClicked();
    }

    public void receiveInitialMessageList(List<ChatMessage> messages)
    {
        if (messages == null)
        {
            return;
        }

        // foreach gives each closure its own msg, so every queued action adds a different message.
        foreach (ChatMessage msg in messages)
        {
            MainThreadQueue.ExecuteOnMainThread(() =>
            {
                AddMessageToUI(msg, false);
            });
        }

        // Queued after all the message actions; forces a layout pass and scrolls to the bottom 0.4
        // s later, wherever the view was.
        MainThreadQueue.ExecuteOnMainThread(() =>
        {
            Canvas.ForceUpdateCanvases();
            StartCoroutine(DelayedScroll());
        });
    }

    public void messageReceived(ChatMessage msg)
    {
        MainThreadQueue.ExecuteOnMainThread(() =>
        {
            AddMessageToUI(msg, true);
        });
    }

    private void AddMessageToUI(ChatMessage msg, bool scroll)
    {
        // The prefab must carry a ChatMessageItem.
        GameObject item = Instantiate(messagePrefab, contentContainer);
        ChatMessageItem chatItem = item.GetComponent<ChatMessageItem>();
        chatItem.SetMessage(msg, FormatChatTimestamp(msg.ts));
        messageQueue.Enqueue(item);

        // Example: adding the 301st row destroys the first, leaving 300.
        if (messageQueue.Count > 300)
        {
            GameObject oldest = messageQueue.Dequeue();
            Destroy(oldest);
        }

        // Only live messages scroll here; the initial history scrolls once through DelayedScroll.
        if (scroll)
        {
            Canvas.ForceUpdateCanvases();
            StartCoroutine(DelayedScrollIfNeeded());
        }
    }

    private IEnumerator DelayedScroll()
    {
        yield return new WaitForSeconds(0.4f);
        ScrollToBottom();
    }

    private IEnumerator DelayedScrollIfNeeded()
    {
        yield return new WaitForSeconds(0.3f);
        ScrollToBottomIfNeeded();
    }

    private void ScrollToBottom()
    {
        scrollRect.verticalNormalizedPosition = 0f;
    }

    private void ScrollToBottomIfNeeded()
    {
        // A verticalNormalizedPosition of 0 is the bottom, so a view within the lowest tenth snaps
        // down while one scrolled further up keeps its place.
        if (scrollRect.verticalNormalizedPosition <= 0.1f)
        {
            scrollRect.verticalNormalizedPosition = 0f;
        }
    }
    /// <summary>
    /// Turns Unix seconds into a relative label under 24 hours and a date label otherwise, all in
    /// UTC. Examples: a message 90 seconds old gives "1 min ago" because minutes are truncated; one
    /// 30 hours old on the previous UTC day gives "Yesterday HH:mm"; a timestamp in the future also
    /// gives "Just now".
    /// </summary>
    private static string FormatChatTimestamp(long unixTimestamp)
    {
        // Convert Unix timestamp to DateTime
        System.DateTimeOffset time = System.DateTimeOffset.FromUnixTimeSeconds(unixTimestamp);
        System.DateTimeOffset now = System.DateTimeOffset.UtcNow;

        System.TimeSpan diff = now - time;

        // If < 60 seconds → "Just now"
        if (diff.TotalSeconds < 60)
            return "Just now";

        // If < 60 minutes → "x min ago"
        if (diff.TotalMinutes < 60)
            return $"{(int)diff.TotalMinutes} min ago";

        // If < 24 hours → "x hours ago"
        if (diff.TotalHours < 24)
            return $"{(int)diff.TotalHours} hours ago";

        System.DateTime timeDate = time.Date;
        System.DateTime today = now.Date;
        System.DateTime yesterday = today.AddDays(-1);

        // Same day → "HH:mm"
        if (timeDate == today)
            return time.ToString("HH:mm");

        // Yesterday → "Yesterday HH:mm"
        if (timeDate == yesterday)
            return $"Yesterday {time:HH:mm}";

        // Same year → "Feb 18, 12:45"
        if (time.Year == now.Year)
            return time.ToString("MMM dd, HH:mm");

        // Different year → "2025-02-18 12:45"
        return time.ToString("yyyy-MM-dd HH:mm");
    }
}
