/*
 * Holds a single persistent career: a nine-member squad plus three bench members addressed
 * together as slots 0–11, a coin balance, and a 30-fixture, ten-round season among six clubs, with
 * club 0 as the one whose results are entered. Every change works on a deep copy of the state, and
 * Commit writes that copy to disk before it replaces the live data, so a failed save leaves memory
 * unchanged. Saves go through a temporary file and keep the previous file as ".bak". A main file
 * that is invalid or missing while a backup exists puts the instance into read-only mode, which
 * refuses every change. ApplyTo transfers the squad and an opponent's generated line-up into a
 * MatchSimulation.
 */
using System;
using System.IO;
using UnityEngine;

namespace RalbeLor
{
    public enum TrainingKind { Speed, Throw, Impact }

    [Serializable]
    public sealed class SquadMember
    {
        public int CharacterId;
        public int Speed;
        public int Throw;
        public int Impact;
    }

    [Serializable]
    public sealed class LeagueFixture
    {
        public int Index;
        public int Round;
        public int Home;
        public int Away;
        public bool Played;
        public int HomeScore = -1;
        public int AwayScore = -1;
    }

    [Serializable]
    public sealed class LeagueStanding
    {
        public int Club;
        public int Played;
        public int Wins;
        public int Draws;
        public int Losses;
        public int For;
        public int Against;
        public int Points;
    }

    [Serializable]
    public sealed class CareerData
    {
        public int Schema;
        public int Season;
        public int Round;
        public int Coins;
        public SquadMember[] Squad;
        public SquadMember[] Bench;
        public LeagueFixture[] Fixtures;
    }

    public sealed class CareerProgress
    {
        /// <summary>
        /// Indexed by club number 0–5, matching LeagueFixture.Home/Away and LeagueStanding.Club.
        /// </summary>
        public static readonly string[] ClubNames = { "Volt Ravens", "Ember Titans", "Iron Vipers", "Neon Wolves", "Chrome Hawks", "Obsidian Bulls" };
        /// <summary>
        /// Starting character IDs for squad slots 0–8; schema-1 saves must match these exactly, and
        /// ApplyTo derives opponent IDs from them.
        /// </summary>
        private static readonly int[] InitialSquad = { 18, 0, 6, 12, 24, 30, 36, 42, 2 };
        private static readonly int[] InitialBench = { 20, 8, 14 };
        /// <summary>
        /// Rows are clubs 1–5 and columns follow TrainingKind order (Speed, Throw, Impact).
        /// </summary>
        private static readonly int[,] OpponentPresets = { { 0, 1, 2 }, { 1, 0, 3 }, { 3, 1, 0 }, { 2, 2, 1 }, { 1, 3, 2 } };

        private readonly string path;
        private CareerData data;
        /// <summary>
        /// Set when the main save could not be trusted; Commit then fails every change with
        /// SaveError.
        /// </summary>
        private bool readOnly;

        /// <summary>
        /// Returns a deep copy so callers cannot alter the live state without going through Commit.
        /// </summary>
        public CareerData Data => Copy(data);
        public int Coins => data.Coins;
        public string SaveError { get; private set; }
        /// <summary>
        /// Rounds run 0–9, so Round reaches 10 only after the last round is completed.
        /// </summary>
        public bool SeasonCompleted => data.Round == 10;

        public CareerProgress(string path, int legacyBalance = 0)
        {
            this.path = path;
            data = NewData(1, Math.Max(0, legacyBalance));
            // A null path keeps the career in memory only; Commit then skips writing, and
            // legacyBalance only survives when no save is loaded.
            if (path == null) return;
            try
            {
                if (File.Exists(path))
                {
                    // When the main file fails validation, the backup is loaded for display only,
                    // since read-only mode stays set.
                    if (TryLoad(path, out CareerData loaded, out string error)) data = Migrate(loaded);
                    else { readOnly = true; SaveError = "Karrierestand ist schreibgeschützt: " + error; if (TryLoad(path + ".bak", out CareerData backup, out string _)) data = Migrate(backup); }
                }
                else if (File.Exists(path + ".bak"))
                {
                    // A lone backup is not promoted to the main file; loading it read-only avoids
                    // overwriting it on the next save.
                    readOnly = true;
                    SaveError = "Karrierestand ist schreibgeschützt: Hauptdatei fehlt; Sicherung bleibt erhalten.";
                    if (TryLoad(path + ".bak", out CareerData backup, out string _)) data = Migrate(backup);
                }
                else if (!Write(data, out string writeError)) SaveError = writeError;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                // I/O failures during startup are only reported; the instance keeps whatever state
                // was set before the exception.
                SaveError = exception.Message;
            }
        }

