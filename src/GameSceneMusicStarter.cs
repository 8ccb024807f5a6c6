/*
 * Plays the shared background music through SoundEffectManager, by default after a short Invoke
 * delay from Start, with public calls to start or stop it.
 */
using UnityEngine;

public class GameSceneMusicStarter : MonoBehaviour
{
    [Header("Music Settings")]
    [SerializeField] private bool startMusicOnAwake = true;
    [SerializeField] private float delayBeforeStart = 0.1f;

    private void Start()
    {
        // When false, music only starts once StartMusic is called.
        if (startMusicOnAwake)
        {
            // Start music with a small delay to ensure SoundEffectManager is ready
            Invoke(nameof(StartGameMusic), delayBeforeStart);
        }
    }

    private void StartGameMusic()
    {
        SoundEffectManager.StartBackgroundMusic();
        Debug.Log("Game scene background music started");
    }

    /// <summary>
    /// Starts right away, skipping the delay and log of the Start path.
    /// </summary>
    public void StartMusic()
    {
        SoundEffectManager.StartBackgroundMusic();
    }

    public void StopMusic()
    {
        SoundEffectManager.StopBackgroundMusic();
    }
}
