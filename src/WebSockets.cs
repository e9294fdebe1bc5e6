using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Persistent singleton holding the game's WebSocket connection (apiBasePath with ws/wss, path
/// "/ws"). It connects as soon as a bearer_token is stored, sending it as the Authorization header,
/// retries every 2 seconds while disconnected, and reconnects when the token changes or is removed.
/// Frames are JSON {"action": ..., "data": ...} both ways. Incoming frames are read on a background
/// thread and their events are raised there, so handlers must queue Unity work through
/// MainThreadQueue. OnConnectionStatusChanged is raised from Update, on the main thread.
/// </summary>
public class WebSockets : MonoBehaviour
{
    public static WebSockets Instance { get; private set; }

    public static event Action<bool> OnConnectionStatusChanged;
    public static event Action<List<ChatMessage>> OnShoutboxMessagesLoaded;
    public static event Action<ChatMessage> OnShoutboxMessageReceived;
    public static event Action<WebSocketNewPathData> OnOtherHeroNewPath;
    public static event Action<WebSocketHeroWorldData> OnHeroEnteringWorld;
    public static event Action<WebSocketHeroWorldData> OnHeroLeavingWorld;
    /// <summary>
    /// The fight and the id of the world it happened in.
    /// </summary>
    public static event Action<FightResponse, int> OnPVPFightMessageReceived;
    /// <summary>
    /// Sent only when the server refuses a step; it carries the server's position and the reason.
    /// </summary>
    public static event Action<WebSocketUpdateHeroPositionData> OnHeroUpdatePosition;
    /// <summary>
    /// The NPC instance id and the id of its world.
    /// </summary>
    public static event Action<string, int> OnNpcKilled;
    public static event Action<WebSocketNpcSpawnedData> OnNpcSpawned;
    public static event Action<WebSocketNpcUpdateData> OnNpcUpdate;
    public static event Action<WebSocketMonstrumKilledData> OnMonstrumKilled;
    public static event Action<WebSocketNpcFightResultData> OnNpcFightResult;

    private const float ReconnectDelay = 2f;

    // Touched on the main thread only; the background task gets its own references.
    private ClientWebSocket _socket;
    private CancellationTokenSource _cancellation;
    private Task _connection;
    private string _socketToken;
    private float _nextConnectTime;
    private bool _reportedConnected;