        public int TrainingCost(int slot, TrainingKind kind)
        {
            if (slot < 0 || slot >= 12 || !Enum.IsDefined(typeof(TrainingKind), kind)) return -1;
            int level = Level(Slot(data, slot), kind);
            // Cost grows with the current level: level 0 costs 3, level 4 costs 15, and level 5
            // returns -1 as maxed.
            return level < 5 ? 3 * (level + 1) : -1;
        }

        /// <summary>
        /// Slots 9–11 address the bench; an out-of-range slot yields null rather than throwing.
        /// </summary>
        public SquadMember Member(int slot) => slot >= 0 && slot < 12 ? Copy(Slot(data, slot)) : null;

        public bool CanSwap(int slot, int reserve)
        {
            // Only squad slot 0 and bench slot 0 may trade with each other; every other squad slot
            // pairs only with bench slots 1–2.
            return slot >= 0 && slot < 9 && reserve >= 0 && reserve < 3 && (slot == 0) == (reserve == 0);
        }

        public bool TrySwap(int slot, int reserve, out string failure)
        {
            if (!CanSwap(slot, reserve))
            {
                failure = "Ungültiger Tausch zwischen Tor und Feld.";
                return false;
            }
            // The swap is made on the copy, so a failed Commit leaves the line-up untouched.
            CareerData next = Copy(data);
            SquadMember active = next.Squad[slot];
            next.Squad[slot] = next.Bench[reserve];
            next.Bench[reserve] = active;
            return Commit(next, out failure);
        }

        public bool TryTrain(int slot, TrainingKind kind, out string failure)
        {
            // Validates slot, kind and max level together; a negative cost covers all three
            // rejections.
            int cost = TrainingCost(slot, kind);
            if (cost < 0) { failure = "Ungültiger Platz oder Training bereits auf Stufe 5."; return false; }
            if (data.Coins < cost) { failure = "Zu wenige Münzen."; return false; }
            CareerData next = Copy(data);
            SquadMember member = Slot(next, slot);
            SetLevel(member, kind, Level(member, kind) + 1);
            next.Coins -= cost;
            return Commit(next, out failure);
        }

        public int GroupTrainingCost(int firstSlot, int count, TrainingKind kind)
        {
            // && binds tighter than ||: either a three-slot block starting at 0, 3, 6 or 9, or all
            // twelve slots starting at 0.
            bool validGroup = count == 3 && firstSlot >= 0 && firstSlot < 12 && firstSlot % 3 == 0 || count == 12 && firstSlot == 0;
            if (!Enum.IsDefined(typeof(TrainingKind), kind) || !validGroup) return -1;
            int total = 0;
            for (int slot = firstSlot; slot < firstSlot + count; slot++)
            {
                int cost = TrainingCost(slot, kind);
                // Maxed members add nothing, so levels 0, 2 and 5 in one block cost 3 + 9 + 0 =
                // 12; a block with every member maxed yields -1.
                if (cost > 0) total += cost;
            }
            return total == 0 ? -1 : total;
        }

        public bool TryTrainGroup(int firstSlot, int count, TrainingKind kind, out string failure)
        {
            int cost = GroupTrainingCost(firstSlot, count, kind);
            if (cost < 0) { failure = "Ungültige Gruppe oder Training bereits auf Stufe 5."; return false; }
            if (data.Coins < cost) { failure = "Zu wenige Münzen."; return false; }
            CareerData next = Copy(data);
            for (int slot = firstSlot; slot < firstSlot + count; slot++)
            {
                SquadMember member = Slot(next, slot);
                int level = Level(member, kind);
                // Maxed members are skipped, matching the costs summed by GroupTrainingCost.
                if (level < 5) SetLevel(member, kind, level + 1);
            }
            next.Coins -= cost;
            return Commit(next, out failure);
        }

