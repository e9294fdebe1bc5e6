/*
 * Drives a guest hero around the world and checks the entry prompt, bank, passages, admin
 * teleports and sea journeys, both on screen and on the server hero. WalkTo is the shared step: it
 * taps a tile and returns only when both the client's hero position and the server's recorded
 * position have reached it. Enter clicks the prompt's button once it names the expected location.
 * Several tests stop and restart the server to show how the client reports a failed request and
 * how it recovers once the server is back.
 */
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The world's locations: the entry prompt, passages, the port and sea journey, the bank.</summary>
public class LocationTests
{
    /// <summary>
    /// This is the exact text the screen prints for the hero on a tile. It is read through
    /// HeroStats, so it holds whatever name the current guest has.
    /// </summary>
    internal static string HeroAt(int x, int y) => $"hero {HeroStats.Instance.GetName()} at ({x},{y})";

    /// <summary>
    /// Walks the hero to the tile and waits until it stands there and the server has its last step.
    /// </summary>
    internal static void WalkTo(GameRun game, int x, int y)
    {
        game.Do($"tap {x} {y}");
        // The screen rounds; the walk ends when the hero stands exactly on the tile.
        Assert.True(game.WaitFor(() => (Vector2)GameObject.FindWithTag("Player").transform.position == new Vector2(x, y)), game.Screen);
        // The client arriving is not enough on its own, because the server records steps
        // separately. This waits until the server's position matches too.
        Assert.True(game.WaitFor(() => { lock (game.State) return (game.ServerHero.X, game.ServerHero.Y) == (x, y); }));
    }

    /// <summary>Waits for the entry prompt to name the location, and clicks its button.</summary>
    private static void Enter(GameRun game, string location)
    {
        Assert.True(game.WaitFor($"UI/EnterLocationPrompt/LocationName  \"{location}\""), game.Screen);
        game.Do("click Enter");
    }

    [Fact]
    public void StandingOnABankShowsThePromptWhoseButtonOrAHeroTapOpensThePanelUntilTheHeroWalksOff()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        WalkTo(game, 6, 6);
        Enter(game, "South Yobos Bank");
        Assert.True(game.WaitFor("UI/BankPanel/Top Bar/Title  \"South Yobos Bank\""), game.Screen);

        // Stepping one tile off the bank closes both the bank panel and the entry prompt.
        WalkTo(game, 6, 5);
        Assert.DoesNotContain("BankPanel", game.Screen);
        Assert.DoesNotContain("EnterLocationPrompt", game.Screen);

        WalkTo(game, 6, 6);
        // Back on the bank's tile, tapping the hero's own tile opens the panel without going
        // through the prompt.
        game.Do("tap 6 6");
        Assert.True(game.WaitFor("UI/BankPanel/Top Bar/Title  \"South Yobos Bank\""), game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void APassageToTheOtherWorldLoadsItWithTheHeroAtTheDestination()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        WalkTo(game, 2, 2);
        Assert.True(game.WaitFor("PassagePanel/OpsWrapper/PassageDetails/Title  \"Are you sure you want to enter Naggaroe's Landing?\""), game.Screen);
        Assert.Contains("PassagePanel/OpsWrapper/PassageDetails/Text  \"The old road winds down", game.Screen);
        Assert.Contains("PassagePanel/Top Bar/Title  \"Road to Naggaroe's Landing\"", game.Screen);
        game.Do("click WalkThruButton");

        Assert.True(game.WaitFor("-- world: Naggaroe's Landing --"), game.Screen);
        Assert.True(game.WaitFor(HeroAt(4, 3)), game.Screen);
        Assert.Contains("UI/WorldName/Text  \"Naggaroe's Landing\"", game.Screen);
        // World 1 at (4,3) on the server is the passage's destination, matching what the client
        // shows.
        lock (game.State) Assert.Equal((1, 4, 3), (game.ServerHero.World, game.ServerHero.X, game.ServerHero.Y));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void APassageWithinTheWorldMovesTheHeroToTheFarTile()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        WalkTo(game, 9, 5);
        Assert.True(game.WaitFor("PassageDetails/Title  \"Follow the hidden path?\""), game.Screen);
        game.Do("click WalkThruButton");

        Assert.True(game.WaitFor(HeroAt(26, 25)), game.Screen);
        Assert.Contains("-- world: South Yobos --", game.Screen);
        // A passage within the same world moves the hero without showing the loading screen used
        // for a change of world.
        Assert.DoesNotContain("LoadingScreen", game.Screen);
        lock (game.State) Assert.Equal((4, 26, 25), (game.ServerHero.World, game.ServerHero.X, game.ServerHero.Y));
    }

