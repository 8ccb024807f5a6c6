using System.IO;
using System.Linq;
using Xunit;

public class StartupTests
{
    [Fact]
    public void NewGameFromTheTitleMenuReachesPlay()
    {
        using var game = new TestGame();
        Assert.Contains("[No Save Found] (disabled)", game.Do("screen"));

        game.StartNewGame();

        Assert.True(game.Logged("All critical components found and ready!"));
        Assert.True(game.Logged("Starting fresh game..."));
        Assert.Empty(game.Errors);
        Assert.False(File.Exists(game.SavePath));
    }
}