        public int ExchangeCost(int slot, int characterId)
        {
            // Silhouette 3 characters may only go into slot 0 or slot 9, and those slots accept
            // nothing else.
            if (slot < 0 || slot >= 12 || characterId < 0 || characterId >= CharacterRoster.Count
                || (CharacterRoster.Get(characterId).Silhouette == 3) != (slot == 0 || slot == 9)) return -1;
            // A character already anywhere in the twelve slots cannot be bought again.
            for (int index = 0; index < 12; index++)
                if (Slot(data, index).CharacterId == characterId) return -1;
            SquadMember current = Slot(data, slot);
            int currentRating = current.Speed + current.Throw + current.Impact;
            int incomingRating = 12 + CharacterRoster.Get(characterId).Silhouette * 2;
            // Example: silhouette 1 gives 14; a current member with levels summing to 2 gives 6 +
            // 4 = 10, so the cost is 4; a fully trained member makes the difference negative, so
            // it costs the minimum of 1.
            return Math.Max(1, incomingRating - (6 + currentRating * 2));
        }

        public bool TryExchange(int slot, int characterId, out string failure)
        {
            int cost = ExchangeCost(slot, characterId);
            if (cost < 0) { failure = "Ungültiges oder bereits vorhandenes Angebot."; return false; }
            if (data.Coins < cost) { failure = "Zu wenige Münzen."; return false; }
            CareerData next = Copy(data);
            // The incoming member starts with all training levels at 0.
            SetSlot(next, slot, new SquadMember { CharacterId = characterId });
            next.Coins -= cost;
            return Commit(next, out failure);
        }

        public void AddCoins(int amount)
        {
            if (amount <= 0 || data.Coins == int.MaxValue) return;
            // The sum is widened to long and saturates at int.MaxValue; unlike the Try methods, a
            // failed save, read-only mode included, is thrown as IOException.
            CareerData next = Copy(data); next.Coins = (int)Math.Min(int.MaxValue, (long)next.Coins + amount);
            if (!Commit(next, out string failure)) throw new System.IO.IOException(failure);
        }

        public LeagueFixture NextPlayerFixture()
        {
            if (SeasonCompleted) return null;
            // Schedule keeps club 0 fixed, so each round's three fixtures contain exactly one with
            // club 0.
            for (int index = data.Round * 3; index < data.Round * 3 + 3; index++)
            {
                LeagueFixture fixture = data.Fixtures[index];
                if (fixture.Home == 0 || fixture.Away == 0) return Copy(fixture);
            }
            return null;
        }

        public bool CompleteRound(int fixtureIndex, int blueScore, int amberScore, out string failure)
        {
            LeagueFixture next = NextPlayerFixture();
            // Matching the index against the current player fixture makes a repeated or late call
            // fail once the round has moved on.
            if (next == null || next.Index != fixtureIndex || blueScore < 0 || amberScore < 0 || blueScore > 100000 || amberScore > 100000)
            {
                failure = "Spiel ist veraltet oder Ergebnis ungültig."; return false;
            }
            CareerData progress = Copy(data);
            LeagueFixture played = progress.Fixtures[fixtureIndex];
            // blueScore is club 0's score, placed on whichever side club 0 plays.
            played.HomeScore = played.Home == 0 ? blueScore : amberScore;
            played.AwayScore = played.Home == 0 ? amberScore : blueScore;
            played.Played = true;
            for (int index = data.Round * 3; index < data.Round * 3 + 3; index++)
            {
                LeagueFixture fixture = progress.Fixtures[index];
                if (fixture.Index == fixtureIndex) continue;
                // The other two fixtures of the round get deterministic scores from season, index
                // and clubs; masking with int.MaxValue keeps the modulo non-negative.
                int hash = progress.Season * 1103 + fixture.Index * 397 + fixture.Home * 31 + fixture.Away * 17;
                // Each score is 10 to 50 in steps of ten plus 0, 2, 4 or 6; for season 1, fixture
                // 1 (club 1 against club 4), hash is 1599, giving 56 to 50.
                fixture.HomeScore = 10 * ((hash & int.MaxValue) % 5 + 1) + ((hash >> 9) & 3) * 2;
                fixture.AwayScore = 10 * (((hash >> 5) & int.MaxValue) % 5 + 1) + ((hash >> 11) & 3) * 2;
                fixture.Played = true;
            }
            // Round 10 after this marks the season as completed.
            progress.Round++;
            return Commit(progress, out failure);
        }

