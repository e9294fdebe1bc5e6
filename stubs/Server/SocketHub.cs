// Stands in for the game's backend: the /ws WebSocket. Frames are JSON {"action": "...", "data": ...}
// both ways; the socket is authenticated by the same "Authorization: Bearer <token>" header as REST.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class SocketHub
    {
        /// <summary>
        /// One open socket of a hero.
        /// </summary>
        private class Connection
        {
            public WebSocket Socket;
            public Hero Hero;
            public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
        }

        private const int ChatHistory = 100;
        private readonly GameState state;
        private readonly List<Connection> connections = new List<Connection>();
        private readonly List<object> chat = new List<object>();

        public SocketHub(GameState state)
        {
            this.state = state;
        }

        /// <summary>
        /// Heroes with an open socket (a hero may appear twice). Call under the state lock.
        /// </summary>
        public IEnumerable<Hero> OnlineHeroes()
        {
            return connections.Select(c => c.Hero).Distinct();
        }

        public async Task Handle(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            Account account;
            lock (state) account = state.Authenticate(ctx.Request.Headers.Authorization.ToString());
            if (account == null)
            {
                ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            var conn = new Connection { Socket = await ctx.WebSockets.AcceptWebSocketAsync(), Hero = account.Hero };
            List<Connection> others;
            object entering;
            lock (state)
            {
                bool alreadyOnline = OnlineHeroes().Contains(conn.Hero);
                connections.Add(conn);
                others = alreadyOnline ? new List<Connection>() : OthersInWorld(conn.Hero);
                entering = new { world_id = conn.Hero.World, hero_id = conn.Hero.Id, hero = GameState.Essentials(conn.Hero) };
            }
            await Send(others, "hero_entering_world", entering);

            try
            {
                string text;
                while ((text = await Receive(conn.Socket)) != null)
                {
                    using var frame = JsonDocument.Parse(text);
                    frame.RootElement.TryGetProperty("data", out var data);
                    await Dispatch(conn, frame.RootElement.GetProperty("action").GetString(), data);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
                // The client went away without a close handshake, or the server stopped.
            }
            finally
            {
                object leaving;
                lock (state)
                {
                    connections.Remove(conn);
                    others = OnlineHeroes().Contains(conn.Hero) ? new List<Connection>() : OthersInWorld(conn.Hero);
                    leaving = new { world_id = conn.Hero.World, hero_id = conn.Hero.Id };
                }
                await Send(others, "hero_leaving_world", leaving);
            }
        }

        /// <summary>
        /// Drops every socket at once, as a stopping server does.
        /// </summary>
        public void AbortAll()
        {
            lock (state) connections.ForEach(c => c.Socket.Abort());
        }

        private async Task Dispatch(Connection conn, string action, JsonElement data)
        {
            switch (action)
            {
                case "shoutboxLoad":
                {
                    List<object> recent;
                    lock (state) recent = chat.ToList();
                    await Send(new List<Connection> { conn }, "shoutbox_messages", recent);
                    break;
                }
                case "shoutboxSend":
                {
                    List<Connection> everyone;
                    object line;
                    lock (state)
                    {
                        line = new { uname = conn.Hero.Name, msg = data.GetProperty("message").GetString(), ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
                        chat.Add(line);
                        if (chat.Count > ChatHistory) chat.RemoveAt(0);
                        everyone = connections.ToList();
                    }
                    await Send(everyone, "shoutbox_message", line);
                    break;
                }
                case "registerNewPath":
                    await RegisterNewPath(conn, data);
                    break;
                case "updateHeroPosition":
                    await UpdateHeroPosition(conn, data);
                    break;
                case "updateHeroWorld":
                {
                    // The admin teleport to another world: where the hero now stands.
                    lock (state)
                    {
                        var hero = conn.Hero;
                        (hero.World, hero.X, hero.Y) = (data.GetProperty("worldId").GetInt32(), data.GetProperty("x").GetInt32(), data.GetProperty("y").GetInt32());
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sockets of the other heroes in the hero's world. Call under the state lock.
        /// </summary>
        private List<Connection> OthersInWorld(Hero hero)
        {
            return connections.Where(c => c.Hero != hero && c.Hero.World == hero.World).ToList();
        }

        /// <summary>
        /// The next text message, or null once the client closes.
        /// </summary>
        private static async Task<string> Receive(WebSocket socket)
        {
            var buffer = new byte[4096];
            using var message = new MemoryStream();
            while (true)
            {
                var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    return null;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage) return System.Text.Encoding.UTF8.GetString(message.ToArray());
            }
        }

        /// <summary>
        /// Sends one frame to each connection; a socket that is closing is skipped.
        /// </summary>
        private static async Task Send(List<Connection> targets, string action, object data)
        {
            byte[] frame = JsonSerializer.SerializeToUtf8Bytes(new { action, data });
            foreach (var target in targets)
            {
                await target.SendLock.WaitAsync();
                try
                {
                    if (target.Socket.State == WebSocketState.Open)
                    {
                        await target.Socket.SendAsync(frame, WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
                catch (WebSocketException)
                {
                    // Its own receive loop ends and removes it.
                }
                finally
                {
                    target.SendLock.Release();
                }
            }
        }
    }
}
