/*
 * Checks walking against the server. A tap walks the hero one tile at a time, each step paid with
 * stamina and stored by the server, and the client gives way when the server refuses a step. Other
 * tests cover a second hero seen walking through a websocket, the walkable map read from the
 * scene's tilemaps, and designer mode, where the client walks without the server.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>Walking with the server, the other heroes walking, the world map, designer mode.</summary>
public class WalkTests
{
    [Fact]
    public void ATapWalksTileByTileAndTheServerKeepsWhereTheHeroStopped()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        // From the start tile (4,4), (6,4) is two tiles east.
        game.Do("tap 6 4");
        // The server stores only steps to a next tile, each for one stamina: two steps, not a jump.
        Assert.True(game.WaitFor(" at (6,4), idle, health 100, stamina 98"), game.Screen);
        // The server agrees: two steps from 100 stamina leave 98.
        Assert.True(game.WaitFor(() => (game.ServerHero.X, game.ServerHero.Y, game.ServerHero.Stamina) == (6, 4, 98)));

        // Restarting the client brings the hero back to where the server has it.
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (6,4), idle, health 100, stamina 98"), game.Screen);
    }

    [Fact]
    public void ATapOnAWallOrATreePlaysTheErrorSoundShowsWhyAndTheHeroStays()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        AudioSource sound = AdHocSoundPlayer.Instance.GetComponent<AudioSource>();

        game.Do("tap 0 4");
        Assert.Equal("Error", sound.clip?.name);
        Assert.True(game.WaitFor("\"No way there\""), game.Screen);

        // Clearing the clip shows that the second tap plays the sound anew.
        sound.clip = null;
        game.Do("tap 7 7");
        Assert.Equal("Error", sound.clip?.name);
        // After half a second of engine time the hero is still at (4,4), so the tap on the tree
        // started no walk.
        Engine.RunFor(0.5);
        Assert.Contains(" at (4,4), idle", game.Screen);
    }

    [Fact]
    public void ATapDuringAWalkIsWalkedOnceTheStepEnds()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        game.Do("tap 10 4");
        Assert.True(game.WaitFor(", walking,"), game.Screen);
        // This tap comes while the first walk is still going. The hero ends at (4,8), and the
        // server agrees.
        game.Do("tap 4 8");

        Assert.True(game.WaitFor(" at (4,8), idle"), game.Screen);
        Assert.True(game.WaitFor(() => (game.ServerHero.X, game.ServerHero.Y) == (4, 8)));
    }

    [Fact]
    public void ARefusedStepSnapsTheHeroToTheServersTileWithAWarningAndGivesTheStaminaBack()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // The same hero, played elsewhere, walked on.
        lock (game.State) game.ServerHero.X = 10;

        game.Do("tap 4 6");

        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"You can't get there from here.\""), game.Screen);
        // The hero is snapped to (10,4), and the stamina spent on the refused step is given back,
        // leaving 100.
        Assert.True(game.WaitFor(" at (10,4), idle, health 100, stamina 100"), game.Screen);
        Assert.Equal((10, 4, 100), (game.ServerHero.X, game.ServerHero.Y, game.ServerHero.Stamina));
    }

    [Fact]
    public void WhenTheStaminaRunsOutTheHeroStopsOnItsLastStepAndWalksNoMore()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // Two stamina is set on the server before the client restarts, so the client starts with
        // it.
        lock (game.State) game.ServerHero.Stamina = 2;
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (4,4), idle, health 100, stamina 2"), game.Screen);

        game.Do("tap 10 4");
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Too weak to move.\""), game.Screen);
        // The walk toward (10,4) gets two steps, to (6,4), where the stamina reaches 0.
        Assert.True(game.WaitFor(" at (6,4), idle, health 100, stamina 0"), game.Screen);
        Assert.True(game.WaitFor(() => { lock (game.State) return (game.ServerHero.X, game.ServerHero.Y) == (6, 4); }));

        // At zero stamina a tap shows the "Too tired" popup and the hero stays put.
        game.Do("tap 6 2");
        Assert.True(game.WaitFor("TutorialPopup(Clone)/Title  \"Too tired\""), game.Screen);
        Engine.RunFor(0.5);
        Assert.Contains(" at (6,4), idle", game.Screen);
    }

    [Fact]
    public void TheWorldMapComesFromTheScenesTilemaps()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        WorldMap map = WorldMap.Instance;
        Assert.True(map.isPositionWalkable(4, 4));
        Assert.False(map.isPositionWalkable(0, 4));
        Assert.False(map.isPositionWalkable(WorldScene.Trees[0].x, WorldScene.Trees[0].y));
        // A road tile costs less to cross than the tile at (4,4).
        Assert.True(map.GetTerrainCost(4, WorldScene.RoadY) < map.GetTerrainCost(4, 4));
        // The map is read again, as for the next world, where that tile is no road.
        GameObject.Find("Road").GetComponent<Tilemap>().SetTile(new Vector3Int(4, WorldScene.RoadY, 0), null);
        // Initialize reads the tilemaps again, so after the road tile is removed its cost equals
        // that of (4,4).
        UnityEngine.Object.FindObjectOfType<WorldMapHandler>().Initialize();
        Assert.Equal(map.GetTerrainCost(4, 4), map.GetTerrainCost(4, WorldScene.RoadY));
        // The map data written to DataDir carries the HiddenCollision key.
        Assert.Contains("\"key\":\"HiddenCollision\"", File.ReadAllText(Path.Combine(game.DataDir, "maeteria.json")));
    }

    [Fact]
    public async Task AHeroAlreadyInTheWorldIsListedAndSeenWalkingItsPath()
    {
        using GameRun game = new GameRun();
        // A second account is registered over HTTP, and its token opens a websocket as that hero.
        string token = (string)game.Post("/auth/register?name=Arwen&raceId=2&email=arwen@rivendell.org&password=secret1")["data"]["token"];
        using ClientWebSocket other = new ClientWebSocket();
        other.Options.SetRequestHeader("Authorization", "Bearer " + token);
        await other.ConnectAsync(new Uri(game.BaseUrl.Replace("http", "ws") + "/ws"), default);

        game.EnterWorldAsGuest();
        Assert.True(game.WaitFor("other hero Arwen, Elf, lvl 1 at (4,4), idle"), game.Screen);

        // The guest sees the other hero walk from (4,4), through (5,4), to rest at (7,5).
        string path = "{\"action\":\"registerNewPath\",\"data\":{\"heroID\":1,\"path\":\"1;1;201\",\"startX\":4,\"startY\":4}}";
        await other.SendAsync(Encoding.UTF8.GetBytes(path), WebSocketMessageType.Text, true, default);

        Assert.True(game.WaitFor("other hero Arwen, Elf, lvl 1 at (5,4), walking"), game.Screen);
        Assert.True(game.WaitFor("other hero Arwen, Elf, lvl 1 at (7,5), idle"), game.Screen);
    }

    [Fact]
    public void InDesignerModeTheHeroWalksWithoutStaminaOrTheServer()
    {
        using GameRun game = new GameRun();
        game.Do("set Hero._designerMode true");
        game.EnterWorldAsGuest();

        game.Do("tap 6 4");

        Assert.True(game.WaitFor(" at (6,4), idle, health 100, stamina 100"), game.Screen);
        // The server never hears of the walk: it still has the hero at (4,4) with full stamina.
        Assert.Equal((4, 4, 100), (game.ServerHero.X, game.ServerHero.Y, game.ServerHero.Stamina));
    }
}
