using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

// The game's own QA runs, started as the README says: the player with empty input and the -qa
// switches, in a fresh config folder; each quits by itself with its exit code.
public class QaRunTests
{
    [Fact]
    public void SoakRunPlaysMatchesAndWritesReportAndScreenshots()
    {
        using var run = new PlayerRun("", "-qa", "-qaDuration", "6", "-reportPath", "{D}/qa-report.json");
        Assert.Equal(0, run.Exit);
        var report = run.Report("qa-report.json");
        Assert.Equal(0, report.GetProperty("errors").GetInt32());
        // The run must last the requested 6 seconds and must also step the simulation more than
        // 300 times in that span.
        Assert.True(report.GetProperty("seconds").GetSingle() >= 6 && report.GetProperty("simulationSteps").GetInt32() > 300);
        Assert.True(File.Exists(Path.Combine(run.Dir, "gameplay-00.png")));
    }

    [Fact]
    public void MenuInputRunPassesEveryScenario()
    {
        using var run = new PlayerRun("", "-qa", "-qaMenuInput", "-qaDuration", "25");
        Assert.Equal(0, run.Exit);
        var report = run.Report("menu-input-report.json");
        Assert.Equal(0, report.GetProperty("failed").GetInt32());
        // The scenario count is fixed, so adding or removing a menu scenario means updating 23
        // here.
        Assert.Equal(23, report.GetProperty("passed").GetInt32());
        Assert.True(report.GetProperty("trainingDebit").GetInt32() == 3 && report.GetProperty("trainingLevels").GetInt32() == 1 && report.GetProperty("written").GetBoolean());
    }

    [Fact]
    public void IndustrialControlsRebindKeepsCustomLayout()
    {
        using var run = new PlayerRun("", "-qa", "-qaCareer", "-careerPath", "{D}/c.json", "-qaIndustrialReview", "-qaControlsRebind", "-qaDuration", "30");
        Assert.Equal(0, run.Exit);
        var report = run.Report("industrial-report.json");
        Assert.True(report.GetProperty("completed").GetBoolean() && report.GetProperty("errors").GetInt32() == 0);
        var prefs = JsonDocument.Parse(File.ReadAllText(Path.Combine(run.Config, "RalbeLor/RalbeLor/PlayerPrefs.json"))).RootElement;
        // The bindings are stored as a JSON string inside the prefs JSON, so they are parsed a
        // second time.
        var keys = JsonDocument.Parse(prefs.GetProperty("ralbeLorQaKeyboardBindingsV1").GetString()).RootElement.GetProperty("Keys");
        // Compared element by element in order; the zeros are part of the expected custom layout.
        Assert.Equal(new[] { 105, 273, 107, 274, 106, 276, 108, 275, 102, 103, 112, 0, 98, 0 }, keys.EnumerateArray().Select(k => k.GetInt32()));
    }

    // The one failing check expects Playing 0.3 s into half 2; QaIndustrialReview.cs:348 expects the
    // 1.5 s Ready kickoff setup at that moment (the two QA scripts contradict each other).
    [Fact]
    public void HalftimeCardReviewFailsOnlyTheContradictedKickoffCheck()
    {
        using var run = new PlayerRun("", "-qa", "-qaHalftimeLocomotion", "-qaGaitSkip");
        // Exit code 2 is expected here because that one check is known to fail.
        Assert.Equal(2, run.Exit);
        var checks = run.Report("polish-report.json").GetProperty("checks").EnumerateArray().Select(c => c.GetString()).ToList();
        // Eleven checks in all, so a check dropped from the script is caught even when the rest
        // pass.
        Assert.Equal(11, checks.Count);
        // Only the one contradicted check may fail; any other failure, or this check passing,
        // changes the filtered sequence and fails the test.
        Assert.Equal(new[] { "FAIL Second-half kickoff setup keeps the clock and center ball stationary" }, checks.Where(c => !c.StartsWith("PASS ")));
    }

    [Fact]
    public void ControlConsistencyRunPassesEveryCaseWithItsAudioVoices()
    {
        using var run = new PlayerRun("", "-qa", "-qaControlConsistency");
        Assert.Equal(0, run.Exit);
        var report = run.Report("consistency-report.json");
        Assert.True(report.GetProperty("completed").GetBoolean() && report.GetProperty("written").GetBoolean());
        Assert.Equal(0, report.GetProperty("failed").GetInt32());
        Assert.Equal(35, report.GetProperty("passed").GetInt32());
    }

    [Fact]
    public void PredictionFixturePassesAllCases()
    {
        using var run = new PlayerRun("", "-qa", "-qaMeshyMatch", "-qaPrediction");
        Assert.Equal(0, run.Exit);
        var report = run.Report("prediction-report.json");
        Assert.True(report.GetProperty("complete").GetBoolean() && report.GetProperty("passed").GetBoolean());
        Assert.Equal(8, report.GetProperty("cases").GetArrayLength());
        // The match fixture enabled by -qaMeshyMatch writes its own report, which must also have
        // no failures.
        Assert.Equal(0, run.Report("meshy-match.json").GetProperty("failures").GetInt32());
    }

    // 18 staged dome, charger and star-removal events: score, HUD toast and audio clip of each.
    [Fact]
    public void ArenaFeedbackFixturePassesEveryEventCase()
    {
        using var run = new PlayerRun("", "-qa", "-qaMeshyMatch", "-qaArenaFeedback", "-qaDuration", "40");
        Assert.Equal(0, run.Exit);
        var report = run.Report("arena-feedback-report.json");
        Assert.True(report.GetProperty("complete").GetBoolean() && report.GetProperty("passed").GetBoolean());
        Assert.Equal(18, report.GetProperty("cases").GetArrayLength());
    }
}
