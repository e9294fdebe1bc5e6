/*
 * Tests mining against the server, whose hero record is read and changed under the game.State lock
 * to set up cases such as a worn pickaxe, wisdom points, MM or a mine's due time for new ores.
 * Play restarts the client so it loads what the server now holds. It waits until the hero stands
 * on the expected tile, the websocket is connected and the inventory has loaded; PlayAt first
 * places a fresh guest. MineNext is the common step: it takes the first ore the server lists,
 * walks onto it, taps it and waits until both the server count and the client inventory show one
 * ore mined. The last test calls the endpoints directly and traces the server's rules with their
 * numbers.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Server;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>Mines: loading their ores, mining, regenerating an emptied mine, learning the occupation.</summary>
public class MiningTests
{
    /// <summary>
    /// The guids come from the same ScriptableObject assets the client loads, so tests and client
    /// refer to the same mine, tool and occupation.
    /// </summary>
    private static readonly string CopperPit = Resources.Load<MineSO>("ScriptableObjects/Locations/Mines/Copper Pit").guid;
    private static readonly string Pickaxe = Resources.Load<ItemSO>("ScriptableObjects/Items/Pickaxe").guid;
    private static readonly string Mining = Resources.Load<OccupationSO>("ScriptableObjects/Occupations/Mining").guid;

    /// <summary>The hero's ores on the server in the mine, once the mine has been loaded.</summary>
    private static MineState Ores(GameRun game, string mine)
    {
        // A mine appears in the hero's server record only once it has been loaded, so this waits
        // for its key before reading it.
        Assert.True(game.WaitFor(() => { lock (game.State) return game.ServerHero.Mines.ContainsKey(mine); }));
        lock (game.State) return game.ServerHero.Mines[mine];
    }

    private static int Left(GameRun game, string mine)
    {
        // The count of ores still in the mine, read from the server.
        lock (game.State) return game.ServerHero.Mines[mine].Ores.Count;
    }

    /// <summary>Starts the game again with the hero where the server now has it.</summary>
    private static void Play(GameRun game, int x, int y)
    {
        game.Start();
        bool loaded = false;
        // The handler is added before Play is clicked, so the inventory load that starts with the
        // program cannot be missed. It is removed at the end so it does not stay on the static
        // event across restarts.
        HeroInventory.InventoryUpdate done = () => loaded = true;
        HeroInventory.OnInventoryUpdated += done;
        game.Do("click Play");
        Assert.True(game.WaitFor(LocationTests.HeroAt(x, y)), game.Screen);
        Assert.True(game.WaitFor(() => WebSockets.Instance.IsConnected()));
        // The inventory loads as the program starts.
        Assert.True(game.WaitFor(() => loaded));
        HeroInventory.OnInventoryUpdated -= done;
    }

    /// <summary>A new hero, placed on the tile by the server, enters the world there.</summary>
    private static void PlayAt(GameRun game, int x, int y)
    {
        game.EnterWorldAsGuest();
        // The position is changed on the server after entering as a guest, and the restart in Play
        // makes the client start from it.
        lock (game.State) (game.ServerHero.X, game.ServerHero.Y) = (x, y);
        Play(game, x, y);
    }

    /// <summary>
    /// Walks onto the mine's next ore, taps the hero's tile and waits until the server counts it and
    /// the ore is in the inventory (the hero is free again).
    /// </summary>
    private static void MineNext(GameRun game, string mine)
    {
        OreSpot ore;
        // The first ore listed is always the one mined, so repeated calls empty the mine in list
        // order.
        lock (game.State) ore = game.ServerHero.Mines[mine].Ores[0];
        // These counts are the baseline: the wait below needs one ore fewer on the server and one
        // more in the inventory.
        int left = Left(game, mine), held = HeroInventory.Instance.GetItemQuantityByItemId(ore.ItemGuid);
        // The hero walks only when not already on the ore's tile.
        if ((Vector2)GameObject.FindWithTag("Player").transform.position != new Vector2(ore.X, ore.Y)) LocationTests.WalkTo(game, ore.X, ore.Y);
        // The player taps once the client shows the ore it loaded.
        Assert.True(game.WaitFor($"ore {WorldProps.Instance.getItemById(ore.ItemGuid).name} at ({ore.X},{ore.Y})"), game.Screen);
        game.Do($"tap {ore.X} {ore.Y}");
        // Waiting for both counts means the mining round trip is complete before the caller checks
        // anything.
        Assert.True(game.WaitFor(() => Left(game, mine) == left - 1 && HeroInventory.Instance.GetItemQuantityByItemId(ore.ItemGuid) == held + 1), game.Screen);
    }

    [Fact]
    public void MiningAnOreInTheMiningWorldPutsItInTheBaggageAndUpdatesTheStatus()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // The two walks bring the hero to the passage, whose prompt must be confirmed to enter the
        // mine world.
        LocationTests.WalkTo(game, 10, 3);
        LocationTests.WalkTo(game, 13, 2);
        Assert.True(game.WaitFor("PassageDetails/Title  \"Are you sure you want to enter the Yobos Mine?\""), game.Screen);
        game.Do("click WalkThruButton");
        Assert.True(game.WaitFor("-- world: Yobos Mine --"), game.Screen);
        // A fresh mine starts at 0 of 4, with one pickaxe at full durability.
        Assert.True(game.WaitFor("UI/MineStatus/Progress/Text  \"Mined 0 / 4\""), game.Screen);
        Assert.Contains("UI/MineStatus/Title  \"Yobos Mine\"", game.Screen);
        Assert.Contains("UI/MineStatus/ToolQuantity  \"x1\"", game.Screen);
        Assert.Contains("UI/MineStatus/ToolDurability/Text  \"Durability 100/100\"", game.Screen);
        string mine = GameObject.FindWithTag("World").GetComponent<World>().GetMineInfo().guid;
        foreach (OreSpot spot in Ores(game, mine).Ores)
            Assert.Contains($"ore {WorldProps.Instance.getItemById(spot.ItemGuid).name} at ({spot.X},{spot.Y})", game.Screen);

        OreSpot ore = Ores(game, mine).Ores[0];
        string oreName = WorldProps.Instance.getItemById(ore.ItemGuid).name;
        int held = HeroInventory.Instance.GetItemQuantityByItemId(ore.ItemGuid);
        // One ore mined moves the progress to 1 of 4, takes 1 from the pickaxe's durability and
        // removes that ore from the screen.
        MineNext(game, mine);

        Assert.True(game.WaitFor("UI/MineStatus/Progress/Text  \"Mined 1 / 4\""), game.Screen);
        Assert.Contains("UI/MineStatus/ToolDurability/Text  \"Durability 99/100\"", game.Screen);
        Assert.DoesNotContain($"ore {oreName} at ({ore.X},{ore.Y})", game.Screen);
        Assert.Equal(held + 1, HeroInventory.Instance.GetItemQuantityByItemId(ore.ItemGuid));
        lock (game.State)
        {
            Server.Hero hero = game.ServerHero;
            Assert.Equal(held + 1, hero.Items.First(i => i.ItemGuid == ore.ItemGuid).Quantity);
            // Stamina and experience on the client equal the server's. Experience is exactly one
            // mining reward, so the hero started from none.
            Assert.Equal((hero.Stamina, hero.Experience), (HeroStats.Instance.GetData().stamina, HeroStats.Instance.GetData().experience));
            Assert.Equal(Endpoints.MiningExperience, hero.Experience);
        }
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void ASpotMineMinesThroughItsPanelAndTheAreaMineEnteredNextShowsItsOres()
    {
        using GameRun game = new GameRun();
        PlayAt(game, 14, 8);
        string vein = Resources.Load<MineSO>("ScriptableObjects/Locations/Mines/Ruby Vein").guid;

        // Walking onto (14,10) opens the Ruby Vein's status at 0 of 3. Its MineButton mines one
        // ore, leaving 2.
        LocationTests.WalkTo(game, 14, 10);
        Assert.True(game.WaitFor("UI/MineStatus/Progress/Text  \"Mined 0 / 3\""), game.Screen);
        Assert.Contains("UI/MineStatus/Title  \"Ruby Vein\"", game.Screen);
        game.Do("click MineButton");
        Assert.True(game.WaitFor(() => Left(game, vein) == 2), game.Screen);
        Assert.True(game.WaitFor("UI/MineStatus/Progress/Text  \"Mined 1 / 3\""), game.Screen);

        // Leaving the spot closes its panel. Walking on to (18,14) enters the Copper Pit, whose
        // three ores must all be shown.
        LocationTests.WalkTo(game, 15, 11);
        Assert.DoesNotContain("SpotMinePanel", game.Screen);
        LocationTests.WalkTo(game, 18, 14);
        Assert.True(game.WaitFor("UI/MineStatus/Title  \"Copper Pit\""), game.Screen);
        Assert.True(game.WaitFor("ore "), game.Screen);
        // Counts the server's ores whose coordinates appear on screen.
        Assert.Equal(3, Ores(game, CopperPit).Ores.Count(o => game.Screen.Contains($" at ({o.X},{o.Y})")));
        MineNext(game, CopperPit);
        Assert.True(game.WaitFor("UI/MineStatus/Progress/Text  \"Mined 1 / 3\""), game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void WhenThePickaxeWearsOutTheWarningShowsAndNothingIsSent()
    {
        using GameRun game = new GameRun();
        PlayAt(game, 19, 15);
        // Loading the mine first makes its ores exist before the durability is lowered.
        Ores(game, CopperPit);
        // The pickaxe has one swing left.
        lock (game.State) game.ServerHero.Items.First(i => i.ItemGuid == Pickaxe).Durability = 1;

        MineNext(game, CopperPit);
        // The last swing uses up the pickaxe: the status shows x0 and the item is gone from both
        // the client and the server.
        Assert.True(game.WaitFor("UI/MineStatus/ToolQuantity  \"x0\""), game.Screen);
        Assert.Equal(0, HeroInventory.Instance.GetItemQuantityByItemId(Pickaxe));
        lock (game.State) Assert.DoesNotContain(game.ServerHero.Items, i => i.ItemGuid == Pickaxe);

        OreSpot ore;
        lock (game.State) ore = game.ServerHero.Mines[CopperPit].Ores[0];
        LocationTests.WalkTo(game, ore.X, ore.Y);
        game.Do($"tap {ore.X} {ore.Y}");
        // Without a pickaxe the client refuses on its own. Half a second later the server still
        // counts 2 ores (3 less the one mined), so no request was sent.
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Can't mine.\nYou need a Pickaxe.\""), game.Screen);
        Engine.RunFor(0.5);
        Assert.Equal(2, Left(game, CopperPit));
    }

    [Fact]
    public void AnEmptiedMineCountsDownAndYesRegeneratesItForTheMM()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // The hero bought MM outside the game.
        lock (game.State) (game.ServerHero.X, game.ServerHero.Y, game.ServerHero.MM) = (19, 15, 20);
        Play(game, 19, 15);
        Ores(game, CopperPit);
        // Three ores empty the Copper Pit.
        for (int i = 0; i < 3; i++) MineNext(game, CopperPit);

        // The countdown starts at ten minutes, so the prefix 00:09:5 matches its first seconds.
        Assert.True(game.WaitFor("UI/MineStatus/AllCollected/NewAvailableIn  \"New available in: 00:09:5"), game.Screen);
        Assert.Contains("AllCollected/RegenerateOresForMM", game.Screen);
        // The trailing space tells the free button apart from RegenerateOresForMM, which shares
        // its prefix. Only the paid button is offered before the time is up.
        Assert.DoesNotContain("AllCollected/RegenerateOres ", game.Screen);
        // The client's saved token, without its Bearer prefix, lets the test call the server as
        // the player.
        string token = PlayerPrefs.GetString("bearer_token").Substring("Bearer ".Length);
        JObject early = game.Post("/mine/regenerateOres?id=" + CopperPit, token);
        // A free regeneration before the time is up is refused and leaves the mine empty.
        Assert.Equal("New ores come in 10 minutes.", (string)early["errorMessage"]);
        Assert.Equal(0, Left(game, CopperPit));
        game.Do("click TutorialPopup(Clone)/OK");

        game.Do("click RegenerateOresForMM");
        // The confirmation states the cost of 10 MM against the hero's 20.
        Assert.True(game.WaitFor("UI/YesNoModal(Clone)/ExtraInfo  \"Cost: 10MM (Maeteria Medallions)\nYou have 20MM\""), game.Screen);
        game.Do("click Yes");
        Assert.True(game.WaitFor("UI/MineStatus/Progress/Text  \"Mined 0 / 3\""), game.Screen);
        Assert.Equal(3, Left(game, CopperPit));
        // Paying 10 of the 20 MM leaves 10 on both client and server, and the mine holds 3 ores
        // again.
        Assert.Equal(10, HeroStats.Instance.GetData().MM);
        lock (game.State) Assert.Equal(10, game.ServerHero.MM);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void WithTooLittleMMTheShopOpensTheMMPanelAndOnceTheTimeIsUpTheFreeButtonRegenerates()
    {
        using GameRun game = new GameRun();
        PlayAt(game, 19, 15);
        Ores(game, CopperPit);
        for (int i = 0; i < 3; i++) MineNext(game, CopperPit);
        Assert.True(game.WaitFor("AllCollected/RegenerateOresForMM"), game.Screen);
        game.Do("click TutorialPopup(Clone)/OK");

        game.Do("click RegenerateOresForMM");
        // A new guest has no MM, so the paid button shows the not-enough popup, and its action
        // opens the MM panel at 0.
        Assert.True(game.WaitFor("UI/ActionSmallPopup(Clone)/Title  \"Not enough MM\""), game.Screen);
        game.Do("click Action");
        Assert.True(game.WaitFor("UI/MMPanel/MMAmount  \"Your MM: 0\""), game.Screen);

        // Ten minutes pass.
        lock (game.State) game.ServerHero.Mines[CopperPit].Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
        // The mine's timestamp is when new ores are due. One second in the past makes them due
        // now, and the restart shows the free button.
        Play(game, game.ServerHero.X, game.ServerHero.Y);
        Assert.True(game.WaitFor("UI/MineStatus/AllCollected/NewAvailableIn  \"Click here to re-generate resources...\""), game.Screen);
        game.Do("click RegenerateOres");
        Assert.True(game.WaitFor("UI/MineStatus/Progress/Text  \"Mined 0 / 3\""), game.Screen);
        // The free regeneration refills 3 ores and charges no MM.
        lock (game.State) Assert.Equal((3, 0), (game.ServerHero.Mines[CopperPit].Ores.Count, game.ServerHero.MM));
    }

    [Fact]
    public void TheCountdownEndsOnlyInTheMineAndKeepsTheLearnedOccupationShown()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // The hero knows Mining and stands beside the Copper Pit it emptied.
        lock (game.State)
        {
            (game.ServerHero.X, game.ServerHero.Y) = (17, 15);
            // The occupation's value is its experience, here 1, shown as level 1 with 1 of 100.
            game.ServerHero.Occupations[Mining] = 1;
            // A MineState with a total but no ores is an emptied pit.
            game.ServerHero.Mines[CopperPit] = new MineState { Total = 3 };
        }
        Play(game, 17, 15);
        // Sets the time new ores are due, in Unix seconds, this many seconds from now.
        void NewOresIn(int seconds)
        {
            lock (game.State) game.ServerHero.Mines[CopperPit].Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;
        }

        NewOresIn(5);
        LocationTests.WalkTo(game, 18, 15);
        Assert.True(game.WaitFor("UI/MineStatus/AllCollected/NewAvailableIn  \"New available in: "), game.Screen);
        LocationTests.WalkTo(game, 17, 15);
        // Walking out hides the status. WaitFor returning false after 7 seconds proves that the
        // countdown, though it ends meanwhile, does not bring the status back outside the mine.
        Assert.False(game.WaitFor("UI/MineStatus", 7), game.Screen);

        NewOresIn(5);
        LocationTests.WalkTo(game, 18, 15);
        Assert.True(game.WaitFor("UI/MineStatus/AllCollected/NewAvailableIn  \"New available in: "), game.Screen);
        // Staying inside, the 5-second countdown runs out and the free button appears.
        Assert.True(game.WaitFor("UI/MineStatus/AllCollected/NewAvailableIn  \"Click here to re-generate resources...\""), game.Screen);
        // The known occupation's experience still shows, with neither Learn nor the not-enough-WP
        // notice.
        Assert.Contains("UI/MineStatus/Occupation/Text  \"Mining (level 1), exp: 1 / 100\"", game.Screen);
        Assert.DoesNotContain("MineStatus/Learn", game.Screen);
        Assert.DoesNotContain("MineStatus/NotEnoughWP", game.Screen);
    }

    [Fact]
    public void AMineThatCannotBeLoadedSaysMiningFailedAndTheNextTapLoadsItAgain()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        LocationTests.WalkTo(game, 10, 3);
        LocationTests.WalkTo(game, 13, 2);
        Assert.True(game.WaitFor("PassageDetails/Title  \"Are you sure you want to enter the Yobos Mine?\""), game.Screen);
        // The current world id is kept so the test can tell when the walk through the passage has
        // switched worlds.
        int southYobos = HeroStats.Instance.GetCurrentWorldId();
        game.Do("click WalkThruButton");
        // The server goes down as the hero walks through, before the mine is loaded.
        Assert.True(game.WaitFor(() => HeroStats.Instance.GetCurrentWorldId() != southYobos));
        // Stopping the server right after the switch makes the mine's load fail.
        game.StopServer();
        Assert.True(game.WaitFor("-- world: Yobos Mine --"), game.Screen);
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Mining failed.\nPlease try again.\""), game.Screen);

        // Once the server is back, a tap on the hero's tile loads the mine, and its ores can be mined.
        game.RestartServer();
        Assert.True(game.WaitFor(() => WebSockets.Instance.IsConnected()));
        game.Do("tap 4 3");
        string mine = GameObject.FindWithTag("World").GetComponent<World>().GetMineInfo().guid;
        Ores(game, mine);
        MineNext(game, mine);
    }

    [Fact]
    public void LearningTheOccupationTakesThreeWisdomPointsAndMiningThenCountsItsExperience()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        lock (game.State) (game.ServerHero.X, game.ServerHero.Y, game.ServerHero.WisdomPoints) = (19, 15, 2);
        Play(game, 19, 15);
        // With 2 wisdom points the status names the shortfall and offers no Learn button.
        Assert.True(game.WaitFor("UI/MineStatus/NotEnoughWP  \"Not enough WP to learn Mining\""), game.Screen);
        Assert.DoesNotContain("MineStatus/Learn", game.Screen);

        lock (game.State) game.ServerHero.WisdomPoints = 3;
        // The restart makes the client pick up the third point, and then Learn is offered.
        Play(game, 19, 15);
        Assert.True(game.WaitFor("UI/MineStatus/Learn  [button] \"Learn: Mining\""), game.Screen);
        game.Do("click Learn");
        Assert.True(game.WaitFor("UI/YesNoModal(Clone)/ExtraInfo  \"Cost: 3WP (Wisdom Points)\nYou have 3WP\""), game.Screen);
        game.Do("click Yes");
        // Learning costs all 3 points and sets the occupation to level 1 with 1 experience.
        Assert.True(game.WaitFor("UI/LevelUpPopup(Clone)/Description  \"Gained new level as Mining:\""), game.Screen);
        Assert.Contains("UI/LevelUpPopup(Clone)/Level  \"1\"", game.Screen);
        Assert.Contains("UI/MineStatus/Occupation/Text  \"Mining (level 1), exp: 1 / 100\"", game.Screen);
        lock (game.State) Assert.Equal((0, 1), (game.ServerHero.WisdomPoints, game.ServerHero.Occupations[Mining]));

        game.Do("click OK");
        MineNext(game, CopperPit);
        // One mined ore adds 10 occupation experience, so 1 becomes 11.
        Assert.True(game.WaitFor("UI/MineStatus/Occupation/Text  \"Mining (level 1), exp: 11 / 100\""), game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void DebugMiningTakesTheOreWithoutTheServer()
    {
        using GameRun game = new GameRun();
        PlayAt(game, 19, 15);
        game.Do("set MineCtrl.useDebugMining true");
        OreSpot ore = Ores(game, CopperPit).Ores[0];
        string shown = $"ore {WorldProps.Instance.getItemById(ore.ItemGuid).name} at ({ore.X},{ore.Y})";
        Assert.True(game.WaitFor(shown), game.Screen);
        if (ore.X != 19 || ore.Y != 15) LocationTests.WalkTo(game, ore.X, ore.Y);
        int baggage;
        // BaggageTaken on the server is kept to show that the debug tap changes nothing there.
        lock (game.State) baggage = game.ServerHero.BaggageTaken;

        game.Do($"tap {ore.X} {ore.Y}");
        Assert.True(game.WaitFor(() => !game.Screen.Contains(shown)), game.Screen);
        // The ore leaves the screen while the server keeps all 3 ores and the same baggage.
        lock (game.State) Assert.Equal((3, baggage), (game.ServerHero.Mines[CopperPit].Ores.Count, game.ServerHero.BaggageTaken));
    }

    [Fact]
    public void TheServerMinesOnlyTheOreUnderARestedHeroWithRoomAndRaisesLevelsAndRegeneratesByItsRules()
    {
        using GameRun game = new GameRun();
        // A guest registered directly with no client, so every outcome checked comes from the
        // server's replies.
        string token = (string)game.Post("/auth/registerGuest?raceId=3")["data"]["token"];
        Server.Hero hero;
        lock (game.State) hero = game.State.Accounts.Last().Hero;
        string Mine() => (string)game.Post("/mine/mineOre?id=" + CopperPit, token)["errorMessage"];

        // The new hero does not stand on an ore, so mining is refused. The call has still loaded
        // the pit, so its first ore can be read next.
        Assert.Equal("There is no ore here.", Mine());
        OreSpot ore = hero.Mines[CopperPit].Ores[0];
        // Standing on the ore with 1 stamina, the hero is too tired. With 100 stamina but baggage
        // at its maximum, there is no room.
        lock (game.State) (hero.X, hero.Y, hero.Stamina) = (ore.X, ore.Y, 1);
        Assert.Equal("You are too tired to mine.", Mine());
        lock (game.State) (hero.Stamina, hero.BaggageMax) = (100, hero.BaggageTaken);
        Assert.Equal("Your baggage is full.", Mine());

        // Learning needs 3 wisdom points: 2 are refused, 3 succeed, and a second attempt is
        // refused as already known.
        lock (game.State) (hero.BaggageMax, hero.WisdomPoints) = (50, 2);
        Assert.Equal("You need 3 wisdom points to learn Mining.", (string)game.Post("/hero/learnOccupation?occupation_id=" + Mining, token)["message"]);
        lock (game.State) hero.WisdomPoints = 3;
        Assert.True((bool)game.Post("/hero/learnOccupation?occupation_id=" + Mining, token)["success"]);
        Assert.Equal("You already know Mining.", (string)game.Post("/hero/learnOccupation?occupation_id=" + Mining, token)["message"]);

        // Occupation experience of 95 plus the 10 from one ore gives 105, which raises Mining to
        // level 2. The hero's experience, 98 before, also passes its threshold, making the hero
        // level 2 with 300 needed for the next level.
        lock (game.State) (hero.Occupations[Mining], hero.Experience) = (95, 98);
        JObject mined = game.Post("/mine/mineOre?id=" + CopperPit, token);
        Assert.Equal("Mining", (string)mined["occupationLevelUp"]["name"]);
        Assert.Equal(2, (int)mined["occupationLevelUp"]["level"]);
        Assert.Equal((105, 2, 300), (hero.Occupations[Mining], hero.Level, hero.XpForNextLevel));

        // Free regeneration is refused while ores remain.
        Assert.Equal("The mine still has ores.", (string)game.Post("/mine/regenerateOres?id=" + CopperPit, token)["errorMessage"]);
        lock (game.State)
        {
            hero.Mines[CopperPit].Ores.Clear();
            (hero.Mines[CopperPit].Timestamp, hero.MM) = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600, 9);
        }
        // With the ores cleared, the due time 600 seconds ahead and 9 MM, the paid regeneration,
        // which costs 10, is refused.
        Assert.Equal("You don't have enough MM.", (string)game.Post("/mine/regenerateOresForMM?id=" + CopperPit, token)["errorMessage"]);
        // Moving the due time back to now lets the free regeneration succeed.
        lock (game.State) hero.Mines[CopperPit].Timestamp -= 600;
        JObject regenerated = game.Post("/mine/regenerateOres?id=" + CopperPit, token);
        Assert.True((bool)regenerated["success"]);
        // Mining level 2 finds more ores in the pit.
        Assert.Equal(7, (int)regenerated["mineStatus"]["total"]);
        // The free regeneration leaves the 9 MM untouched.
        Assert.Equal(9, hero.MM);
    }
}
