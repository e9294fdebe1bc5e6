/*
 * Builds the UIMenu bar and every panel it switches between, then the controllers behind them:
 * menu, options, MM, admin, shoutbox and camp. It also builds the loading screen with the scene
 * loaders, the camera zoom, the calendar and the popup prefabs. Panels are made first and handed
 * to UIMenu in one Make.Set, then each panel gets its controller, which in turn receives UIMenu. A
 * single shoutbox input field is shared by UIMenu, OptionsController and Shoutbox. The objects
 * named UIMenu, InventoryPanel and UIMenu/InventoryButton are later found by name by the inventory
 * and marketplace builders.
 */
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The Shared scene's menus: UIMenu with its buttons and every panel it toggles, the menu,
    /// options, MM, admin and camp panels, the shoutbox, the calendar, the camera zoom and a prefab
    /// for every popup the PopupManager opens.
    /// </summary>
    public static partial class SharedScene
    {
        /// <summary>
        /// Needs the Hero and ActionMenu made by SharedScene.Build; the hero must already have a
        /// child Camera, because a CinemachineBrain is added to it below.
        /// </summary>
        private static void BuildMenus(Transform ui, Hero hero, ActionMenu actionMenu)
        {
            // UIMenu carries its own AudioSource; the six bar buttons are created in order as its
            // children.
            GameObject bar = Make.Ui("UIMenu", ui, typeof(AudioSource), typeof(UIMenu));
            Button menuButton = Make.Button("MenuButton", bar.transform, "Menu");
            Button heroButton = Make.Button("HeroButton", bar.transform, "Hero");
            Button inventoryButton = Make.Button("InventoryButton", bar.transform, "Inventory");
            Button questsButton = Make.Button("QuestsButton", bar.transform, "Quests");
            Button shoutboxButton = Make.Button("ShoutboxButton", bar.transform, "Shoutbox");
            Button campButton = Make.Button("StartCampButton", bar.transform, "Camp");
            UIMenu menu = bar.GetComponent<UIMenu>();

            // These four panels have no title, while Titled adds a Title text to the hero,
            // inventory, quests, admin and camp panels.
            CanvasGroup menuPanel = Make.Panel("MenuPanel", ui);
            CanvasGroup optionsPanel = Make.Panel("OptionsPanel", ui);
            CanvasGroup mmPanel = Make.Panel("MMPanel", ui);
            CanvasGroup shortcutsPanel = Make.Panel("ShortcutsPanel", ui);
            Make.Text("Text", shortcutsPanel.transform, "H hero, I inventory, Q quests, M menu, O options, F1 shortcuts, "
                + "S shoutbox, U mute, , and . previous and next song, Esc closes all");
            CanvasGroup heroPanel = Titled("HeroPanel", ui, "Hero");
            CanvasGroup inventoryPanel = Titled("InventoryPanel", ui, "Inventory");
            CanvasGroup questsPanel = Titled("QuestsPanel", ui, "Quests");
            CanvasGroup adminPanel = Titled("AdminPanel", ui, "Admin");
            CanvasGroup shoutboxPanel = Make.Panel("ShoutboxPanel", ui, true);
            CanvasGroup campPanel = Titled("CampPanel", ui, "Camping");
            // Camp sits on the camp panel and is passed to UIMenu as the component itself, not as
            // a GameObject like the other panels.
            Camp camp = Make.Set(campPanel.gameObject.AddComponent<Camp>(),
                ("stopCampingButton", Make.Button("StopCamping", campPanel.transform, "Stop camping")));

            // This one input field, made inside the shoutbox panel, goes to UIMenu,
            // OptionsController and Shoutbox alike.
            TMP_InputField shoutboxInput = Make.Input("Input", shoutboxPanel.transform);
            // Each bar button is paired here with its panel. The admin and shortcuts panels have
            // no bar button; the menu panel has buttons for both.
            Make.Set(menu, ("_menuButton", menuButton), ("_MenuUIPanel", menuPanel.gameObject), ("_OptionsUIPanel", optionsPanel.gameObject),
                ("_MMUIPanel", mmPanel.gameObject), ("_ShortcutsUIPanel", shortcutsPanel.gameObject),
                ("_heroButton", heroButton), ("_HeroUIPanel", heroPanel.gameObject),
                ("_inventoryButton", inventoryButton), ("_InventoryUIPanel", inventoryPanel.gameObject),
                ("_adminUIPanel", adminPanel.gameObject), ("_actionMenu", actionMenu),
                ("_shoutboxButton", shoutboxButton), ("_shoutboxUIPanel", shoutboxPanel.gameObject),
                ("_questsButton", questsButton), ("_QuestsUIPanel", questsPanel.gameObject),
                ("_startCampButton", campButton), ("_campUIPanel", camp), ("shoutboxInputField", shoutboxInput));

            // The loader the menu quits through, found by name ("Game") by the journeys too.
            GameObject loading = Make.Ui("LoadingScreen", ui);
            loading.SetActive(false);
            // Game is made at the scene root, not under the UI, and carries both SceneLoader and
            // CombinedLoader; MenuController gets the SceneLoader.
            GameObject game = Make.Obj("Game", null, typeof(SceneLoader));
            // CombinedLoader is given the hidden loading screen together with its progress slider
            // and its two texts.
            Make.Set(game.AddComponent<CombinedLoader>(), ("loadingScreen", loading),
                ("progressBar", Make.Slider("ProgressBar", loading.transform)),
                ("loadingText", Make.Text("LoadingText", loading.transform)), ("timerText", Make.Text("TimerText", loading.transform)));
            // MenuController gets UIMenu, the scene loader and seven buttons made on its own
            // panel; several object names are shorter than their labels.
            Make.Set(menuPanel.gameObject.AddComponent<MenuController>(), ("_UIMenu", menu), ("_sceneLoader", game.GetComponent<SceneLoader>()),
                ("_optionsButton", Make.Button("Options", menuPanel.transform, "Options")),
                ("_maeteriaMedallionsButton", Make.Button("MaeteriaMedallions", menuPanel.transform, "Maeteria Medallions")),
                ("_creditsButton", Make.Button("Credits", menuPanel.transform, "Credits")),
                ("_keyboardShortcutsButton", Make.Button("Shortcuts", menuPanel.transform, "Keyboard shortcuts")),
                ("_quitToMenuButton", Make.Button("QuitToMenu", menuPanel.transform, "Quit to menu")),
                ("_exitGameButton", Make.Button("Exit", menuPanel.transform, "Exit game")),
                ("_adminPanelButton", Make.Button("Admin", menuPanel.transform, "Admin panel")));

            // The camera takes the zoom from the virtual camera the options set.
            hero.GetComponentInChildren<Camera>().gameObject.AddComponent<CinemachineBrain>();
            // The virtual camera sits at the root with a CameraZoomController beside it, and it is
            // the same camera OptionsController gets as cinemachineCamera.
            CinemachineVirtualCamera vcam = Make.Obj("CM vcam", null, typeof(CinemachineVirtualCamera), typeof(CameraZoomController))
                .GetComponent<CinemachineVirtualCamera>();
            Transform optionsBar = Make.Ui("Top Bar", optionsPanel.transform).transform;
            // As the scene wires it, a close button hides its own panel before the code's listener
            // goes back to the menu.
            Make.Button("CloseButton", optionsBar, "Back").onClick.AddListener(menu.ToggleOptionsPanel);
            // Both volume sliders take whole steps from 0 to 10, camera zoom runs continuously
            // from 4 to 10, and brightness from 0 to 1. This panel's Reset tutorial button is
            // separate from the admin panel's.
            Make.Set(optionsPanel.gameObject.AddComponent<OptionsController>(), ("_UIMenu", menu),
                ("soundVolumeSlider", Range(Make.Slider("SoundVolume", optionsPanel.transform), 0, 10, true)),
                ("musicVolumeSlider", Range(Make.Slider("MusicVolume", optionsPanel.transform), 0, 10, true)),
                ("muteAllSoundCheckbox", Toggle("MuteAllSound", optionsPanel.transform, "Mute all sound")),
                ("cameraZoomSlider", Range(Make.Slider("CameraZoom", optionsPanel.transform), 4, 10, false)),
                ("brightnessSlider", Range(Make.Slider("Brightness", optionsPanel.transform), 0, 1, false)),
                ("cinemachineCamera", vcam), ("shoutboxInputField", shoutboxInput),
                ("resetTutorialButton", Make.Button("ResetTutorial", optionsPanel.transform, "Reset tutorial")),
                ("prevSongButton", Make.Button("PrevSong", optionsPanel.transform, "Previous song")),
                ("nextSongButton", Make.Button("NextSong", optionsPanel.transform, "Next song")));

            Transform mmBar = Make.Ui("Top Bar", mmPanel.transform).transform;
            // The MM panel's Back button gets the same kind of listener, calling ToggleMMPanel.
            Make.Button("CloseButton", mmBar, "Back").onClick.AddListener(menu.ToggleMMPanel);
            Make.Set(mmPanel.gameObject.AddComponent<MMPanelController>(), ("_UIMenu", menu),
                ("_mmAmountText", Make.Text("MMAmount", mmPanel.transform)));

            // AdminPanelController gets the Hero directly, along with the two dropdowns and its
            // own Reset tutorial button.
            Make.Set(adminPanel.gameObject.AddComponent<AdminPanelController>(),
                ("locationsDropdown", Make.Ui("Locations", adminPanel.transform, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>()),
                ("worldsDropdown", Make.Ui("Worlds", adminPanel.transform, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>()),
                ("resetTutorialButton", Make.Button("ResetTutorial", adminPanel.transform, "Reset tutorial")), ("hero", hero));

            // A ChatMessage prefab with one text, handed to Shoutbox as messagePrefab.
            GameObject message = Make.Prefab("ChatMessage", typeof(RectTransform), typeof(ChatMessageItem));
            Make.Set(message.GetComponent<ChatMessageItem>(), ("messageText", Make.Text("Text", message.transform)));
            // The Messages object serves both as contentContainer and, through its ScrollRect, as
            // scrollRect.
            GameObject messages = Make.Ui("Messages", shoutboxPanel.transform, typeof(ScrollRect));
            Make.Set(shoutboxPanel.gameObject.AddComponent<Shoutbox>(), ("_UIMenu", menu),
                ("closeButton", Make.Button("Close", shoutboxPanel.transform, "x")), ("inputField", shoutboxInput),
                ("sendButton", Make.Button("Send", shoutboxPanel.transform, "Send")),
                ("contentContainer", messages.transform), ("messagePrefab", message), ("scrollRect", messages.GetComponent<ScrollRect>()));

            // The info panel is built visible, given its text and close listener, then
            // deactivated, so ShowCalendarInfo starts with a hidden panel.
            GameObject calendarInfo = Make.Panel("CalendarInfo", ui, true).gameObject;
            Make.Text("Text", calendarInfo.transform, "One real second is a game minute; a month has 60 days, a year 7 months.");
            // The lambda captures calendarInfo, so this close button hides exactly that panel.
            Make.Button("Close", calendarInfo.transform, "x").onClick.AddListener(() => calendarInfo.SetActive(false));
            calendarInfo.SetActive(false);
            // The Calendar has its own Image and a Date text, separate from the info panel it
            // receives as calendarInfo.
            GameObject calendar = Make.Ui("Calendar", ui, typeof(Image), typeof(ShowCalendarInfo));
            Make.Text("Date", calendar.transform, "Calendar");
            Make.Set(calendar.GetComponent<ShowCalendarInfo>(), ("calendarInfo", calendarInfo));

            // The hero's "no way there" sound, which also shows its tutorial.
            Make.Set(hero, ("_errorSound", Make.Art<AudioClip>("Error")));
            // PopupManager was added to this canvas by SharedScene.Build; if it were missing,
            // GetComponent would return null and Make.Set would get null.
            BuildPopups(ui.GetComponent<PopupManager>());
        }

        /// <summary>
        /// One prefab per PopupType; each closes through its "OK" (or "Cancel") button.
        /// </summary>
        private static void BuildPopups(PopupManager popups)
        {
            // The generic and tutorial popups, large and small, are built the same way; only their
            // prefab name and component type differ.
            GameObject generic = PopupPrefab("GenericPopup", typeof(GenericPopup), "OK");
            GameObject genericSmall = PopupPrefab("GenericSmallPopup", typeof(GenericPopup), "OK");
            GameObject tutorial = PopupPrefab("TutorialPopup", typeof(TutorialPopup), "OK");
            GameObject tutorialSmall = PopupPrefab("TutorialSmallPopup", typeof(TutorialPopup), "OK");
            // GetComponent<Popup> returns the GenericPopup or TutorialPopup on each prefab, so
            // Title and Description are set through the shared Popup type.
            foreach (GameObject popup in new[] { generic, genericSmall, tutorial, tutorialSmall })
                Make.Set(popup.GetComponent<Popup>(), ("_title", Make.Text("Title", popup.transform)), ("_description", Make.Text("Description", popup.transform)));

            // LevelUpPopup has no Title, only Description and Level texts.
            GameObject levelUp = PopupPrefab("LevelUpPopup", typeof(LevelUpPopup), "OK");
            Make.Set(levelUp.GetComponent<LevelUpPopup>(),
                ("_description", Make.Text("Description", levelUp.transform)), ("_level", Make.Text("Level", levelUp.transform)));

            GameObject questComplete = PopupPrefab("QuestCompletePopup", typeof(QuestCompletePopup), "OK");
            Make.Set(questComplete.GetComponent<QuestCompletePopup>(), ("_questTitle", Make.Text("Title", questComplete.transform)),
                ("_rewardsText", Make.Text("Rewards", questComplete.transform)),
                ("_rewardImage", Make.Ui("Reward", questComplete.transform, typeof(Image)).GetComponent<Image>()));

            // Cancel is this popup's close button. The second button, Action, starts with an empty
            // label whose child text is passed separately as _actionButtonTitle.
            GameObject action = PopupPrefab("ActionSmallPopup", typeof(ActionSmallPopup), "Cancel");
            Button actionButton = Make.Button("Action", action.transform, "");
            Make.Set(action.GetComponent<ActionSmallPopup>(), ("_ActionButton", actionButton),
                ("_title", Make.Text("Title", action.transform)), ("_description", Make.Text("Description", action.transform)),
                ("_actionButtonTitle", actionButton.GetComponentInChildren<TextMeshProUGUI>()));

            // Passing null skips _CloseButton in PopupPrefab; YesNoModal closes through its Yes
            // and No buttons instead.
            GameObject yesNo = PopupPrefab("YesNoModal", typeof(YesNoModal), null);
            Make.Set(yesNo.GetComponent<YesNoModal>(), ("_title", Make.Text("Title", yesNo.transform)),
                ("_description", Make.Text("Description", yesNo.transform)), ("_extraInfo", Make.Text("ExtraInfo", yesNo.transform)),
                ("_YesButton", Make.Button("Yes", yesNo.transform, "Yes")), ("_NoButton", Make.Button("No", yesNo.transform, "No")));

            // QuantityModal also passes null and gets its Cancel button as closeButton; One is
            // labelled 1, while Half and All start with empty labels.
            GameObject quantity = PopupPrefab("QuantityModal", typeof(QuantityModal), null);
            Make.Set(quantity.GetComponent<QuantityModal>(), ("_title", Make.Text("Title", quantity.transform)),
                ("_description", Make.Text("Description", quantity.transform)),
                ("closeButton", Make.Button("Cancel", quantity.transform, "Cancel")), ("singleButton", Make.Button("One", quantity.transform, "1")),
                ("halfButton", Make.Button("Half", quantity.transform, "")), ("allButton", Make.Button("All", quantity.transform, "")));

            // Nine prefabs go to PopupManager; the two GenericPopup and the two TutorialPopup
            // prefabs differ only in the field they fill.
            Make.Set(popups, ("_genericPopupPrefab", generic.GetComponent<GenericPopup>()),
                ("_genericSmallPopupPrefab", genericSmall.GetComponent<GenericPopup>()),
                ("_tutorialPopupPrefab", tutorial.GetComponent<TutorialPopup>()),
                ("_tutorialSmallPopupPrefab", tutorialSmall.GetComponent<TutorialPopup>()),
                ("_levelUpPopupPrefab", levelUp.GetComponent<LevelUpPopup>()), ("_yesNoModalPrefab", yesNo.GetComponent<YesNoModal>()),
                ("_quantityModalPrefab", quantity.GetComponent<QuantityModal>()),
                ("_questCompletePopupPrefab", questComplete.GetComponent<QuestCompletePopup>()),
                ("_actionSmallPopupPrefab", action.GetComponent<ActionSmallPopup>()));
        }

        /// <summary>A popup prefab; a Popup gets its close button, a Modal brings its own buttons.</summary>
        private static GameObject PopupPrefab(string name, System.Type type, string close)
        {
            // Every popup has an Image background and the given component; with close set to "OK",
            // the button is both named and labelled OK.
            GameObject popup = Make.Prefab(name, typeof(RectTransform), typeof(Image), type);
            // The non-generic GetComponent finds the component by the type passed in, so
            // _CloseButton is set on that concrete component.
            if (close != null) Make.Set(popup.GetComponent(type), ("_CloseButton", Make.Button(close, popup.transform, close)));
            return popup;
        }

        /// <summary>A hidden panel with its title.</summary>
        private static CanvasGroup Titled(string name, Transform parent, string title)
        {
            CanvasGroup panel = Make.Panel(name, parent);
            Make.Text("Title", panel.transform, title);
            return panel;
        }

        private static Slider Range(Slider slider, float min, float max, bool wholeNumbers)
        {
            // Sets the bounds and step mode in place and returns the same slider, so a call can
            // sit inside Make.Set; Range(s, 1, 1, true) pins the slider to exactly 1.
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = wholeNumbers;
            return slider;
        }

        private static Toggle Toggle(string name, Transform parent, string label)
        {
            // The toggle and its Label text share a GameObject with the given name; the caller
            // gets the Toggle component.
            GameObject go = Make.Ui(name, parent, typeof(Toggle));
            Make.Text("Label", go.transform, label);
            return go.GetComponent<Toggle>();
        }
    }
}