        public bool StartNextSeason(out string failure)
        {
            if (!SeasonCompleted || data.Season == int.MaxValue) { failure = "Saison ist noch nicht beendet."; return false; }
            CareerData next = Copy(data);
            next.Season++;
            next.Round = 0;
            // The new season gets a fresh schedule while coins and the squad carry over.
            next.Fixtures = Schedule();
            return Commit(next, out failure);
        }

        public LeagueStanding[] Standings()
        {
            var standings = new LeagueStanding[6];
            for (int club = 0; club < 6; club++) standings[club] = new LeagueStanding { Club = club };
            foreach (LeagueFixture fixture in data.Fixtures)
            {
                if (!fixture.Played) continue;
                LeagueStanding home = standings[fixture.Home], away = standings[fixture.Away];
                home.Played++; away.Played++;
                home.For += fixture.HomeScore; home.Against += fixture.AwayScore;
                away.For += fixture.AwayScore; away.Against += fixture.HomeScore;
                // Wins give 3 points, draws 1 each, losses none.
                if (fixture.HomeScore > fixture.AwayScore) { home.Wins++; home.Points += 3; away.Losses++; }
                else if (fixture.HomeScore < fixture.AwayScore) { away.Wins++; away.Points += 3; home.Losses++; }
                else { home.Draws++; away.Draws++; home.Points++; away.Points++; }
            }
            // Ranks by points, then score difference, then score for, and finally the lower club
            // number, so the order is total.
            Array.Sort(standings, (a, b) =>
            {
                int result = b.Points.CompareTo(a.Points);
                if (result == 0) result = (b.For - b.Against).CompareTo(a.For - a.Against);
                if (result == 0) result = b.For.CompareTo(a.For);
                return result != 0 ? result : a.Club.CompareTo(b.Club);
            });
            return standings;
        }

        public int OpponentTrainingLevel(int club, TrainingKind kind)
        {
            if (club < 1 || club > 5) throw new ArgumentOutOfRangeException("club");
            if (!Enum.IsDefined(typeof(TrainingKind), kind)) throw new ArgumentOutOfRangeException("kind");
            // Opponents gain one level every two seasons, capped at 5; club 3 Speed in season 4 is
            // 3 + 1 = 4.
            return Math.Min(5, OpponentPresets[club - 1, (int)kind] + (data.Season - 1) / 2);
        }

        public void ApplyTo(MatchSimulation simulation, int opponentClub = 1, bool league = false)
        {
            if (simulation == null) throw new ArgumentNullException("simulation");
            if (opponentClub < 1 || opponentClub > 5) throw new ArgumentOutOfRangeException("opponentClub");
            // Friendly matches give the opponent tactic 0; league matches use the opponent's club
            // number.
            simulation.SetClubTactic(0, 0);
            simulation.SetClubTactic(1, league ? opponentClub : 0);
            // Each level adds 2%, so level 5 yields a 1.10 multiplier; outside the league the
            // opponent stays at 1.
            float speed = league ? 1f + OpponentTrainingLevel(opponentClub, TrainingKind.Speed) * 0.02f : 1f;
            float throwing = league ? 1f + OpponentTrainingLevel(opponentClub, TrainingKind.Throw) * 0.02f : 1f;
            float impact = league ? 1f + OpponentTrainingLevel(opponentClub, TrainingKind.Impact) * 0.02f : 1f;
            for (int slot = 0; slot < 9; slot++)
            {
                SquadMember member = data.Squad[slot];
                // Blue players fill simulation slots 0–8 and amber players 9–17, in the same order
                // as the squad.
                PlayerState blue = simulation.Players[slot];
                blue.CharacterId = member.CharacterId;
                blue.SpeedTraining = 1f + member.Speed * 0.02f;
                blue.ThrowTraining = 1f + member.Throw * 0.02f;
                blue.ImpactTraining = 1f + member.Impact * 0.02f;
                PlayerState amber = simulation.Players[slot + 9];
                // Keeps the starting ID's block of six and picks an offset from the club; club 1
                // turns 18 into 19 for slot 0, and slot 8 adds 2 more, so 2 becomes 3.
                amber.CharacterId = (InitialSquad[slot] / 6 * 6) + ((opponentClub * 2 - 1 + (slot == 8 ? 2 : 0)) % 6);
                amber.SpeedTraining = speed;
                amber.ThrowTraining = throwing;
                amber.ImpactTraining = impact;
            }
        }

