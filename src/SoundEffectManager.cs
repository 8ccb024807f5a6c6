using UnityEngine;

/// <summary>
/// Plays named sound effects, NPC voice blips and the background music. The calls are static and
/// reach the instance in the current scene; with none, or no clip under a name, they do nothing.
/// </summary>
public class SoundEffectManager : MonoBehaviour
{
    [Header("Audio Sources")]
    [SerializeField] private AudioSource effectsSource;
    [SerializeField] private AudioSource voiceSource;
    [SerializeField] private AudioSource musicSource; // holds the looping music clip

    private static SoundEffectManager instance;
    private SoundEffectLibrary soundEffectLibrary;

    private void Awake()
    {
        instance = this;
        soundEffectLibrary = GetComponent<SoundEffectLibrary>();
    }

    /// <summary>
    /// Plays a random clip of the named group; false, the value every caller passes, plays it at
    /// normal pitch.
    /// </summary>
    public static void Play(string soundName, bool randomPitch = false)
    {
        if (instance == null) return;
        AudioClip clip = instance.soundEffectLibrary.GetRandomClip(soundName);
        if (clip == null) return;
        instance.effectsSource.pitch = randomPitch ? Random.Range(1f, 1.5f) : 1f;
        instance.effectsSource.PlayOneShot(clip);
    }

    public static void PlayVoice(AudioClip clip, float pitch)
    {
        if (instance == null) return;
        instance.voiceSource.pitch = pitch;
        instance.voiceSource.PlayOneShot(clip);
    }

    /// <summary>Starts the music; a call while it plays changes nothing, as the menus call it on every refresh.</summary>
    public static void StartBackgroundMusic()
    {
        if (instance == null || instance.musicSource.isPlaying) return;
        instance.musicSource.Play();
    }

    public static void StopBackgroundMusic()
    {
        if (instance == null) return;
        instance.musicSource.Stop();
    }
}
