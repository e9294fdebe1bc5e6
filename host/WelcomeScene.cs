/*
 * Builds the welcome scene in one pass: a camera, the objects that live on into later scenes, and
 * a WelcomeScreen canvas. The canvas holds the welcome, race choice, login and registration pages
 * plus a hidden loading screen. Each page is a child of the canvas with its own form component
 * wired through Make.Set. Its buttons and the page itself are passed again to WelcomeScreen at the
 * end, so WelcomeScreen is added once everything else exists. One InfoBubble is shared by the
 * login form, the registration form and WelcomeScreen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The welcome scene: welcome, race choice, login and registration pages, the loading screen,
    /// and the objects that live on through every later scene.
    /// </summary>
    public static class WelcomeScene
    {
        /// <summary>
        /// The order of this array sets the order of the race tiles and their descriptions, and
        /// each name is also the object name of both.
        /// </summary>
        public static readonly string[] Races = { "Halfling", "Elf", "Human", "Dwarf", "Ogre", "Vampire" };

        public static void Build()
        {
            Make.Obj("Main Camera", null, typeof(Camera), typeof(AudioListener)).tag = "MainCamera";

            // Kept across scenes by their own Awake.
            Make.Obj("WebSockets", null, typeof(WebSockets));
            Make.Obj("MainThreadQueue", null, typeof(MainThreadQueue));
            Make.Obj("UISettings", null, typeof(UISettings));
            Make.Obj("TutorialManager", null, typeof(TutorialManager));
            // AudioSource is listed twice for this object, and AdHocSoundPlayer gets ten clips
            // loaded by name through Make.Art.
            Make.Set(Make.Obj("AdHocSoundPlayer", null, typeof(AudioSource), typeof(AudioSource), typeof(AdHocSoundPlayer))
                .GetComponent<AdHocSoundPlayer>(), ("levelUpSound", Make.Art<AudioClip>("LevelUp")),
                ("eatingSound", Make.Art<AudioClip>("Eating")), ("drinkingSound", Make.Art<AudioClip>("Drinking")),
                ("fightIntroSound", Make.Art<AudioClip>("Fight Intro")), ("fightWonSound", Make.Art<AudioClip>("Fight Won")),
                ("fightLostSound", Make.Art<AudioClip>("Fight Lost")), ("attackMonstrumQuestionSound", Make.Art<AudioClip>("Attack Monstrum")),
                ("hurtSound1", Make.Art<AudioClip>("Hurt 1")), ("hurtSound2", Make.Art<AudioClip>("Hurt 2")), ("hurtSound3", Make.Art<AudioClip>("Hurt 3")));
            // Reading profile on a Volume with no shared profile yields a new profile instance,
            // and a ColorAdjustments override is added to it.
            Make.Obj("BrightnessController", null, typeof(Volume), typeof(BrightnessController))
                .GetComponent<Volume>().profile.Add<ColorAdjustments>();

            // All pages, the info bubble and the loading screen are children of this canvas.
            Transform canvas = Make.Ui("WelcomeScreen", null, typeof(Canvas)).transform;

            // Tells the player of a failed request on whichever page shows.
            InfoBubble bubble = Make.Panel("InfoBubble", canvas).gameObject.AddComponent<InfoBubble>();
            Make.Text("Text", bubble.transform);

            // The welcome page holds eight buttons and the LoggedInAs text; none gets a listener
            // here, and all are passed to WelcomeScreen.
            Transform welcome = Make.Ui("WelcomePage", canvas).transform;
            Button login = Make.Button("Login", welcome, "Log in");
            Button register = Make.Button("Register", welcome, "Register");
            Button guest = Make.Button("PlayAsGuest", welcome, "Play as guest");
            Button play = Make.Button("Play", welcome, "Play");
            Button logout = Make.Button("LogOut", welcome, "Log out");
            Button borsuk = Make.Button("PlayBorsuk", welcome, "Play Borsuk");
            Button sachem = Make.Button("PlaySachem", welcome, "Play Sachem");
            Button exit = Make.Button("Exit", welcome, "Exit");
            TextMeshProUGUI loggedInAs = Make.Text("LoggedInAs", welcome);

            Transform raceChoice = Make.Ui("RaceChoicePage", canvas, typeof(RaceChoice)).transform;
            // The Races container has an AudioSource of its own, separate from each tile's.
            Transform tiles = Make.Ui("Races", raceChoice, typeof(AudioSource)).transform;
            Transform descriptions = Make.Ui("RaceDescriptions", raceChoice).transform;
            // Each race gets a tile with an Image, an AudioSource and RaceChoiceRace, plus a
            // description text of the same name that starts inactive.
            foreach (string race in Races)
            {
                Make.Ui(race, tiles, typeof(Image), typeof(AudioSource), typeof(RaceChoiceRace));
                Make.Text(race, descriptions, "The " + race + " race").gameObject.SetActive(false);
            }
            Button submitRace = Make.Button("Submit", raceChoice, "Choose");
            Button backFromRace = Make.Button("Back", raceChoice, "Back");
            // RaceChoice gets only the submit button and the descriptions; Submit and Back also go
            // to WelcomeScreen.
            Make.Set(raceChoice.GetComponent<RaceChoice>(), ("submitButton", submitRace), ("_raceDescriptions", descriptions));

            Transform loginPage = Make.Ui("LoginPage", canvas, typeof(LoginForm)).transform;
            TMP_InputField loginEmail = Make.Input("Email", loginPage);
            TMP_InputField loginPassword = Make.Input("Password", loginPage);
            // The Password content type masks the typed characters.
            loginPassword.contentType = TMP_InputField.ContentType.Password;
            Button loginButton = Make.Button("LoginButton", loginPage, "Log in");
            Button backFromLogin = Make.Button("Back", loginPage, "Back");
            // The LoadingWrapper is a text object, passed to LoginForm as its GameObject.
            GameObject loginLoading = Make.Text("LoadingWrapper", loginPage, "Logging in...").gameObject;
            Make.Set(loginPage.GetComponent<LoginForm>(),
                ("email", loginEmail), ("password", loginPassword),
                ("loginButton", loginButton), ("loadingWrapper", loginLoading), ("infoBubble", bubble));

            Transform registration = Make.Ui("RegistrationPage", canvas, typeof(RegistrationForm)).transform;
            TMP_InputField name = Make.Input("Name", registration);
            TMP_InputField mail = Make.Input("Email", registration);
            TMP_InputField pass = Make.Input("Password", registration);
            TMP_InputField passConfirm = Make.Input("PasswordConfirmation", registration);
            // The chained assignment gives both password fields the same masked content type.
            pass.contentType = passConfirm.contentType = TMP_InputField.ContentType.Password;
            Button registerButton = Make.Button("RegisterButton", registration, "Register");
            Button backFromRegister = Make.Button("Back", registration, "Back");
            // Each input is passed several ways: its Transform as name, mail, pass and
            // passConfirm, and the input field itself under other fields, for example name as both
            // heroName and nameInputField. The error texts state the limits they report: two
            // characters for a name and six for a password.
            Make.Set(registration.GetComponent<RegistrationForm>(),
                ("name", (object)name.transform), ("mail", mail.transform), ("pass", pass.transform), ("passConfirm", passConfirm.transform),
                ("nameTakenErrorMsg", Make.Text("NameTaken", registration, "This name is already taken").gameObject),
                ("nameInvalidErrorMsg", Make.Text("NameInvalid", registration, "The name needs at least two characters").gameObject),
                ("emailTakenErrorMsg", Make.Text("EmailTaken", registration, "This email is already taken").gameObject),
                ("emailInvalidErrorMsg", Make.Text("EmailInvalid", registration, "This is not an email address").gameObject),
                ("passwordTooShortErrorMsg", Make.Text("PasswordTooShort", registration, "The password needs at least six characters").gameObject),
                ("passwordsDoNotMatchErrorMsg", Make.Text("PasswordsDoNotMatch", registration, "The passwords do not match").gameObject),
                ("titleComplete", Make.Text("TitleComplete", registration, "Create your hero").gameObject),
                ("heroName", name), ("nameInputField", name),
                ("email", mail), ("emailInputField", mail),
                ("password", pass), ("passwordInputField", pass),
                ("passwordConfirmationInputField", passConfirm),
                ("registerButton", registerButton),
                ("swooshSound", Make.Obj("Swoosh", registration, typeof(AudioSource)).GetComponent<AudioSource>()),
                ("explosionSound", Make.Obj("Explosion", registration, typeof(AudioSource)).GetComponent<AudioSource>()),
                ("loadingWrapper", Make.Text("LoadingWrapper", registration, "Registering...").gameObject), ("infoBubble", bubble));

            // The loading screen is built visible with its slider and texts, then hidden before
            // the loaders receive it.
            GameObject loading = Make.Ui("LoadingScreen", canvas);
            Slider progress = Make.Slider("ProgressBar", loading.transform);
            TextMeshProUGUI loadingText = Make.Text("LoadingText", loading.transform);
            TextMeshProUGUI timerText = Make.Text("TimerText", loading.transform);
            loading.SetActive(false);

            // Here CombinedLoader and SceneLoader sit on the welcome canvas itself, while the
            // Shared scene builds its own pair on a root Game object.
            Make.Set(canvas.gameObject.AddComponent<CombinedLoader>(),
                ("loadingScreen", loading), ("progressBar", progress), ("loadingText", loadingText), ("timerText", timerText));
            canvas.gameObject.AddComponent<SceneLoader>();
            // WelcomeScreen receives every page, button, the LoggedInAs text and the bubble; the
            // login and register buttons go to both their form and WelcomeScreen.
            Make.Set(canvas.gameObject.AddComponent<WelcomeScreen>(),
                ("welcomePage", welcome), ("raceChoicePage", raceChoice), ("loginPage", loginPage), ("registrationPage", registration),
                ("openLoginFormButton", login), ("backToHomeFromLoginButton", backFromLogin),
                ("startRegistrationButton", register), ("backToHomeFromRegisterButton", backFromRegister),
                ("backToHomeFromRaceChoiceButton", backFromRace), ("submitFromRaceChoiceButton", submitRace),
                ("loginButton", loginButton), ("registerButton", registerButton),
                ("playButton", play), ("playAsGuestButton", guest), ("logoutButton", logout),
                ("playBorsukButton", borsuk), ("playSachemButton", sachem), ("exitButton", exit),
                ("loggedInAsText", loggedInAs), ("infoBubble", bubble));
        }
    }
}
