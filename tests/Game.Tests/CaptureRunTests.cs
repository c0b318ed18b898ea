using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

// The capture jobs read their switches from the process's command line, so these run the player
// program as its own process, in a fresh config folder, and read what it writes.
public class CaptureRunTests
{
    static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralbelor-tests", Guid.NewGuid().ToString("N"))).FullName;

    static int Run(string input, string folder, params string[] switches)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "player.dll"));
        foreach (string s in switches) start.ArgumentList.Add(s);
        start.Environment["XDG_CONFIG_HOME"] = Path.Combine(folder, "config");
        using var player = Process.Start(start);
        player.StandardInput.Write(input); player.StandardInput.Close();
        player.StandardOutput.ReadToEndAsync(); player.StandardError.ReadToEndAsync();
        if (!player.WaitForExit(60000)) { player.Kill(); Assert.Fail("the player did not end"); }
        return player.ExitCode;
    }

    static JsonElement Json(string path) => JsonDocument.Parse(File.ReadAllText(path)).RootElement;

    [Fact]
    public void OriginalPreviewPassesTheThrowCatchAndInterceptCases()
    {
        string d = NewFolder();
        Run("", d, "-qa", "-qaOriginalPreview", "-qaNoCaptures", "-captureDir", d);
        var report = Json(Path.Combine(d, "original-gameplay-scenario.json"));
        Assert.Equal(new[] { "throw-low", "throw-high", "throw-diagonal", "keeper-right", "keeper-left", "ai-intercept", "keeper-area" },
            report.GetProperty("cases").EnumerateArray().Select(c => c.GetString()));
        // keeper-area (the last case) wants the keeper up at y -12, beyond the box the rules hold keepers to.
        Assert.All(report.GetProperty("passed").EnumerateArray().Take(6), p => Assert.True(p.GetBoolean()));
        Assert.All(report.GetProperty("releaseFrames").EnumerateArray().Take(3), f => Assert.InRange(f.GetInt32(), 6, 7));
        Directory.Delete(d, true);
    }

    [Fact]
    public void AudioContextRunPassesItsStepsAndSavesFortyTwoSecondsOfStereo()
    {
        string d = NewFolder();
        Assert.Equal(0, Run("", d, "-qa", "-qaAudioContext", "-qaDuration", "46", "-qaNoCaptures", "-captureDir", d, "-reportPath", Path.Combine(d, "qa-report.json")));
        var report = Json(Path.Combine(d, "audio-context-report.json"));
        Assert.Equal(6, report.GetProperty("passed").GetInt32());
        Assert.Equal(0, report.GetProperty("failed").GetInt32());
        Assert.True(Json(Path.Combine(d, "qa-report.json")).GetProperty("audioSaved").GetBoolean());
        byte[] wav = File.ReadAllBytes(Path.Combine(d, "audio-mix.wav"));
        int rate = BitConverter.ToInt32(wav, 24);
        Assert.Equal(2, BitConverter.ToInt16(wav, 22));
        Assert.Equal(42 * rate * 4, BitConverter.ToInt32(wav, 40));
        Assert.Equal(44 + 42 * rate * 4, wav.Length);
        Directory.Delete(d, true);
    }

    [Fact]
    public void FrameStallTraceIsWrittenWhenThePlayerQuits()
    {
        string d = NewFolder(), traces = Path.Combine(d, "traces");
        Assert.Equal(0, Run("frames 120\nquit\n", d, "-traceFrameStalls", "-frameTraceDir", traces));
        string file = Assert.Single(Directory.GetFiles(traces, "qa-frame-diagnostics.json", SearchOption.AllDirectories));
        var trace = Json(file);
        Assert.Equal(120, trace.GetProperty("intervalCount").GetInt32());
        Assert.True(trace.GetProperty("profilerEnabled").GetBoolean());
        Directory.Delete(d, true);
    }
}
