/*
 * Checks the systems around the hero in the running client. These are the game clock set from the
 * server's StartTime and its effect on the global light and vignette, the world music and what
 * lowers it, the minimap, the reconnecting banner, the debug keys and the ambient effects.
 * EnterWorld logs a registered hero into a chosen world through the login page. StartClock moves
 * the server's start time back by one real second for each game minute, so the clock opens at a
 * chosen hour.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The systems around the hero: the game clock and its light, music, the minimap, the connection
/// banner, the debug keys and the ambient effects.
/// </summary>
public class WorldAroundTests
{
    /// <summary>Elrond, registered on the server and put into world, logs in through the login page.</summary>
    private static void EnterWorld(GameRun game, int world)
    {
        game.Post("/auth/register?name=Elrond&raceId=2&email=elrond@rivendell.org&password=secret1");
        // The world is set on the server before logging in, so the hero enters that world.
        lock (game.State) game.State.Accounts.Single(a => a.Hero.Name == "Elrond").Hero.World = world;
        game.Do("click Login", "type LoginPage/Email elrond@rivendell.org", "type LoginPage/Password secret1", "click LoginButton");
        Assert.True(game.WaitFor("hero Elrond at (4,4)"), game.Screen);
    }

    /// <summary>The game time began that many game minutes (real seconds) ago.</summary>
    private static void StartClock(GameRun game, int minutesAgo)
    {
        // One game minute passes per real second, so moving the start minutesAgo seconds back
        // gives that many game minutes.
        lock (game.State) game.State.StartTime = DateTime.UtcNow.AddSeconds(-minutesAgo);
    }

    [Fact]
    public void TheClockRunsFromTheServersStartTimeAndF5ForcesDay()
    {
        using GameRun game = new GameRun();
        // 2 × 1440 + 23 × 60 + 10 is two whole days and 23:10, so the calendar shows the third day
        // and a time from 23:10 to 23:19 while the test runs.
        StartClock(game, 2 * 1440 + 23 * 60 + 10);
        game.EnterWorldAsGuest();

        Assert.True(game.WaitFor("UI/Calendar/Date  \"3.1. Year 1\""), game.Screen);
        Assert.Matches("UI/Calendar/Time  \"23:1\\d\"", game.Screen);
        // At night the light is 0.3 and the vignette 0.5.
        Assert.True(game.WaitFor("light 0.3, vignette 0.5"), game.Screen);
        DayNight dayNight = Object.FindObjectOfType<DayNight>();
        int minutes = dayNight.GetMins();
        Engine.RunFor(2);
        // Two real seconds are two game minutes, give or take the seconds already counted.
        Assert.InRange(dayNight.GetMins() - minutes, 1, 3);

        game.Do("key F5");
        Assert.True(game.WaitFor("light 1, vignette 0"), game.Screen);
        // F5 sets full light, no vignette and the time 12:00.
        Assert.True(game.WaitFor("UI/Calendar/Time  \"12:00\"", 1), game.Screen);
        Assert.True(game.WaitFor("\"Debug: Day mode enabled (F5)\"", 1), game.Screen);
    }

    [Theory]
    [InlineData(4, 6 * 60 + 30, 0.65f, true)]
    [InlineData(2, 0, 0.4f, false)]
    [InlineData(3, 0, 1f, false)]
    public void DawnBrightensTheLightWhileUndergroundAndIndoorsKeepTheirOwn(int world, int minutesAgo, float light, bool minimap)
    {
        using GameRun game = new GameRun();
        // The cases: world 4 at 6:30, dawn, with a minimap; world 2 at midnight with 0.4 light;
        // world 3 at midnight with full light. Neither of the last two has a minimap.
        StartClock(game, minutesAgo);
        EnterWorld(game, world);

        Light2D globalLight = Object.FindObjectOfType<DayNight>().GetComponent<Light2D>();
        Object.FindObjectOfType<DayNight>().GetComponent<Volume>().profile.TryGet(out Vignette vignette);
        // A few game minutes pass while entering: each raises the dawn light by 0.7 / 60.
        Assert.True(game.WaitFor(() => Math.Abs(globalLight.intensity - light) < 0.06f, 3), "light " + globalLight.intensity);
        // Outside world 2 the vignette follows the light: at 0.65 it is 0.5 × 0.35 / 0.7 = 0.25,
        // and at 1 it is 0. World 2 keeps 0.5.
        float expectedVignette = world == 2 ? 0.5f : 0.5f * (1 - globalLight.intensity) / 0.7f;
        Assert.Equal(expectedVignette, vignette.intensity.value, 2);
        Assert.Equal(minimap, GameObject.Find("Minimap") != null);
    }

    [Fact]
    public void F6ReloadsTheHerosStatsAndInventoryFromTheServer()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        int items = 0;
        // Items are counted once loaded, and the clock once shown, before the server's data is
        // changed.
        Assert.True(game.WaitFor(() => (items = HeroInventory.Instance.getHeroItems().Count) > 0), "items");
        Assert.True(game.WaitFor("UI/Calendar/Time"), game.Screen);

        lock (game.State)
        {
            // These changes are made only on the server, so F6 has to fetch them.
            game.State.Accounts[0].Hero.Gold = 250;
            game.State.Accounts[0].Hero.Items.RemoveAt(0);
        }
        game.Do("key F6");

        Assert.True(game.WaitFor("\"Debug: Reloading hero data & quests... (F6)\"", 1), game.Screen);
        Assert.True(game.WaitFor(() => HeroStats.Instance.GetData().gold == 250 && HeroInventory.Instance.getHeroItems().Count == items - 1), "reloaded");
    }

    [Fact]
    public void TheWorldsMusicPlaysOnEntryAndFollowsTheKeysAndTheOptions()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        Assert.Matches(@"music SouthYobos Song \d playing at volume 0.6", game.Screen);
        AudioSource music = GameObject.FindWithTag("WorldMusic").GetComponent<AudioSource>();
        string first = music.clip.name;
        // Period and Comma step the song forward and back, as do the options panel's NextSong and
        // PrevSong.
        game.Do("key Period");
        Assert.NotEqual(first, music.clip.name);
        Assert.True(music.isPlaying);
        game.Do("key Comma");
        Assert.Equal(first, music.clip.name);
        game.Do("key O", "click NextSong");
        Assert.NotEqual(first, music.clip.name);
        game.Do("click PrevSong");
        Assert.Equal(first, music.clip.name);

        // A sound that tunes the music down starts while another still does.
        AdHocSoundPlayer.Instance.PlayFightIntro();
        Engine.RunFor(0.5);
        AdHocSoundPlayer.Instance.PlayFightWon();
        Assert.Contains("playing at volume 0.2", game.Screen);
        Engine.RunFor(1.5);
        Assert.Contains("playing at volume 0.6", game.Screen);

        // The slider at 3 gives volume 0.3.
        game.Do("slide MusicVolume 3");
        Assert.Contains("playing at volume 0.3", game.Screen);
        game.Do("click MuteAllSound");
        // The line break after 0 makes sure the volume reads exactly 0.
        Assert.Contains("playing at volume 0\n", game.Screen);
        // Kept from the welcome screen.
        Assert.True(AdHocSoundPlayer.Instance != null && BrightnessController.Instance != null);
        // The sound player stays a single instance in the world scene.
        Assert.Single(Object.FindObjectsOfType<AdHocSoundPlayer>());
    }

    [Fact]
    public void TheMinimapFollowsTheHeroAndNamesALocationOnHover()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        Assert.Equal("SouthYobos_Minimap", GameObject.Find("Minimap/Map").GetComponent<UnityEngine.UI.RawImage>().texture.name);
        // With the hero at (4,4) the marker is at (-28.44,-28.44), and at (10,4) it is at
        // (0,-28.44). Each tile east moves the marker 28.44 / 6 = 4.74 to the right.
        Assert.Contains("minimap hero marker at (-28.44,-28.44)", game.Screen);
        game.Do("tap 10 4");
        Assert.True(game.WaitFor("hero " + PlayerPrefs.GetString("loggedInAs") + " at (10,4)"), game.Screen);
        Assert.True(game.WaitFor("minimap hero marker at (0,-28.44)", 1), game.Screen);

        // A marker per location of the world.
        Transform markers = GameObject.Find("Minimap/Markers").transform;
        // Every child of the locations wrapper has a marker named after it plus " Marker".
        foreach (Transform location in GameObject.FindWithTag("LocationsWrapper").transform)
            Assert.NotNull(markers.Find(location.name + " Marker"));
        game.Do("hover South Yobos Bank Marker");
        Assert.Contains("South Yobos Bank Marker Tooltip (Clone)/Text  \"South Yobos Bank\"", game.Screen);
        game.Do("hover Map");
        // Hovering the map instead hides the tooltip.
        Assert.True(game.WaitFor(() => !game.Screen.Contains("Tooltip (Clone)"), 1), game.Screen);
    }

    [Fact]
    public void TheBannerShowsWhileTheServerIsDownAndHidesWhenTheSocketIsBack()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // The test waits for the socket first, so the banner follows a real loss of connection.
        Assert.True(game.WaitFor(() => WebSockets.Instance.IsConnected()), "connected");

        game.StopServer();
        Assert.True(game.WaitFor("UI/Reconnecting/Text  \"Reconnecting"), game.Screen);

        game.RestartServer();
        // The banner hides only once the socket is connected again.
        Assert.True(game.WaitFor(() => WebSockets.Instance.IsConnected() && !game.Screen.Contains("UI/Reconnecting")), game.Screen);
    }

    [Fact]
    public void F7PlaysTheAttackAndDShowsAndHidesTheDebugLog()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        game.Do("key F7");
        // F7 starts the player's attack animation at once.
        Assert.True(GameObject.FindWithTag("Player").GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Attacking"));
        // D toggles the debug log panel on and off.
        game.Do("key D");
        Assert.Contains("UI/DebugLogs/Text  \"Debug log\"", game.Screen);
        game.Do("key D");
        Assert.DoesNotContain("DebugLogs", game.Screen);
    }

    [Fact]
    public void TheAmbientEffectsRunInTheWorldWithoutAnError()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        FallingLeaf leaf = null;
        // A falling leaf has to appear within the wait.
        Assert.True(game.WaitFor(() => (leaf = Object.FindObjectOfType<FallingLeaf>()) != null, 7), "a leaf falls");
        float height = leaf.transform.position.y;
        Light2D torch = GameObject.FindWithTag("FireLightsWrapper").GetComponentInChildren<Light2D>();
        float intensity = torch.intensity;
        Engine.RunFor(0.5);
        Assert.True(leaf.transform.position.y < height, "the leaf falls");
        // Over half a second the leaf drops and the torch light's intensity changes.
        Assert.NotEqual(intensity, torch.intensity);
        // The leaf object is destroyed within the wait, and a destroyed Unity object compares
        // equal to null.
        Assert.True(game.WaitFor(() => leaf == null, 3), "the leaf is gone");
        Assert.Empty(game.Errors);
    }
}
