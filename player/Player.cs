// The start of the headless game: does the Unity player's part. It loads the first scene, the
// "SceneContainer" (SceneContext, LoveLetterInstaller and BootSceneRoot, from src/Scenes), runs frames
// paced to the wall clock, and reads commands from standard input (see README.md):
//   wait S | screen | click NAME | call TYPE.METHOD [ARGS] | drag NAME ONTO | type NAME TEXT | key KEYCODE
//   | focus on|off | quit
// Logging goes to standard error, command output to standard output.
using System;
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Stubs;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Stands in for the Unity player: Main hands it one command line at a time and steps frames
/// between them, and one instance keeps the frame count and clock that pacing compares.
/// </summary>
public class Player
{
    public static readonly string FirstScene = "SceneContainer";

    readonly TextWriter _out;
    readonly bool _paced;
    /// <summary>
    /// With _frames, gives the pacing: frame n is due n times FrameStep seconds after construction.
    /// </summary>
    readonly Stopwatch _clock = Stopwatch.StartNew();
    long _frames;

    public Player(TextWriter output, bool paced)
    {
        _out = output;
        _paced = paced;
    }

    public bool Quit => EngineLoop.IsQuitting;

    /// <summary>Loads the first scene, as the Unity player does at launch.</summary>
    public void Boot()
    {
        SceneManager.LoadScene(FirstScene);
    }

    /// <summary>Runs the given unscaled seconds of frames.</summary>
    public void Wait(float seconds)
    {
        // Rounds to the nearest whole frame and runs at least one. With a FrameStep of 0.02, wait
        // 0.5 runs 25 frames and wait 0 still runs 1. It stops early once quitting.
        int frames = Math.Max(1, (int)Math.Round(seconds / EngineLoop.FrameStep));
        for (int i = 0; i < frames && !Quit; i++) Frame();
    }

    void Frame()
    {
        if (_paced)
        {
            // Sleeps until this frame is due. A run that fell behind has a negative ahead and does
            // not sleep, so later frames run back to back until they catch up with the clock.
            var due = TimeSpan.FromSeconds(_frames * EngineLoop.FrameStep);
            var ahead = due - _clock.Elapsed;
            if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
        }
        _frames++;
        EngineLoop.Step();
    }

    /// <summary>Runs one command line; returns false for an unknown or failed command.</summary>
    public bool Execute(string line)
    {
        var parts = Split(line);
        // A blank line is no command and counts as success.
        if (parts.Length == 0) return true;
        string cmd = parts[0].ToLowerInvariant();
        switch (cmd)
        {
            case "wait":
                // Uses the invariant culture, so 0.5 reads the same under any locale. With no
                // argument it waits one second.
                Wait(parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 1f);
                return true;
            case "screen":
                foreach (var l in UiDriver.Screen()) _out.WriteLine(l);
                return true;
            case "click":
                // Reports failed, with the words echoed, if an argument is missing, Find found no
                // object (it writes why first), or the driver returns false.
                return Report(parts.Length > 1 && Find(parts[1]) is GameObject c && UiDriver.Click(c), "click", parts);
            case "drag":
                return Report(parts.Length > 2 && Find(parts[1]) is GameObject d && Find(parts[2]) is GameObject onto && UiDriver.Drag(d, onto), "drag", parts);
            case "type":
                // All words after the name are joined with single spaces. Runs of spaces collapse
                // in Split unless the text is quoted.
                return Report(parts.Length > 2 && Find(parts[1]) is GameObject t && UiDriver.Type(t, string.Join(" ", parts.Skip(2))), "type", parts);
            case "key":
                if (parts.Length < 2 || !Enum.TryParse(parts[1], true, out KeyCode key)) return Report(false, "key", parts);
                Input.SimulateKeyDown(key);
                // Two frames' worth of time runs before ok is written.
                Wait(2 * EngineLoop.FrameStep);
                return Report(true, "key", parts);
            case "focus":
                // No argument, on or true turns focus on; any other word, such as off, turns it
                // off. These words are case-sensitive, unlike the command name.
                EngineLoop.SetFocus(parts.Length < 2 || parts[1] == "on" || parts[1] == "true");
                return Report(true, "focus", parts);
            case "call":
                return Call(parts);
            case "quit":
                // Only asks to quit; Wait and Main stop once Quit turns true.
                Application.Quit();
                return true;
            default:
                _out.WriteLine("unknown command: " + cmd);
                return false;
        }
    }

