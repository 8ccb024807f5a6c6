using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>Audio: SoundEffectManager with its library and music; also used by the main menu</summary>
    internal static void BuildAudio()
    {
        var audio = Obj("SoundEffectManager");
        var groups = new List<SoundEffectGroup>();
        foreach (var name in new[] { "Chest", "AttackSwing", "AttackHit", "EnemyHurt", "EnemyDeath", "SwordHit" })
            groups.Add(new SoundEffectGroup { name = name, audioClips = new List<AudioClip> { Clip(name) } });
        Set(audio.AddComponent<SoundEffectLibrary>(), "soundEffectGroups", groups.ToArray());
        var music = audio.AddComponent<AudioSource>();
        music.clip = Clip("BackgroundMusic", 120f);
        music.loop = true;
        var manager = audio.AddComponent<SoundEffectManager>();
        Set(manager, "effectsSource", audio.AddComponent<AudioSource>());
        Set(manager, "voiceSource", audio.AddComponent<AudioSource>());
        Set(manager, "musicSource", music);

        // The title scene calls this too; only the game scene has the music starter.
        if (SceneManager.GetActiveScene().name == "GameScene")
            Obj("GameSceneMusicStarter").AddComponent<GameSceneMusicStarter>();
    }
}