    private readonly object _sendLock = new object();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Follows the stored token: a new or changed token (re)connects at once, a removed one
    /// disconnects, and a dropped or failed connection is retried after ReconnectDelay.
    /// </summary>
    private void Update()
    {
        string token = PlayerPrefs.GetString("bearer_token", "");

        if (_socket != null)
        {
            if (_connection.IsCompleted)
            {
                Disconnect();
                _nextConnectTime = Time.realtimeSinceStartup + ReconnectDelay;
            }
            else if (token != _socketToken)
            {
                Disconnect();
            }
        }

        if (_socket == null && token != "" && Time.realtimeSinceStartup >= _nextConnectTime)
        {
            Connect(token);
        }

        bool connected = IsConnected();
        if (connected != _reportedConnected)
        {
            _reportedConnected = connected;
            OnConnectionStatusChanged?.Invoke(connected);
        }
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Disconnect();
        }
    }

    public bool IsConnected()
    {
        return _socket != null && _socket.State == WebSocketState.Open;
    }

    /// <summary>
    /// Sends one text frame. Returns false, sending nothing, when not connected or when the send
    /// fails.
    /// </summary>
    public bool Send(string json)
    {
        if (!IsConnected())
        {
            return false;
        }

        byte[] bytes = Encoding.UTF8.GetBytes(json);
        try
        {
            // One frame at a time: a WebSocket allows only one send in progress.
            lock (_sendLock)
            {
                _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None)
                    .GetAwaiter().GetResult();
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[WebSockets] Send failed: {e.Message}");
            return false;
        }
    }

    private static Uri GetUrl()
    {
        string url = Globals.apiBasePath;
        if (url.StartsWith("https"))
        {
            url = "wss" + url.Substring("https".Length);
        }
        else if (url.StartsWith("http"))
        {
            url = "ws" + url.Substring("http".Length);
        }
        return new Uri(url + "/ws");
    }

    private void Connect(string token)
    {
        _socketToken = token;
        _socket = new ClientWebSocket();
        // The stored token already starts with "Bearer ".
        _socket.Options.SetRequestHeader("Authorization", token);
        _cancellation = new CancellationTokenSource();

        ClientWebSocket socket = _socket;
        Uri url = GetUrl();
        CancellationToken cancellation = _cancellation.Token;
        _connection = Task.Run(() => Run(socket, url, cancellation));
    }

    /// <summary>
    /// Sends a close frame if the connection is open, then stops the background task, which
    /// disposes the socket.
    /// </summary>
    private void Disconnect()
    {
        if (_socket == null)
        {
            return;
        }

        if (_socket.State == WebSocketState.Open)
        {
            try
            {
                lock (_sendLock)
                {
                    _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000);
                }
            }
            catch (Exception)
            {
                // The connection is being dropped anyway.
            }
        }

        _cancellation.Cancel();
        _socket = null;
        _cancellation = null;
        _connection = null;
        _socketToken = null;
    }

    /// <summary>
    /// Background task of one connection: connects, then reads frames until the connection ends.
    /// </summary>
    private async Task Run(ClientWebSocket socket, Uri url, CancellationToken cancellation)
    {
        try
        {
            await socket.ConnectAsync(url, cancellation);
            Debug.Log($"[WebSockets] Connected to {url}");

            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancellation);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // Completes the closing handshake the server started.
                    lock (_sendLock)
                    {
                        socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000);
                    }
                    break;
                }

                // A frame may arrive in several parts; it is handled once the last part is in.
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }

                if (result.MessageType == WebSocketMessageType.Text)
                {
                    HandleFrame(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                }
                message.SetLength(0);
            }
            Debug.Log("[WebSockets] Connection closed");
        }
        catch (Exception e)
        {
            if (!cancellation.IsCancellationRequested)
            {
                Debug.LogWarning($"[WebSockets] Connection to {url} lost or failed: {e.Message}");
            }
        }
        finally
        {
            socket.Dispose();
        }
    }

    /// <summary>
    /// Raises the event of the frame's action with its data. A frame that cannot be read, or a
    /// handler that throws, is logged and does not end the connection.
    /// </summary>
    private void HandleFrame(string json)
    {
        string action = null;
        try
        {
            // Dates stay plain strings, as the payload classes expect.
            JObject frame;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                frame = JObject.Load(reader);
            }
            action = (string)frame["action"];
            JToken data = frame["data"];

            switch (action)
            {
                case "shoutbox_messages":
                    OnShoutboxMessagesLoaded?.Invoke(data.ToObject<List<ChatMessage>>());
                    break;
                case "shoutbox_message":
                    OnShoutboxMessageReceived?.Invoke(data.ToObject<ChatMessage>());
                    break;
                case "hero_new_path":
                    OnOtherHeroNewPath?.Invoke(data.ToObject<WebSocketNewPathData>());
                    break;
                case "hero_entering_world":
                    OnHeroEnteringWorld?.Invoke(data.ToObject<WebSocketHeroWorldData>());
                    break;
                case "hero_leaving_world":
                    OnHeroLeavingWorld?.Invoke(data.ToObject<WebSocketHeroWorldData>());
                    break;
                case "pvp_fight_result":
                    OnPVPFightMessageReceived?.Invoke(data["fight"].ToObject<FightResponse>(), (int)data["world_id"]);
                    break;
                case "hero_update_position":
                    OnHeroUpdatePosition?.Invoke(data.ToObject<WebSocketUpdateHeroPositionData>());
                    break;
                case "npc_killed":
                    OnNpcKilled?.Invoke((string)data["npc_id"], (int)data["world_id"]);
                    break;
                case "npc_spawned":
                    OnNpcSpawned?.Invoke(data.ToObject<WebSocketNpcSpawnedData>());
                    break;
                case "npc_update":
                    OnNpcUpdate?.Invoke(data.ToObject<WebSocketNpcUpdateData>());
                    break;
                case "monstrum_killed":
                    OnMonstrumKilled?.Invoke(data.ToObject<WebSocketMonstrumKilledData>());
                    break;
                case "npc_fight_result":
                    OnNpcFightResult?.Invoke(data.ToObject<WebSocketNpcFightResultData>());
                    break;
                default:
                    Debug.LogWarning($"[WebSockets] Unknown action: {action}");
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[WebSockets] Could not handle frame '{action}': {e}");
        }
    }
}
