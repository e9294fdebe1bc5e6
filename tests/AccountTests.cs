/*
 * Drives the welcome screen's account flows end to end through GameRun. Do clicks and types into
 * UI nodes named by path, and WaitFor polls the text dump in game.Screen until an expected line or
 * condition holds. Post calls the game's server directly, either to set up an account beforehand
 * or to check what the client really sent. Each test builds its own GameRun in a using block. The
 * static Engine.Logged event is hooked only around the steps whose log output matters, and
 * PlayerPrefs is read to see which token and login the client stored.
 */
using System.Net.WebSockets;
using System.Threading.Tasks;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The welcome screen's jobs: registering, guest play, logging in and out, quitting.</summary>
public class AccountTests
{
    /// <summary>
    /// Walks the whole registration path: Register leads to the race choice, Elf is picked and
    /// submitted, then the four fields are typed and RegisterButton is pressed. Email and Password
    /// carry the RegistrationPage/ path because the login page has fields under the same names
    /// (LoginPage/Email).
    /// </summary>
    private static void FillRegistration(GameRun game, string name, string email, string password, string confirmation)
    {
        game.Do("click Register", "click Elf", "click Submit",
            "type Name " + name, "type RegistrationPage/Email " + email,
            "type RegistrationPage/Password " + password, "type PasswordConfirmation " + confirmation,
            "click RegisterButton");
    }

    [Fact]
    public void RegisterWithEmailEntersTheWorldWithTheNewHero()
    {
        using GameRun game = new GameRun();
        string logged = "";
        // Gathers every message logged while the form is sent, so the password's absence from the
        // log can be checked afterwards.
        void OnLogged(LogType type, string message) => logged += message + "\n";
        Engine.Logged += OnLogged;
        FillRegistration(game, "Elrond", "elrond@rivendell.org", "secret1", "secret1");

        // game.Screen is passed as the failure message, so a wait that times out shows the screen
        // where the flow stopped.
        Assert.True(game.WaitFor("hero Elrond at (4,4)"), game.Screen);
        Engine.Logged -= OnLogged;
        Assert.DoesNotContain("secret1", logged);
        // The account holds the typed email and password, not what the fields show.
        Assert.Equal("success", (string)game.Post("/auth/login?email=elrond@rivendell.org&password=secret1")["status"]);
        // The stored token keeps its "Bearer " scheme prefix. Only those seven characters are
        // compared, because the server makes the rest.
        Assert.Equal("Bearer ", PlayerPrefs.GetString("bearer_token").Substring(0, 7));
        // Race id 2 is what choosing Elf stores; other tests register Elves directly with
        // raceId=2.
        Assert.Equal(2, PlayerPrefs.GetInt("race_id"));
    }

    [Fact]
    public void RegisteringATakenNameAndEmailShowsBothMessagesAndKeepsTheForm()
    {
        using GameRun game = new GameRun();
        // Registering through the server first makes the form's later request meet both a taken
        // name and a taken email.
        Assert.True((bool)game.Post("/auth/register?name=Elrond&raceId=2&email=elrond@rivendell.org&password=secret1")["success"]);

        FillRegistration(game, "Elrond", "elrond@rivendell.org", "secret1", "secret1");

        Assert.True(game.WaitFor("\"This name is already taken\""), game.Screen);
        // Once the name message has appeared, the email message is expected on the same screen
        // without a further wait.
        Assert.Contains("\"This email is already taken\"", game.Screen);
        Assert.Contains("RegistrationPage/RegisterButton", game.Screen);
        Assert.False(PlayerPrefs.HasKey("bearer_token"));
    }

    [Fact]
    public void InvalidFieldsShowTheFormsMessagesAndSendNothing()
    {
        using GameRun game = new GameRun();
        // Each value breaks one rule: a one-character name, an email without an at sign, a
        // three-character password and a confirmation that differs in its last letter.
        FillRegistration(game, "E", "elrond.rivendell.org", "abc", "abd");
        // Nothing is waited for here, so the engine is run on before the screen is read.
        Engine.RunFor(1);

        string screen = game.Screen;
        Assert.Contains("\"The name needs at least two characters\"", screen);
        Assert.Contains("\"This is not an email address\"", screen);
        Assert.Contains("\"The password needs at least six characters\"", screen);
        Assert.Contains("\"The passwords do not match\"", screen);
        Assert.DoesNotContain("Registering...", screen);
        // The name is still free, so the form sent nothing.
        Assert.True((bool)game.Post("/auth/register?name=E&raceId=2&email=elrond@rivendell.org&password=secret1")["success"]);
    }

