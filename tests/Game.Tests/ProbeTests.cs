using System;
using System.IO;
using System.Text.Json;
using Xunit;

// The probe scenes, started as the README says: the player with -scene NAME (README: "Probe scenes").
public class ProbeTests
{
    // The pilot probe writes to Application.dataPath/../../../qa/meshy-pilot/runtime-refined, dataPath being
    // RalbeLor_Data next to the game's assembly (here next to player.dll); none of its capsules is humanoid.
    [Fact]
    public void PilotProbeRunsToItsReportAndQuits()
    {
        string evidence = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "RalbeLor_Data", "../../../qa/meshy-pilot/runtime-refined"));
        try
        {
            using (var run = new PlayerRun("", "-scene", "MeshyPilotProbe"))
            {
                Assert.Equal(0, run.Exit);
                Assert.Equal(18, run.Err.Split("PILOT_INVALID_HUMANOID").Length - 1);
            }
            var report = JsonDocument.Parse(File.ReadAllText(Path.Combine(evidence, "report.json"))).RootElement;
            Assert.Equal(18, report.GetProperty("errors").GetInt32());
            Assert.True(report.GetProperty("humanCount").GetInt32() == 0 && report.GetProperty("poseSamples").GetInt32() == 0 && report.GetProperty("kneeRange").GetSingle() == -1998f);
            Assert.True(report.GetProperty("seconds").GetSingle() >= 20f && report.GetProperty("frames").GetInt32() > 0);
            Assert.True(File.Exists(Path.Combine(evidence, "walk.png")) && File.Exists(Path.Combine(evidence, "run.png")) && File.Exists(Path.Combine(evidence, "eighteen.png")));
        }
        finally { if (Directory.Exists(evidence)) Directory.Delete(evidence, true); }
    }

    // The team probe pairs each character with a filmed instance by name; with no humanoid it films no
    // close-up, still writes its report and quits.
    [Fact]
    public void TeamProbeWithoutHumanoidsRunsToItsReportAndQuits()
    {
        using var run = new PlayerRun("", "-scene", "MeshyTeamProbe", "-teamQaPath", "{D}");
        Assert.Equal(0, run.Exit);
        var report = run.Report("report.json");
        Assert.Equal(21, report.GetProperty("errors").GetInt32());
        Assert.Equal(0, report.GetProperty("humanCount").GetInt32());
        Assert.Equal(3, report.GetProperty("characters").GetArrayLength());
        foreach (var file in new[] { "close-walk.png", "close-run.png", "frontal-body.png", "game-camera.png", "eighteen-overview.png" })
            Assert.True(File.Exists(Path.Combine(run.Dir, file)), file);
    }
}
