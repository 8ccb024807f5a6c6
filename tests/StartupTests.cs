/*
 * Covers reaching play from the title menu, and running every inspector context command in the
 * game's assembly through the host without errors.
 */
using System.Reflection;
using System.IO;
using System.Linq;
using Xunit;

public class StartupTests
{
    [Fact]
    public void NewGameFromTheTitleMenuReachesPlay()
    {
        using var game = new TestGame();
        // With no save in the fresh folder, Continue shows disabled.
        Assert.Contains("[No Save Found] (disabled)", game.Do("screen"));

        game.StartNewGame();

        Assert.True(game.Logged("All critical components found and ready!"));
        Assert.True(game.Logged("Starting fresh game..."));
        Assert.Empty(game.Errors);
        // Starting a new game writes no save file.
        Assert.False(File.Exists(game.SavePath));
    }
}

public class ContextMenuTests
{
    /// <summary>Every inspector command in the game's scripts runs through the host's menu command.</summary>
    [Fact]
    public void EveryContextMenuCommandRunsFromTheHost()
    {
        using var game = new TestGame();
        game.StartNewGame();
        // Collects each ContextMenu attribute on instance methods declared by any type in the
        // assembly holding SaveController, pairing the type with its label.
        var commands = typeof(SaveController).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .SelectMany(m => m.GetCustomAttributes<UnityEngine.ContextMenu>().Select(a => (type: t, label: a.menuItem))))
            .ToList();
        // The count is fixed at 29, so adding or removing a command fails here until it is
        // updated.
        Assert.Equal(29, commands.Count);
        foreach (var (type, label) in commands)
        {
            // First throws if no live component of that type exists, so each such type needs one
            // in the started game.
            var target = UnityEngine.Engine.All<UnityEngine.Component>().First(c => type.IsInstanceOfType(c));
            string printed = game.Do($"menu \"{target.name}\" \"{label}\"");
            Assert.DoesNotContain("Error", printed);
        }
        Assert.DoesNotContain(game.Logs, l => l.type == UnityEngine.LogType.Exception);
    }
}
