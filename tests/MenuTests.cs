/*
 * Tests the main menu from a fresh PlayerPrefs file by pressing on-screen text and reading the
 * screen listing, in which each line is kind, x, y, width, height and text. Settings are checked
 * in the engine's static Screen, AudioListener and PlayerPrefs values, and Restart starts a new
 * game on the same prefs file to show that they persist.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 1-5 and 17: the main menu and its settings.
public class MenuTests
{
    [Fact]
    public void MainMenuShowsTitleMissionsAndButtons()
    {
        var g = new Game();
        string s = g.Screen;
        Assert.Contains("SHIP  IT!", s);
        // Counts mission cards: label lines whose text starts with a number and a full stop
        // followed by a capital, as in "1. PetVibe".
        Assert.Equal(16, s.Split('\n').Count(l => Regex.IsMatch(l, @"^label( \d+){4} \d+\. [A-Z]")));
        Assert.Contains("click to brief", g.Lines("label 222 246")[0]);
        // With 16 cards and 15 of them locked, only the first card can be briefed.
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

    [Fact]
    public void SoundCyclesOffHalfFullAndIsKept()
    {
        var g = new Game();
        g.Do("press Sound:");
        Assert.Single(g.Lines("Sound: OFF"));
        Assert.Equal(0f, AudioListener.volume);
        g.Do("press Sound:");
        Assert.Equal(0.5f, AudioListener.volume);
        g = g.Restart();
        Assert.Single(g.Lines("Sound: Half"));
        Assert.Equal(0.5f, AudioListener.volume);
        // The in-run button goes on from half to full, so it follows the same Off, Half, Full
        // cycle as the menu's button.
        g.Start().Do("press GOT IT\npress Done planning\npress Snd: half");
        Assert.Single(g.Lines("Snd: full"));
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void DisplaySettingsChangeTheScreenAndComeBackAtTheNextStart()
    {
        var g = new Game();
        g.Do("press Display\npress 1600 x 900\npress Full screen");
        Assert.Equal((1600, 900, true), (Screen.width, Screen.height, Screen.fullScreen));
        g = g.Restart();
        Assert.Equal((1600, 900, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Contains("SHIP  IT!", g.Screen);
    }

    [Fact]
    public void TopScoresListsRecordedRunsBestFirst()
    {
        var g = new Game();
        g.Do("press Top Scores");
        Assert.Single(g.Lines("No scores yet"));
        g.Do("press ‹ Back");
        Assert.Contains("click to brief", g.Screen);
        // Written straight to the prefs file as tab-separated score and mission lines; the restart
        // is needed because a new Player reloads PlayerPrefs.
        File.WriteAllText(g.Prefs, "{\"vtd_scores\":\"950\\tTaskFlow\\n420\\tPetVibe\\n\"}");
        g = g.Restart();
        g.Do("press Top Scores");
        string s = g.Screen;
        Assert.Contains("TOP SCORES", s);
        Assert.True(s.IndexOf("#1") < s.IndexOf("950") && s.IndexOf("950") < s.IndexOf("TaskFlow") && s.IndexOf("TaskFlow") < s.IndexOf("#2") && s.IndexOf("#2") < s.IndexOf("420"), s);
    }

    [Fact]
    public void DoubleClickFlipsFullScreenOnMenuAndBriefing()
    {
        var g = new Game();
        // dclick sends a click with clickCount 1 and then a second click with clickCount 2.
        g.Do("dclick 640 650");
        Assert.True(Screen.fullScreen);
        Assert.Equal(1, PlayerPrefs.GetInt("vtd_fs"));
        g.Do("press PetVibe\ndclick 640 40");
        Assert.False(Screen.fullScreen);
        Assert.Contains("MISSION BRIEFING", g.Screen);
    }
}
