using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Server;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the game against a fresh server stand-in on a free loopback port: the host's scenes,
/// the host's commands, and frames stepped until what is expected shows.
/// </summary>
public sealed class GameRun : IDisposable
{
    private WebApplication _server;
    private readonly StringWriter _out = new StringWriter();
    private readonly Commands _commands;
    public readonly string BaseUrl;
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "tilegame-test-" + Guid.NewGuid().ToString("N"));
    public readonly List<string> Errors = new List<string>();

    public GameRun()
    {
        _server = ServerApp.Build("http://127.0.0.1:0");
        _server.StartAsync().Wait();
        BaseUrl = _server.Urls.First();
        Globals.apiBasePath = BaseUrl;
        _commands = new Commands(_out);
        Engine.Logged += OnLogged;
        Start();
    }

    private void OnLogged(LogType type, string message)
    {
        if (type == LogType.Error || type == LogType.Exception)
            lock (Errors) Errors.Add(message);
    }

    /// <summary>
    /// The hero's baggage and equipment load once a program (HeroInventory, HeroEquipment), and every
    /// start here plays a new program in this one process: after the first load, each start loads
    /// them again as its world comes in.
    /// </summary>
    private static bool s_heroItemsLoaded;

    /// <summary>Starts the program (again), as the player does; stored PlayerPrefs stay.</summary>
    public void Start()
    {
        Engine.Reset();
        Engine.DataPath = DataDir;
        Scenes.Register();
        SceneManager.sceneLoaded += LoadHeroItems;
        SceneManager.LoadScene(Scenes.Welcome);
        Engine.Step();
    }

    private static void LoadHeroItems(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != Scenes.Shared) return;
        SceneManager.sceneLoaded -= LoadHeroItems;
        if (s_heroItemsLoaded)
        {
            HeroInventory.Instance.ReLoadHeroInventory();
            HeroEquipment.Instance.ReLoadHeroEquipment();
        }
        s_heroItemsLoaded = true;
    }

    /// <summary>Runs the player's commands, each followed by a frame.</summary>
    public void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.True(_commands.Run(line), line);
            Assert.DoesNotContain("nothing on screen", _out.ToString());
            Engine.Step();
        }
    }

    public string Screen => _commands.Screen();

    /// <summary>Steps frames until the screen shows the text; false after the time limit.</summary>
    public bool WaitFor(string text, double seconds = 15) => Engine.RunUntil(() => Screen.Contains(text), seconds);

    public bool WaitFor(Func<bool> condition, double seconds = 15) => Engine.RunUntil(condition, seconds);

    public void EnterWorldAsGuest(string race = "Human")
    {
        Do("click PlayAsGuest", "click " + race, "click Submit");
        Assert.True(WaitFor(" at (4,4)"), Screen);
        // A player waits for the connection before talking or walking.
        Assert.True(WaitFor(() => WebSockets.Instance.IsConnected()));
        // A new hero is told first about the quest NPCs around it.
        Assert.True(WaitFor("TutorialPopup(Clone)/Title  \"Quests\""), Screen);
        Do("wait 0", "click OK");
        Assert.True(WaitFor(() => !Screen.Contains("TutorialPopup")), Screen);
    }

    /// <summary>The server stops, dropping its connections.</summary>
    public void StopServer() => _server.StopAsync().Wait();

    /// <summary>The server is back at the same address with the same state.</summary>
    public void RestartServer()
    {
        _server = ServerApp.Build(BaseUrl, null, State);
        _server.StartAsync().Wait();
    }

    /// <summary>Calls the server stand-in directly, as another player's client would.</summary>
    public JObject Post(string pathAndQuery, string token = null)
    {
        using HttpClient http = new HttpClient();
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + pathAndQuery);
        if (token != null) request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
        return JObject.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
    }

    /// <summary>Asks the server stand-in directly, as another player's client would.</summary>
    public JToken Get(string pathAndQuery, string token)
    {
        using HttpClient http = new HttpClient();
        http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + token);
        return JToken.Parse(http.GetStringAsync(BaseUrl + pathAndQuery).Result);
    }

    /// <summary>The server's record of the hero this game plays.</summary>
    public Server.Hero ServerHero => State.Accounts.Select(a => a.Hero).First(h => h.Name == PlayerPrefs.GetString("loggedInAs"));

    /// <summary>The server stand-in's state; lock it around changes.</summary>
    public GameState State => _server.Services.GetRequiredService<GameState>();

    public void Dispose()
    {
        Engine.Reset();
        Engine.Logged -= OnLogged;
        _server.StopAsync().Wait();
        // Disposing also ends its settings file watcher; the user's watchers are few and shared.
        _server.DisposeAsync().AsTask().Wait();
        if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
    }
}