        private bool Commit(CareerData next, out string failure)
        {
            // Read-only mode returns the stored load error as the failure of every change.
            if (readOnly) { failure = SaveError; return false; }
            // Live data is replaced only after a successful write, keeping memory and disk in
            // step.
            if (path != null && !Write(next, out failure)) { SaveError = failure; return false; }
            data = next;
            SaveError = null;
            failure = null;
            return true;
        }

        private bool Write(CareerData next, out string error)
        {
            // The JSON is fully written to this file before the main file is touched.
            string temporary = path + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(temporary, JsonUtility.ToJson(next, true));
                // File.Replace swaps the file in and keeps the previous file as ".bak"; the first
                // save has nothing to replace, so it moves instead.
                if (File.Exists(path)) File.Replace(temporary, path, path + ".bak");
                else File.Move(temporary, path);
                error = null;
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is NotSupportedException)
            {
                error = "Karrierestand konnte nicht gespeichert werden: " + exception.Message;
                return false;
            }
        }

        private static bool TryLoad(string file, out CareerData loaded, out string error)
        {
            loaded = null;
            try
            {
                if (!File.Exists(file)) { error = "Datei fehlt"; return false; }
                // A malformed or empty document reaches Valid as null or with missing arrays and
                // is rejected there.
                CareerData value = JsonUtility.FromJson<CareerData>(File.ReadAllText(file));
                if (!Valid(value)) { error = "ungültige oder nicht unterstützte Speicherdatei"; return false; }
                loaded = value; error = null; return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                error = exception.Message;
                return false;
            }
        }

        private static bool Valid(CareerData value)
        {
            // Schema 1 and 2 are accepted; fixed array sizes are checked before any element is
            // indexed.
            if (value == null || (value.Schema != 1 && value.Schema != 2) || value.Season < 1 || value.Round < 0 || value.Round > 10 || value.Coins < 0
                || value.Squad == null || value.Squad.Length != 9 || value.Fixtures == null || value.Fixtures.Length != 30) return false;
            if (value.Schema == 2 && (value.Bench == null || value.Bench.Length != 3)) return false;
            bool[] seen = new bool[CharacterRoster.Count];
            for (int slot = 0; slot < (value.Schema == 1 ? 9 : 12); slot++)
            {
                SquadMember member = slot < 9 ? value.Squad[slot] : value.Bench[slot - 9];
                // Schema 1 squads must equal the starting line-up; schema 2 enforces the
                // Silhouette 3 rule for slots 0 and 9. Duplicate IDs and levels outside 0–5 are
                // rejected in both.
                if (member == null || member.CharacterId < 0 || member.CharacterId >= CharacterRoster.Count
                    || (value.Schema == 1 ? member.CharacterId != InitialSquad[slot] : (CharacterRoster.Get(member.CharacterId).Silhouette == 3) != (slot == 0 || slot == 9))
                    || seen[member.CharacterId] || member.Speed < 0 || member.Speed > 5 || member.Throw < 0 || member.Throw > 5 || member.Impact < 0 || member.Impact > 5) return false;
                seen[member.CharacterId] = true;
            }
            LeagueFixture[] expected = Schedule();
            for (int index = 0; index < 30; index++)
            {
                LeagueFixture fixture = value.Fixtures[index], model = expected[index];
                // Pairings must match the generated schedule, and a fixture counts as played
                // exactly when its round is before the saved Round.
                if (fixture == null || fixture.Index != index || fixture.Round != model.Round || fixture.Home != model.Home || fixture.Away != model.Away || fixture.Played != fixture.Round < value.Round) return false;
                if (fixture.Played ? fixture.HomeScore < 0 || fixture.AwayScore < 0 || fixture.HomeScore > 100000 || fixture.AwayScore > 100000
                    : fixture.HomeScore != -1 || fixture.AwayScore != -1) return false;
            }
            return true;
        }

