/*
 * Checks sound playback by counting the log line SoundEffectManager writes for each clip, so a
 * sound counts as played only if that exact line appears. Music, chest, attack and villager sounds
 * are triggered through ordinary play.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests
{
    /// <summary>
    /// Matches whole lines, so each play of a clip adds exactly one.
    /// </summary>
    static int Plays(TestGame game, string clip) => game.Logs.Count(l => l.text == "[Sound] SoundEffectManager plays " + clip);

    [Fact]
    public void MusicAndEffectsPlayThroughTheGame()
    {
        using var game = new TestGame();
        Assert.Equal(1, Plays(game, "BackgroundMusic"));

        game.StartNewGame();
        game.Do("hold D 0.4"); // up to the chest
        game.Do("press E");
        game.Do("press Q");
        // Places the player just right of the villager so E talks to it.
        GameScene.Player.transform.position = GameHost.FindObject("Villager").transform.position + Vector3.right * 0.9f;
        game.Do("wait 0.1");
        game.Do("press E");
        game.Do("wait 0.1");

        // Once for the title menu and once more for the game scene.
        Assert.Equal(2, Plays(game, "BackgroundMusic"));
        Assert.Equal(1, Plays(game, "Chest"));
        Assert.Equal(1, Plays(game, "AttackSwing"));
        Assert.True(Plays(game, "villager_voice") > 0);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void MusicStartsOnceAndAgainAfterStop()
    {
        using var game = new TestGame("GameScene");
        game.Do("click New Game");
        Assert.True(game.RunUntil(() => game.Logged("Game scene background music started"), 1f));
        Assert.Equal(1, Plays(game, "BackgroundMusic"));

        var starter = game.Find<GameSceneMusicStarter>();
        starter.StopMusic();
        starter.StartMusic();
        // The second StartMusic while already playing adds no play, so only the first one after
        // StopMusic counts.
        starter.StartMusic();
        Assert.Equal(2, Plays(game, "BackgroundMusic"));
    }

    [Fact]
    public void UnknownNamePlaysNothing()
    {
        using var game = new TestGame("GameScene");
        SoundEffectManager.Play("NoSuchSound", false);
        Assert.DoesNotContain(game.Logs, l => l.text.StartsWith("[Sound]") && l.text.Contains("NoSuchSound"));
        Assert.Empty(game.Errors);
    }
}
