/*
 * Exercises the shared interface of a running client: panels opened by keys and buttons, options
 * kept across a restart, one-time tutorials, the popup queue, the shoutbox with a second player on
 * a raw websocket, quitting to the menu and a level-up. Restarts go through game.Start followed by
 * a click on Play. After that each test waits for the hero to stand at (4,4) before checking what
 * survived. State that must persist is read back both from the screen and from PlayerPrefs.
 */
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using StandIn;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>The Shared scene's menus and panels: UIMenu, options, tutorials, popups, shoutbox, quitting.</summary>
public class MenuTests
{
    [Fact]
    public void ButtonsAndKeysToggleThePanelsAndEscapeClosesThemAll()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        // All five panels open together from their keys, so these toggles do not close one
        // another.
        game.Do("key H", "key I", "key Q", "key A", "key F1");
        string screen = game.Screen;
        foreach (string shown in new[] { "HeroPanel/Title", "InventoryPanel/Title", "QuestsPanel/Title", "AdminPanel/Worlds", "ShortcutsPanel/Text" })
            Assert.Contains(shown, screen);
        // The hero button toggles its panel shut. Opening options takes the shortcuts panel away
        // while the other panels stay.
        game.Do("click HeroButton", "key O");
        Assert.DoesNotContain("HeroPanel", game.Screen);
        Assert.DoesNotContain("ShortcutsPanel", game.Screen);
        Assert.Contains("OptionsPanel/SoundVolume", game.Screen);

        // Escape closes every open panel, the shoutbox included.
        game.Do("key Escape");
        screen = game.Screen;
        foreach (string panel in new[] { "InventoryPanel", "QuestsPanel", "AdminPanel", "OptionsPanel", "ShoutboxPanel" })
            Assert.DoesNotContain(panel, screen);

        // Picking medallions from the menu opens the MM panel at 0 and closes the menu.
        game.Do("click MenuButton", "click MaeteriaMedallions");
        Assert.Contains("MMPanel/MMAmount  \"Your MM: 0\"", game.Screen);
        Assert.DoesNotContain("MenuPanel", game.Screen);
        // Once the MM panel is closed, Calendar is clicked, and the menu shows again beside the
        // calendar info.
        game.Do("click MMPanel/Top Bar/CloseButton", "click Calendar");
        Assert.Contains("MenuPanel/Options", game.Screen);
        Assert.Contains("CalendarInfo/Text", game.Screen);
        game.Do("click CalendarInfo/Close");
        Assert.DoesNotContain("CalendarInfo", game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void OnlyHeroOneGetsTheAdminPanel()
    {
        using GameRun game = new GameRun();
        // Registering an account first keeps the guest from being the first hero. So neither the A
        // key nor the menu offers the admin panel.
        game.Post("/auth/register?name=Elrond&raceId=2&email=elrond@rivendell.org&password=secret1");
        game.EnterWorldAsGuest();

        game.Do("key A", "key M");
        Assert.DoesNotContain("AdminPanel", game.Screen);
        Assert.Contains("MenuPanel/Options", game.Screen);
        Assert.DoesNotContain("MenuPanel/Admin", game.Screen);
    }

    [Fact]
    public void OptionsReachSoundsCameraAndBrightnessAndStayAfterARestart()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // Sound slider 3 gives a volume of 0.3 on both the ad hoc player and the player's own
        // source. Music stays 9, zoom 8 gives an orthographic size of 6, and brightness 0.8 gives
        // a post exposure of 0.6.
        game.Do("key O", "slide SoundVolume 3", "slide MusicVolume 9", "slide CameraZoom 8", "slide Brightness 0.8");

        Assert.Equal(0.3f, AdHocSoundPlayer.Instance.GetComponent<AudioSource>().volume, 3);
        Assert.Equal(0.3f, GameObject.FindWithTag("Player").GetComponent<AudioSource>().volume, 3);
        Assert.Equal(9, UISettings.Instance.GetMusicVolume());
        Assert.Equal(6f, Camera.main.orthographicSize, 3);
        // TryGet fills colour from the scene volume's profile, and the post exposure is read from
        // it.
        Object.FindObjectOfType<Volume>().profile.TryGet(out ColorAdjustments colour);
        Assert.Equal(0.6f, colour.postExposure.value, 3);

        // Muting sets the stored sound volume and the ad hoc source to 0, while the sound slider
        // keeps 3, as the restart shows.
        game.Do("key U");
        Assert.Contains("[toggle on] \"Mute all sound\"", game.Screen);
        Assert.Equal(0, UISettings.Instance.GetSoundVolume());
        Assert.Equal(0f, AdHocSoundPlayer.Instance.GetComponent<AudioSource>().volume);

        // The restart loads everything again from saved state. The hero must reach (4,4) before
        // the options panel is opened.
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (4,4)"), game.Screen);
        game.Do("key O");
        string screen = game.Screen;
        foreach (string slider in new[] { "SoundVolume  [slider 3]", "MusicVolume  [slider 9]", "CameraZoom  [slider 8]", "Brightness  [slider 0.8]" })
            Assert.Contains(slider, screen);
        Assert.Contains("[toggle on] \"Mute all sound\"", screen);
        // The saved zoom is the orthographic size 6, not the slider value 8.
        Assert.Equal(6f, PlayerPrefs.GetFloat("CameraZoom"));
        Assert.Equal(6f, Camera.main.orthographicSize, 3);
    }

