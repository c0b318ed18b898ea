using System.IO;
using System.Text.RegularExpressions;
using RalbeLor;
using UnityEngine;
using Xunit;

// A free match from the home screen, driven as a player would: keys, clicks, frames and `show`.
public class FreeMatchTests
{
    /// <summary>
    /// In the dump, a line break inside a text appears as the two characters \n, which is why the
    /// pattern uses \\n.
    /// </summary>
    static string Clock(string screen) => Regex.Match(screen, @"Score/Text: (\d:\d\d)\\nHALBZEIT (\d)").Value;

    [Fact]
    public void DifficultyChosenAtHomeCarriesIntoTheMatchOpenedWithTheKeys()
    {
        Play.Start();
        Play.Click("SCHWIERIGKEIT");
        Assert.Contains("SCHWIERIGKEIT: NORMAL [button] [selected]", Play.Show());
        Play.Click("SCHWIERIGKEIT");
        Assert.Contains("SCHWIERIGKEIT: HART [button] [selected]", Play.Show());
        Play.Press(KeyCode.UpArrow); Play.Frames(40);
        Play.Press(KeyCode.UpArrow); Play.Frames(40);
        Assert.Contains("FREIES MATCH [button] [selected]", Play.Show());
        Play.Press(KeyCode.Return); Play.Frames(4);
        Assert.Contains("Canvas/HUD/Score", Play.Show());
        Assert.DoesNotContain("Canvas/Home", Play.Show());
        // Difficulty cycles EINSTIEG, NORMAL, HART. Two clicks reach HART, which the simulation
        // holds as 2.
        Assert.Equal(2, Play.Simulation.Difficulty);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void MatchShowsTheHudAndTheKeysMoveThrowAndTackle()
    {
        Play.Start();
        Play.Click("FREIES MATCH");
        Play.Frames(200);
        string hud = Play.Show();
        Assert.Contains("VOLT RAVENS", hud);
        // Here \n is a real line end, so both score labels must read exactly 00.
        Assert.Equal(2, Regex.Matches(hud, @"Score/Text: 00\n").Count);
        Assert.Contains("\\nHALBZEIT 1", hud);
        Assert.Matches(@"Energy/Text: GESUNDHEIT \d+%", hud);
        Assert.Matches(@"Energy/Text: AUSDAUER \d+%", hud);
        Assert.Contains("MÜNZEN 0  ·  KONTO 0", hud);

        MatchSimulation sim = Play.Simulation;
        Assert.Equal(MatchPhase.Playing, sim.Phase);
        // Switching is automatic, so each frame's step is measured on the athlete active in it.
        float right = 0f, up = 0f;
        EngineHost.SetKey(KeyCode.D, true);
        for (int i = 0; i < 60; i++) { PlayerState p = sim.Players[sim.ActivePlayer]; Vector2 at = p.Position; Play.Frames(1); right += p.Position.x - at.x; }
        EngineHost.SetKey(KeyCode.D, false);
        EngineHost.SetKey(KeyCode.UpArrow, true);
        for (int i = 0; i < 60; i++) { PlayerState p = sim.Players[sim.ActivePlayer]; Vector2 at = p.Position; Play.Frames(1); up += p.Position.y - at.y; }
        EngineHost.SetKey(KeyCode.UpArrow, false);
        // Summed over 60 frames, each direction must move the active athlete by more than one
        // unit.
        Assert.True(right > 1f && up > 1f, "D and the up arrow move the active athlete: " + right + ", " + up);

        // Without the ball the action key is a slide tackle; with it, a throw. The ball goes to a rival first.
        PlayerState active = sim.Players[sim.ActivePlayer], rival = sim.Players[13];
        // The ball is taken from everyone and given to slot 13, leaving the active athlete without
        // it. Zero recovery and Idle let the key act at once.
        foreach (PlayerState p in sim.Players) p.HasBall = false;
        sim.Ball.Owner = rival.Id; rival.HasBall = true; sim.Ball.Position = rival.Position; sim.Ball.Height = 0;
        active.Recovery = 0; active.Action = PlayerAction.Idle;
        Play.Press(KeyCode.Space);
        Assert.Equal(PlayerAction.Slide, active.Action);
        Play.Frames(120);
        // The slide may have changed the active athlete, so it is read again before it gets the
        // ball.
        active = sim.Players[sim.ActivePlayer];
        sim.Ball.Owner = active.Id; active.HasBall = true; sim.Ball.Height = 0; active.Recovery = 0; active.Action = PlayerAction.Idle;
        // Events are cleared so that only throws after this press are counted.
        sim.Events.Clear();
        int throws = 0;
        Play.Press(KeyCode.Space);
        for (int i = 0; i < 40; i++) { foreach (var e in sim.Events) if (e.Kind == MatchEventKind.Throw) throws++; Play.Frames(1); }
        Assert.True(throws > 0, "Space with the ball throws");

        // Left to run, the match's events show their toast.
        Play.Frames(3600);
        Assert.Matches(@"Event Backdrop/Text: .*(TOR|MÜNZE|STERN|DOME|MULTIPLIKATOR|RÜSTUNG|GESUNDHEIT|TEMPO|ELEKTROBALL|SANITÄT)", Play.Show());
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void PauseResumesRestartsAndGoesHome()
    {
        Play.Start();
        Play.Click("FREIES MATCH");
        Play.Frames(600);
        Play.Press(KeyCode.Escape);
        string paused = Play.Show();
        Assert.Contains("Canvas/Pause/Content/Text: PAUSE", paused);
        Assert.Contains("WEITERSPIELEN [button] [selected]", paused);
        Play.Frames(600);
        // The clock must not move during 600 paused frames, and it must move within 240 frames
        // after resuming.
        Assert.Equal(Clock(paused), Clock(Play.Show()));
        Play.Click("WEITERSPIELEN");
        Assert.DoesNotContain("Canvas/Pause", Play.Show());
        Play.Frames(240);
        Assert.NotEqual(Clock(paused), Clock(Play.Show()));

        Play.Press(KeyCode.Escape);
        Play.Click("MATCH NEU STARTEN");
        string restarted = Play.Show();
        Assert.DoesNotContain("Canvas/Pause", restarted);
        Assert.Equal(2, Regex.Matches(restarted, @"Score/Text: 00\n").Count);
        // A restart resets the clock to 1:30 in half 1.
        Assert.Equal("Score/Text: 1:30\\nHALBZEIT 1", Clock(restarted));

        Play.Press(KeyCode.Escape);
        Play.Click("HAUPTMENÜ");
        string home = Play.Show();
        Assert.Contains("Canvas/Home/Menu Content/FREIES MATCH/Text: FREIES MATCH [button]", home);
        Assert.DoesNotContain("Canvas/HUD", home);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void MatchPlaysTwoHalvesToTheResultSavesCoinsAndOffersRematchAndHome()
    {
        Play.Start();
        Play.Click("FREIES MATCH");
        MatchSimulation sim = Play.Simulation;
        while (sim.Phase != MatchPhase.HalfTime) Play.Frames(1);
        Play.Frames(60);
        Assert.Contains("Halftime Card/Text: HALBZEIT", Play.Show());
        while (sim.Phase != MatchPhase.Finished) Play.Frames(120);
        Play.Frames(120);
        string result = Play.Show();
        Assert.Matches(@"Result/Content/Text: (SIEG|NIEDERLAGE|UNENTSCHIEDEN)\\n" + sim.Score[0] + " : " + sim.Score[1], result);
        Assert.Contains("Result/Content/REVANCHE/Text: REVANCHE [button]", result);
        string career = File.ReadAllText(Path.Combine(Play.DataFolder, "career-v1.json"));
        // The saved JSON is indented, hence the space after the colon. The file and the result
        // screen must both show the match's coins.
        Assert.Contains("\"Coins\": " + sim.Coins[0] + ",", career);
        Assert.Contains("KONTO " + sim.Coins[0], result);

        Play.Click("REVANCHE");
        Assert.Equal("Score/Text: 1:30\\nHALBZEIT 1", Clock(Play.Show()));
        Assert.DoesNotContain("Canvas/Result", Play.Show());
        while (sim.Phase != MatchPhase.Finished) Play.Frames(120);
        Play.Frames(120);
        Play.Click("HAUPTMENÜ");
        Assert.Contains("Canvas/Home/Menu Content/FREIES MATCH/Text: FREIES MATCH [button]", Play.Show());
        Assert.Empty(Play.Errors);
    }
}
