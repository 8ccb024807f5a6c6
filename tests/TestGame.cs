using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A play session through the example's host: its scenes, its commands, the log it writes, and a
/// save folder of its own.
/// </summary>
public sealed class TestGame : IDisposable
{
    public readonly GameHost Host = new GameHost();
    public readonly List<(LogType type, string text)> Logs = new List<(LogType, string)>();
    public readonly string SaveFolder;

    public TestGame(string scene = "MainMenu", string saveFolder = null)
    {
        SaveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "rpg-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveFolder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
        Debug.WriteToConsole = false;
        Debug.MessageLogged += OnLog;
        Host.Start(scene);
    }

    void OnLog(LogType type, string text) => Logs.Add((type, text));

    public string SavePath => Path.Combine(SaveFolder, "saveData.json");

    public string Do(string command) => Host.Execute(command);

    public bool Logged(string fragment) => Logs.Any(l => l.text.Contains(fragment));

    public IEnumerable<string> Errors => Logs.Where(l => l.type == LogType.Error || l.type == LogType.Exception).Select(l => l.text);

    /// <summary>Runs frames until the condition holds or the game seconds run out.</summary>
    public bool RunUntil(Func<bool> condition, float seconds = 5f)
    {
        for (float t = 0; t < seconds; t += Engine.FrameStep)
        {
            if (condition()) return true;
            Engine.Frame();
        }
        return condition();
    }

    /// <summary>New Game on the title menu, then on the in-game menu, until the fresh game is set up.</summary>
    public void StartNewGame()
    {
        Do("click New Game");
        Do("wait 0.2");
        Do("click New Game");
        Assert.True(RunUntil(() => Logged("Fresh game setup complete!"), 5f), "the fresh game was not set up");
        Do("wait 0.5");
    }

    public T Find<T>(string name = null) where T : Component
        => Engine.All<T>().First(c => name == null || c.name == name);

    public void Dispose()
    {
        Debug.MessageLogged -= OnLog;
        try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
    }
}
