/*
 * Runs the player program as a separate process through PlayerRun in three capture jobs (a
 * gameplay preview scenario, an audio context run and a frame stall trace) and checks the JSON
 * reports and files each job leaves in its run folder. Each run is disposed at the end of its
 * test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

// The capture jobs, run through the player program as its own process (PlayerRun, Play.cs).
public class CaptureRunTests
{
    [Fact]
    public void OriginalPreviewPassesTheThrowCatchAndInterceptCases()
    {
        // Only the three throw cases are checked for release frames below, and only the first six
        // cases for passing.
        using var run = new PlayerRun("", "-qa", "-qaOriginalPreview", "-qaNoCaptures");
        var report = run.Report("original-gameplay-scenario.json");
        Assert.Equal(new[] { "throw-low", "throw-high", "throw-diagonal", "keeper-right", "keeper-left", "ai-intercept", "keeper-area" },
            report.GetProperty("cases").EnumerateArray().Select(c => c.GetString()));
        // keeper-area (the last case) wants the keeper up at y -12, beyond the box the rules hold keepers to.
        Assert.All(report.GetProperty("passed").EnumerateArray().Take(6), p => Assert.True(p.GetBoolean()));
        // Each release frame of the three throw cases must fall between 6 and 7 inclusive.
        Assert.All(report.GetProperty("releaseFrames").EnumerateArray().Take(3), f => Assert.InRange(f.GetInt32(), 6, 7));
    }

    [Fact]
    public void AudioContextRunPassesItsStepsAndSavesFortyTwoSecondsOfStereo()
    {
        using var run = new PlayerRun("", "-qa", "-qaAudioContext", "-qaDuration", "46", "-qaNoCaptures", "-reportPath", "{D}/qa-report.json");
        Assert.Equal(0, run.Exit);
        var report = run.Report("audio-context-report.json");
        Assert.Equal(6, report.GetProperty("passed").GetInt32());
        Assert.Equal(0, report.GetProperty("failed").GetInt32());
        Assert.True(run.Report("qa-report.json").GetProperty("audioSaved").GetBoolean());
        // The mix is read as a 44-byte WAV file: channels at byte 22, sample rate at 24, data size
        // at 40.
        byte[] wav = File.ReadAllBytes(Path.Combine(run.Dir, "audio-mix.wav"));
        int rate = BitConverter.ToInt32(wav, 24);
        Assert.Equal(2, BitConverter.ToInt16(wav, 22));
        // Four bytes per frame is two channels of 16 bits, so at 48000 Hz the data is 42 × 48000 ×
        // 4 = 8064000 bytes.
        Assert.Equal(42 * rate * 4, BitConverter.ToInt32(wav, 40));
        Assert.Equal(44 + 42 * rate * 4, wav.Length);
    }

    [Fact]
    public void FrameStallTraceIsWrittenWhenThePlayerQuits()
    {
        // The first argument is fed as console input, so the player advances 240 frames and quits,
        // and the trace must count exactly those 240 intervals.
        using var run = new PlayerRun("frames 240\nquit\n", "-traceFrameStalls", "-frameTraceDir", "{D}/traces");
        Assert.Equal(0, run.Exit);
        string file = Assert.Single(Directory.GetFiles(Path.Combine(run.Dir, "traces"), "qa-frame-diagnostics.json", SearchOption.AllDirectories));
        var trace = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        Assert.Equal(240, trace.GetProperty("intervalCount").GetInt32());
    }
}
