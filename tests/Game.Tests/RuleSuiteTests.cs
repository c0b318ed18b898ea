using System;
using System.IO;
using RalbeLor;
using Xunit;

// The game's own rule suites: each Run() returns its failures, so an empty list is a pass.
public class RuleSuiteTests
{
    /// <summary>
    /// Each suite is its own test so a failure names the suite and lists its failures.
    /// </summary>
    [Fact] public void Aggression() => Assert.Empty(AggressionChecks.Run());
    [Fact] public void ArenaEvents() => Assert.Empty(ArenaEventChecks.Run());
    [Fact] public void Career() => Assert.Empty(CareerChecks.Run());
    /// <summary>
    /// A fresh folder per run, named with a GUID, keeps the persistence checks from reading files
    /// left by earlier or parallel runs.
    /// </summary>
    [Fact] public void CareerPersistence() => Assert.Empty(CareerChecks.RunPersistence(Path.Combine(Path.GetTempPath(), "career-checks-" + Guid.NewGuid().ToString("N"))));
    [Fact] public void ContactSkills() => Assert.Empty(ContactSkillChecks.Run());
    [Fact] public void MultiplierContest() => Assert.Empty(MultiplierContestChecks.Run());
    [Fact] public void MultiplierPassage() => Assert.Empty(MultiplierPassageChecks.Run());
    [Fact] public void Prediction() => Assert.Empty(PredictionChecks.Run());
    [Fact] public void StarCycle() => Assert.Empty(StarCycleChecks.Run());
}
