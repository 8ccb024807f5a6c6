using UnityEngine;

public class SoundEffectManager : MonoBehaviour
{
    // SKELETON: written in full by the sound issue
    public static void Play(string soundName, bool randomPitch = false) { }
    public static void PlayVoice(AudioClip clip, float pitch) { }
    public static void StartBackgroundMusic() { }
    public static void StopBackgroundMusic() { }
}