    [Fact]
    public void PlayAsGuestEntersTheWorld()
    {
        using GameRun game = new GameRun();
        // Without a race chosen, the choice cannot be submitted.
        game.Do("click PlayAsGuest", "click Submit");
        // After the engine runs on, the race page must still show its Submit button and no loader.
        Engine.RunFor(0.5);
        Assert.Contains("RaceChoicePage/Submit", game.Screen);
        Assert.DoesNotContain("LoadingScreen", game.Screen);

        game.Do("click Human", "click Submit");
        Assert.True(game.WaitFor(" at (4,4)"), game.Screen);
        // The wait accepted any hero on the start tile. This pattern then checks that the
        // generated name is Guest followed by digits.
        Assert.Matches(@"hero Guest\d+ at \(4,4\)", game.Screen);
        Assert.StartsWith("Guest", PlayerPrefs.GetString("loggedInAs"));
    }

    [Fact]
    public void LogInWithTheRightPasswordEntersTheWorld()
    {
        using GameRun game = new GameRun();
        game.Post("/auth/register?name=Elrond&raceId=2&email=elrond@rivendell.org&password=secret1");
        string logged = "";
        void OnLogged(LogType type, string message) => logged += message + "\n";
        Engine.Logged += OnLogged;

        game.Do("click Login", "type LoginPage/Email elrond@rivendell.org", "type LoginPage/Password secret1", "click LoginButton");

        Assert.True(game.WaitFor("hero Elrond at (4,4)"), game.Screen);
        Engine.Logged -= OnLogged;
        Assert.DoesNotContain("secret1", logged);
    }

    [Fact]
    public void LogInWithAWrongPasswordKeepsTheFormWithTheOverlayHidden()
    {
        using GameRun game = new GameRun();
        game.Post("/auth/register?name=Elrond&raceId=2&email=elrond@rivendell.org&password=secret1");

        bool refused = false;
        // A refused login leaves the form as it was, so the log line starting "Not Logged In" is
        // the only sign waited for.
        void OnLogged(LogType type, string message) => refused |= message.StartsWith("Not Logged In");
        Engine.Logged += OnLogged;
        game.Do("click Login", "type LoginPage/Email elrond@rivendell.org", "type LoginPage/Password wrong", "click LoginButton");

        Assert.True(game.WaitFor(() => refused), game.Screen);
        Engine.Logged -= OnLogged;
        // Running on after the refusal lets the checks below see the settled screen, not just the
        // moment of the log line.
        Engine.RunFor(0.5);
        Assert.DoesNotContain("Logging in...", game.Screen);
        Assert.Contains("LoginPage/LoginButton", game.Screen);
        Assert.DoesNotContain("-- world:", game.Screen);
        Assert.False(PlayerPrefs.HasKey("bearer_token"));
    }

