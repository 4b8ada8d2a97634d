using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, as Unity's is: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as stubs/Player does, with PlayerPrefs in a file of its own, and drives it
/// with the player's typed commands.
/// </summary>
class Game
{
    public readonly string Prefs;
    public readonly Player Player;
    public readonly VibeTowerDefense Script;

    public Game(string prefs = null)
    {
        Prefs = prefs ?? Path.Combine(Path.GetTempPath(), "vtd-test-" + Guid.NewGuid().ToString("N") + ".json");
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Prefs);
        Player = new Player();
        Script = Player.gameObject.AddComponent<VibeTowerDefense>();
    }

    /// <summary>Starts the game again on the same PlayerPrefs file.</summary>
    public Game Restart() => new Game(Prefs);

    /// <summary>Runs commands, one a line, and returns what they printed.</summary>
    public string Do(string commands) => string.Concat(commands.Split('\n').Select(l => Player.Run(l)));

    public string Screen => Player.Run("screen");

    /// <summary>The text of each screen line that contains what.</summary>
    public string[] Lines(string what) => Screen.Split('\n').Where(l => l.Contains(what)).ToArray();

    /// <summary>Clicks the centre of the first button whose text is exactly text.</summary>
    public void Button(string text) => Click(Lines("button").First(l => l.EndsWith(" " + text)));

    /// <summary>Clicks the centre of what a screen line shows.</summary>
    public void Click(string line)
    {
        var b = line.Split(' ').Skip(1).Take(4).Select(float.Parse).ToArray();
        Do("click " + (b[0] + b[2] / 2) + " " + (b[1] + b[3] / 2));
    }

    /// <summary>A private field of the game, for a value that no screen shows.</summary>
    public T Get<T>(string field) => (T)typeof(VibeTowerDefense).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Script);

    /// <summary>Clicks an unlocked mission card and picks an opening strategy.</summary>
    public Game Start(string mission = "PetVibe", string strategy = "VC-funded")
    {
        Assert.Equal("", Do("press " + mission + "\npress " + strategy));
        return this;
    }
}
