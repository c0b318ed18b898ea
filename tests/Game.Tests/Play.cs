using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using RalbeLor;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the player program does (player/Program.cs), in a fresh config folder, and drives
// it through the stand-in's host: frames, keys, clicks and the `show` text.
static class Play
{
    public static string DataFolder => Application.persistentDataPath;
    public static readonly List<string> Errors = new List<string>();

    // A fresh config folder; prepare may write saves into it before the game starts.
    public static void Start(Action prepare = null)
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "ralbelor-tests", Guid.NewGuid().ToString("N")));
        Errors.Clear();
        prepare?.Invoke();
        Restart();
    }

    // A new run of the game in the same config folder: the saves of the last one are read again.
    public static void Restart()
    {
        EngineHost.Reset();
        Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Error || type == LogType.Exception) Errors.Add(text); };
        new GameObject("GameApp").AddComponent<GameApp>();
        EngineHost.RunAfterSceneLoad(typeof(GameApp).Assembly);
        Frames(20);
    }

    public static void Frames(int count) { for (int i = 0; i < count; i++) EngineHost.Frame(); }
    public static void Press(KeyCode key) { EngineHost.SetKey(key, true); EngineHost.Frame(); EngineHost.SetKey(key, false); Frames(1); }
    public static void Hold(KeyCode key, int frames) { EngineHost.SetKey(key, true); Frames(frames); EngineHost.SetKey(key, false); }
    public static void Click(string label) { Assert.True(EngineHost.Click(label), "no button " + label); Frames(1); }
    public static string Show() => EngineHost.Show();

    // The match the game runs, read from GameApp's private field as the game's own QA scripts do.
    public static MatchSimulation Simulation =>
        (MatchSimulation)typeof(GameApp).GetField("simulation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindFirstObjectByType<GameApp>());
}

// The QA, capture and trace jobs read their switches from the command line, so these run the player
// program as its own process, with a fresh capture folder ({D} in a switch, also -captureDir) and config
// folder, and read what it writes.
sealed class PlayerRun : IDisposable
{
    public int Exit; public string Out, Err, Dir = Temp(), Config = Temp();

    public PlayerRun(string input, params string[] switches)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "player.dll"));
        foreach (var s in switches) start.ArgumentList.Add(s.Replace("{D}", Dir));
        start.ArgumentList.Add("-captureDir"); start.ArgumentList.Add(Dir);
        start.Environment["XDG_CONFIG_HOME"] = Config;
        using var p = Process.Start(start);
        p.StandardInput.Write(input); p.StandardInput.Close();
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEndAsync();
        bool quit = p.WaitForExit(120000);
        if (!quit) p.Kill(true);
        Assert.True(quit, "player did not quit");
        Out = output.Result; Err = err.Result; Exit = p.ExitCode;
    }

    static string Temp() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralbelor-tests", Guid.NewGuid().ToString("N"))).FullName;
    public JsonElement Report(string name) => JsonDocument.Parse(File.ReadAllText(Path.Combine(Dir, name))).RootElement;
    public void Dispose() { Directory.Delete(Dir, true); Directory.Delete(Config, true); }
}
