/*
 * Tests pause and speed, the end of a run, the unlock of the next mission and the synthesised
 * audio, driving the game with typed commands and reading private fields. Sprint progress is
 * tracked through the single screen line that contains "SPRINT  ", and the longer tests loop one
 * game second at a time until a private flag says the run is over.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 13, 15 and 16: pause and speed, the end of a run, music and effects.
public class RunTests
{
    /// <summary>
    /// Single fails the test unless exactly one screen line holds the sprint text.
    /// </summary>
    static string SprintLine(Game g) => g.Lines("SPRINT  ").Single();

    [Fact]
    public void PauseSpeedAndBackToMenu()
    {
        var g = new Game().Start();
        g.Do("press GOT IT\npress Done planning\nkey Space\nwait 2\nkey P");
        string line = SprintLine(g);
        g.Do("wait 3");
        // While paused by key P, three seconds of frames leave the sprint line unchanged.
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
        // The first Escape still left the run on screen; this second one leaves the run for the
        // menu.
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
        // At most 400 rounds of Space and one second, each second being 60 frames, before checking
        // that a cutscene is up.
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
        // A loss leaves the second card locked; it sits at x 474, beside the first card at 222.
        Assert.Single(g.Lines("LOCKED").Where(l => l.StartsWith("label 474 246")));
    }

    [Fact]
    public void WinningUnlocksTheNextMissionForGood()
    {
        // PetVibe to the last sprint: two DBAs pay the tech debt down, a team that covers each
        // bug type is hired as the money comes in, and the MVP launches after the first sprint
        // with every marketing and sales channel and the perks that the money allows.
        var g = new Game().Start();
        g.Do("press GOT IT\npress Build now\npress Build now\npress Done planning\nkey Tab\nkey Tab");
        // Each entry is the number key that picks a hire, followed by the grid column and row to
        // place it on.
        var team = new System.Collections.Generic.Queue<(int key, int col, int row)>(new[] {
            (2, 12, 8), (2, 9, 8), (7, 4, 2), (7, 4, 5), (1, 4, 3), (3, 4, 6), (5, 7, 2), (4, 7, 5), (1, 7, 3), (2, 7, 6),
            (3, 10, 2), (5, 10, 5), (4, 10, 3), (1, 10, 6), (2, 13, 2), (3, 13, 5), (5, 13, 3), (4, 13, 6) });
        bool Over() => g.Get<bool>("won") || g.Get<bool>("gameOver");
        while (!Over())
        {
            // Hires wait until money is above 40000 and then go out in queue order.
            while (team.Count > 0 && g.Get<int>("money") > 40000)
            {
                var (key, col, row) = team.Dequeue();
                g.Do("key Alpha" + key + "\nclick " + MissionTests.Cell(col, row) + "\nclick 150 30");
            }
            g.Do("key Space\nwait 1");
            while (g.Get<object>("phase").ToString() != "Prep" && !Over()) g.Do("wait 1");
            // The launch and the channel and perk buttons run only once, after the first sprint.
            if (g.Get<bool>("launched")) continue;
            g.Do("press Done planning\npress LAUNCH TO PROD\npress PEOPLE\npress Marketing >");
            // each channel once, where it stood before the first click
            foreach (var l in g.Lines(" Enable")) g.Click(l);
            g.Do("key Escape\npress Sales >");
            foreach (var l in g.Lines(" Enable")) g.Click(l);
            g.Do("key Escape\npress Benefits >");
            g.Button("$6K"); g.Button("$9K"); g.Button("$5K");
            g.Do("key Escape");
        }
        Assert.True(g.Get<bool>("won"), g.Get<string>("overMsg"));
        Assert.Contains("next mission unlocked", g.Screen);
        g.Do("press Skip >>");
        Assert.Contains("SCORE  " + g.Get<int>("finalScore") + "     ★ NEW BEST!", g.Screen);
        g.Do("press Back to menu");
        g = g.Restart();
        // After a win and a restart, exactly one line says "click to brief", and it must be the
        // second card.
        Assert.Single(g.Lines("click to brief"), l => l.StartsWith("label 474 246"));
    }

    [Fact]
    public void MusicAndEffectsAreSynthesisedAndPlayed()
    {
        var g = new Game();
        var sources = g.Player.gameObject.GetComponents<AudioSource>();
        // Index 0 plays the one-shot effects and index 1 loops the music, as the checks below use
        // them.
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
        // A clip counts as loud when any sample's size is above 0.05, so an all-silent clip fails.
        return d.Any(v => System.Math.Abs(v) > 0.05f);
    }
}
