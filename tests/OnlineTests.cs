using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Game.CoreLogic;
using Game.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>Another player of the game: the player program run as a child process, fed by stdin.</summary>
sealed class ChildPlayer : IDisposable
{
    readonly Process _process;
    readonly StringBuilder _out = new StringBuilder(), _err = new StringBuilder();
    public readonly string DataPath = Directory.CreateTempSubdirectory("game-child").FullName;

    public ChildPlayer(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["STUBS_DATA_PATH"] = DataPath;
        start.Environment["STUBS_HTTP_SERVER"] = StubServerFixture.Address;
        _process = Process.Start(start);
        _process.OutputDataReceived += (_, e) => { lock (_out) _out.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_err) _err.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public void Send(params string[] commands)
    {
        foreach (var c in commands) _process.StandardInput.WriteLine(c);
        _process.StandardInput.Flush();
    }

    public string Output { get { lock (_out) return _out.ToString(); } }
    public string Log { get { lock (_err) return _err.ToString(); } }

    public void Dispose()
    {
        try { if (!_process.HasExited) { Send("quit"); if (!_process.WaitForExit(5000)) _process.Kill(); } } catch (Exception) { }
        _process.Dispose();
    }
}

public class OnlineTests : IClassFixture<StubServerFixture>
{
    readonly ITestOutputHelper _out;
    public OnlineTests(ITestOutputHelper output) { _out = output; }

    /// <summary>Runs frames paced to the wall clock (network replies take real time) until the condition holds.</summary>
    static void RunPaced(Func<bool> condition, float seconds, string what)
    {
        var clock = Stopwatch.StartNew();
        long frames = 0;
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
            var ahead = TimeSpan.FromSeconds(frames * EngineLoop.FrameStep) - clock.Elapsed;
            if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
            frames++;
            EngineLoop.Step();
        }
    }

    [Fact]
    public void Scratch()
    {
        using var other = new ChildPlayer();
        other.Send("wait 9", "call LLTitleRoot.LocalPlayPressed", "wait 2", "call LLGameModeSelectDialogRoot.PlayOnlineGame true");
        using var game = new GameHarness();
        game.RunToTitle();
        Thread.Sleep(8000);
        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(2);
        game.Run("call LLGameModeSelectDialogRoot.PlayOnlineGame true");
        RunPaced(() => GameHarness.Find<GameController>() != null, 60, "the match");
        _out.WriteLine(other.Output);
        var gc = GameHarness.Find<GameController>();
        var clock = Stopwatch.StartNew();
        other.Send("quit");
        for (int i = 0; i < 20; i++)
        {
            var until = clock.Elapsed.TotalSeconds + 5;
            RunPaced(() => clock.Elapsed.TotalSeconds > until, 10, "x");
            dynamic st = GameHarness.Field<object>(gc, "_gameState");
            if (st == null || st.Round == null) { _out.WriteLine("no state"); continue; }
            var online = GameHarness.Resolve<Shared.DordaTec.INetService>();
            _out.WriteLine($"t={clock.Elapsed.TotalSeconds:0} cur={st.Round.CurrentPlayer} deck={st.Deck.Remaining} events={GameHarness.Field<System.Collections.ICollection>(gc, "_events").Count} disc0={gc.HasDisconnected(0)} disc1={gc.HasDisconnected(1)} players={string.Join(",", online.Room.Data.Players.Select(p => p.Id))} pause={gc.PauseGameFlow}");
        }
    }
}
