/*
 * Wires the in-game menu buttons. Options, MM, shortcuts and admin clicks go to UIMenu toggles,
 * quit-to-menu goes to SceneLoader, and exit calls Application.Quit. Whether the admin button
 * works is decided once, in Awake, from the hero's ID.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MonoBehaviour
{
    [SerializeField]
    private UIMenu _UIMenu;
    [SerializeField]
    private SceneLoader _sceneLoader;
    [SerializeField]
    private Button _optionsButton;
    [SerializeField]
    private Button _maeteriaMedallionsButton;
    [SerializeField]
    private Button _creditsButton;
    [SerializeField]
    private Button _keyboardShortcutsButton;
    [SerializeField]
    private Button _quitToMenuButton;
    [SerializeField]
    private Button _exitGameButton;
    [SerializeField]
    private Button _adminPanelButton;

    private bool _admin;
    
    private void Awake()
    {
        // Only the hero whose ID equals 1 gets the admin flag; nothing in this class clears it
        // later.
        if (HeroStats.Instance.GetID() == 1) {
            _admin = true;
        }
    }

    private void Start()
    {    
        // For everyone else the admin button is hidden, and OnEnable never attaches a click
        // listener to it.
        if (!_admin) {
            _adminPanelButton.gameObject.SetActive(false);
        }      
    }

    /// <summary>
    /// Listeners are added on each enable and removed on each disable, so reopening the menu never
    /// stacks duplicate handlers. Awake has already run by the first OnEnable, so _admin is set
    /// here.
    /// </summary>
    private void OnEnable()
    {
        _optionsButton.onClick.AddListener(optionsButtonClicked);
        _maeteriaMedallionsButton.onClick.AddListener(maeteriaMedallionsButtonClicked);
        _creditsButton.onClick.AddListener(creditsButtonClicked);
        _keyboardShortcutsButton.onClick.AddListener(keyboardShortcutsButtonClicked);
        _quitToMenuButton.onClick.AddListener(quitToMenuButtonClicked);
        _exitGameButton.onClick.AddListener(exitGameButtonClicked);
        if (_admin)
        {
            _adminPanelButton.onClick.AddListener(adminPanelButtonClicked);
        }
    }

    private void OnDisable()
    {
        // Must remove exactly the same method groups that OnEnable added, including the admin one
        // under the same flag check.
        _optionsButton.onClick.RemoveListener(optionsButtonClicked);
        _maeteriaMedallionsButton.onClick.RemoveListener(maeteriaMedallionsButtonClicked);
        _creditsButton.onClick.RemoveListener(creditsButtonClicked);
        _keyboardShortcutsButton.onClick.RemoveListener(keyboardShortcutsButtonClicked);
        _quitToMenuButton.onClick.RemoveListener(quitToMenuButtonClicked);
        _exitGameButton.onClick.RemoveListener(exitGameButtonClicked);
        if (_admin)
        {
            _adminPanelButton.onClick.RemoveListener(adminPanelButtonClicked);
        }
    }

    private void optionsButtonClicked()
    {
        _UIMenu.ToggleOptionsPanel();
        Debug.Log("optionsButtonClicked");
    }

    private void maeteriaMedallionsButtonClicked()
    {
        _UIMenu.ToggleMMPanel();
        Debug.Log("maeteriaMedallionsButtonClicked");
    }

    private void creditsButtonClicked()
    {
        Debug.Log("creditsButtonClicked");
    }

    private void keyboardShortcutsButtonClicked()
    {
        _UIMenu.ToggleShortcutsPanel();
    }

    private void quitToMenuButtonClicked()
    {
        _sceneLoader.LoadWelcomeScreen();
    }

    private void exitGameButtonClicked()
    {
        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }
    
    private void adminPanelButtonClicked()
    {
        _UIMenu.ToggleAdminPanel();
    }
}
