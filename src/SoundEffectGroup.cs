/*
 * Serializable pairing of a name with a list of audio clips.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct SoundEffectGroup
{
    public string name;
    public List<AudioClip> audioClips;
}
