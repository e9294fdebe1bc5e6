/*
 * Plays background songs on this object's existing AudioSource and plays ambient and graveyard
 * clips on extra AudioSources added in Awake. Playback starts on a random non-null song; a watcher
 * coroutine then waits for each clip to end and advances either in sequence or at random. The
 * period and comma keys step forward and back through non-null entries. EnterGraveyard fades the
 * music out and cycles graveyard clips until ExitGraveyard clears the flags and fades in a new
 * random song. These coroutines share _currentSongIndex, the graveyard flags and the watcher
 * handle. Volume follows UISettings divided by ten.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class WorldMusic : MonoBehaviour
{
    [SerializeField] private AudioClip[] songs;
    [SerializeField] private AudioClip[] ambientSounds;
    [SerializeField] private AudioClip[] graveyardSounds;
    [SerializeField] private float fadeDuration = 2f;
    /// <summary>
    /// Read only in Awake, so a later change adds no sources. A value of 0 means no ambient or
    /// graveyard clip ever plays.
    /// </summary>
    [SerializeField] private int maxAmbientSources = 3;
    /// <summary>
    /// Minimum (x) and maximum (y) wait in seconds between infrequent ambient clips.
    /// </summary>
    [SerializeField] private Vector2 ambientDelayRange = new Vector2(15f, 45f);
    /// <summary>
    /// Used only when a song ends on its own. Key presses always step in sequence, while Start and
    /// ExitGraveyard always pick at random.
    /// </summary>
    [SerializeField] private bool playSongsSequentially = true;
    
    private AudioSource _audioSource;
    private List<AudioSource> ambientSources = new List<AudioSource>();
    /// <summary>
    /// EnterGraveyard and ExitGraveyard always set this flag and graveyardActive together. Either
    /// one stops the watcher from auto-advancing.
    /// </summary>
    private bool inGraveyard = false;
    private bool graveyardActive = false;
    /// <summary>
    /// Set only in Start and never cleared in this class, so PlayInfrequentAmbients keeps looping
    /// while its coroutine runs.
    /// </summary>
    private bool ambientsActive = false;

    private int _currentSongIndex = 0;
    private InputAction nextSongAction;
    private InputAction prevSongAction;

    /// <summary>
    /// Handle of the single active song-end watcher, replaced each time a song starts.
    /// </summary>
    private Coroutine _songEndWatcher;

    /// <summary>
    /// Awake runs before the first OnEnable, so the InputActions exist here. They are created
    /// disabled and only respond once enabled.
    /// </summary>
    void OnEnable()
    {
        UISettings.OnMusicVolumeUpdated += MusicVolumeUpdated;
        nextSongAction?.Enable();
        prevSongAction?.Enable();
    }

    /// <summary>
    /// Stops the watcher so a disabled component does not advance songs. The next playCurrentSong
    /// starts a fresh one.
    /// </summary>
    void OnDisable()
    {
        UISettings.OnMusicVolumeUpdated -= MusicVolumeUpdated;
        nextSongAction?.Disable();
        prevSongAction?.Disable();

        if (_songEndWatcher != null)
        {
            StopCoroutine(_songEndWatcher);
            _songEndWatcher = null;
        }
    }

    /// <summary>
    /// The setting is divided by ten, so 7 gives 0.7. This overwrites every ambient source with the
    /// full music volume, including any infrequent ambient that was started at 0.7 times that
    /// level.
    /// </summary>
    void MusicVolumeUpdated(int volume)
    {
        float floatVol = volume / 10f;
        _audioSource.volume = floatVol;

        foreach (var ambientSource in ambientSources)
        {
            ambientSource.volume = floatVol;
        }
    }

    void Awake()
    {
        // GetComponent runs before the ambient sources are added, so this is the AudioSource
        // already on the object. Looping is off so the watcher can detect the end of a song.
        _audioSource = GetComponent<AudioSource>();
        if (_audioSource != null)
        {
            _audioSource.loop = false;
        }

        // Set up ambient audio sources
        for (int i = 0; i < maxAmbientSources; i++)
        {
            AudioSource ambientSource = gameObject.AddComponent<AudioSource>();
            ambientSource.loop = false;
            ambientSources.Add(ambientSource);
        }

        // Period steps to the next song and comma to the previous one.
        nextSongAction = new InputAction("ToggleMuteAll", type: InputActionType.Button, binding: "<Keyboard>/period");
        nextSongAction.performed += nextSong;

        prevSongAction = new InputAction("ToggleMuteAll", type: InputActionType.Button, binding: "<Keyboard>/comma");
        prevSongAction.performed += prevSong;
    }
    
    void Start()
    {
        PlaySong();

        // Start playing ambient sounds if available
        if (ambientSounds != null && ambientSounds.Length > 0)
        {
            ambientsActive = true;
            StartCoroutine(PlayInfrequentAmbients());
        }
    }

    /// <summary>
    /// Applies the current volume setting before playing. An empty array returns silently; the
    /// warning appears only when every entry is null.
    /// </summary>
    public void PlaySong()
    {
        if (songs == null || songs.Length == 0)
            return;

        _audioSource.volume = UISettings.Instance.GetMusicVolume() / 10.0f;

        bool played = playRandomSong();
        if (!played)
        {
            Debug.LogWarning("[WorldMusic] No valid songs configured (all entries are null?)");
        }
    }

    void nextSong(InputAction.CallbackContext context)
    {
        PlayNextSong();
    }

    public void PlayNextSong()
    {
        // Scans forward from the current index, wrapping around and skipping null entries.
        if (!TryFindNextValidSongIndex(_currentSongIndex, +1, out int nextIndex))
        {
            Debug.LogWarning("[WorldMusic] No valid songs to play.");
            return;
        }

        _currentSongIndex = nextIndex;
        Debug.Log("_currentSongIndex: " + _currentSongIndex);
        playCurrentSong();
    }

    void prevSong(InputAction.CallbackContext context)
    {
        PlayPrevSong();
    }

    public void PlayPrevSong()
    {
        if (!TryFindNextValidSongIndex(_currentSongIndex, -1, out int prevIndex))
        {
            Debug.LogWarning("[WorldMusic] No valid songs to play.");
            return;
        }

        _currentSongIndex = prevIndex;
        Debug.Log("_currentSongIndex: " + _currentSongIndex);
        playCurrentSong();
    }

    /// <summary>
    /// Stop, assign, then Play, and only then start the watcher. StartCoroutine runs the watcher's
    /// first check immediately, and that check needs isPlaying to be true to keep waiting.
    /// </summary>
    private void playCurrentSong()
    {
        if (_audioSource == null || songs == null || songs.Length == 0)
            return;

        // If the currently selected entry is unassigned, try to pick the next valid one.
        if (songs[_currentSongIndex] == null)
        {
            if (!TryFindNextValidSongIndex(_currentSongIndex, +1, out int validIndex))
            {
                Debug.LogWarning("[WorldMusic] No valid songs configured (all entries are null?)");
                return;
            }
            _currentSongIndex = validIndex;
        }

        _audioSource.Stop();
        _audioSource.clip = songs[_currentSongIndex];
        _audioSource.Play();

        // Watch for song end so we can advance/loop
        StartSongEndWatcher();
    }

    /// <summary>
    /// Picks uniformly among the non-null entries, and may repeat the current song. With [A, null,
    /// B, C], validCount is 3. A pick of 1 skips A (pick becomes 0), skips the null entry, and
    /// selects B at index 2.
    /// </summary>
    private bool playRandomSong()
    {
        if (songs == null || songs.Length == 0)
            return false;

        // Count the entries that are not null
        int validCount = 0;
        for (int i = 0; i < songs.Length; i++)
        {
            if (songs[i] != null) validCount++;
        }

        if (validCount == 0)
            return false;

        // Pick a random valid entry
        int pick = Random.Range(0, validCount);
        for (int i = 0; i < songs.Length; i++)
        {
            if (songs[i] == null) continue;

            if (pick == 0)
            {
                _currentSongIndex = i;
                break;
            }
            pick--;
        }

        Debug.Log("_currentSongIndex: " + _currentSongIndex);
        playCurrentSong();
        return true;
    }

    /// <summary>
    /// Finds the next non-null song index by scanning in the given direction.
    /// IMPORTANT: 'direction' represents an index delta (+1 or -1), NOT a 0/1 boolean.
    /// </summary>
    private bool TryFindNextValidSongIndex(int startIndex, int direction, out int nextIndex)
    {
        // Tries up to Length candidates. The last step lands on startIndex itself, so a lone valid
        // song is still found. C#'s % keeps the sign of the dividend, so negative results are
        // wrapped: with Length 4, start 1 and direction -1, the candidates are 0, 3, 2, 1.
        nextIndex = -1;

        if (songs == null || songs.Length == 0)
            return false;

        // An out-of-range start resets to 0, so the scan begins at index 1 forward or Length-1
        // backward.
        if (startIndex < 0 || startIndex >= songs.Length)
            startIndex = 0;

        for (int step = 1; step <= songs.Length; step++)
        {
            int candidate = (startIndex + (direction * step)) % songs.Length;
            if (candidate < 0) candidate += songs.Length;

            if (songs[candidate] != null)
            {
                nextIndex = candidate;
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// The flags are set before the fade. FadeOut stops the source, which ends the watcher's wait,
    /// and the flags make the watcher exit instead of starting the next song.
    /// </summary>
    public void EnterGraveyard()
    {
        Debug.Log("Entering Graveyard. Fading out world music.");
        
        inGraveyard = true;
        graveyardActive = true;
        
        // Fade out the music, then start the graveyard sounds
        StartCoroutine(FadeOutMusicAndPlayGraveyard());
    }
    
    /// <summary>
    /// Clearing graveyardActive lets PlayMultipleGraveyardSounds end at its next check. Clips
    /// already playing run to their end.
    /// </summary>
    public void ExitGraveyard()
    {
        Debug.Log("Exiting Graveyard. No new ambient sounds will play.");
        
        inGraveyard = false;
        graveyardActive = false;
        
        // Fade in world music
        StartCoroutine(FadeInWorldMusic());
    }
    
    /// <summary>
    /// Yielding on StartCoroutine waits for the fade to finish. graveyardActive is checked
    /// afterwards in case ExitGraveyard was called during the fade.
    /// </summary>
    private IEnumerator FadeOutMusicAndPlayGraveyard()
    {
        // First fade out current music
        yield return StartCoroutine(FadeOut(_audioSource, fadeDuration));
        
        // Then start playing graveyard ambient sounds
        if (graveyardActive)
        {
            StartCoroutine(PlayMultipleGraveyardSounds());
        }
    }
    
    /// <summary>
    /// playRandomSong starts the clip and its watcher. FadeIn then zeroes the volume and calls Play
    /// again in the same frame, which restarts the same clip, so the watcher keeps tracking it.
    /// </summary>
    private IEnumerator FadeInWorldMusic()
    {
        // First start playing world music
        playRandomSong();
        yield return StartCoroutine(FadeIn(_audioSource, fadeDuration));
    }

    private void StartSongEndWatcher()
    {
        if (_audioSource == null || songs == null || songs.Length == 0)
            return;

        if (_songEndWatcher != null)
            StopCoroutine(_songEndWatcher);

        _songEndWatcher = StartCoroutine(WatchSongEnd(_audioSource.clip));
    }

    /// <summary>
    /// Polls once per frame while this clip is still assigned and playing. It exits without
    /// advancing if the component is disabled, the clip was replaced, or a graveyard flag is set.
    /// Otherwise it follows playSongsSequentially.
    /// </summary>
    private IEnumerator WatchSongEnd(AudioClip clip)
    {
        if (clip == null)
            yield break;

        // Wait until this clip is no longer the active clip / not playing
        while (isActiveAndEnabled && _audioSource != null && _audioSource.isPlaying && _audioSource.clip == clip)
        {
            yield return null;
        }

        // If something changed the clip manually, don't auto-advance
        if (!isActiveAndEnabled || _audioSource == null || _audioSource.clip != clip)
            yield break;

        // Don't advance ambient/graveyard behavior
        if (inGraveyard || graveyardActive)
            yield break;

        // Auto-advance based on your setting
        if (playSongsSequentially)
        {
            PlayNextSong();
        }
        else
        {
            playRandomSong();
        }
    }
    
    /// <summary>
    /// Each frame removes startVolume × deltaTime / duration. From 0.8 over 2 seconds at 60 fps,
    /// that is about 0.0067 per frame, or roughly 120 frames. The original volume is restored after
    /// Stop, so the next Play starts at the pre-fade level.
    /// </summary>
    private IEnumerator FadeOut(AudioSource audioSource, float duration)
    {
        float startVolume = audioSource.volume;

        while (audioSource.volume > 0)
        {
            audioSource.volume -= startVolume * Time.deltaTime / duration;
            yield return null;
        }

        audioSource.Stop();
        audioSource.volume = startVolume;
    }
    
    private IEnumerator FadeIn(AudioSource audioSource, float duration)
    {
        audioSource.volume = 0f;
        audioSource.Play();
        
        // The target is read once at the start. A setting of 0 skips the loop and leaves the
        // source silent.
        float targetVolume = UISettings.Instance.GetMusicVolume() / 10.0f;

        while (audioSource.volume < targetVolume)
        {
            audioSource.volume += targetVolume * Time.deltaTime / duration;
            yield return null;
        }

        // Clamps the overshoot left by the last frame's increment.
        audioSource.volume = targetVolume;
    }
    
    /// <summary>
    /// Each start waits for the clip's length plus 2–4 seconds, so graveyard clips never overlap
    /// and play one after another on whichever sources are free. A null entry skips that source for
    /// the current pass.
    /// </summary>
    private IEnumerator PlayMultipleGraveyardSounds()
    {
        while (graveyardActive)
        {
            // Play a new ambient sound on an available AudioSource
            foreach (var ambientSource in ambientSources)
            {
                if (!ambientSource.isPlaying && graveyardSounds.Length > 0)
                {
                    // Pick a random ambient sound clip; an unassigned entry plays nothing
                    AudioClip ambientClip = graveyardSounds[Random.Range(0, graveyardSounds.Length)];
                    if (ambientClip == null)
                    {
                        continue;
                    }
                    ambientSource.clip = ambientClip;
                    // FadeOut restored the music source to its pre-fade volume after stopping it,
                    // so this matches the music level from before the graveyard.
                    ambientSource.volume = _audioSource.volume; // Match with the current volume
                    ambientSource.Play();

                    Debug.Log($"Playing ambient sound: {ambientClip.name}");
                    
                    // Wait for ambient sound duration, plus a random delay
                    yield return new WaitForSeconds(ambientClip.length + Random.Range(2f, 4f)); // Random delay before next sound

                    // Stop playing ambient sounds if no longer in the graveyard
                    if (!graveyardActive)
                    {
                        Debug.Log("No longer in graveyard, stopping new ambient sounds.");
                        yield break;
                    }
                }
            }
            // Yields every frame so a pass with no free source does not spin within a single
            // frame.
            yield return null; // Check every frame for a free AudioSource
        }
    }
    
    /// <summary>
    /// Waits a random delay, then uses the first free source at 0.7 times the music volume, so
    /// music at 0.6 gives 0.42. If no source is free, that turn is skipped. The loop checks only
    /// ambientsActive, so it keeps running inside the graveyard.
    /// </summary>
    private IEnumerator PlayInfrequentAmbients()
    {
        while (ambientsActive)
        {
            // Wait for a longer, random period of time (more infrequent)
            float waitTime = Random.Range(ambientDelayRange.x, ambientDelayRange.y);
            yield return new WaitForSeconds(waitTime);
            
            AudioSource availableSource = null;
            
            // Find an available audio source
            foreach (var ambientSource in ambientSources)
            {
                if (!ambientSource.isPlaying)
                {
                    availableSource = ambientSource;
                    break;
                }
            }
            
            // If we found an available source and have ambient sounds, play one at low volume
            if (availableSource != null && ambientSounds.Length > 0)
            {
                AudioClip ambientClip = ambientSounds[Random.Range(0, ambientSounds.Length)];
                availableSource.clip = ambientClip;
                availableSource.volume = _audioSource.volume * 0.7f; // Slightly quieter than main music
                availableSource.Play();
                
                Debug.Log($"Playing infrequent ambient: {ambientClip.name}");
            }
            
            yield return null; // Check every frame for state changes
        }
    }
}
