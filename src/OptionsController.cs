/*
 * Loads, shows and applies the player options kept in PlayerPrefs: sound and music volume,
 * mute-all, camera zoom and brightness. Missing keys get defaults, and each control is set from
 * its stored value before its change listener is attached. Later changes write the key back and
 * push the value to UISettings or the Cinemachine camera. A U-key action toggles the mute
 * checkbox, and the previous/next song buttons drive the WorldMusic component found in the scene.
 * The input action is created in Awake, enabled and disabled with the component, and disposed on
 * destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using UnityEngine.InputSystem;
using TMPro;

public class OptionsController : MonoBehaviour
{
    [SerializeField]
    private UIMenu _UIMenu;

    [SerializeField]
    private Slider soundVolumeSlider;
    [SerializeField]
    private Slider musicVolumeSlider;
    [SerializeField]
    private Button resetTutorialButton;
    [SerializeField]
    private Toggle muteAllSoundCheckbox;
    [SerializeField]
    private Slider cameraZoomSlider;
    [SerializeField]
    private CinemachineVirtualCamera cinemachineCamera;
    [SerializeField]
    private Slider brightnessSlider;
    [SerializeField]
    private Button prevSongButton;
    [SerializeField]
    private Button nextSongButton;
    [SerializeField]
    private TMP_InputField shoutboxInputField;

    private InputAction toggleMuteAllAction;
    private WorldMusic worldMusic;

    /// <summary>
    /// Lets other scripts read or move the zoom slider.
    /// </summary>
    public Slider CameraZoomSlider => cameraZoomSlider;

    private void Awake()
    {
        // Runs in Awake so the defaults exist before Start on this object; the second call in
        // Start then finds every key present and writes nothing.
        setDefaultGameOptions();

        // Initialize input action for mute toggle
        toggleMuteAllAction = new InputAction("ToggleMuteAll", type: InputActionType.Button, binding: "<Keyboard>/u");
        // Bound only to the U key, independent of any input actions asset.
        toggleMuteAllAction.performed += ToggleMuteAll;
    }

    private void setDefaultGameOptions()
    {
        if (!PlayerPrefs.HasKey("SoundVolume"))
        {
            PlayerPrefs.SetInt("SoundVolume", 8);
        }
        if (!PlayerPrefs.HasKey("MusicVolume"))
        {
            PlayerPrefs.SetInt("MusicVolume", 6);
        }
        if (!PlayerPrefs.HasKey("MuteAllSound"))
        {
            PlayerPrefs.SetInt("MuteAllSound", 0);
        }
        if (!PlayerPrefs.HasKey("CameraZoom"))
        {
            PlayerPrefs.SetFloat("CameraZoom", 7.5f);
        }
        if (!PlayerPrefs.HasKey("Brightness"))
        {
            PlayerPrefs.SetFloat("Brightness", 0.5f);
        }
    }

    private void OnEnable()
    {
        toggleMuteAllAction.Enable();
    }

    private void OnDisable()
    {
        toggleMuteAllAction.Disable();
    }

    private void OnDestroy()
    {
        toggleMuteAllAction.performed -= ToggleMuteAll;
        // The handler is removed before Dispose so none stays attached to the released action.
        toggleMuteAllAction.Dispose();
    }

    private void ToggleMuteAll(InputAction.CallbackContext context)
    {
        // Don't toggle if shoutbox input field is focused (user is typing)
        if (shoutboxInputField != null && shoutboxInputField.isFocused)
        {
            return;
        }

        // Flipping isOn fires the checkbox's onValueChanged, so muteAllSoundCheckboxChange saves
        // and applies the new state. Before Start attaches that listener, a flip only changes the
        // checkbox.
        muteAllSoundCheckbox.isOn = !muteAllSoundCheckbox.isOn;
    }

    private void Start()
    {
        setDefaultGameOptions();
        manageSoundVolumeSlider();
        manageMusicVolumeSlider();
        manageMuteAllSoundCheckbox();
        manageCameraZoomSlider();
        manageBrightnessSlider();
        
        resetTutorialButton.onClick.AddListener(OnResetTutorialButtonClicked);
        prevSongButton.onClick.AddListener(OnPrevSongButtonClicked);
        nextSongButton.onClick.AddListener(OnNextSongButtonClicked);

        // Found by child path, the same as in the MM panel, so the hierarchy names must stay as
        // written.
        var closeButton = transform.Find("Top Bar/CloseButton").gameObject.GetComponent<UnityEngine.UI.Button>();
        
        closeButton.onClick.AddListener(menuButtonClicked);

        // Tries the tag first and the object name second; if neither yields a WorldMusic
        // component, both song buttons do nothing.
        GameObject worldMusicGo = GameObject.FindWithTag("WorldMusic");
        if (worldMusicGo == null)
        {
            worldMusicGo = GameObject.Find("WorldMusic");
        }
        if (worldMusicGo != null)
        {
            worldMusic = worldMusicGo.GetComponent<WorldMusic>();
            if (worldMusic == null)
            {
                Debug.LogWarning("[OptionsController] WorldMusic component not found on WorldMusic GameObject");
            }
        }
        else
        {
            Debug.LogWarning("[OptionsController] WorldMusic GameObject not found in scene - music controls will be disabled");
        }
    }
    
    private void OnResetTutorialButtonClicked()
    {
        TutorialManager.Instance.ResetTutorialProgress();
    }

    private void OnPrevSongButtonClicked()
    {
        if (worldMusic != null)
        {
            worldMusic.PlayPrevSong();
        }
    }

    private void OnNextSongButtonClicked()
    {
        if (worldMusic != null)
        {
            worldMusic.PlayNextSong();
        }
    }

    private void menuButtonClicked()
    {
        _UIMenu.menuButtonClicked();
    }

    private void manageSoundVolumeSlider()
    {
        // Each manage method sets its control before adding the listener, so the initial
        // assignment writes nothing back. Only mute and brightness are pushed to UISettings at
        // start; the volumes reach UISettings only when a slider moves.
        int currentSoundVolume = PlayerPrefs.GetInt("SoundVolume", 0);
        soundVolumeSlider.value = currentSoundVolume;
        soundVolumeSlider.onValueChanged.AddListener((value) => soundVolumeSliderChange());
    }

    public void soundVolumeSliderChange()
    {
        // The float slider value is truncated to an int, so 6.8 is stored as 6.
        int newSoundVolume = (int)soundVolumeSlider.value;
        PlayerPrefs.SetInt("SoundVolume", newSoundVolume);
        UISettings.Instance.SetSoundVolume(newSoundVolume);
    }

    private void manageMusicVolumeSlider()
    {
        int currentMusicVolume = PlayerPrefs.GetInt("MusicVolume", 0);
        musicVolumeSlider.value = currentMusicVolume;
        musicVolumeSlider.onValueChanged.AddListener((value) => musicVolumeSliderChange());
    }

    public void musicVolumeSliderChange()
    {
        int newMusicVolume = (int)musicVolumeSlider.value;
        PlayerPrefs.SetInt("MusicVolume", newMusicVolume);
        UISettings.Instance.SetMusicVolume(newMusicVolume);
    }

    private void manageMuteAllSoundCheckbox()
    {
        int muteAllSound = PlayerPrefs.GetInt("MuteAllSound", 0);
        // Stored as 1 for muted and 0 otherwise; any stored value other than 1 reads as unmuted.
        muteAllSoundCheckbox.isOn = muteAllSound == 1;
        UISettings.Instance.MuteAllSounds(muteAllSound == 1);
        muteAllSoundCheckbox.onValueChanged.AddListener((isOn) => muteAllSoundCheckboxChange());
    }

    private void muteAllSoundCheckboxChange()
    {
        int newState = muteAllSoundCheckbox.isOn ? 1 : 0;
        PlayerPrefs.SetInt("MuteAllSound", newState);
        UISettings.Instance.MuteAllSounds(newState == 1);
    }

    private void manageCameraZoomSlider() 
    {
        // A stored zoom of 7.5 puts the slider at 6.5. Moving the slider to 10 gives an
        // orthographic size of 4, which shows less of the world.
        float currentCameraZoom = PlayerPrefs.GetFloat("CameraZoom", 7.5f);
        cameraZoomSlider.value = 14f - currentCameraZoom; // Invert because higher zoom means smaller spaces  are seen
        if (cinemachineCamera != null)
        {
            // Applied at load too, so the camera matches the saved zoom before the slider is
            // touched.
            cinemachineCamera.m_Lens.OrthographicSize = currentCameraZoom;
        }
        cameraZoomSlider.onValueChanged.AddListener((value) => cameraZoomSliderChange());
    }

    public void cameraZoomSliderChange()
    {
        
        // Uses the same 14-minus-slider inversion as at load, which keeps stored value and slider
        // position consistent.
        float newCameraZoom = 14 - cameraZoomSlider.value;
        PlayerPrefs.SetFloat("CameraZoom", newCameraZoom);
        if (cinemachineCamera != null)
        {
            cinemachineCamera.m_Lens.OrthographicSize = newCameraZoom;            
        }
        
        NotifyZoomControllers(newCameraZoom);
    }
    
    
    private void NotifyZoomControllers(float newZoom)
    {
        bool hasCameraZoomController = FindObjectOfType<CameraZoomController>() != null;
    }

    private void manageBrightnessSlider()
    {
        float currentBrightness = PlayerPrefs.GetFloat("Brightness", 0.5f);
        
        if (brightnessSlider != null)
        {
            brightnessSlider.value = currentBrightness;
            brightnessSlider.onValueChanged.AddListener((value) => brightnessSliderChange());
        }
        
        // The stored brightness is applied even when no slider is assigned, in which case it can
        // never change from this panel.
        UISettings.Instance.SetBrightness(currentBrightness);
    }
    
    public void brightnessSliderChange()
    {
        if (brightnessSlider == null)
        {
            return;
        }
        
        float newBrightness = brightnessSlider.value;
        // Saved as the raw float, with no rounding, unlike the volume sliders.
        PlayerPrefs.SetFloat("Brightness", newBrightness);
        UISettings.Instance.SetBrightness(newBrightness);
    }



}