    [Fact]
    public void BelowItsLevelAPassageShowsTheLockedTutorialAndLetsNobodyThrough()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        WalkTo(game, 11, 8);
        Assert.True(game.WaitFor("TutorialSmallPopup(Clone)/Title  \"Locked\""), game.Screen);
        Assert.Contains("PassagePanel/Top Bar/Title  \"Old Mine Gate\"", game.Screen);
        // The tutorial is dismissed, then the passage is tried anyway. The server must keep the
        // hero on the gate's tile.
        game.Do("click OK", "click WalkThruButton");

        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Reach Level 2 to use this passage.\""), game.Screen);
        Engine.RunFor(0.5);
        Assert.Contains(HeroAt(11, 8), game.Screen);
        lock (game.State) Assert.Equal((4, 11, 8), (game.ServerHero.World, game.ServerHero.X, game.ServerHero.Y));
    }

    [Fact]
    public void APassageWhoseAssetIsAPlainLocationOpensItsPanelAndLetsTheHeroThrough()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        LocationSO plain = ScriptableObject.CreateInstance<LocationSO>();
        plain.name = "Hidden Path";
        // The found passage's asset is replaced with a bare LocationSO named "Hidden Path". The
        // passage must still open its panel under that name and let the hero through.
        GameObject.Find("Hidden Path").GetComponent<Passage>().locationSO = plain;

        WalkTo(game, 9, 5);
        Assert.True(game.WaitFor("PassagePanel/Top Bar/Title  \"Hidden Path\""), game.Screen);
        game.Do("click WalkThruButton");
        Assert.True(game.WaitFor(HeroAt(26, 25)), game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void WithTheServerDownAPassageSaysItCouldNotBeUsed()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        WalkTo(game, 9, 5);
        Assert.True(game.WaitFor("PassageDetails/Title  \"Follow the hidden path?\""), game.Screen);

        game.StopServer();
        game.Do("click WalkThruButton");
        // Only the start of the message is matched, because the error text that follows is not
        // fixed.
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Couldn't use passage.\nError: "), game.Screen);
        Assert.Contains(HeroAt(9, 5), game.Screen);
    }

    [Fact]
    public void TheAdminTeleportsToALocationOfTheWorldAndToTheExitOfAnotherWorld()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        game.Do("key A");
        // The dropdown's entries in order: index 0 is the placeholder, so index 4 is the port.
        Assert.Contains("AdminPanel/Locations  [dropdown 0] --- choose --- | %Exit Road to Naggaroe's Landing | Hidden Path | Old Mine Gate | South Yobos Port | South Yobos Bank", game.Screen);

        game.Do("select AdminPanel/Locations 4");
        // The port sits at (10,2), the same tile the journey tests walk to.
        Assert.True(game.WaitFor(HeroAt(10, 2)), game.Screen);
        Assert.True(game.WaitFor(() => { lock (game.State) return (game.ServerHero.X, game.ServerHero.Y) == (10, 2); }));

        // Choosing a world moves the hero to that world's exit, here (3,3) in world 1.
        game.Do("select AdminPanel/Worlds 2");
        Assert.True(game.WaitFor("-- world: Naggaroe's Landing --"), game.Screen);
        Assert.True(game.WaitFor(HeroAt(3, 3)), game.Screen);
        Assert.True(game.WaitFor(() => { lock (game.State) return (game.ServerHero.World, game.ServerHero.X, game.ServerHero.Y) == (1, 3, 3); }));
    }

    [Fact]
    public void TheBankMovesThePercentOfGoldBetweenPocketAndBank()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        WalkTo(game, 6, 6);
        Enter(game, "South Yobos Bank");
        // A fresh guest starts with 100 gold in the pocket and nothing in the bank.
        Assert.True(game.WaitFor("UI/BankPanel/OpsWrapper/Pocket Amount  \"100\""), game.Screen);
        Assert.Contains("UI/BankPanel/OpsWrapper/Bank Amount  \"0\"", game.Screen);

        // Deposit50 moves half the pocket: 50 of 100, leaving 50 on each side.
        game.Do("click Deposit50 Button");
        Assert.True(game.WaitFor("UI/BankPanel/OpsWrapper/Bank Amount  \"50\""), game.Screen);
        Assert.Contains("UI/BankPanel/OpsWrapper/Pocket Amount  \"50\"", game.Screen);
        Assert.Equal(50, HeroStats.Instance.GetData().gold);

        // Withdraw10 moves a tenth of the bank: 5 of 50, giving a bank of 45 and a pocket of 55.
        game.Do("click Withdraw10 Button");
        Assert.True(game.WaitFor("UI/BankPanel/OpsWrapper/Bank Amount  \"45\""), game.Screen);
        Assert.Contains("UI/BankPanel/OpsWrapper/Pocket Amount  \"55\"", game.Screen);
        Assert.Equal(55, HeroStats.Instance.GetData().gold);
        lock (game.State) Assert.Equal((55, 45), (game.ServerHero.Gold, game.ServerHero.Bank));

        // Without the server, a failed request says so and frees the panel.
        game.StopServer();
        game.Do("click Deposit10 Button");
        Assert.True(game.WaitFor("InfoBubble/Text  \"This didn't work.\nError: "), game.Screen);
        // After a failed request, the panel's loading overlay is cleared rather than left blocking
        // it.
        Assert.DoesNotContain("LoadingWrapper", game.Screen);
        game.Do("click BankPanel/Top Bar/CloseButton", "click Enter");
        // Closing and re-entering the bank opens the panel again without the loading overlay.
        Assert.True(game.WaitFor(() => game.Screen.Contains("BankPanel/Top Bar/Title") && !game.Screen.Contains("LoadingWrapper")), game.Screen);
    }

    [Fact]
    public void ASeaJourneyTakesTheGoldCountsDownThroughARestartAndLandsAtTheOtherPort()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        WalkTo(game, 10, 2);
        Enter(game, "South Yobos Port");
        Assert.True(game.WaitFor("PortConnection(Clone)/Destination  \"To: Naggaroe's Landing Port\""), game.Screen);
        Assert.Contains("PortConnection(Clone)/Cost  \"30gp\"", game.Screen);
        Assert.Contains("PortConnection(Clone)/Duration  \"5m\"", game.Screen);

        game.Do("click Sail");
        Assert.True(game.WaitFor("UI/JourneyPanel/Message  \"Destination: Naggaroe's Landing Port<br>Arriving in:"), game.Screen);
        Assert.Contains("UI/WorldName/Text  \"South Yobos → Naggaroes Landing\"", game.Screen);
        Assert.DoesNotContain("StartCampButton", game.Screen);
        Assert.Null(GameObject.Find("Minimap"));
        // Setting sail charges 30 of the 100 gold up front and marks the server hero as occupied
        // with "journey".
        lock (game.State) Assert.Equal((70, "journey"), (game.ServerHero.Gold, game.ServerHero.OccupiedWith));

        // A restart during the journey brings the player straight back to the journey panel, with
        // its countdown still running.
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor("UI/JourneyPanel/RealTime  \"("), game.Screen);
        Assert.Contains("Arriving in:", game.Screen);

        Assert.True(game.WaitFor(() => !game.Screen.Contains("JourneyPanel") && game.Screen.Contains("-- world: Naggaroe's Landing --")), game.Screen);
        Assert.True(game.WaitFor(HeroAt(8, 2)), game.Screen);
        Assert.Contains("UI/WorldName/Text  \"Naggaroe's Landing\"", game.Screen);
        // On landing, the server clears OccupiedWith back to "".
        lock (game.State) Assert.Equal("", game.ServerHero.OccupiedWith);
    }

    [Fact]
    public void AnArrivalThatFindsTheServerDownIsAskedAgainOnceItIsBack()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        WalkTo(game, 10, 2);
        Enter(game, "South Yobos Port");
        Assert.True(game.WaitFor("PortConnection(Clone)/Sail"), game.Screen);
        game.Do("click Sail");
        Assert.True(game.WaitFor("UI/JourneyPanel/Message  \"Destination: Naggaroe's Landing Port<br>Arriving in:"), game.Screen);

        game.StopServer();
        // With the server stopped, the countdown reaching zero leaves the panel at "Arrived,
        // please wait...". Arrival completes only after the server is back.
        Assert.True(game.WaitFor("Arrived, please wait..."), game.Screen);
        Engine.RunFor(1);
        game.RestartServer();
        Assert.True(game.WaitFor(() => !game.Screen.Contains("JourneyPanel") && game.Screen.Contains("-- world: Naggaroe's Landing --")), game.Screen);
        Assert.True(game.WaitFor(HeroAt(8, 2)), game.Screen);
    }

    [Fact]
    public void WithoutGoldTheJourneyIsRefusedAndNothingIsSent()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        WalkTo(game, 6, 6);
        Enter(game, "South Yobos Bank");
        Assert.True(game.WaitFor("Pocket Amount  \"100\""), game.Screen);
        // Deposit100 banks the whole pocket, leaving 0 gold against the 30-gold fare.
        game.Do("click Deposit100 Button");
        Assert.True(game.WaitFor("Pocket Amount  \"0\""), game.Screen);

        WalkTo(game, 10, 2);
        Enter(game, "South Yobos Port");
        game.Do("click Sail");
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Not enough gold to travel to Naggaroe's Landing Port.\nNeed: 30 gold, Have: 0 gold.\""), game.Screen);
        Engine.RunFor(0.5);
        Assert.DoesNotContain("JourneyPanel", game.Screen);
        // The refused journey leaves the hero in world 4 with OccupiedWith still "", so no request
        // was sent.
        lock (game.State) Assert.Equal((4, ""), (game.ServerHero.World, game.ServerHero.OccupiedWith));
    }
}
