/*
 * Drives the career screens by clicking button labels and reading the rendered UI text from
 * Play.Show(), then checks the career save file read back through JsonUtility. Slow-to-reach
 * states (coins, training levels, finished rounds) are written first with CareerProgress on the
 * same save path, and only then does the game start, so it loads them. Each test ends by asserting
 * that Play.Errors is empty.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using RalbeLor;
using UnityEngine;
using Xunit;

// The career as a player meets it: league fixture, next season, training, bench and transfers,
// reload and recovery. State a player reaches only slowly is prepared with the game's own
// CareerProgress in the save folder before the game starts.
public class CareerTests
{
    static string SaveFile => Path.Combine(Play.DataFolder, "career-v1.json");
    static CareerData Saved => JsonUtility.FromJson<CareerData>(File.ReadAllText(SaveFile));

    // Play.Start, with the career file prepared first in the fresh config folder.
    static void Start(Action<CareerProgress> prepare) => Play.Start(() => prepare(new CareerProgress(SaveFile)));

    static void Check(bool ok, string what) => Assert.True(ok, what);

    [Fact]
    public void LeagueFixtureAppliesOpponentBonusesAndSavesTheRound()
    {
        Play.Start();
        Play.Click("LIGA & TRAINING");
        string league = Play.Show();
        Assert.Contains("Next Fixture/Text: SPIELTAG 1  ·  VOLT RAVENS vs. OBSIDIAN BULLS", league);
        Assert.Contains("TEMPO +2% · WURF +6% · AUFPRALL +4%", league);
        Assert.Contains("Fixture Result 00: NÄCHSTES", league);

        Play.Click("SPIELTAG STARTEN");
        Assert.Contains("Event Backdrop/Text: LIGA  ·  SPIELTAG 1", Play.Show());
        MatchSimulation sim = Play.Simulation;
        // Slots 0 to 8 are the player's team and stay at factor 1; slots 9 to 17 are the opponent,
        // whose factors 1.02, 1.06 and 1.04 are the shown TEMPO +2%, WURF +6% and AUFPRALL +4%.
        for (int i = 0; i < 18; i++)
        {
            PlayerState p = sim.Players[i];
            Check(i < 9 ? p.SpeedTraining == 1f && p.ThrowTraining == 1f && p.ImpactTraining == 1f
                : Mathf.Abs(p.SpeedTraining - 1.02f) < 1e-5f && Mathf.Abs(p.ThrowTraining - 1.06f) < 1e-5f && Mathf.Abs(p.ImpactTraining - 1.04f) < 1e-5f, "league bonuses on the opponent only, player " + i);
        }

        // Up to 240 × 120 frames are allowed for the match to finish; the four extra frames let
        // the saved-round message appear.
        for (int i = 0; i < 240 && sim.Phase != MatchPhase.Finished; i++) Play.Frames(120);
        Play.Frames(4);
        int blue = sim.Score[0], amber = sim.Score[1];
        Assert.Contains("Spieltag gespeichert · " + sim.Coins[0] + " Münzen", Play.Show());
        CareerData saved = Saved;
        Assert.Equal(1, saved.Round);
        Assert.Equal(sim.Coins[0], saved.Coins);
        // All three fixtures of round 1 are marked played, and fixture 0 holds the player's own
        // score.
        for (int i = 0; i < 3; i++) Assert.True(saved.Fixtures[i].Played);
        Assert.Equal(blue, saved.Fixtures[0].HomeScore);
        Assert.Equal(amber, saved.Fixtures[0].AwayScore);

        Play.Click("ZUR LIGA");
        league = Play.Show();
        Assert.Contains("Fixture Result 00: " + blue + ":" + amber, league);
        Assert.Contains("Fixture Result 01: NÄCHSTES", league);
        Assert.Contains("SPIELTAG 2  ·  VOLT RAVENS vs. CHROME HAWKS", league);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void NextSeasonAfterTenRoundsKeepsSquadAndCoins()
    {
        // Ten completed rounds end the season; the squad slot 1 speed training must survive into
        // season 2.
        Start(c => { c.AddCoins(40); c.TryTrain(1, TrainingKind.Speed, out _); for (int r = 0; r < 10; r++) c.CompleteRound(c.NextPlayerFixture().Index, 20, 10, out _); });
        CareerData before = Saved;
        Play.Click("LIGA & TRAINING");
        string league = Play.Show();
        Assert.Contains("SAISON BEENDET  ·  PLATZ 1", league);
        Assert.Contains("NÄCHSTE SAISON [button] [selected]", league);

        Play.Click("NÄCHSTE SAISON");
        league = Play.Show();
        Assert.Contains("Club Content/Text: SAISON 2  /  LIGA", league);
        Assert.Contains("SPIELTAG 1  ·  VOLT RAVENS vs. OBSIDIAN BULLS", league);
        Assert.Contains("Fixture Result 09: OFFEN", league);
        CareerData after = Saved;
        Assert.Equal((2, 0, 37), (after.Season, after.Round, after.Coins));
        // The whole slot 1 entry is compared as JSON, so any field the season change resets would
        // fail here.
        Assert.Equal(JsonUtility.ToJson(before.Squad[1]), JsonUtility.ToJson(after.Squad[1]));
        Assert.Equal(1, after.Squad[1].Speed);
        Assert.DoesNotContain(after.Fixtures, f => f.Played);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TrainingCostsCoinsAndStopsAtTheCapAndOnAShortfall()
    {
        // Four speed trainings bring slot 1 to level 4 of 5 and leave 16 coins; the fifth costs
        // 15, leaving 1.
        Start(c => { c.AddCoins(46); for (int i = 0; i < 4; i++) c.TryTrain(1, TrainingKind.Speed, out _); });
        Play.Click("LIGA & TRAINING");
        Play.Click("KADER & TRAINING");
        Play.Click("Mira Voss  ·  FELD");
        string page = Play.Show();
        Assert.Contains("◆  Mira Voss  ·  FELD [button]", page);
        Assert.Contains("TEMPO/Text: BONUS +8%  ·  STUFE 4/5", page);

        Play.Click("TRAINIEREN  ·  15 MÜNZEN");
        page = Play.Show();
        Assert.Contains("Text: 1 MÜNZEN", page);
        Assert.Contains("TEMPO/Text: BONUS +10%  ·  STUFE 5/5", page);
        Assert.Contains("TEMPO//Text: MAXIMUM [button] [disabled]", page);
        // With 1 coin a throw training costing 3 is short by 2, so its button is disabled.
        Assert.Contains("WURFKRAFT//Text: FEHLEN 2 MÜNZEN [button] [disabled]", page);
        Assert.Contains("Mira Voss wurde trainiert. Fortschritt gespeichert.", page);
        Assert.Equal((1, 5, 0), (Saved.Coins, Saved.Squad[1].Speed, Saved.Squad[1].Throw));

        // Clicking the disabled button must change neither coins nor the throw level in the save.
        Play.Click("FEHLEN 2 MÜNZEN");
        Assert.Equal((1, 0), (Saved.Coins, Saved.Squad[1].Throw));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void BenchAndTransfersTrainSwapAndExchangeAreSaved()
    {
        Start(c => c.AddCoins(100));
        Play.Click("LIGA & TRAINING");
        Play.Click("BANK & TRANSFERS");
        string page = Play.Show();
        Assert.Contains("◆ Mira Voss\\nSTART 2 · FELD [button]", page);
        Assert.Contains("EINWECHSELN: Zora Velin [button] [disabled]", page);

        // 100 − 9 for the single speed training − 36 for the group-of-three throw training leaves
        // the 55 coins shown, short of the next 72-coin group training.
        Play.Click("TEMPO TRAINIEREN · 9 MÜNZEN");
        Play.Click("TRAININGSUMFANG: GRUPPE (3)");
        Play.Click("WURF TRAINIEREN · 36 MÜNZEN");
        Play.Click("EINWECHSELN: Riva Dorn");
        page = Play.Show();
        Assert.Contains("◆ Riva Dorn\\nSTART 2 · FELD [button]", page);
        Assert.Contains("Mira Voss\\nBANK 2 · FELD [button]", page);
        Assert.Contains("Text: 55 MÜNZEN", page);
        Assert.Contains("WURF TRAINIEREN · 72 MÜNZEN [button] [disabled]", page);

        Play.Click("NÄCHSTES ANGEBOT");
        page = Play.Show();
        int cost = int.Parse(Regex.Match(page, @"TAUSCHEN · (\d+) MÜNZEN \[button\]").Groups[1].Value);
        // The incoming name is taken from the squad changes text, whose offer gives away Riva
        // Dorn, now in start slot 2.
        string incoming = Regex.Match(page, @"Squad changes/Text: (.+?) · .*Abgabe: Riva Dorn").Groups[1].Value;
        Play.Click("TAUSCHEN · " + cost + " MÜNZEN");
        Assert.Contains("Spielertausch gespeichert.", Play.Show());
        Assert.Contains("◆ " + incoming + "\\nSTART 2 · FELD [button]", Play.Show());

        CareerData saved = Saved;
        Assert.Equal(55 - cost, saved.Coins);
        Assert.Equal(incoming, CharacterRoster.Get(saved.Squad[1].CharacterId).Name);
        // The incoming player starts untrained, while Mira Voss keeps her levels on the bench; the
        // group training also shows on other slots.
        Assert.Equal((0, 0, 0), (saved.Squad[1].Speed, saved.Squad[1].Throw, saved.Squad[1].Impact));
        Assert.Equal((0, 1, 1), (saved.Bench[1].CharacterId, saved.Bench[1].Speed, saved.Bench[1].Throw));
        Assert.Equal((1, 1), (saved.Squad[0].Speed, saved.Bench[0].Throw));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void CareerReloadsAndACorruptSaveIsReadOnlyWithAVisibleError()
    {
        Start(c => { for (int r = 0; r < 3; r++) c.CompleteRound(c.NextPlayerFixture().Index, 20, 10, out _); c.AddCoins(12); });
        Play.Click("LIGA & TRAINING");
        Assert.Contains("SPIELTAG 4  ·  VOLT RAVENS vs. IRON VIPERS", Play.Show());
        Assert.Contains("Text: 12 MÜNZEN", Play.Show());

        // A truncated JSON save is written after the backup exists; the backup is read now so it
        // can be checked unchanged at the end.
        File.WriteAllText(SaveFile, "{\"Schema\":2,");
        byte[] backup = File.ReadAllBytes(SaveFile + ".bak");
        Play.Restart();
        Play.Click("LIGA & TRAINING");
        string league = Play.Show();
        Assert.Contains("Club Content/Text: Speichern gesperrt: Karrierestand ist schreibgeschützt: ", league);
        Assert.Contains("SPIELTAG 4  ·  VOLT RAVENS vs. IRON VIPERS", league);
        // A save that fails to load leaves the career read-only: coins show as 0 and starting a
        // round or training stays disabled, so clicking start opens no HUD.
        Assert.Contains("Text: 0 MÜNZEN", league);
        Assert.Contains("SPIELTAG STARTEN [button] [disabled]", league);
        Play.Click("SPIELTAG STARTEN");
        Assert.DoesNotContain("Canvas/HUD", Play.Show());
        Play.Click("KADER & TRAINING");
        Assert.Contains("TEMPO//Text: SPEICHERN GESPERRT [button] [disabled]", Play.Show());
        // Read-only mode must overwrite neither the broken save nor its backup.
        Assert.Equal("{\"Schema\":2,", File.ReadAllText(SaveFile));
        Assert.Equal(backup, File.ReadAllBytes(SaveFile + ".bak"));
        Assert.Empty(Play.Errors);
    }
}
