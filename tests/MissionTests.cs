/*
 * Tests one mission from the briefing to a saved and continued run, driving the game with typed
 * commands and reading the game's private fields by reflection where no screen shows a value. Grid
 * clicks go through Cell, which turns a column and row into the pixel centre of that cell.
 * FirstSprint builds a common starting point of one finished sprint. A few checks go further by
 * reflection, setting the wave and calling the game's private spawn and damage methods directly.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs 6-10 and 14: brief a mission, plan, hire, run a sprint, launch, save and continue.
public class MissionTests
{
    // The centre of a grid cell on a 1280 x 720 screen: 41 px cells from (285, 61).
    internal static string Cell(int col, int row) => (305 + 41 * col) + " " + (81 + 41 * row);

    /// <summary>PetVibe with both MVP features planned and two Full-Stack Engs, one sprint run.</summary>
    static Game FirstSprint()
    {
        var g = new Game().Start();
        // wait 40 runs RoundToInt(40 / (1/60)) = 2400 frames, which the later checks rely on to
        // finish sprint 1.
        g.Do("press GOT IT\npress Build now\npress Build now\npress Done planning\nkey Alpha2\nclick " + Cell(12, 8) + "\nclick " + Cell(9, 8) + "\nkey Space\nwait 40");
        return g;
    }

    [Fact]
    public void BriefingShowsTheMissionAndTheStrategyDecidesTheStart()
    {
        var g = new Game();
        g.Do("press PetVibe");
        string s = g.Screen;
        foreach (var t in new[] { "1. PetVibe", "Day one.", "A cute pet e-shop", "STAKES", "LESSON: BASICS", "VC-funded", "Move fast (vibe)", "AI-first", "Security-first", "Lean / bootstrapped", "Craftsmanship" })
            Assert.Contains(t, s);
        g.Do("press ‹ Back");
        Assert.Contains("SHIP  IT!", g.Screen);
        int vc = g.Start().Get<int>("money");
        Assert.Empty(g.Lines("label 492 133 36 17 SEC"));
        var sec = new Game().Start("PetVibe", "Security-first");
        // Security-first starts with 260 less money than VC-funded; the VC run has no SEC badge,
        // as checked above.
        Assert.Equal(260, vc - sec.Get<int>("money"));
        // the free Security Eng stands on the first starter cell, (5, 2), with its badge above it
        Assert.Single(sec.Lines("label 492 133 36 17 SEC"));
    }

    [Fact]
    public void BacklogListsTheMvpFirstAndBuildingItUnlocksTheRest()
    {
        var g = new Game().Start();
        g.Do("press GOT IT");
        string s = g.Screen;
        // Each index must be found and in order: Core Workflow before User Accounts, and User
        // Accounts before the first LOCKED entry.
        int core = s.IndexOf("★◇ Core Workflow (MVP)"), accounts = s.IndexOf("★◇ User Accounts (MVP)"), locked = s.IndexOf("LOCKED");
        Assert.True(core > 0 && accounts > core && locked > accounts, s);
        Assert.Contains("ship core MVP first to unlock this", s);
        g.Do("press Build now");
        Assert.Single(g.Lines("Core Workflow (MVP)  (FSE)"));
        g = FirstSprint();
        s = g.Screen;
        Assert.Contains("SPRINT PLANNING — Sprint 1", s);
        Assert.DoesNotContain("LOCKED", s);
        Assert.Contains("Dark Mode  (eff", s);
        Assert.NotEmpty(g.Lines("button").Where(l => l.EndsWith(" Commit")));
        // a build queued behind a data-first pass, then taken off again: the pass stays
        g = new Game().Start();
        g.Do("press GOT IT");
        g.Button("◇ Data-first");
        g.Button("Queue build");
        Assert.Single(g.Lines("Core Workflow (MVP)  (FSE)"));
        g.Do("click 924 310");
        Assert.Single(g.Lines("◇ Data-first: Core Workflow (MVP)"));
        Assert.Empty(g.Lines("Core Workflow (MVP)  (FSE)"));
    }

    [Fact]
    public void HiringPlacesStaffOnFreeCellsOnlyAndLettingGoRefunds()
    {
        var g = new Game().Start();
        g.Do("press GOT IT\npress Done planning\nkey Alpha1");
        int m0 = g.Get<int>("money");
        // Of the four left clicks from here, only (6, 8) and (10, 3) hire, at 7000 each; (10, 4)
        // and the repeated (6, 8) are refused, so the two towers cost m0 - 14000 in all.
        g.Do("click " + Cell(6, 8));
        Assert.Equal(m0 - 7000, g.Get<int>("money"));
        g.Do("click " + Cell(10, 4) + "\nclick " + Cell(10, 3));
        Assert.Equal(2, g.Get<IList>("towers").Count);
        g.Do("click " + Cell(6, 8));
        Assert.Equal(2, g.Get<IList>("towers").Count);
        Assert.Equal(m0 - 14000, g.Get<int>("money"));
        g.Do("rclick " + Cell(10, 3));
        Assert.Equal(1, g.Get<IList>("towers").Count);
        // Letting the (10, 3) hire go gives some money back; the test asks only that the balance
        // rises above m0 - 14000.
        Assert.True(g.Get<int>("money") > m0 - 14000);
    }

    [Fact]
    public void SprintSpawnsBugsStaffWorkAndTheAccountingRuns()
    {
        var g = new Game().Start();
        // wait 3 is 180 frames, which is into the sprint but short of its end; the end comes
        // within the 37 seconds waited next.
        g.Do("press GOT IT\npress Build now\npress Done planning\nkey Alpha2\nclick " + Cell(12, 8) + "\nkey Space\nwait 3");
        Assert.NotEmpty(g.Get<IList>("enemies"));
        Assert.Contains("SPRINT  ", g.Screen);
        g.Do("wait 37");
        string s = g.Screen;
        Assert.Contains("SPRINT PLANNING — Sprint 1", s);
        Assert.Empty(g.Lines("★◇ Core Workflow"));
        Assert.Matches(@"stability [1-9]\d%", s);
        Assert.Matches(@"salaries -\$[1-9]", s);
        Assert.True(g.Get<int>("lastPayroll") > 0);
        // on ShopZilla's second route, from sprint 12, a Heisenbug splits into Glitches on that route
        PlayerPrefs.SetInt("vtd_unlocked", 5);
        PlayerPrefs.Save();
        g = g.Restart().Start("ShopZilla");
        var game = typeof(VibeTowerDefense);
        // Sprint 12 is set directly instead of being played up to.
        game.GetField("wave", Private).SetValue(g.Script, 12);
        var spawn = game.GetMethod("SpawnEnemy", Private);
        for (int i = 0; i < 2; i++) spawn.Invoke(g.Script, new[] { g.Get<object>("heisenbug") });
        // The second of the two Heisenbugs is the one taken, and the check below shows it is on
        // route 1.
        object bug = g.Get<IList>("enemies")[1];
        Assert.Equal(1, Field(bug, "pathIdx"));
        bug.GetType().GetField("dist").SetValue(bug, 200f);
        // 1000 damage at distance 200 is expected to kill the bug and put two Glitches into
        // splitPending.
        game.GetMethod("Damage", Private).Invoke(g.Script, new[] { bug, 1000f });
        var glitches = g.Get<IList>("splitPending");
        Assert.Equal(2, glitches.Count);
        foreach (object gl in glitches)
        {
            Assert.Equal(1, Field(gl, "pathIdx"));
            // Each Glitch must stand where PointAlongIdx places its own distance on route 1, not
            // on the first route.
            Assert.Equal(game.GetMethod("PointAlongIdx", Private).Invoke(g.Script, new object[] { 1, Field(gl, "dist") }), Field(gl, "pos"));
        }
    }

    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
    static object Field(object o, string name) => o.GetType().GetField(name).GetValue(o);

    [Fact]
    public void LaunchTurnsPreLaunchIntoUsersAndRevenue()
    {
        var g = FirstSprint();
        g.Do("press Done planning");
        Assert.Contains("PRE-LAUNCH", g.Screen);
        g.Do("press LAUNCH TO PROD");
        Assert.DoesNotContain("PRE-LAUNCH", g.Screen);
        Assert.True(g.Get<int>("users") > 0);
        g.Do("key Space\nwait 40");
        Assert.True(g.Get<int>("lastRevenue") > 0);
    }

    [Fact]
    public void SavedRunContinuesAfterARestart()
    {
        var g = new Game();
        // With no save yet, Continue leaves the menu on screen.
        g.Do("press Continue");
        Assert.Contains("SHIP  IT!", g.Screen);
        g = FirstSprint();
        g.Do("press Done planning\npress Save");
        int money = g.Get<int>("money");
        g = g.Restart();
        g.Do("press Continue saved run\npress Done planning");
        string s = g.Screen;
        Assert.Contains("PetVibe · e-shop", s);
        Assert.Contains("Sprint 2/18", s);
        Assert.Equal(money, g.Get<int>("money"));
        // Each Full-Stack Eng shows a 36 x 17 FSE badge, so two such lines mean both hires were
        // restored.
        Assert.Equal(2, g.Lines(" FSE").Count(l => l.EndsWith(" 36 17 FSE")));
    }

    [Fact]
    public void SavedAgentKeepsItsPromptEngAndLevel()
    {
        var g = new Game().Start("PetVibe", "AI-first");
        // (510, 163) and (510, 327) are Cell(5, 2) and Cell(5, 6), since 305 + 41 * 5 = 510, 81 +
        // 41 * 2 = 163 and 81 + 41 * 6 = 327.
        g.Do("press GOT IT\npress Done planning\nclick 510 163\npress Place\nclick 510 327\nclick 510 327\npress Upgrade prompt\npress Save");
        g = g.Restart();
        g.Do("press Continue saved run\npress Done planning\nclick 510 327");
        Assert.Contains("by Prompt Eng · L1", g.Screen);
        g.Do("key Escape\nclick 510 163");
        Assert.Contains("AGENT ARMY  1/1", g.Screen);
    }
}