    GameObject Find(string name)
    {
        var go = UiDriver.FindActive(name);
        if (go == null) _out.WriteLine("no active object named " + name);
        return go;
    }

    bool Report(bool ok, string what, string[] parts)
    {
        _out.WriteLine((ok ? "ok " : "failed ") + string.Join(" ", parts));
        return ok;
    }

    /// <summary>call TYPE.METHOD [ARGS]: a public method of the active component whose class, or a base
    /// class, is named TYPE, as a scene's button calls its root.</summary>
    bool Call(string[] parts)
    {
        int dot = parts.Length > 1 ? parts[1].LastIndexOf('.') : -1;
        if (dot < 0) return Report(false, "call", parts);
        string typeName = parts[1].Substring(0, dot), methodName = parts[1].Substring(dot + 1);
        var args = parts.Skip(2).ToArray();
        // Among active, enabled behaviours of that type or a subclass, the one with the highest
        // instance ID is the target.
        var target = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
            .Where(b => b.isActiveAndEnabled && Named(b.GetType(), typeName))
            .OrderByDescending(b => b.GetInstanceID()).FirstOrDefault();
        if (target == null) { _out.WriteLine("no active " + typeName); return false; }
        // Chooses by name and argument count only. Among overloads with the same count, the first
        // one reflection returns wins, and its parameter types decide how the words convert.
        var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
        if (method == null) { _out.WriteLine("no method " + methodName + " with " + args.Length + " arguments"); return false; }
        var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        object result;
        // Exceptions from the method arrive wrapped; the inner one is logged through
        // Debug.LogException and the call reports failed.
        try { result = method.Invoke(target, values); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return Report(false, "call", parts); }
        Report(true, "call", parts);
        // Void methods and null results print nothing after the ok line.
        if (result != null && method.ReturnType != typeof(void)) _out.WriteLine("returned " + result);
        return true;
    }

    static bool Named(Type t, string name)
    {
        // Walks up the base types. A generic type's Name ends in a backtick and its arity, so
        // SceneRootT also matches SceneRootT`1.
        for (; t != null; t = t.BaseType)
            if (t.Name == name || t.Name.StartsWith(name + "`")) return true;
        return false;
    }

    static object Convert(string s, Type t)
    {
        if (t == typeof(string)) return s;
        // Enum names match ignoring case. Other types go through Convert.ChangeType with the
        // invariant culture, so 1.5 reads as a float anywhere.
        if (t.IsEnum) return Enum.Parse(t, s, true);
        return System.Convert.ChangeType(s, t, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Splits on spaces, keeping "quoted words" together.</summary>
    static string[] Split(string line)
    {
        var result = new System.Collections.Generic.List<string>();
        var cur = new System.Text.StringBuilder();
        bool quoted = false, any = false;
        foreach (var ch in line.Trim())
        {
            // A quote only toggles quoting and is dropped, but it still marks a word, so "" gives
            // an empty argument.
            if (ch == '"') { quoted = !quoted; any = true; continue; }
            // Only an unquoted space ends a word, and repeats give no empty words; tabs stay
            // inside words. Example: type Box "a  b" gives type, Box and a  b.
            if (ch == ' ' && !quoted) { if (any) result.Add(cur.ToString()); cur.Clear(); any = false; continue; }
            cur.Append(ch); any = true;
        }
        if (any) result.Add(cur.ToString());
        return result.ToArray();
    }

    public static int Main(string[] args)
    {
        var commands = new BlockingCollection<string>();
        // Reads input on its own thread so frames keep running while no line has come. Being a
        // background thread, it does not hold the process open at exit.
        var reader = new Thread(() =>
        {
            string l;
            while ((l = Console.In.ReadLine()) != null) commands.Add(l);
            // Marking the queue complete at end of input lets Main stop once every line has run.
            commands.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        var player = new Player(Console.Out, paced: true);
        player.Boot();
        while (!player.Quit)
        {
            // Runs one command per turn and flushes its output before the next. With nothing
            // queued, one frame runs, so the game keeps moving while idle.
            if (commands.TryTake(out var line))
            {
                player.Execute(line);
                Console.Out.Flush();
            }
            else if (commands.IsCompleted) break;
            else player.Wait(EngineLoop.FrameStep);
        }
        // Leaving because input ended still goes through Application.Quit.
        if (!player.Quit) Application.Quit();
        return 0;
    }
}