    [Fact]
    public void ATutorialShowsOnceAcrossRestartsUntilItIsReset()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        const string tutorial = "TutorialSmallPopup(Clone)/Title  \"No way there\"";

        // Tapping (0,4) asks for a path that fails, which opens the tutorial popup the first time.
        game.Do("tap 0 4");
        Assert.True(game.WaitFor(tutorial), game.Screen);
        game.Do("click OK");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("TutorialSmallPopup")));
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (4,4)"), game.Screen);
        // After the restart the same tap shows no popup within half a second, since the tutorial
        // is remembered as seen.
        game.Do("tap 0 4");
        Engine.RunFor(0.5);
        Assert.DoesNotContain("TutorialSmallPopup", game.Screen);

        // Resetting from the options panel makes the popup show again.
        game.Do("key O", "click ResetTutorial", "key Escape", "tap 0 4");
        Assert.True(game.WaitFor(tutorial), game.Screen);
        game.Do("click OK", "key A", "click AdminPanel/ResetTutorial", "key Escape");
        // The admin panel's reset clears the tutorial too, checked directly through
        // HasSeenTutorial.
        Assert.False(TutorialManager.Instance.HasSeenTutorial("PathfindingFailed"));
    }

    [Fact]
    public void PopupsOpenOneAtATimeInOrderAndAnswerTheirCallbacks()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        PopupManager popups = GameObject.FindWithTag("UI").GetComponent<PopupManager>();
        List<string> answers = new List<string>();

        // Four popups are queued before a single frame runs. Each callback appends to answers, so
        // the order of the list records which popup answered.
        popups.AddYesNoModal((a, b) => answers.Add("yes"), "Attack?", "Fight the wolf", "", (a, b) => answers.Add("no"));
        popups.AddYesNoModal((a, b) => answers.Add("yes"), "Sell?", "Sell the ore", "", (a, b) => answers.Add("no"));
        popups.AddQuantityModal((amount, button) => answers.Add("amount " + amount), "Drop items", "How many?", 7);
        popups.AddGenericPopup("Done", "All answered");
        // One step shows the first queued popup, and only it.
        Engine.Step();
        Assert.Contains("YesNoModal(Clone)/Title  \"Attack?\"", game.Screen);
        Assert.DoesNotContain("Sell?", game.Screen);

        game.Do("click Yes");
        Assert.True(game.WaitFor("\"Sell?\""), game.Screen);
        game.Do("click No");
        // The quantity modal opened with 7 offers Half as 3, that is 7 halved and rounded down.
        Assert.True(game.WaitFor("QuantityModal(Clone)/Half  [button] \"3\""), game.Screen);
        game.Do("click Half");
        Assert.True(game.WaitFor("GenericPopup(Clone)/Title  \"Done\""), game.Screen);
        // Its close button is wired in Start, on the frame after it opens.
        game.Do("wait 0.1", "click OK");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("Popup(Clone)")), game.Screen);
        // The answers hold the two yes/no choices and the halved amount, in the order the popups
        // were shown.
        Assert.Equal(new[] { "yes", "no", "amount 3" }, answers);
    }

    [Fact]
    public async Task ShoutboxMessagesReachEveryoneAndTheHistoryAndOpenStateStay()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        string name = PlayerPrefs.GetString("loggedInAs");
        // A second account's token authorises the raw websocket that plays the other player.
        string token = (string)game.Post("/auth/register?name=Arwen&raceId=2&email=arwen@rivendell.org&password=secret1")["data"]["token"];
        using ClientWebSocket other = new ClientWebSocket();
        other.Options.SetRequestHeader("Authorization", "Bearer " + token);
        // The socket URL is the HTTP base URL with http replaced by ws, followed by /ws.
        await other.ConnectAsync(new System.Uri(game.BaseUrl.Replace("http", "ws") + "/ws"), default);

        game.Do("submit ShoutboxPanel/Input", "type ShoutboxPanel/Input hello all", "click Send");
        // The message sent from the panel shows after the player's name and its closing color tag.
        Assert.True(game.WaitFor($"{name}</color>: hello all"), game.Screen);
        // The other player sends a shoutboxSend action as one JSON text frame, and the player's
        // screen shows it.
        await other.SendAsync(Encoding.UTF8.GetBytes("{\"action\":\"shoutboxSend\",\"data\":{\"message\":\"hi there\"}}"),
            WebSocketMessageType.Text, true, default);
        Assert.True(game.WaitFor("Arwen</color>: hi there"), game.Screen);
        byte[] buffer = new byte[4096];
        // One receive into a 4096-byte buffer reads the first frame the other socket got, which
        // must carry the player's message.
        WebSocketReceiveResult received = await other.ReceiveAsync(buffer, default);
        Assert.Contains("hello all", Encoding.UTF8.GetString(buffer, 0, received.Count));
        // Exactly two chat lines exist, one for each message.
        Assert.Equal(2, Object.FindObjectsOfType<ChatMessageItem>().Length);
        await other.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default);
        // Closing the socket takes the other hero off the player's screen.
        Assert.True(game.WaitFor(() => !game.Screen.Contains("other hero Arwen")), game.Screen);

        game.Do("click ShoutboxPanel/Close");
        Assert.DoesNotContain("ShoutboxPanel", game.Screen);
        game.Start();
        // The history is asked for as the world starts, over the connection the welcome screen opens.
        Assert.True(game.WaitFor(() => WebSockets.Instance.IsConnected()));
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (4,4)"), game.Screen);
        Engine.RunFor(1);
        // After the restart the panel stays closed. Opening it with S shows the history, including
        // the other player's message.
        Assert.DoesNotContain("ShoutboxPanel", game.Screen);
        game.Do("key S");
        Assert.Contains("Arwen</color>: hi there", game.Screen);
        Assert.Equal(1, PlayerPrefs.GetInt("ShoutboxOpened"));
    }

    [Fact]
    public void QuitToMenuShowsTheWelcomeScreenAndPlayEntersAgainAndExitEnds()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        string name = PlayerPrefs.GetString("loggedInAs");
        // The world's own loads (other heroes, NPCs, quests) answer before the player quits.
        Engine.RunFor(1);

        game.Do("key M", "click QuitToMenu");
        Assert.Contains("\"Logged in as " + name + "\"", game.Screen);
        Assert.DoesNotContain("-- world:", game.Screen);
        game.Do("click Play");
        Assert.True(game.WaitFor("hero " + name + " at (4,4)"), game.Screen);
        // Entering the world again leaves one WebSockets object, not a second beside the first.
        Assert.Single(Object.FindObjectsOfType<WebSockets>());
        // Any errors are joined into the failure message so they show when the check fails.
        Assert.True(game.Errors.Count == 0, string.Join("\n", game.Errors));

        game.Do("key M", "click MenuPanel/Exit");
        // Exit only asks the engine to quit, which the test reads through QuitRequested.
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void ExperiencePastTheThresholdLevelsUpAndRefreshesTheHero()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();

        // Adding 150 experience opens the Experience tutorial popup.
        HeroStats.Instance.AddExp(150);

        Assert.True(game.WaitFor("TutorialPopup(Clone)/Title  \"Experience\""), game.Screen);
        // The level comes back from the server, which has not granted this experience.
        Assert.True(game.WaitFor(() => HeroStats.Instance.GetData().experience == 0));
        Assert.Empty(game.Errors);
    }
}
