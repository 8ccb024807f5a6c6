using UnityEngine;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>Audio: SoundEffectManager with its library and music (sound issue); also used by the main menu</summary>
    internal static void BuildAudio()
    {
    }
}