        private static CareerData NewData(int season, int coins)
        {
            SquadMember[] squad = new SquadMember[9];
            for (int slot = 0; slot < squad.Length; slot++) squad[slot] = new SquadMember { CharacterId = InitialSquad[slot] };
            return new CareerData { Schema = 2, Season = season, Round = 0, Coins = coins, Squad = squad, Bench = NewBench(), Fixtures = Schedule() };
        }

        private static SquadMember[] NewBench()
        {
            SquadMember[] bench = new SquadMember[3];
            for (int slot = 0; slot < bench.Length; slot++) bench[slot] = new SquadMember { CharacterId = InitialBench[slot] };
            return bench;
        }

        private static CareerData Migrate(CareerData loaded)
        {
            // Schema-1 saves have no bench, so they receive the starting bench.
            if (loaded.Schema == 1) { loaded.Schema = 2; loaded.Bench = NewBench(); }
            return loaded;
        }

        private static LeagueFixture[] Schedule()
        {
            LeagueFixture[] fixtures = new LeagueFixture[30];
            int[] clubs = { 0, 1, 2, 3, 4, 5 };
            // Club 0 stays fixed while the other five rotate one place each round, so every pair
            // meets once in rounds 0–4.
            for (int round = 0; round < 5; round++)
            {
                for (int pair = 0; pair < 3; pair++)
                {
                    // Round 0 pairs 0–5, 1–4 and 2–3; after one rotation the clubs read 0, 5, 1,
                    // 2, 3, 4, giving 0–4, 5–3 and 1–2.
                    int home = clubs[pair], away = clubs[5 - pair];
                    fixtures[round * 3 + pair] = new LeagueFixture { Index = round * 3 + pair, Round = round, Home = home, Away = away };
                    // Rounds 5–9 repeat rounds 0–4 with home and away swapped, giving a double
                    // round-robin.
                    fixtures[(round + 5) * 3 + pair] = new LeagueFixture { Index = (round + 5) * 3 + pair, Round = round + 5, Home = away, Away = home };
                }
                int rotating = clubs[5];
                for (int index = 5; index > 1; index--) clubs[index] = clubs[index - 1];
                clubs[1] = rotating;
            }
            return fixtures;
        }

        private static CareerData Copy(CareerData source)
        {
            // Sizes are fixed at 9, 3 and 30, matching what Valid and Migrate guarantee for the
            // live state.
            var result = new CareerData { Schema = source.Schema, Season = source.Season, Round = source.Round, Coins = source.Coins, Squad = new SquadMember[9], Bench = new SquadMember[3], Fixtures = new LeagueFixture[30] };
            for (int slot = 0; slot < 9; slot++) result.Squad[slot] = Copy(source.Squad[slot]);
            for (int slot = 0; slot < 3; slot++) result.Bench[slot] = Copy(source.Bench[slot]);
            for (int index = 0; index < 30; index++) result.Fixtures[index] = Copy(source.Fixtures[index]);
            return result;
        }

        private static LeagueFixture Copy(LeagueFixture fixture) => new LeagueFixture
        {
            Index = fixture.Index, Round = fixture.Round, Home = fixture.Home, Away = fixture.Away,
            HomeScore = fixture.HomeScore, AwayScore = fixture.AwayScore, Played = fixture.Played
        };

        private static SquadMember Copy(SquadMember member) => new SquadMember
        {
            CharacterId = member.CharacterId, Speed = member.Speed, Throw = member.Throw, Impact = member.Impact
        };

        private static SquadMember Slot(CareerData value, int slot) => slot < 9 ? value.Squad[slot] : value.Bench[slot - 9];
        private static void SetSlot(CareerData value, int slot, SquadMember member) { if (slot < 9) value.Squad[slot] = member; else value.Bench[slot - 9] = member; }
        /// <summary>
        /// Any kind other than Throw or Speed maps to Impact, so callers check Enum.IsDefined
        /// first.
        /// </summary>
        private static int Level(SquadMember member, TrainingKind kind) => kind == TrainingKind.Throw ? member.Throw : (kind == TrainingKind.Speed ? member.Speed : member.Impact);
        private static void SetLevel(SquadMember member, TrainingKind kind, int level)
        {
            if (kind == TrainingKind.Speed) member.Speed = level;
            else if (kind == TrainingKind.Throw) member.Throw = level;
            else member.Impact = level;
        }
    }
}
