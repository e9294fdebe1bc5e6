/*
 * Puts NPCs, monstra and a second hero into the server's GameState under its lock, enters the
 * world through GameRun and checks fights and movement from both sides. It reads the screen dump,
 * the server's hero and, for the second hero, the raw frames its own WebSocket receives. Place
 * adds NPCs that stay on their tile until a test sets NextMoveAt, Arwen registers and connects the
 * second hero, and Receive and Send talk over its socket. Most fights are won by raising the hero
 * to level 10 and lost by cutting its health to 20. The last tests shift the server's start time
 * to set the game's hour.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Host;
using Newtonsoft.Json.Linq;
using Server;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The world's NPCs and monstra, fights with them and between heroes, casual NPCs and animals.</summary>
public class FightTests
{
    /// <summary>Before the hero enters: the world's roaming NPCs were killed elsewhere.</summary>
    private static void ClearNpcs(GameRun game)
    {
        // Clears the start world's NPC list in place. Before the hero enters, this means no NPC is
        // loaded; after it, an NPC is taken away behind the client's back.
        lock (game.State) game.State.NpcsIn(GameState.StartWorld).Clear();
    }

    /// <summary>An NPC of the type that stays on its tile until time moves it.</summary>
    private static Npc Place(GameRun game, string type, int x, int y)
    {
        lock (game.State)
        {
            // The type is looked up by name with First, which throws if the catalog has none. A
            // NextMoveAt of DateTime.MaxValue keeps the NPC still until a test makes it due.
            Npc npc = new Npc
            {
                Id = Guid.NewGuid().ToString(), Type = game.State.Catalog.NpcTypes.Values.First(t => t.Name == type),
                World = GameState.StartWorld, X = x, Y = y, NextMoveAt = DateTime.MaxValue
            };
            game.State.NpcsIn(GameState.StartWorld).Add(npc);
            return npc;
        }
    }

    /// <summary>Another player's hero, online in the world on tile (x, y).</summary>
    private static async Task<(ClientWebSocket socket, Server.Hero hero, string token)> Arwen(GameRun game, int x, int y)
    {
        // Arwen is registered as an Elf (raceId=2). Her server hero is found by name and moved
        // before the socket opens, so she enters the world on (x, y).
        string token = (string)game.Post("/auth/register?name=Arwen&raceId=2&email=arwen@rivendell.org&password=secret1")["data"]["token"];
        Server.Hero arwen;
        lock (game.State)
        {
            arwen = game.State.Accounts.Select(a => a.Hero).First(h => h.Name == "Arwen");
            (arwen.X, arwen.Y) = (x, y);
        }
        ClientWebSocket socket = new ClientWebSocket();
        socket.Options.SetRequestHeader("Authorization", "Bearer " + token);
        await socket.ConnectAsync(new Uri(game.BaseUrl.Replace("http", "ws") + "/ws"), default);
        // The caller owns the returned socket and disposes it; the tests rebind it with using.
        return (socket, arwen, token);
    }

    /// <summary>Reads the socket's frames until one holds the text.</summary>
    private static async Task<string> Receive(ClientWebSocket socket, string text)
    {
        // The buffer is 64 KiB (1 << 16). Longer messages arrive over several receives and are
        // joined until EndOfMessage.
        byte[] buffer = new byte[1 << 16];
        while (true)
        {
            StringBuilder frame = new StringBuilder();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, default);
                frame.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            } while (!result.EndOfMessage);
            // Messages without the text are dropped, so the task completes with the first message
            // that holds it.
            if (frame.ToString().Contains(text)) return frame.ToString();
        }
    }

    /// <summary>
    /// Sends the JSON as one text message, marked as its end.
    /// </summary>
    private static Task Send(ClientWebSocket socket, string json) => socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, default);

    [Fact]
    public void TheWorldsNpcsStandWhereTheServerHasThemAndWalkWhereItMovesThem()
    {
        using GameRun game = new GameRun();
        ClearNpcs(game);
        // The rat is placed before the hero enters, at (14,24), four tiles from where the hero is
        // then put at (10,24).
        Npc rat = Place(game, "Rat", 14, 24);
        game.EnterWorldAsGuest();
        // The hero walked there earlier.
        lock (game.State) (game.ServerHero.X, game.ServerHero.Y) = (10, 24);
        game.Start();
        game.Do("click Play");

        Assert.True(game.WaitFor("npc Rat at (14,24), idle"), game.Screen);
        // The Troll monstrum belongs to the world and shows even though ClearNpcs emptied the NPC
        // list.
        Assert.Contains("monstrum Troll at (24,24), idle", game.Screen);
        // Making the rat's move due now lets the server move it; the wait reads its position under
        // the lock.
        lock (game.State) rat.NextMoveAt = DateTime.MinValue;
        Assert.True(game.WaitFor(() => { lock (game.State) return (rat.X, rat.Y) != (14, 24); }), game.Screen);
        Assert.True(game.WaitFor($"npc Rat at ({rat.X},{rat.Y}), idle"), game.Screen);

        // Further than beside the hero, it is walked to.
        game.Do($"tap {rat.X} {rat.Y}");
        // The hero ends on the rat's tile with health 100, so no fight took place.
        Assert.True(game.WaitFor($" at ({rat.X},{rat.Y}), idle, health 100"), game.Screen);
        Assert.Equal(100, game.ServerHero.Health);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void ATapOnAnNpcBesideTheHeroFightsItAndAKillCountsAndIsReplacedLater()
    {
        using GameRun game = new GameRun();
        ClearNpcs(game);
        Place(game, "Rat", 3, 4);
        game.EnterWorldAsGuest();
        Assert.True(game.WaitFor("npc Rat at (3,4)"), game.Screen);
        // The hero grew strong elsewhere.
        lock (game.State) game.ServerHero.Level = 10;
        CharacterSO killed = null;
        // The handler is kept in a variable so that the same delegate can be removed from the
        // static event.
        NPCCtrl.PlayerKilledNPC counted = so => killed = so;
        NPCCtrl.OnPlayerKilledNPC += counted;
        // The finally block removes the handler even when a wait fails.
        try
        {
            game.Do("tap 3 4");
            Assert.True(game.WaitFor("UI/DamageText"), game.Screen);
            Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Victory! +10 XP\""), game.Screen);
        }
        finally
        {
            NPCCtrl.OnPlayerKilledNPC -= counted;
        }

        Assert.Equal("Rat", killed?.name);
        Assert.True(game.WaitFor(() => !game.Screen.Contains("npc Rat")), game.Screen);
        Server.Hero hero = game.ServerHero;
        Assert.Contains($" at (4,4), idle, health {hero.Health}, stamina {hero.Stamina}", game.Screen);
        // 10 experience on the server and in HeroStats matches the "+10 XP" message.
        Assert.Equal(10, hero.Experience);
        Assert.Equal(10, HeroStats.Instance.GetData().experience);
        lock (game.State)
        {
            Assert.Empty(game.State.NpcsIn(GameState.StartWorld));
            // With the killed rat gone, the only respawn entry is made due now, and any of three
            // NPC types is accepted in its place.
            game.State.Respawns.Single().DueAt = DateTime.MinValue;
        }
        Assert.True(game.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(game.Screen, @"npc (Rat|Wolf|Goblin) at \(\d+,\d+\), idle")), game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void ALostFightLeavesTheHeroDeadUntilCampingBringsItBack()
    {
        using GameRun game = new GameRun();
        ClearNpcs(game);
        Place(game, "Goblin", 5, 4);
        game.EnterWorldAsGuest();
        Assert.True(game.WaitFor("npc Goblin at (5,4)"), game.Screen);
        // At health 20 the hero loses to the goblin, which stays on its tile.
        lock (game.State) game.ServerHero.Health = 20;

        game.Do("tap 5 4");

        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Defeated!\""), game.Screen);
        Assert.True(game.WaitFor(" at (4,4), dead, health 0"), game.Screen);
        Assert.NotNull(GameObject.Find("StatusAnimation_Dead"));
        Assert.Contains("npc Goblin at (5,4), idle", game.Screen);
        Assert.Equal(0, game.ServerHero.Health);

        game.Do("click StartCampButton");
        Assert.True(game.WaitFor(() => game.ServerHero.OccupiedWith == "camping"), game.Screen);
        // Ten points' worth of camping brings health from 0 to 10.
        lock (game.State) game.ServerHero.OccupationStart -= 10 * Endpoints.CampingSecondsPerPoint;
        game.Do("click StopCamping");
        Assert.True(game.WaitFor(" at (4,4), idle, health 10"), game.Screen);
    }

    [Fact]
    public void AFightWithAnNpcThatIsGoneIsRefusedAndTheHeroIsFreeAgain()
    {
        using GameRun game = new GameRun();
        ClearNpcs(game);
        Place(game, "Rat", 3, 4);
        game.EnterWorldAsGuest();
        Assert.True(game.WaitFor("npc Rat at (3,4)"), game.Screen);
        // Another hero killed it a moment ago.
        ClearNpcs(game);

        game.Do("tap 3 4");

        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Fight cancelled (target no longer available)\""), game.Screen);
        game.Do("tap 4 6");
        // The walk from (4,4) to (4,6) leaves stamina at 98, which shows the cancelled fight no
        // longer holds the hero.
        Assert.True(game.WaitFor(" at (4,6), idle, health 100, stamina 98"), game.Screen);

        // A hero without health is refused too.
        Place(game, "Rat", 3, 6);
        lock (game.State) game.ServerHero.Health = 0;
        // The stored value carries the "Bearer " scheme, while Post takes the bare token.
        string token = PlayerPrefs.GetString("bearer_token").Replace("Bearer ", "");
        Assert.Equal("Too weak to fight.", (string)game.Post("/hero-actions/start-fight-with-npc?include_fight_rounds=1&npc_id=" +
            game.State.NpcsIn(GameState.StartWorld).Single().Id, token)["message"]);
    }

    [Fact]
    public void AMonstrumAsksFirstAndOnceKilledIsGoneUntilItsTimeIsUp()
    {
        using GameRun game = new GameRun();
        ClearNpcs(game);
        game.EnterWorldAsGuest();
        // Level 10 on (23,24), the tile beside the Troll at (24,24); a restart and Play then
        // reload the hero there.
        lock (game.State) (game.ServerHero.X, game.ServerHero.Y, game.ServerHero.Level) = (23, 24, 10);
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (23,24), idle"), game.Screen);
        Assert.True(game.WaitFor("monstrum Troll at (24,24), idle"), game.Screen);

        game.Do("tap 24 24");
        Assert.True(game.WaitFor("Title  \"Attack Monstrum\""), game.Screen);
        game.Do("click No");
        Engine.RunFor(0.5);
        Assert.DoesNotContain("Attack Monstrum", game.Screen);
        // Answering No starts no fight, so health and stamina stay at 100.
        Assert.Equal((100, 100), (game.ServerHero.Health, game.ServerHero.Stamina));

        game.Do("tap 24 24");
        Assert.True(game.WaitFor("Title  \"Attack Monstrum\""), game.Screen);
        // The time taken before Yes is the lower bound for the Troll's rebirth check below.
        long asked = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        game.Do("click Yes");
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Victory! +60 XP\""), game.Screen);
        Assert.True(game.WaitFor(() => !game.Screen.Contains("monstrum Troll")), game.Screen);
        Monstrum troll;
        lock (game.State) troll = game.State.MonstraIn(GameState.StartWorld).Single();
        Assert.Equal(game.ServerHero.Name, troll.LastKilledBy);
        // The Troll's BirthTime is expected 5 to 10 minutes after the kill. The upper bound adds
        // 10 minutes to now, since the kill came earlier.
        Assert.InRange(troll.BirthTime, asked + 5 * 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 10 * 60);
        string token = PlayerPrefs.GetString("bearer_token").Replace("Bearer ", "");
        // The monstrum is named by its type's Guid. While the Troll is inactive, the server
        // refuses with no one to fight.
        Assert.Equal("There is no one to fight.", (string)game.Post("/hero-actions/start-fight-with-monstrum?npc_id=" + troll.Type.Guid, token)["message"]);

        // Its inactive time is up.
        lock (game.State) troll.BirthTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
        // With BirthTime a second in the past the Troll is active again, and the restart reloads
        // the world to show it.
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor("monstrum Troll at (24,24), idle"), game.Screen);
    }

    [Fact]
    public async Task AHeroAttackedFromTheActionMenuFightsAndBothSeeTheResult()
    {
        using GameRun game = new GameRun();
        // Arwen waits online on (6,4), two tiles east of the start tile.
        var (arwenSocket, arwen, _) = await Arwen(game, 6, 4);
        using ClientWebSocket socket = arwenSocket;
        game.EnterWorldAsGuest();
        Assert.True(game.WaitFor("other hero Arwen, Elf, lvl 1 at (6,4), idle"), game.Screen);
        lock (game.State) game.ServerHero.Level = 10;
        // The player left for the menu and came back.
        game.Do("key M", "click QuitToMenu", "click Play");
        // After quitting to the menu with M and playing again, Arwen must be loaded again on
        // re-entry.
        Assert.True(game.WaitFor("other hero Arwen, Elf, lvl 1 at (6,4), idle"), game.Screen);
        // The receive starts before the attack so that Arwen's result frame is not missed.
        Task<string> arwenSees = Receive(socket, "pvp_fight_result");

        // A right tap on Arwen's tile opens the action menu titled with her name, race and level.
        game.Do("rtap 6 4");
        Assert.Contains("UI/ActionMenu/Text  \"Arwen, Elf, lvl 1\"", game.Screen);
        game.Do("click Attack");

        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"You won!\""), game.Screen);
        Assert.True(game.WaitFor(() => arwenSees.IsCompleted), game.Screen);
        // Arwen's frame names the attacker as winner, and her server hero has no health left.
        Assert.Contains("\"winner\":\"attacker\"", await arwenSees);
        Assert.Equal(0, arwen.Health);
        Server.Hero hero = game.ServerHero;
        Assert.True(game.WaitFor($" at (4,4), idle, health {hero.Health}, stamina {hero.Stamina}"), game.Screen);
        Assert.True(game.WaitFor("other hero Arwen, Elf, lvl 1 at (6,4), dead"), game.Screen);
        Assert.Equal(10, HeroStats.Instance.GetData().experience);
    }

    [Fact]
    public void AnAttackByAHeroThisGameHasNotLoadedStillBringsTheHerosResult()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // Arwen's client is between sockets, so this game never saw her enter.
        string token = (string)game.Post("/auth/register?name=Arwen&raceId=2&email=arwen@rivendell.org&password=secret1")["data"]["token"];
        lock (game.State) game.ServerHero.Level = 10;

        // Arwen's account attacks this hero through the server by its hero id. The result must
        // reach this game without errors, even though Arwen was never shown.
        Assert.True((bool)game.Post("/hero-actions/start-fight-with-hero?hero_id=" + game.ServerHero.Id, token)["success"]);

        Server.Hero hero = game.ServerHero;
        Assert.True(game.WaitFor($" at (4,4), idle, health {hero.Health}, stamina {hero.Stamina}"), game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public async Task AnNpcAttacksAHeroWhoStopsBesideItAndOnlyThatHeroFights()
    {
        using GameRun game = new GameRun();
        ClearNpcs(game);
        Npc goblin = Place(game, "Goblin", 8, 4);
        // Arwen starts at (10,3), two tiles from the goblin on (8,4). Her position update below
        // moves her to (9,3), beside it.
        var (arwenSocket, arwen, _) = await Arwen(game, 10, 3);
        using ClientWebSocket socket = arwenSocket;
        game.EnterWorldAsGuest();
        Assert.True(game.WaitFor("npc Goblin at (8,4), idle"), game.Screen);
        lock (game.State) game.ServerHero.Health = 20;

        // Arwen stops beside the goblin; her fight is not this hero's.
        Task<string> arwenSees = Receive(socket, "npc_fight_result");
        await Send(socket, "{\"action\":\"registerNewPath\",\"data\":{\"heroID\":0,\"path\":\"-1\",\"startX\":10,\"startY\":3}}");
        await Send(socket, "{\"action\":\"updateHeroPosition\",\"data\":{\"heroID\":0,\"x\":9,\"y\":3}}");
        Assert.True(game.WaitFor(() => arwenSees.IsCompleted), game.Screen);
        // The fight result Arwen receives names her own hero id.
        Assert.Contains($"\"hero_id\":{arwen.Id}", await arwenSees);
        Assert.Equal(0, arwen.Health);
        // After running on, this hero still has full health and no damage text shows, so the
        // goblin's fight was Arwen's alone.
        Engine.RunFor(1);
        Assert.Contains(" at (4,4), idle, health 100", game.Screen);
        Assert.DoesNotContain("UI/DamageText", game.Screen);

        // Tapping (7,4) walks the hero, at health 20, beside the goblin, which attacks and wins.
        game.Do("tap 7 4");
        Assert.True(game.WaitFor("UI/DamageText"), game.Screen);
        Assert.True(game.WaitFor(" at (7,4), dead, health 0"), game.Screen);
        Assert.Equal(0, game.ServerHero.Health);
        Assert.Contains("npc Goblin at (8,4), idle", game.Screen);
        Assert.NotNull(GameObject.Find("StatusAnimation_Dead"));
    }

    [Fact]
    public void TheDebugFlagsWriteAFightToAFileAndReplayItWithoutTheServer()
    {
        using GameRun game = new GameRun();
        ClearNpcs(game);
        Place(game, "Rat", 3, 4);
        Npc second = Place(game, "Rat", 5, 4);
        Place(game, "Rat", 1, 4);
        // With saveDebugFightJson set, an NPC fight's JSON is written as last_npc_fight_*.json in
        // DataDir.
        game.Do("set NPCCtrl.saveDebugFightJson true");
        game.EnterWorldAsGuest();
        Assert.True(game.WaitFor("npc Rat at (5,4)"), game.Screen);
        lock (game.State) game.ServerHero.Level = 10;

        game.Do("tap 3 4");
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Victory! +10 XP\""), game.Screen);
        Assert.True(game.WaitFor(() => !game.Screen.Contains("npc Rat at (3,4)")), game.Screen);
        // Single asserts that exactly one such file was written.
        string file = Path.GetFileName(Directory.GetFiles(game.DataDir, "last_npc_fight_*.json").Single());
        Assert.Contains("\"winner\":\"attacker\"", File.ReadAllText(Path.Combine(game.DataDir, file)));
        (int health, int stamina) before = (game.ServerHero.Health, game.ServerHero.Stamina);

        // With useLocalFightJson set and the saved file named, tapping the second rat plays that
        // fight from the file.
        game.Do("click OK", "set NPCCtrl.useLocalFightJson true", "set NPCCtrl.localFightJsonFilename " + file, "tap 5 4");

        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"[DEBUG] Victory! (NPC will respawn in 3 seconds)\""), game.Screen);
        // The replay leaves the server untouched: health and stamina are the same, the second rat
        // is still listed, and no second file appears.
        Assert.Equal(before, (game.ServerHero.Health, game.ServerHero.Stamina));
        lock (game.State) Assert.Contains(second, game.State.NpcsIn(GameState.StartWorld));
        Assert.Single(Directory.GetFiles(game.DataDir, "last_npc_fight_*.json"));

        // A fight without rounds that ended in a draw plays the two blows and frees the hero.
        JObject draw = JObject.Parse(File.ReadAllText(Path.Combine(game.DataDir, file)));
        // The saved fight becomes a draw without rounds and is stored as draw.json.
        draw.Remove("fightRounds");
        draw["fightOutcome"]["winner"] = "draw";
        File.WriteAllText(Path.Combine(game.DataDir, "draw.json"), draw.ToString());
        // The hero is walked to (2,4), beside the third rat at (1,4).
        LocationTests.WalkTo(game, 2, 4);
        game.Do("set NPCCtrl.localFightJsonFilename draw.json", "tap 1 4");
        Assert.True(game.WaitFor("UI/DamageText"), game.Screen);
        // The hero must stop being busy after the draw; the next tap then has to move it.
        Assert.True(game.WaitFor(() => !UnityEngine.Object.FindObjectOfType<Hero>().IsBusy()), game.Screen);
        game.Do("tap 2 5");
        Assert.True(game.WaitFor(" at (2,5), idle"), game.Screen);
    }

    /// <summary>The game time began that many game minutes (real seconds) ago.</summary>
    private static void StartClock(GameRun game, int minutesAgo)
    {
        lock (game.State) game.State.StartTime = DateTime.UtcNow.AddSeconds(-minutesAgo);
    }

    [Fact]
    public void CasualNpcsAndAnimalsAppearAndStrollBetweenTheirTargetsByDay()
    {
        using GameRun game = new GameRun();
        // 12 * 60 = 720 seconds back puts the game clock at noon.
        StartClock(game, 12 * 60);
        game.EnterWorldAsGuest();
        // At least eight casual NPCs and exactly three animals are expected.
        Assert.True(game.WaitFor(() => UnityEngine.Object.FindObjectsOfType<CasualNPCBehaviour>().Length >= 8), game.Screen);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<AnimalBehaviour>().Length);

        // Rounds a component's world position to its tile.
        Vector2Int Tile(Component c) => new Vector2Int(Mathf.RoundToInt(c.transform.position.x), Mathf.RoundToInt(c.transform.position.y));
        Vector2Int[] targets = NPCPathFinderMenager.Instance.GetNPCTargets().ToArray();
        Assert.Contains(WorldScene.NPCPassages[0], targets);
        NPCdynamic stroller = null;
        // One on its way from one target to another, further from any than a step aside.
        Assert.True(game.WaitFor(() => (stroller = UnityEngine.Object.FindObjectsOfType<CasualNPCBehaviour>().Select(c => c.GetComponent<NPCdynamic>())
            .FirstOrDefault(n => n.IsMoving() && targets.All(t => Vector2.Distance(t, Tile(n)) >= 2))) != null, 30), game.Screen);
        // Waits up to 30 for the chosen stroller to stop, and the tile where it stops must be one
        // of the targets.
        Assert.True(game.WaitFor(() => !stroller.IsMoving(), 30), game.Screen);
        Assert.Contains(Tile(stroller), targets);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void TheBlacksmithGoesToWorkAtSeven()
    {
        using GameRun game = new GameRun();
        // 6 * 60 + 56 puts the clock at 6:56, four game minutes before seven.
        StartClock(game, 6 * 60 + 56);
        game.EnterWorldAsGuest();
        Blacksmith blacksmith = UnityEngine.Object.FindObjectOfType<Blacksmith>();
        Assert.Contains($"npc Blacksmith at ({WorldScene.BlacksmithHut.x},{WorldScene.BlacksmithHut.y}), idle", game.Screen);

        Assert.True(game.WaitFor($"npc Blacksmith at ({WorldScene.BlacksmithWork.x},{WorldScene.BlacksmithWork.y}), idle"), game.Screen);
        // At work, the blacksmith's animator is expected to play its Working state.
        Assert.True(game.WaitFor(() => blacksmith.animator.GetCurrentAnimatorStateInfo(0).IsName("Working")), game.Screen);
        Assert.True(UnityEngine.Object.FindObjectOfType<DayNight>().GetHours() >= 7);
    }
}
