using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 13, 15 and 16: pause and speed, the end of a run, music and effects.
public class RunTests
{
    static string SprintLine(Game g) => g.Lines("SPRINT  ").Single();

    [Fact]
    public void PauseSpeedAndBackToMenu()
    {
        var g = new Game().Start();
        g.Do("press GOT IT\npress Done planning\nkey Space\nwait 2\nkey P");
        string line = SprintLine(g);
        g.Do("wait 3");
        Assert.Equal(line, SprintLine(g));
        Assert.Single(g.Lines("button").Where(l => l.EndsWith(" Resume")));
        g.Do("press Resume\nwait 3");
        Assert.NotEqual(line, SprintLine(g));
        g.Do("key Tab");
        Assert.Single(g.Lines("button").Where(l => l.EndsWith(" 2x")));
        g.Do("press 2x\nkey Tab");
        Assert.Single(g.Lines("button").Where(l => l.EndsWith(" 1x")));
        g.Do("press Server / Infra\nkey Escape");
        Assert.Contains("Sprint 1/18", g.Screen);
        g.Do("key Escape");
        Assert.Contains("SHIP  IT!", g.Screen);
        g.Start().Do("press GOT IT\npress Done planning\npress Menu");
        Assert.Contains("SHIP  IT!", g.Screen);
    }

    [Fact]
    public void RunEndsWithCutsceneReportAndScore()
    {
        // Never launching: the last sprint ends the run.
        var g = new Game().Start();
        g.Do("press GOT IT\npress Done planning\nkey Tab\nkey Tab");
        for (int i = 0; i < 400 && !g.Get<bool>("gameOver"); i++) g.Do("key Space\nwait 1");
        Assert.Contains("Skip >>", g.Screen);
        g.Do("press Skip >>");
        string s = g.Screen;
        Assert.True(s.Contains("NEVER SHIPPED"), s);
        Assert.Contains("SCORE  " + g.Get<int>("finalScore"), s);
        g.Do("press Save");
        Assert.Contains("Can only save during a run.", g.Screen);
        g.Do("press Back to menu\npress Top Scores");
        Assert.Single(g.Lines(g.Get<int>("finalScore").ToString()));
        Assert.Single(g.Lines("PetVibe · sprint 18"));
        g.Do("press ‹ Back");
        Assert.Single(g.Lines("LOCKED").Where(l => l.StartsWith("label 474 246")));
    }

    [Fact]
    public void MusicAndEffectsAreSynthesisedAndPlayed()
    {
        var g = new Game();
        var sources = g.Player.gameObject.GetComponents<AudioSource>();
        Assert.Equal(2, sources.Length);
        Assert.True(sources[1].isPlaying && sources[1].loop);
        Assert.True(Loud(sources[1].clip));
        g.Start().Do("press GOT IT\npress Build now\npress Done planning\nkey Alpha2\nclick 715 286\nkey Space\nwait 30");
        var played = sources[0].oneShots.Select(c => c.name).Distinct().ToArray();
        Assert.Contains("wave", played);
        Assert.Contains("shoot", played);
        Assert.Contains("kill", played);
        Assert.True(sources[0].oneShots.All(Loud));
    }

    static bool Loud(AudioClip c)
    {
        var d = new float[c.samples];
        c.GetData(d, 0);
        return d.Any(v => System.Math.Abs(v) > 0.05f);
    }
}
