/*
 * Drives the game's UI panels from on-screen buttons and keyboard shortcuts. Awake caches each
 * panel's CanvasGroup and builds one InputAction with a binding per mapped key. OnEnable wires the
 * buttons and that action, and HandleKeyPress turns a pressed key back into its mapped handler.
 * Most panels count as open when their CanvasGroup is interactable. The menu, options, medallions
 * and shortcuts panels exclude one another, while Escape hides every panel and deactivates the
 * optional location panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIMenu : MonoBehaviour
{
    // UI Panels to show/hide
    [SerializeField] private Button _menuButton;
    [SerializeField] private GameObject _MenuUIPanel;
    [SerializeField] private GameObject _OptionsUIPanel;
    [SerializeField] private GameObject _MMUIPanel;
    [SerializeField] private GameObject _ShortcutsUIPanel;
    [SerializeField] private Button _heroButton;
    [SerializeField] private GameObject _HeroUIPanel;
    [SerializeField] private Button _inventoryButton;
    [SerializeField] private GameObject _InventoryUIPanel;
    [SerializeField] private GameObject _adminUIPanel;
    [SerializeField] private ActionMenu _actionMenu;
    [SerializeField] private Button _shoutboxButton; // Button to toggle shoutbox
    [SerializeField] private GameObject _shoutboxUIPanel; // Shoutbox panel

    [SerializeField] private Button _questsButton; // Button to toggle quests
    [SerializeField] private GameObject _QuestsUIPanel; // Quests panel

    [SerializeField] private Button _startCampButton; // Button to start camping
    [SerializeField] private Camp _campUIPanel; // Camp panel

    [SerializeField] private TMP_InputField shoutboxInputField; // Reference to the shoutbox InputField (assign in Inspector)

    // Marketplace UI panel (optional, assign in Inspector)
    [SerializeField] private GameObject _marketplaceUIPanel;
    [SerializeField] private GameObject _shopUIPanel;
    [SerializeField] private GameObject _productionUIPanel;
    [SerializeField] private GameObject _bankUIPanel;
    [SerializeField] private GameObject _portUIPanel;

    private AudioSource _clickSound;
    private CanvasGroup _menuPanelCanvasGroup;
    private CanvasGroup _optionsPanelCanvasGroup;
    private CanvasGroup _mmPanelCanvasGroup;
    private CanvasGroup _shortcutsPanelCanvasGroup;
    private CanvasGroup _heroPanelCanvasGroup;
    private CanvasGroup _inventoryPanelCanvasGroup;
    private CanvasGroup _adminPanelCanvasGroup;
    private CanvasGroup _actionMenuCanvasGroup;
    private CanvasGroup _shoutboxPanelCanvasGroup;
    private CanvasGroup _questsPanelCanvasGroup;

    private bool _menuPanelOpened = false;
    private bool _heroPanelOpened = false;
    private bool _inventoryPanelOpened = false;

    // Input System
    private InputAction keyPressAction;

    // Key-Action Mapping
    private readonly Dictionary<Key, Action> keyActions = new Dictionary<Key, Action>();

    /// <summary>
    /// Set once in Awake; ToggleAdminPanel consults only this cached flag, so a later change of
    /// hero id has no effect here.
    /// </summary>
    bool _admin = false;

    public void Awake()
    {
        // Initialize dependencies
        if (HeroStats.Instance.GetID() == 1) // only for admins
        {
            _admin = true;
        }

        // Each assigned panel must carry a CanvasGroup, because the toggles below read and write
        // it without null checks.
        _menuPanelCanvasGroup = _MenuUIPanel.GetComponent<CanvasGroup>();
        _optionsPanelCanvasGroup = _OptionsUIPanel.GetComponent<CanvasGroup>();
        _mmPanelCanvasGroup = _MMUIPanel.GetComponent<CanvasGroup>();
        _shortcutsPanelCanvasGroup = _ShortcutsUIPanel.GetComponent<CanvasGroup>();
        _heroPanelCanvasGroup = _HeroUIPanel.GetComponent<CanvasGroup>();
        _inventoryPanelCanvasGroup = _InventoryUIPanel.GetComponent<CanvasGroup>();
        _adminPanelCanvasGroup = _adminUIPanel.GetComponent<CanvasGroup>();
        _actionMenuCanvasGroup = _actionMenu.GetComponent<CanvasGroup>();
        _shoutboxPanelCanvasGroup = _shoutboxUIPanel.GetComponent<CanvasGroup>();
        _questsPanelCanvasGroup = _QuestsUIPanel.GetComponent<CanvasGroup>();

        // playClickSound uses this AudioSource, so one must sit on the same GameObject as this
        // menu.
        _clickSound = GetComponent<AudioSource>();

        // Map keys to actions
        keyActions[Key.H] = ToggleHeroPanel;
        // Each entry both produces a binding in the loop below and is looked up again by
        // HandleKeyPress, so adding a key to this dictionary is all that is needed to wire it up.
        keyActions[Key.Q] = ToggleQuestsPanel;
        keyActions[Key.I] = ToggleInventoryPanel;
        keyActions[Key.M] = ToggleMenuPanel;
        keyActions[Key.A] = HandleAKeyPress;
        keyActions[Key.O] = HandleOKeyPress;
        keyActions[Key.F1] = HandleF1KeyPress;
        keyActions[Key.Escape] = CloseAllWindows;
        keyActions[Key.S] = ToggleShoutboxPanel;

        // Initialize the Input Action
        keyPressAction = new InputAction("ShortcutListener", InputActionType.Button);

        // Add bindings for each key
        foreach (Key key in keyActions.Keys)
        {
            // Builds the control path from the enum name, e.g. Key.F1 becomes "<Keyboard>/f1" and
            // Key.Escape becomes "<Keyboard>/escape".
            keyPressAction.AddBinding($"<Keyboard>/{key.ToString().ToLower()}");
        }
    }

    /// <summary>
    /// Only these three panels are forced hidden at start; the others keep whatever state the scene
    /// gives them.
    /// </summary>
    void Start()
    {
        // View - Hide panel
        UIHelper.Hide(_heroPanelCanvasGroup);
        UIHelper.Hide(_inventoryPanelCanvasGroup);
        UIHelper.Hide(_questsPanelCanvasGroup); // Hide quests panel initially
    }

    /// <summary>
    /// keyPressAction is created in Awake, which Unity runs before OnEnable, so it exists by the
    /// time it is enabled here.
    /// </summary>
    private void OnEnable()
    {
        _menuButton.onClick.AddListener(menuButtonClicked);
        _heroButton.onClick.AddListener(heroButtonClicked);
        _inventoryButton.onClick.AddListener(InventoryButtonClicked);
        _shoutboxButton.onClick.AddListener(ShoutboxButtonClicked);
        _questsButton.onClick.AddListener(QuestsButtonClicked);
        _startCampButton.onClick.AddListener(StartCampButtonClicked);

        // Enable the Input Action
        keyPressAction.Enable();

        // Subscribe to the input action
        keyPressAction.performed += HandleKeyPress;
    }

    /// <summary>
    /// Removing exactly what OnEnable added keeps listeners from piling up when the object is
    /// disabled and enabled again.
    /// </summary>
    void OnDisable()
    {
        _menuButton.onClick.RemoveListener(menuButtonClicked);
        _heroButton.onClick.RemoveListener(heroButtonClicked);
        _inventoryButton.onClick.RemoveListener(InventoryButtonClicked);
        _shoutboxButton.onClick.RemoveListener(ShoutboxButtonClicked);
        _questsButton.onClick.RemoveListener(QuestsButtonClicked);
        _startCampButton.onClick.RemoveListener(StartCampButtonClicked);

        // Unsubscribe from the input action
        keyPressAction.performed -= HandleKeyPress;

        // Disable the Input Action
        keyPressAction.Disable();
    }

    void OnDestroy()
    {
        // The action is made in Awake, so it is released with the menu
        keyPressAction.Dispose();
    }

    /// <summary>
    /// Every mapped key shares this one action, so the handler must work out which key fired. The
    /// control name, e.g. "h" or "escape", is parsed case-insensitively back into Key.H or
    /// Key.Escape. A name that does not parse, or a key with no mapping, is ignored.
    /// </summary>
    private void HandleKeyPress(InputAction.CallbackContext context)
    {
        // Ignore key effects if shoutbox input is focused
        if (shoutboxInputField != null && shoutboxInputField.isFocused)
        {
            // Without this, letters typed into the chat, such as H or S, would also toggle panels.
            return;
        }

        // Parse key and invoke corresponding action
        if (Enum.TryParse(context.control.name, true, out Key key) &&
            keyActions.TryGetValue(key, out var action))
        {
            action();
        }
    }

    #region Controller Methods

    public void menuButtonClicked()
    {
        togglePanel(_menuPanelCanvasGroup);
    }

    public void heroButtonClicked()
    {
        togglePanel(_heroPanelCanvasGroup);
    }

    public void InventoryButtonClicked()
    {
        togglePanel(_inventoryPanelCanvasGroup);
    }

    /// <summary>
    /// The value stored is the state after the toggle: an open (interactable) shoutbox stores 0,
    /// and a closed one stores 1.
    /// </summary>
    public void ShoutboxButtonClicked()
    {
        // Save state before toggling
        if (_shoutboxPanelCanvasGroup.interactable)
            PlayerPrefs.SetInt("ShoutboxOpened", 0);
        else
            PlayerPrefs.SetInt("ShoutboxOpened", 1);
        togglePanel(_shoutboxPanelCanvasGroup);
    }

    public void StartCampButtonClicked()
    {
        Debug.Log("_campUIPanel.StartCamping();");
        _campUIPanel.StartCamping();
    }

    private void playClickSound()
    {
        // The stored setting is divided by ten before it reaches AudioSource.volume, which ranges
        // from 0 to 1; a setting of 7 gives 0.7.
        float soundVolume = UISettings.Instance.GetSoundVolume();
        _clickSound.volume = soundVolume / 10f;
        _clickSound.Play();
    }

    /// <summary>
    /// The open state is read from interactable alone, so a panel that is visible but not
    /// interactable counts as closed and is shown. Every toggle made through this method plays the
    /// click sound, whichever way it goes.
    /// </summary>
    private void togglePanel(CanvasGroup canvasGroup)
    {
        if (canvasGroup.interactable == true)
        {
            hidePanel(canvasGroup);
        }
        else
        {
            showPanel(canvasGroup);
        }

        playClickSound();
    }

    /// <summary>
    /// All three properties change together, so a hidden panel neither shows nor catches clicks
    /// meant for what lies beneath it. showPanel undoes exactly these three settings.
    /// </summary>
    private void hidePanel(CanvasGroup canvasGroup)
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0f;
    }

    private void showPanel(CanvasGroup canvasGroup)
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;
    }

    #endregion

    #region Handle key press

    /// <summary>
    /// The key handlers delegate to the button handlers, so a shortcut and a click behave the same,
    /// click sound included.
    /// </summary>
    private void ToggleHeroPanel()
    {
        heroButtonClicked();
    }

    private void ToggleInventoryPanel()
    {
        InventoryButtonClicked();
    }

    private void ToggleShoutboxPanel()
    {
        ShoutboxButtonClicked();
    }

    /// <summary>
    /// The menu, options, medallions and shortcuts panels exclude each other: opening one hides the
    /// other three, while closing one leaves the rest as they are.
    /// </summary>
    private void ToggleMenuPanel()
    {
        if(_menuPanelCanvasGroup.interactable == true)
        {
            hidePanel(_menuPanelCanvasGroup);
        } else {
            showPanel(_menuPanelCanvasGroup);
            hidePanel(_optionsPanelCanvasGroup);
            hidePanel(_mmPanelCanvasGroup);
            hidePanel(_shortcutsPanelCanvasGroup);
        }

        playClickSound();
    }

    private void HandleOKeyPress()
    {
        ToggleOptionsPanel();
    }

    /// <summary>
    /// This panel follows the same exclusion rule as ToggleMenuPanel and is public so that callers
    /// outside the key map can reach it.
    /// </summary>
    public void ToggleOptionsPanel()
    {
        if(_optionsPanelCanvasGroup.interactable == true)
        {
            hidePanel(_optionsPanelCanvasGroup);
        } else {
            showPanel(_optionsPanelCanvasGroup);
            hidePanel(_menuPanelCanvasGroup);
            hidePanel(_mmPanelCanvasGroup);
            hidePanel(_shortcutsPanelCanvasGroup);
        }

        playClickSound();
    }

    /// <summary>
    /// No key maps to this panel; it follows the same exclusion rule as the menu panel.
    /// </summary>
    public void ToggleMMPanel()
    {
        if(_mmPanelCanvasGroup.interactable == true)
        {
            hidePanel(_mmPanelCanvasGroup);
        } else {
            showPanel(_mmPanelCanvasGroup);
            hidePanel(_menuPanelCanvasGroup);
            hidePanel(_optionsPanelCanvasGroup);
            hidePanel(_shortcutsPanelCanvasGroup);
        }

        playClickSound();
    }

    private void HandleF1KeyPress()
    {
        ToggleShortcutsPanel();
    }

    public void ToggleShortcutsPanel()
    {
        if(_shortcutsPanelCanvasGroup.interactable == true)
        {
            hidePanel(_shortcutsPanelCanvasGroup);
        } else {
            showPanel(_shortcutsPanelCanvasGroup);
            hidePanel(_menuPanelCanvasGroup);
            hidePanel(_optionsPanelCanvasGroup);
            hidePanel(_mmPanelCanvasGroup);
        }

        playClickSound();
    }

    /// <summary>
    /// Panels are hidden directly here without togglePanel, so Escape plays no click sound. The
    /// action menu and admin panel are hidden even for non-admins. The five location panels are
    /// plain GameObjects and are switched off with SetActive instead of through a CanvasGroup. They
    /// may be left unassigned, hence the null checks.
    /// </summary>
    private void CloseAllWindows()
    {
        Debug.Log("Closing all windows");
        hidePanel(_menuPanelCanvasGroup);
        hidePanel(_optionsPanelCanvasGroup);
        hidePanel(_mmPanelCanvasGroup);
        hidePanel(_shortcutsPanelCanvasGroup);
        hidePanel(_heroPanelCanvasGroup);
        hidePanel(_inventoryPanelCanvasGroup);
        hidePanel(_adminPanelCanvasGroup);
        hidePanel(_actionMenuCanvasGroup);
        hidePanel(_shoutboxPanelCanvasGroup);
        hidePanel(_questsPanelCanvasGroup);
        // Close Marketplace UI panel if open
        if (_marketplaceUIPanel != null && _marketplaceUIPanel.activeInHierarchy)
        {
            Debug.Log($"[UIMenu] Closing Marketplace UI: {_marketplaceUIPanel.name} (tag: {_marketplaceUIPanel.tag})");
            _marketplaceUIPanel.SetActive(false);
        }
        // Close all location UIs by tag if open
        if (_shopUIPanel != null && _shopUIPanel.activeInHierarchy)
        {
            Debug.Log($"[UIMenu] Closing Shop UI: {_shopUIPanel.name} (tag: {_shopUIPanel.tag})");
            _shopUIPanel.SetActive(false);
        }
        if (_productionUIPanel != null && _productionUIPanel.activeInHierarchy)
        {
            Debug.Log($"[UIMenu] Closing Production UI: {_productionUIPanel.name} (tag: {_productionUIPanel.tag})");
            _productionUIPanel.SetActive(false);
        }
        if (_bankUIPanel != null && _bankUIPanel.activeInHierarchy)
        {
            Debug.Log($"[UIMenu] Closing Bank UI: {_bankUIPanel.name} (tag: {_bankUIPanel.tag})");
            _bankUIPanel.SetActive(false);
        }
        if (_portUIPanel != null && _portUIPanel.activeInHierarchy)
        {
            Debug.Log($"[UIMenu] Closing Port UI: {_portUIPanel.name} (tag: {_portUIPanel.tag})");
            _portUIPanel.SetActive(false);
        }

        // Reset Hero location UI flags if possible
        Hero hero = FindObjectOfType<Hero>();
        if (hero != null)
        {
            hero.ClearLocationUIFlags();
        }
    }

    // Quests panel toggle
    private void ToggleQuestsPanel()
    {
        // This uses the generic toggle, so opening quests leaves the menu group and other panels
        // as they are.
        togglePanel(_questsPanelCanvasGroup);
    }

    // Handle the quests button click
    public void QuestsButtonClicked()
    {
        ToggleQuestsPanel();
    }

    private void HandleAKeyPress()
    {
        ToggleAdminPanel();
    }

    /// <summary>
    /// For non-admins the A key and this public method do nothing at all, not even the click sound.
    /// </summary>
    public void ToggleAdminPanel()
    {
        if(_admin == true)
        {
            togglePanel(_adminPanelCanvasGroup);
        }
    }

    #endregion
}
