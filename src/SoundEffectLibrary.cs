/*
 * Maps each group's name to its clip list when the object wakes, and hands back one clip chosen at
 * random for a given name.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundEffectLibrary : MonoBehaviour
{

    [SerializeField] private SoundEffectGroup[] soundEffectGroups;
    private Dictionary<string, List<AudioClip>> soundDictionary;

    private void Awake()
    {
        InitializeDictionary();
    }

    private void InitializeDictionary()
    {
        soundDictionary = new Dictionary<string, List<AudioClip>>();
        foreach (SoundEffectGroup group in soundEffectGroups)
        {
            // A later group with the same name replaces an earlier one.
            soundDictionary[group.name] = group.audioClips;
        }
    }

    public AudioClip GetRandomClip(string name)
    {
        if (soundDictionary.ContainsKey(name))
        {
            List<AudioClip> audioClips = soundDictionary[name];
            if (audioClips.Count > 0)
            {
                // Integer Random.Range excludes its upper bound, so every index from 0 to Count−1
                // can be chosen; an unknown name or an empty list gives null.
                return audioClips[Random.Range(0, audioClips.Count)];
            }
        }
        return null;
    }
}
