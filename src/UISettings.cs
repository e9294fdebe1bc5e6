using System;
using UnityEngine;

/// <summary>
/// Persistent singleton holding the sound, music and brightness settings and announcing their
/// changes. Volumes are whole numbers from 0 to 10; brightness goes from 0 to 1 with 0.5 as
/// default. The options panel saves the values in PlayerPrefs itself before calling the setters,
/// so the setters only change the values in use.
/// </summary>
public class UISettings : MonoBehaviour
{
    public static UISettings Instance { get; private set; }

    public static event Action<int> OnSoundVolumeUpdated;
    public static event Action<int> OnMusicVolumeUpdated;
    public static event Action<float> OnBrightnessUpdated;

    private int _soundVolume;
    private int _musicVolume;
    private bool _muted;
    private float _brightness;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Same keys and defaults as OptionsController.
            _soundVolume = PlayerPrefs.GetInt("SoundVolume", 8);
            _musicVolume = PlayerPrefs.GetInt("MusicVolume", 6);
            _muted = PlayerPrefs.GetInt("MuteAllSound", 0) == 1;
            _brightness = PlayerPrefs.GetFloat("Brightness", 0.5f);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 0 while all sound is muted.
    /// </summary>
    public int GetSoundVolume()
    {
        return _muted ? 0 : _soundVolume;
    }

    /// <summary>
    /// 0 while all sound is muted.
    /// </summary>
    public int GetMusicVolume()
    {
        return _muted ? 0 : _musicVolume;
    }

    public float GetBrightness()
    {
        return _brightness;
    }

    /// <summary>
    /// While muted the new value is kept but listeners still hear 0.
    /// </summary>
    public void SetSoundVolume(int volume)
    {
        _soundVolume = volume;
        OnSoundVolumeUpdated?.Invoke(GetSoundVolume());
    }

    /// <summary>
    /// Also used to turn the music down for a moment while a sound plays (AdHocSoundPlayer), which
    /// is why nothing is saved here.
    /// </summary>
    public void SetMusicVolume(int volume)
    {
        _musicVolume = volume;
        OnMusicVolumeUpdated?.Invoke(GetMusicVolume());
    }

    /// <summary>
    /// Unmuting goes back to the saved volumes, so a temporary change made while muted is dropped.
    /// </summary>
    public void MuteAllSounds(bool mute)
    {
        _muted = mute;
        if (!mute)
        {
            _soundVolume = PlayerPrefs.GetInt("SoundVolume", 8);
            _musicVolume = PlayerPrefs.GetInt("MusicVolume", 6);
        }

        OnSoundVolumeUpdated?.Invoke(GetSoundVolume());
        OnMusicVolumeUpdated?.Invoke(GetMusicVolume());
    }

    public void SetBrightness(float brightness)
    {
        _brightness = brightness;
        OnBrightnessUpdated?.Invoke(brightness);
    }
}
