/*
 * Plays one-shot game sound effects through a single persistent instance that other code reaches
 * via Instance. Each public Play method puts its clip on the first AudioSource, stores the clip
 * length in _selectedSoundLength, and starts a coroutine that plays the clip and waits out that
 * length. The fight intro, attack question, fight won and fight lost sounds also lower the music
 * volume through UISettings and restore it once the last of them ends. The effects volume comes
 * from UISettings at Start and then follows its OnSoundVolumeUpdated event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdHocSoundPlayer : MonoBehaviour
{
    /// <summary>
    /// Every sound here plays through this one source, so each Play call replaces its clip and
    /// restarts it, cutting off any sound still playing.
    /// </summary>
    private AudioSource _audioSource;
    private AudioSource _secondAudioSource;
    public static AdHocSoundPlayer Instance { get; private set; }
    [SerializeField] private AudioClip levelUpSound;
    [SerializeField] private AudioClip eatingSound;
    [SerializeField] private AudioClip drinkingSound;
    [SerializeField] public AudioClip hurtSound1;
    [SerializeField] public AudioClip hurtSound2;
    [SerializeField] public AudioClip hurtSound3;
    [SerializeField] private AudioClip fightIntroSound;
    [SerializeField] private AudioClip attackMonstrumQuestionSound;
    [SerializeField] private AudioClip monstrumFightIntroSound;
    [SerializeField] private AudioClip fightWonSound;
    [SerializeField] public AudioClip fightLostSound;
    [SerializeField] private AudioClip monstrumFightWonSound;
    [SerializeField] private AudioClip monstrumFightLostSound;
    [SerializeField] private AudioClip questItemCollectedSound;
    /// <summary>
    /// Length in seconds of the clip last put on the source; the coroutines wait this long after
    /// each play.
    /// </summary>
    private float _selectedSoundLength;
    // The music volume from before the first of the sounds that keep the music down, and how many
    // of them are playing.
    private int _musicVolBeforeTuneDown;
    private int _soundsWithMusicTunedDown;
    /// <summary>
    /// Indices of the hurt clips not yet played in the current round; PlayRandomHurtSound refills
    /// it once it is empty.
    /// </summary>
    private List<int> remainingHurtSounds = new List<int> { 0, 1, 2 };

    private AdHocSoundPlayer() { }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // The GameObject needs at least two AudioSource components; indexing element 1 throws
            // otherwise.
            AudioSource[] audioSources = GetComponents<AudioSource>();
            _audioSource = audioSources[0];
            _secondAudioSource = audioSources[1];
        }
        else
        {
            // A later copy, such as one in a newly loaded scene, removes itself, so the first
            // instance stays the only one.
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        UISettings.OnSoundVolumeUpdated += SoundVolumeUpdated;
    }

    private void OnDisable()
    {
        UISettings.OnSoundVolumeUpdated -= SoundVolumeUpdated;
    }

    private void SoundVolumeUpdated(int volume)
    {
        // The setting is an integer divided by 10, so 7 gives a volume of 0.7; only the first
        // source is changed.
        _audioSource.volume = (float)volume / 10;
    }

    void Start()
    {
        _audioSource.volume = (float)UISettings.Instance.GetSoundVolume() / 10;
    }

    IEnumerator PlaySelectedSoundOnce()
    {
        _audioSource.Play();
        yield return new WaitForSeconds(_selectedSoundLength);
    }

    /// <summary>
    /// The delay comes before every play, including the first, so with x = 3 and no delay the clip
    /// plays three times back to back over three clip lengths.
    /// </summary>
    IEnumerator PlaySelectedSoundXTimes(int x, float delayBetweenRepeats = 0f)
    {
        for (int i = 0; i < x; i++)
        {
            yield return new WaitForSeconds(delayBetweenRepeats);
            _audioSource.Play();
            yield return new WaitForSeconds(_selectedSoundLength);
        }
    }

    /// <summary>
    /// A null clip is ignored; by default the clip plays once with no delay.
    /// </summary>
    public void PlaySound(AudioClip clip, int repeats = 1, float delayBetweenRepeats = 0f)
    {
        if (clip == null)
            return;

        _audioSource.clip = clip;
        _selectedSoundLength = clip.length;
        StartCoroutine(PlaySelectedSoundXTimes(repeats, delayBetweenRepeats));
    }

    private void PlaySelectedSoundWithMusicTunedDown()
    {
        // A sound that starts while another still keeps the music down uses the volume saved
        // before the first one, not the lowered one.
        if (_soundsWithMusicTunedDown++ == 0)
            _musicVolBeforeTuneDown = UISettings.Instance.GetMusicVolume();
        int initialMusicVol = _musicVolBeforeTuneDown;
        // The saved volume is divided by 3 and rounded: 10 gives 3 and 8 gives 3 (2.67). A third
        // of an integer never ends in .5, so the midpoint rounding rule never applies.
        int musicVolResult = System.Convert.ToInt32(System.Math.Round((decimal)initialMusicVol / 3));
        Debug.Log("Setting music vol from " + initialMusicVol + " to " + musicVolResult);
        UISettings.Instance.SetMusicVolume(musicVolResult);
        // The saved volume is restored only after the clip's full length has passed, and only by
        // the last of the sounds that keep the music down.
        StartCoroutine(PlaySelectedSoundWithMusicReset(initialMusicVol));
    }

    IEnumerator PlaySelectedSoundWithMusicReset(int initialMusicVol)
    {
        // This waits the whole clip length, then decrements the counter, so only the last
        // overlapping sound restores the volume.
        yield return StartCoroutine(PlaySelectedSoundOnce());
        if (--_soundsWithMusicTunedDown > 0)
            yield break;
        UISettings.Instance.SetMusicVolume(initialMusicVol);
        Debug.Log("Setting music vol back to " + initialMusicVol);
    }

    public void PlayFragment(AudioClip clip, float startTime = 0, float playDuration = 0)
    {
        if (clip == null)
            return;

        _audioSource.clip = clip;
        _selectedSoundLength = clip.length;
        PlayClipPart(startTime, playDuration);
    }

    void PlayClipPart(float startTime, float playDuration)
    {
        // Playback starts startTime seconds into the clip and is stopped after playDuration
        // seconds, whether or not the clip has ended.
        _audioSource.time = startTime;
        _audioSource.Play();
        StartCoroutine(StopAfterDuration(playDuration));
    }

    IEnumerator StopAfterDuration(float duration)
    {
        yield return new WaitForSeconds(duration);
        // Stop acts on whatever clip the shared source holds at that moment, which may be a sound
        // started after the fragment.
        _audioSource.Stop();
    }

    public void PlayLevelUp()
    {
        _audioSource.clip = levelUpSound;
        _selectedSoundLength = levelUpSound.length;
        StartCoroutine(PlaySelectedSoundOnce());
    }

    public void PlayEatingSound()
    {
        _audioSource.clip = eatingSound;
        _selectedSoundLength = eatingSound.length;
        StartCoroutine(PlaySelectedSoundXTimes(3));
    }

    public void PlayDrinkingSound()
    {
        _audioSource.clip = drinkingSound;
        _selectedSoundLength = drinkingSound.length;
        StartCoroutine(PlaySelectedSoundXTimes(3));
    }

    public void PlayQuestItemCollected()
    {
        if (questItemCollectedSound == null)
            return;

        _audioSource.clip = questItemCollectedSound;
        _selectedSoundLength = questItemCollectedSound.length;
        StartCoroutine(PlaySelectedSoundOnce());
    }

    public void PlayFightIntro()
    {
        _audioSource.clip = fightIntroSound;
        _selectedSoundLength = fightIntroSound.length;

        PlaySelectedSoundWithMusicTunedDown();
    }

    public void PlayAttackMonstrumQuestion()
    {
        _audioSource.clip = attackMonstrumQuestionSound;
        _selectedSoundLength = attackMonstrumQuestionSound.length;

        PlaySelectedSoundWithMusicTunedDown();
    }

    public void PlayMonstrumFightIntro()
    {
        // Unlike the plain fight intro, this plays at the current music volume.
        _audioSource.clip = monstrumFightIntroSound;
        _selectedSoundLength = monstrumFightIntroSound.length;

        StartCoroutine(PlaySelectedSoundOnce());
    }

    public void PlayFightWon()
    {
        _audioSource.clip = fightWonSound;
        _selectedSoundLength = fightWonSound.length;

        PlaySelectedSoundWithMusicTunedDown();
    }

    public void PlayFightLost()
    {
        _audioSource.clip = fightLostSound;
        _selectedSoundLength = fightLostSound.length;

        PlaySelectedSoundWithMusicTunedDown();
    }

    public void PlayRandomHurtSound()
    {
        // Each of the three clips plays once per round, in random order, before any of them
        // repeats.
        if (remainingHurtSounds.Count == 0)
        {
            remainingHurtSounds = new List<int>(new int[] { 0, 1, 2 });
        }

        int randomIndex = Random.Range(0, remainingHurtSounds.Count);
        int selectedSoundIndex = remainingHurtSounds[randomIndex];
        // The index is used up even when its clip is unassigned and nothing plays.
        remainingHurtSounds.RemoveAt(randomIndex);

        AudioClip selectedClip = selectedSoundIndex switch
        {
            0 => hurtSound1,
            1 => hurtSound2,
            2 => hurtSound3,
            _ => hurtSound1
        };

        if (selectedClip != null)
            PlaySound(selectedClip);
    }

    public void PlayMonstrumFightWon()
    {
        _audioSource.clip = monstrumFightWonSound;
        _selectedSoundLength = monstrumFightWonSound.length;

        StartCoroutine(PlaySelectedSoundOnce());
    }

    public void PlayMonstrumFightLost()
    {
        _audioSource.clip = monstrumFightLostSound;
        _selectedSoundLength = monstrumFightLostSound.length;

        StartCoroutine(PlaySelectedSoundOnce());
    }
}
