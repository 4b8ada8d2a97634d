// The start, a stand-in for the Unity player: creates the game object, adds the game to it, and
// plays it with the commands typed on standard input.
using System;
using UnityEngine;

static class Program
{
    static void Main()
    {
        var player = new Player();
        player.gameObject.AddComponent<VibeTowerDefense>();
        player.Run(Console.In, Console.Out);
    }
}
