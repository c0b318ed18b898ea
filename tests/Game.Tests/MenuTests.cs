using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using RalbeLor;
using UnityEngine;
using Xunit;

// Practice, key rebinding, settings and keyboard menu navigation from the home screen, as a player would.
public class MenuTests
{
    static string Prefs => File.ReadAllText(Path.Combine(Play.DataFolder, "PlayerPrefs.json"));

    /// <summary>
    /// This reads the private field music of CircuitAudio by reflection, so renaming that field
    /// breaks the property.
    /// </summary>
    static bool MusicMuted =>
        ((AudioSource)typeof(CircuitAudio).GetField("music", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindFirstObjectByType<CircuitAudio>())).mute;

    [Fact]
    public void PracticeGivesTheSelectedAthleteTheBallNewBallsOnRAndFromPauseAndNoCoins()
    {
        Play.Start();
        Play.Click("ÜBEN");
        Play.Frames(60);
        MatchSimulation sim = Play.Simulation;
        // The first CharacterId in the career file is the selected athlete, who plays in slot 1
        // and starts with the ball.
        string first = Regex.Match(File.ReadAllText(Path.Combine(Play.DataFolder, "career-v1.json")), "\"CharacterId\": (\\d+)").Groups[1].Value;
        Assert.Equal(first, sim.Players[1].CharacterId.ToString());
        string hud = Play.Show();
        Assert.Contains("Energy/Text: " + CharacterRoster.Get(sim.Players[1].CharacterId).Name.ToUpperInvariant(), hud);
        Assert.Contains("Score/Text: ÜBEN\\nOHNE GEGNER", hud);
        Assert.Contains("ÜBEN  ·  R / GAMEPAD Y: NEUER BALL  ·  OHNE MÜNZGEWINNE", hud);
        Assert.True(sim.Practice && sim.Ball.Owner == 1);

        Play.Hold(KeyCode.W, 120);
        Play.Press(KeyCode.Space);
        Play.Frames(180);
        // After holding W for 120 frames, the throw must bring the player's side to 10.
        Assert.Equal(10, sim.Score[0]);
        Play.Press(KeyCode.Space);
        Play.Frames(20);
        // A second throw without a new ball leaves the ball free (owner −1) until R hands it back
        // to slot 1.
        Assert.Equal(-1, sim.Ball.Owner);
        Play.Press(KeyCode.R);
        Assert.Contains("NEUER BALL  ·  WURFRICHTUNG WÄHLEN", Play.Show());
        Assert.Equal(1, sim.Ball.Owner);

        Play.Press(KeyCode.Space);
        Play.Frames(20);
        Play.Press(KeyCode.Escape);
        string paused = Play.Show();
        // In practice the pause menu reuses the restart button under the label NEUER BALL.
        Assert.Contains("Pause/Content/MATCH NEU STARTEN/Text: NEUER BALL [button]", paused);
        Assert.DoesNotContain("Text: MATCH NEU STARTEN", paused);
        Play.Click("NEUER BALL");
        Assert.DoesNotContain("Canvas/Pause", Play.Show());
        Assert.Equal(1, sim.Ball.Owner);

        Assert.Equal(0, sim.Coins[0]);
        Assert.Contains("ÜBEN OHNE GEWINNE  ·  KONTO 0", Play.Show());
        // Practice earns nothing: the simulation, the HUD and the saved career all stay at 0.
        Assert.Contains("\"Coins\": 0,", File.ReadAllText(Path.Combine(Play.DataFolder, "career-v1.json")));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void RebindingIsSavedRejectsConflictsSurvivesARestartMovesAndRestoresDefaults()
    {
        Play.Start();
        Play.Click("STEUERUNG");
        Play.Click("BELEGUNG 0 0");
        Assert.Contains("BELEGUNG 0 0/Text: TASTE ...", Play.Show());
        Play.Press(KeyCode.I);
        Assert.Contains("Help/Content/Text: VORWÄRTS: I · gespeichert", Play.Show());
        Play.Click("BELEGUNG 1 0");
        Play.Press(KeyCode.I);
        string conflict = Play.Show();
        Assert.Contains("Taste ist bereits belegt: Hoch. Wähle eine andere Taste.", conflict);
        Assert.Contains("BELEGUNG 1 0/Text: TASTE ...", conflict);
        Play.Press(KeyCode.Escape);
        Assert.Contains("BELEGUNG 1 0/Text: S [button]", Play.Show());
        Play.Click("BELEGUNG 6 0");
        Play.Press(KeyCode.B);
        Assert.Contains("\"keyboardBindingsV1\":\"{\\u0022Schema\\u0022:1,\\u0022Keys\\u0022:[105,273,115,", Prefs);

        Play.Restart();
        Play.Click("ÜBEN");
        Assert.Contains("ÜBEN  ·  B / GAMEPAD Y: NEUER BALL", Play.Show());
        PlayerState athlete = Play.Simulation.Players[1];
        float y = athlete.Position.y;
        Play.Hold(KeyCode.W, 60);
        Assert.Equal(y, athlete.Position.y);
        Play.Hold(KeyCode.I, 60);
        Assert.True(athlete.Position.y > y + 1f, "I moves forward: " + (athlete.Position.y - y));

        Play.Press(KeyCode.Escape);
        Play.Click("HAUPTMENÜ");
        Play.Click("STEUERUNG");
        Assert.Contains("BELEGUNG 0 0/Text: I [button]", Play.Show());
        Play.Click("STANDARD WIEDERHERSTELLEN");
        string restored = Play.Show();
        Assert.Contains("BELEGUNG 0 0/Text: W [button]", restored);
        Assert.Contains("BELEGUNG 6 0/Text: R [button]", restored);
        Assert.Contains("Standardbelegung wiederhergestellt und gespeichert.", restored);
        // The full default list, in the order the game stores it.
        Assert.Contains("[119,273,115,274,97,276,100,275,32,0,27,0,114,0]", Prefs);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void StoredBindingsThatAreInvalidFallBackVisiblyAndAreNotOverwritten()
    {
        Play.Start();
        // The first two keys are the same, which makes the set invalid. It is saved before the
        // restart so the game loads it.
        PlayerPrefs.SetString("keyboardBindingsV1", "{\"Schema\":1,\"Keys\":[119,119,115,274,97,276,100,275,32,0,27,0,114,0]}");
        PlayerPrefs.Save();
        Play.Restart();
        Play.Click("STEUERUNG");
        string help = Play.Show();
        Assert.Contains("BELEGUNG 0 0/Text: W [button]", help);
        Assert.Contains("Gespeicherte Belegung ungültig.", help);
        // The invalid value stays in prefs while the defaults are used.
        Assert.Contains("[119,119,", Prefs);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void SettingsCycleDifficultyAndSwitchTheMusicWhichIsKeptAndFollowed()
    {
        Play.Start();
        Assert.False(MusicMuted);
        Play.Click("EINSTELLUNGEN");
        Play.Click("SCHWIERIGKEIT");
        // Settings starts at EINSTIEG, so one click gives NORMAL.
        Assert.Contains("Settings/Content/SCHWIERIGKEIT/Text: SCHWIERIGKEIT: NORMAL", Play.Show());
        Play.Click("MUSIK");
        Assert.Contains("Settings/Content/MUSIK/Text: MUSIK: AUS", Play.Show());
        Assert.True(MusicMuted);
        // Music is stored as 0 or 1 and must be followed again after a restart.
        Assert.Contains("\"music\":0", Prefs);
        Play.Click("ZURÜCK");
        string home = Play.Show();
        Assert.DoesNotContain("Canvas/Settings", home);
        Assert.Contains("Home/Menu Content/MUSIK/Text: MUSIK: AUS", home);

        Play.Restart();
        Assert.Contains("Home/Menu Content/MUSIK/Text: MUSIK: AUS", Play.Show());
        Assert.True(MusicMuted);
        Play.Click("MUSIK");
        Assert.False(MusicMuted);
        Assert.Contains("\"music\":1", Prefs);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void KeysFocusEachScreensDefaultAndEscapeClosesInOrder()
    {
        Play.Start();
        Play.Press(KeyCode.Escape);
        // Escape on the home screen focuses LIGA & TRAINING.
        Assert.Contains("LIGA & TRAINING [button] [selected]", Play.Show());
        Play.Press(KeyCode.Return); Play.Frames(4);
        Assert.Contains("SPIELTAG STARTEN [button] [selected]", Play.Show());
        Play.Press(KeyCode.Escape); Play.Frames(4);
        Assert.DoesNotContain("Canvas/Club Management", Play.Show());
        // Six steps down from LIGA & TRAINING reach EINSTELLUNGEN.
        for (int i = 0; i < 6; i++) { Play.Press(KeyCode.DownArrow); Play.Frames(40); }
        Play.Press(KeyCode.Return); Play.Frames(4);
        Assert.Contains("Settings/Content/SCHWIERIGKEIT/Text: SCHWIERIGKEIT: EINSTIEG [button] [selected]", Play.Show());
        Play.Press(KeyCode.DownArrow); Play.Frames(4);
        Assert.Contains("Settings/Content/MUSIK/Text: MUSIK: AN [button] [selected]", Play.Show());
        Play.Press(KeyCode.Escape); Play.Frames(4);
        Assert.DoesNotContain("Canvas/Settings", Play.Show());
        Assert.Contains("LIGA & TRAINING [button] [selected]", Play.Show());

        Play.Click("STEUERUNG");
        Assert.Contains("BELEGUNG 0 0/Text: W [button] [selected]", Play.Show());
        Play.Press(KeyCode.RightArrow); Play.Frames(4);
        Play.Press(KeyCode.Return); Play.Frames(4);
        Assert.Contains("BELEGUNG 0 1/Text: TASTE ... [button] [selected]", Play.Show());
        Play.Press(KeyCode.Escape); Play.Frames(4);
        // The first Escape only cancels the key capture and keeps HOCH, and the second closes the
        // help screen.
        Assert.Contains("BELEGUNG 0 1/Text: HOCH [button] [selected]", Play.Show());
        Play.Press(KeyCode.Escape); Play.Frames(4);
        Assert.DoesNotContain("Canvas/Help", Play.Show());

        Play.Click("FREIES MATCH");
        Play.Frames(240);
        Play.Press(KeyCode.Escape);
        Play.Press(KeyCode.DownArrow); Play.Frames(4);
        Assert.Contains("Pause/Content/MATCH NEU STARTEN/Text: MATCH NEU STARTEN [button] [selected]", Play.Show());
        Play.Press(KeyCode.Escape);
        Assert.DoesNotContain("Canvas/Pause", Play.Show());
        MatchSimulation sim = Play.Simulation;
        float left = sim.RemainingSeconds;
        Play.Frames(60);
        // Once Escape has closed the pause, the clock must run again.
        Assert.True(sim.RemainingSeconds < left);

        // Played out in quarter-second steps, as the game's own menu QA does.
        while (sim.Phase != MatchPhase.Finished) sim.Tick(0.25f, new PlayerCommand(), true);
        Play.Frames(4);
        Assert.Contains("Result/Content/REVANCHE/Text: REVANCHE [button] [selected]", Play.Show());
        Play.Press(KeyCode.Escape);
        string home = Play.Show();
        Assert.DoesNotContain("Canvas/Result", home);
        Assert.Contains("LIGA & TRAINING [button] [selected]", home);
        Assert.Empty(Play.Errors);
    }
}