    [Fact]
    public void RequestsThatFailSayItAndHideTheFormsOverlaysAndTheLoader()
    {
        using GameRun game = new GameRun();
        // With the server stopped, login, registration and guest play each fail in turn. Each wait
        // first checks that the overlay or loader is gone, then checks the info bubble's message.
        game.StopServer();

        game.Do("click Login", "type LoginPage/Email elrond@rivendell.org", "type LoginPage/Password secret1", "click LoginButton");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("Logging in..."), 5), game.Screen);
        // Screen lines put two spaces between a node's path and its text, and the message keeps
        // its line break, so the expected string carries both.
        Assert.True(game.WaitFor("WelcomeScreen/InfoBubble/Text  \"Logging in failed.\nPlease try again.\"", 5), game.Screen);

        game.Do("click LoginPage/Back");
        FillRegistration(game, "Elrond", "elrond@rivendell.org", "secret1", "secret1");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("Registering..."), 5), game.Screen);
        Assert.True(game.WaitFor("WelcomeScreen/InfoBubble/Text  \"Registration failed.\nPlease try again.\"", 5), game.Screen);

        // Backs out through the registration and race pages to the welcome page before trying
        // guest play.
        game.Do("click RegistrationPage/Back", "click RaceChoicePage/Back", "click PlayAsGuest", "click Human", "click Submit");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("LoadingScreen"), 5), game.Screen);
        // After the failed guest load the race page stays, still showing its Choose button.
        Assert.Contains("RaceChoicePage/Submit  [button] \"Choose\"", game.Screen);
    }

    [Fact]
    public void TheStoredLoginPlaysAfterARestart()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        string name = PlayerPrefs.GetString("loggedInAs");

        // Start runs the game again with PlayerPrefs kept, so the welcome page greets the stored
        // guest and offers Play instead of PlayAsGuest.
        game.Start();
        Assert.Contains("\"Logged in as " + name + "\"", game.Screen);
        Assert.DoesNotContain("PlayAsGuest", game.Screen);

        // Without the server, the loader goes again and Play stays.
        game.StopServer();
        game.Do("click Play");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("LoadingScreen"), 5), game.Screen);
        Assert.True(game.WaitFor("WelcomeScreen/InfoBubble/Text  \"Loading the hero failed.\nPlease try again.\"", 5), game.Screen);
        // The restarted server is expected to still know the guest, so the second Play enters the
        // world.
        game.RestartServer();
        game.Do("click Play");
        Assert.True(game.WaitFor("hero " + name + " at (4,4)"), game.Screen);
    }

    [Fact]
    public void LogOutForgetsTheStoredLogin()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // Restarting first brings up the welcome page with the stored login, where LogOut is then
        // clicked.
        game.Start();

        game.Do("click LogOut");

        Assert.False(PlayerPrefs.HasKey("bearer_token"));
        string screen = game.Screen;
        Assert.Contains("WelcomePage/Login", screen);
        Assert.Contains("WelcomePage/Register", screen);
        Assert.Contains("WelcomePage/PlayAsGuest", screen);
        // The trailing space tells the Play button apart from PlayAsGuest, whose path also begins
        // with WelcomePage/Play.
        Assert.DoesNotContain("WelcomePage/Play ", screen);
        // A further restart shows that the logout was stored, not only shown.
        game.Start();
        Assert.DoesNotContain("Logged in as", game.Screen);
    }

    [Fact]
    public void ExitEndsTheProgram()
    {
        using GameRun game = new GameRun();
        game.Do("click Exit");

        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void EnteringTheWorldLoadsItCleanlyAndConnectsTheSocket()
    {
        using GameRun game = new GameRun();
        game.Do("click PlayAsGuest", "click Dwarf", "click Submit");
        // The loader's progress bar is expected to reach a quarter while the world loads.
        Assert.True(game.WaitFor("LoadingScreen/ProgressBar  [slider 0.25]", 5), game.Screen);

        Assert.True(game.WaitFor("UI/WorldName/Text  \"South Yobos\""), game.Screen);
        // The world name appearing is not enough; the socket to the server must also be up.
        Assert.True(game.WaitFor(() => WebSockets.Instance.IsConnected()));
        string screen = game.Screen;
        Assert.DoesNotContain("LoadingScreen", screen);
        Assert.Contains("UI/WorldName/Text  \"South Yobos\"", screen);
        Assert.Matches(@"hero Guest\d+ at \(4,4\)", screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public async Task AnotherHeroEnteringAndLeavingTheWorldShowsAndGoes()
    {
        using GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // The second account's token comes from the register response under data.token and opens a
        // socket as that hero.
        string token = (string)game.Post("/auth/register?name=Arwen&raceId=2&email=arwen@rivendell.org&password=secret1")["data"]["token"];

        using ClientWebSocket other = new ClientWebSocket();
        other.Options.SetRequestHeader("Authorization", "Bearer " + token);
        // The socket URL is the game's base URL with its http scheme swapped for ws, plus /ws.
        await other.ConnectAsync(new System.Uri(game.BaseUrl.Replace("http", "ws") + "/ws"), default);
        Assert.True(game.WaitFor("other hero Arwen, Elf, lvl 1 at (4,4)"), game.Screen);

        await other.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default);
        // Closing Arwen's socket should make her vanish from this game's screen.
        Assert.True(game.WaitFor(() => !game.Screen.Contains("Arwen")), game.Screen);
    }
}
