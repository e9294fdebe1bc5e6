/*
 * Sets up camping on the server side by editing the server's hero under the lock on game.State,
 * then checks what the client shows. The server time spent camping is faked by moving the camp's
 * start back.
 */
using Server;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>Camping, and the dead hero who stands up once camping brought its health back.</summary>
public class CampTests
{
    /// <summary>Time passes on the server while the hero camps.</summary>
    private static void Camp(GameRun game, int seconds)
    {
        // Moving OccupationStart back by the given seconds makes the server count that much
        // camping time as already passed.
        lock (game.State) game.ServerHero.OccupationStart -= seconds;
    }

    [Fact]
    public void CampingBringsBackHealthAndStaminaAndItsPanelStaysOverARestart()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        lock (game.State) game.ServerHero.Stamina = 90;

        game.Do("click StartCampButton");
        Assert.True(game.WaitFor(() => game.ServerHero.OccupiedWith == "camping"), game.Screen);
        Assert.Contains("CampPanel/StopCamping", game.Screen);
        // Restarting and pressing Play reloads the hero while the server still has it camping, so
        // the camp panel comes back.
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor("CampPanel/StopCamping"), game.Screen);

        // Five points' worth of camping takes stamina from 90 to 95, while health stays at 100.
        Camp(game, 5 * Endpoints.CampingSecondsPerPoint);
        game.Do("click StopCamping");
        Assert.DoesNotContain("CampPanel/StopCamping", game.Screen);
        Assert.True(game.WaitFor(", health 100, stamina 95"), game.Screen);
        Assert.Equal("", game.ServerHero.OccupiedWith);
    }

    [Fact]
    public void StoppingACampThatEndedElsewhereShowsTheRefusal()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        game.Do("click StartCampButton");
        Assert.True(game.WaitFor(() => game.ServerHero.OccupiedWith == "camping"), game.Screen);
        // The same hero, played elsewhere, broke camp.
        lock (game.State) game.ServerHero.OccupiedWith = "";

        game.Do("click StopCamping");

        Assert.True(game.WaitFor("Error: You are not camping."), game.Screen);
    }

    [Fact]
    public void AHeroWithoutHealthEntersDeadAndStandsUpWhenCampingBroughtItBack()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // A fight elsewhere left the hero without health.
        lock (game.State) game.ServerHero.Health = 0;
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (4,4), dead, health 0"), game.Screen);
        Assert.NotNull(GameObject.Find("StatusAnimation_Dead"));

        game.Do("tap 6 4");
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Too wounded to move.\""), game.Screen);
        Assert.Contains("TutorialPopup(Clone)/Title  \"Too wounded\"", game.Screen);
        Engine.RunFor(0.5);
        Assert.Contains(" at (4,4), dead", game.Screen);

        game.Do("click OK", "click StartCampButton");
        Assert.True(game.WaitFor(() => game.ServerHero.OccupiedWith == "camping"), game.Screen);
        // Twenty points' worth brings health from 0 to 20. Stamina, untouched, stays 100, and the
        // hero stands up idle.
        Camp(game, 20 * Endpoints.CampingSecondsPerPoint);
        game.Do("click StopCamping");

        Assert.True(game.WaitFor(" at (4,4), idle, health 20, stamina 100"), game.Screen);
        Assert.Null(GameObject.Find("StatusAnimation_Dead"));
    }
}
