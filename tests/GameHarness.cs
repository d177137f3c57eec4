using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Shared.Scenes.Curtains;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the player does (the first scene, then frames), unpaced, with its own
/// PlayerPrefs folder. One game runs at a time in the process: a new start resets the engine and
/// the curtains, which otherwise live as long as the process.
/// </summary>
public sealed class GameHarness : IDisposable
{
    public readonly Player Player;
    public readonly StringWriter Output = new StringWriter();
    public readonly string DataPath;

    public GameHarness(string dataPath = null)
    {
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-test").FullName;
        Environment.SetEnvironmentVariable("STUBS_DATA_PATH", DataPath);
        EngineLoop.Reset();
        typeof(CurtainsScene).GetField("_controllerInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Player = new Player(Output, paced: false);
        Player.Boot();
    }

    public static T Find<T>() where T : UnityEngine.Object =>
        UnityEngine.Object.FindObjectsOfType<T>().OrderByDescending(o => o.GetInstanceID()).FirstOrDefault();

    /// <summary>Runs frames until the condition holds; fails the test after the simulated seconds.</summary>
    public void RunUntil(Func<bool> condition, float seconds, string what)
    {
        Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out waiting for " + what);
    }

    /// <summary>Boots through the splash until the title's overlays are all loaded.</summary>
    public Game.Scenes.LLTitleRoot RunToTitle()
    {
        RunUntil(() => Find<LLLeaderboardRoot>() is LLLeaderboardRoot l && !l.Ready.keepWaiting, 20, "the title");
        return Find<Game.Scenes.LLTitleRoot>();
    }

    public string Run(string command)
    {
        Output.GetStringBuilder().Clear();
        Assert.True(Player.Execute(command), command + ": " + Output);
        return Output.ToString();
    }

    public void Dispose()
    {
        EngineLoop.Quit();
    }
}
