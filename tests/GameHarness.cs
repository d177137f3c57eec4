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
        Console.SetOut(Output);
        Console.SetError(new StreamWriter(Path.Combine(DataPath, "log.txt")) { AutoFlush = true });
        Player = new Player(Output, paced: false);
        Player.Boot();
    }

    public static T Resolve<T>() => Find<Zenject.SceneContext>().Container.Resolve<T>();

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
        // The leaderboard is the last overlay the title loads; hidden overlays are inactive.
        RunUntil(() => Find<Game.Scenes.LLTitleRoot>() is Game.Scenes.LLTitleRoot t
            && Field<Game.Scenes.LLLeaderboardRoot>(t, "_leaderboard") is Game.Scenes.LLLeaderboardRoot l && !l.Ready.keepWaiting, 20, "the title");
        return Find<Game.Scenes.LLTitleRoot>();
    }

    /// <summary>Runs a player command; returns what it (and the game, e.g. OpenURL) printed.</summary>
    public string Run(string command)
    {
        Output.GetStringBuilder().Clear();
        Assert.True(Player.Execute(command), command + ": " + Output);
        return Output.ToString();
    }

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetFieldInHierarchy(name).GetValue(owner);

    /// <summary>Quits; a platform or Steam user that the test set goes with the game.</summary>
    public void Dispose()
    {
        EngineLoop.Quit();
        foreach (var setting in new[] { "STUBS_PLATFORM", "STUBS_STEAM_USER", "STUBS_STEAM_FRIENDS" })
            Environment.SetEnvironmentVariable(setting, null);
    }
}

static class ReflectionExtensions
{
    public static FieldInfo GetFieldInHierarchy(this Type t, string name)
    {
        for (; t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
        return null;
    }
}
