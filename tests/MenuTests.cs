using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class MenuTests
{
    [Fact]
    public void MainMenuShowsTitleMissionsAndButtons()
    {
        var g = new Game();
        string s = g.Screen;
        Assert.Contains("SHIP  IT!", s);
        Assert.Equal(16, s.Split('\n').Count(l => Regex.IsMatch(l, @"^label( \d+){4} \d+\. [A-Z]")));
        Assert.Contains("click to brief", g.Lines("label 222 246")[0]);
        Assert.Equal(15, g.Lines("LOCKED").Length);
        foreach (var b in new[] { "Sound: Full", "Top Scores", "Display", "Quit", "Continue (no save yet)" })
            Assert.Single(g.Lines("button").Where(l => l.EndsWith(b)));
    }

    [Fact]
    public void QuitEndsThePlayer()
    {
        var g = new Game();
        g.Do("press Quit");
        Assert.True(g.Player.Ended);
    }
}
