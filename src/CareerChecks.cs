/*
 * Runs self-checks against the career layer and returns one message per failed expectation, with
 * an empty array meaning every check passed. Run builds an in-memory career and drives it through
 * defaults, read-only snapshots, roster actions, training, a full ten-round season, opponent
 * presets and a season reset. It also builds MatchSimulation instances and compares the results of
 * paired public Tick calls to see how training reaches movement, throws and contact. Afterwards it
 * runs RunPersistence in a fresh folder to cover saving, reloading, migration from schema one,
 * rejected files and rollback when a save fails. Every check appends to a shared error list
 * instead of stopping early, so one run can report several failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RalbeLor
{
    /// <summary>
    /// Static check suite that only reads results through CareerProgress, MatchSimulation and their
    /// public members, so it shows the behaviour a player would meet.
    /// </summary>
    public static class CareerChecks
    {
        /// <summary>
        /// Expected character id in each of the nine squad slots of a new career, in slot order;
        /// Run compares slot by slot against this.
        /// </summary>
        static readonly int[] DefaultSquadIds = { 18, 0, 6, 12, 24, 30, 36, 42, 2 };
        /// <summary>
        /// Entry point for all non-disk checks followed by the persistence checks, and the order
        /// matters. The single career `first` builds up state: coins and training levels
        /// accumulate, and the season is then played out and reset. Each later expectation, such as
        /// a cost of 6 after one speed level or Season 2 after the reset, depends on the earlier
        /// steps having succeeded.
        /// </summary>
        public static string[] Run()
        {
            var errors = new List<string>();
            // A career built with no path and a starting balance of 0; the persistence checks
            // cover the path-backed form.
            var first = new CareerProgress(null, 0);
            CareerData data = first.Data;
            // A new career is expected at schema 2, season 1, round 0 with no coins, nine squad
            // members and three reserves.
            if (data.Schema != 2 || data.Season != 1 || data.Round != 0 || data.Coins != 0 ||
                data.Squad.Length != 9 || data.Bench.Length != 3) errors.Add("Career defaults are invalid.");
            for (int slot = 0; slot < 9; slot++)
                if (data.Squad[slot].CharacterId != DefaultSquadIds[slot]) errors.Add("Default squad changed at slot " + slot);
            if (data.Bench[0].CharacterId != 20 || data.Bench[1].CharacterId != 8 ||
                data.Bench[2].CharacterId != 14) errors.Add("Default reserves are invalid.");
            // Schedule and opponent-preset checks run on their own careers or data and leave
            // `first` untouched.
            CheckSchedule(data.Fixtures, errors);
            CheckOpponentTraining(errors);

            // These writes go to the copy returned by Data and to the result of Member; the check
            // below reads fresh copies to confirm the career itself kept 0 coins, speed 0 and
            // reserve id 20.
            data.Coins = 999;
            data.Squad[1].Speed = 5;
            data.Bench[0].CharacterId = 19;
            first.Member(9).Speed = 5;
            if (first.Data.Coins != 0 || first.Data.Squad[1].Speed != 0 ||
                first.Data.Bench[0].CharacterId != 20 || first.Member(9).Speed != 0 ||
                first.Member(-1) != null || first.Member(12) != null) errors.Add("Career data escaped the read-only snapshot.");
            CheckRosterActions(errors);

            // With 0 coins the first speed level, which costs 3, must be refused and leave the
            // level unchanged.
            if (first.TryTrain(1, TrainingKind.Speed, out _) || first.Data.Squad[1].Speed != 0)
                errors.Add("Training spent unavailable coins.");
            // Worked example: 50 coins, speed level 0 costs 3, leaving 47, and level 1 then costs
            // 6, which follows the rule of 3 times the next level.
            first.AddCoins(50);
            if (first.TrainingCost(1, TrainingKind.Speed) != 3 ||
                !first.TryTrain(1, TrainingKind.Speed, out _) || first.Data.Coins != 47 ||
                first.TrainingCost(1, TrainingKind.Speed) != 6) errors.Add("Training cost or coin debit is wrong.");
            if (!first.TryTrain(1, TrainingKind.Throw, out _) ||
                !first.TryTrain(1, TrainingKind.Impact, out _)) errors.Add("Throw or impact training failed.");
            if (first.TryTrain(-1, TrainingKind.Speed, out _) ||
                first.TryTrain(1, (TrainingKind)99, out _)) errors.Add("Invalid training input was accepted.");
            // A new season may only start after all ten rounds are complete; at this point none
            // have been played.
            if (first.StartNextSeason(out _)) errors.Add("Next season started before ten rounds.");

            var harness = new MatchSimulation(77);
            harness.StartMatch(1);
            // Member 1 now has speed, throw and impact at level 1, and each level is expected to
            // give a 1.02 multiplier on simulation player 1. Player 10 is on the opposing side and
            // must use a different character.
            first.ApplyTo(harness, 2);
            if (harness.Players[1].CharacterId != 0 ||
                Mathf.Abs(harness.Players[1].SpeedTraining - 1.02f) > 0.0001f ||
                Mathf.Abs(harness.Players[1].ThrowTraining - 1.02f) > 0.0001f ||
                Mathf.Abs(harness.Players[1].ImpactTraining - 1.02f) > 0.0001f ||
                harness.Players[10].CharacterId == harness.Players[1].CharacterId)
                errors.Add("Career training or opponent profiles were not applied.");
            // Every one of the match's players must have a distinct character id, so a second hit
            // on the same index is reported.
            bool[] used = new bool[CharacterRoster.Count];
            foreach (var athlete in harness.Players)
            {
                if (used[athlete.CharacterId]) errors.Add("Career match reused a character profile.");
                used[athlete.CharacterId] = true;
            }

            // The first Tick starts play. The second runs after player 1 has been placed with the
            // ball, cleared of recovery and action, and given a rightward move, so the velocity
            // after one step can be compared with a formula.
            float virtualStep = 1f / 60f;
            harness.Tick(virtualStep, new PlayerCommand());
            harness.Players[1].Position = new Vector2(0f, -7f);
            harness.Players[1].Recovery = 0f;
            harness.Players[1].Action = PlayerAction.Idle;
            harness.Ball.Owner = 1;
            harness.Players[1].HasBall = true;
            harness.Tick(virtualStep, new PlayerCommand { Move = Vector2.right });
            // Expected x velocity is the base 5.8 times the character's speed multiplier, the 1.02
            // training factor and the 0.88 factor the check applies to this state.
            float expectedSpeed = 5.8f * CharacterRoster.Get(0).SpeedMultiplier *
                1.02f * 0.88f;
            if (Mathf.Abs(harness.Players[1].Velocity.x - expectedSpeed) > 0.001f)
                errors.Add("Public Tick did not apply speed training to movement.");

            // The extra 100 coins pay for throw and impact level 1 on member 5, at 3 each, so the
            // kickoff athlete carries training in the paired runs below.
            first.AddCoins(100);
            if (!first.TryTrain(5, TrainingKind.Throw, out _) ||
                !first.TryTrain(5, TrainingKind.Impact, out _))
                errors.Add("Training of kickoff athlete failed.");
            // Both simulations use seed 81 and the same career, so the throw multiplier on player
            // 5 is the only difference between them.
            var trainedThrow = new MatchSimulation(81);
            trainedThrow.StartMatch(1);
            first.ApplyTo(trainedThrow, 1);
            var resetThrow = new MatchSimulation(81);
            resetThrow.StartMatch(1);
            first.ApplyTo(resetThrow, 1);
            // resetThrow has the kickoff athlete's throw multiplier forced back to 1, so
            // trainedThrow is the run carrying 1.02, and the expected ratio is
            // trained over reset.
            resetThrow.Players[5].ThrowTraining = 1f;
            trainedThrow.Tick(virtualStep, new PlayerCommand());
            resetThrow.Tick(virtualStep, new PlayerCommand());
            // A pressed command with a left move, then a 0.12 s tick, must release the ball in
            // both runs (Owner below 0) before the ball speeds are compared.
            trainedThrow.Tick(virtualStep, new PlayerCommand { Pressed = true, Move = Vector2.left });
            resetThrow.Tick(virtualStep, new PlayerCommand { Pressed = true, Move = Vector2.left });
            trainedThrow.Tick(0.12f, new PlayerCommand());
            resetThrow.Tick(0.12f, new PlayerCommand());
            if (trainedThrow.Ball.Owner >= 0 || resetThrow.Ball.Owner >= 0 ||
                Mathf.Abs(trainedThrow.Ball.Velocity.magnitude / resetThrow.Ball.Velocity.magnitude - 1.02f) > 0.005f)
                errors.Add("Public Tick did not apply throw training to ball speed.");

            // Same paired method with seed 82. Player 5 is placed at (0, -2) with the ball free,
            // and player 14 stands 0.5 units to its right, so a pressed rightward command leads to
            // contact.
            var trainedImpact = new MatchSimulation(82);
            trainedImpact.StartMatch(1);
            first.ApplyTo(trainedImpact, 1);
            var resetImpact = new MatchSimulation(82);
            resetImpact.StartMatch(1);
            first.ApplyTo(resetImpact, 1);
            // This uses the same setup as the throw check. resetImpact has impact reset to
            // 1, so trainedLoss / resetLoss should come out at 1.02.
            resetImpact.Players[5].ImpactTraining = 1f;
            trainedImpact.Tick(virtualStep, new PlayerCommand());
            resetImpact.Tick(virtualStep, new PlayerCommand());
            // These references are read after the ticks below, so the health values reflect the
            // contact step.
            PlayerState trainedAttacker = trainedImpact.Players[5];
            PlayerState trainedPlayer = trainedImpact.Players[14];
            PlayerState resetAttacker = resetImpact.Players[5];
            PlayerState resetPlayer = resetImpact.Players[14];
            trainedImpact.Ball.Owner = -1;
            resetImpact.Ball.Owner = -1;
            trainedAttacker.HasBall = false;
            resetAttacker.HasBall = false;
            trainedAttacker.Position = new Vector2(0f, -2f);
            resetAttacker.Position = trainedAttacker.Position;
            trainedPlayer.Position = trainedAttacker.Position + Vector2.right * 0.5f;
            resetPlayer.Position = trainedPlayer.Position;
            trainedImpact.Ball.Position = trainedAttacker.Position;
            resetImpact.Ball.Position = resetAttacker.Position;
            trainedImpact.Tick(virtualStep, new PlayerCommand { Pressed = true, Move = Vector2.right });
            resetImpact.Tick(virtualStep, new PlayerCommand { Pressed = true, Move = Vector2.right });
            // Health is measured from 100; both losses must be positive before the ratio is taken,
            // which also avoids dividing by zero.
            float trainedLoss = 100f - trainedPlayer.Health;
            float resetLoss = 100f - resetPlayer.Health;
            if (trainedLoss <= 0f || resetLoss <= 0f || Mathf.Abs(trainedLoss / resetLoss - 1.02f) > 0.001f)
                errors.Add("Public Tick did not apply impact training to contact damage.");

            // Raises member 1's speed from level 1 to the cap of 5, checking each step's cost
            // against 3 times the next level: 6, 9, 12 and then 15 coins.
            while (first.Data.Squad[1].Speed < 5)
            {
                int previousLevel = first.Data.Squad[1].Speed;
                if (first.TrainingCost(1, TrainingKind.Speed) != 3 * (previousLevel + 1))
                    errors.Add("Training cost did not follow level progression.");
                if (!first.TryTrain(1, TrainingKind.Speed, out _))
                {
                    errors.Add("Could not reach training cap.");
                    break;
                }
            }
            // At the cap the cost must read -1 and training must be refused.
            if (first.Data.Squad[1].Speed == 5 &&
                (first.TrainingCost(1, TrainingKind.Speed) != -1 || first.TryTrain(1, TrainingKind.Speed, out _)))
                errors.Add("Training cap was bypassed.");

            // The next fixture involving club 0, the human side. A negative score and an index
            // three ahead (the next round) must both be rejected before the real result is sent.
            LeagueFixture playerFixture = first.NextPlayerFixture();
            if (playerFixture == null || first.CompleteRound(playerFixture.Index, -1, 0, out _) ||
                first.CompleteRound(playerFixture.Index + 3, 1, 0, out _)) errors.Add("Invalid or stale result was accepted.");
            int beforeResultCoins = first.Data.Coins;
            // Scores are passed from club 0's side. If club 0 plays away, 7-4 must be stored as
            // home 4, away 7. Results must not change coins, must advance Round to 1 and must
            // refuse a second submission for the same fixture.
            if (!first.CompleteRound(playerFixture.Index, 7, 4, out _)) errors.Add("First round could not complete.");
            else
            {
                var fixture = first.Data.Fixtures[playerFixture.Index];
                if (fixture.HomeScore != (playerFixture.Home == 0 ? 7 : 4) ||
                    fixture.AwayScore != (playerFixture.Home == 0 ? 4 : 7) ||
                    first.Data.Coins != beforeResultCoins || first.Data.Round != 1 ||
                    first.CompleteRound(playerFixture.Index, 7, 4, out _))
                    errors.Add("Round result mapping, reward, or duplicate guard failed.");
                // Completing the human fixture must also settle the round's other fixtures, which
                // are indices 0 to 2 in round 0.
                for (int index = 0; index < 3; index++)
                    if (!first.Data.Fixtures[index].Played) errors.Add("AI fixture was not completed.");
            }
            // Plays rounds 1 to 9 with a 2-1 result for club 0 and checks that away fixtures store
            // the 2 as AwayScore.
            for (int round = 1; round < 10; round++)
            {
                LeagueFixture next = first.NextPlayerFixture();
                if (next == null || !first.CompleteRound(next.Index, 2, 1, out _))
                {
                    errors.Add("Could not complete league round " + round);
                    break;
                }
                if (next.Away == 0 && first.Data.Fixtures[next.Index].AwayScore != 2)
                    errors.Add("Away fixture mapped blue score to wrong side.");
            }
            // After ten rounds the season counts as complete, with no human fixture left and six
            // standings rows.
            if (!first.SeasonCompleted || first.NextPlayerFixture() != null ||
                first.Standings().Length != 6) errors.Add("Season completion or standings failed.");
            CheckStandings(first.Standings(), errors);
            int coinsBeforeReset = first.Data.Coins;
            // A new season must keep coins and training (speed 5 on member 1), move to season 2
            // round 0 and reset fixtures to unplayed.
            if (!first.StartNextSeason(out _) || first.Data.Season != 2 || first.Data.Round != 0 ||
                first.Data.Coins != coinsBeforeReset || first.Data.Squad[1].Speed != 5 ||
                first.Data.Fixtures[0].Played) errors.Add("Next season did not retain squad and coins or reset fixtures.");
            // The persistence folder sits under "qa" two directories above Application.dataPath,
            // with a GUID name so each run writes to a new folder.
            var root = Application.dataPath;
            root = Path.GetDirectoryName(Path.GetDirectoryName(root));
            var folder = Path.Combine(root, "qa", "career-checks-" + Guid.NewGuid().ToString("N"));
            errors.AddRange(RunPersistence(folder));
            return errors.ToArray();
        }
        /// <summary>
        /// Disk checks that run in the given folder. Any exception that escapes is turned into one
        /// error message, so a single failure ends the remaining steps here.
        /// </summary>
        public static string[] RunPersistence(string folder)
        {
            var errors = new List<string>();
            try
            {
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, "career.json");
                // No save exists yet, so the second argument (17) is expected to become the
                // starting balance of a new save at this path.
                var legacy = new CareerProgress(path, 17);
                if (legacy.SaveError != null || legacy.Data.Coins != 17) errors.Add("Legacy balance did not migrate to a new save.");
                legacy.AddCoins(4);
                if (!legacy.TryTrain(1, TrainingKind.Speed, out _)) errors.Add("Disk-backed training failed.");
                // Reloading the same path must ignore the 999 balance and read the file. Worked:
                // 17 + 4 - 3 for speed level 1 leaves 18, with speed 1 on member 1.
                var reloaded = new CareerProgress(path, 999);
                if (reloaded.SaveError != null || reloaded.Data.Coins != 18 ||
                    reloaded.Data.Squad[1].Speed != 1)
                    errors.Add("Career did not round-trip or legacy balance was imported twice.");
                // Writing over an existing save is expected to leave a ".bak" copy next to it.
                if (!File.Exists(path + ".bak")) errors.Add("Atomic save did not retain a backup.");

                string migrationPath = Path.Combine(folder, "legacy.json");
                // Builds schema-one data by hand: one played round, coins 23, speed 2 on member 1,
                // schema set to 1 and no reserve array. The result is written as the legacy file.
                var source = new CareerProgress(null, 23);
                LeagueFixture legacyFixture = source.NextPlayerFixture();
                if (!source.CompleteRound(legacyFixture.Index, 4, 2, out _))
                    errors.Add("Legacy fixture setup failed.");
                CareerData originalLegacy = source.Data;
                originalLegacy.Squad[1].Speed = 2;
                originalLegacy.Schema = 1;
                originalLegacy.Bench = null;
                string legacyJson = JsonUtility.ToJson(originalLegacy, true);
                File.WriteAllText(migrationPath, legacyJson);
                // Loading must migrate in memory only. Schema becomes 2, default reserves appear
                // (id 20 first), and progress and fixture scores are kept, while the file stays
                // byte-identical and no ".bak" exists yet.
                var migrated = new CareerProgress(migrationPath, 999);
                if (migrated.SaveError != null || migrated.Data.Schema != 2 ||
                    migrated.Data.Coins != 23 || migrated.Data.Season != 1 ||
                    migrated.Data.Round != 1 || migrated.Data.Squad[0].CharacterId != 18 ||
                    migrated.Data.Squad[1].Speed != 2 ||
                    !migrated.Data.Fixtures[legacyFixture.Index].Played ||
                    migrated.Data.Fixtures[legacyFixture.Index].HomeScore !=
                        originalLegacy.Fixtures[legacyFixture.Index].HomeScore ||
                    migrated.Data.Bench[0].CharacterId != 20 ||
                    File.ReadAllText(migrationPath) != legacyJson || File.Exists(migrationPath + ".bak"))
                    errors.Add("Legacy load mutated disk or lost career data.");
                // The first change (speed on member 9, cost 3) is the first write. The file must
                // then read as schema 2, and the backup must hold the original legacy JSON.
                if (!migrated.TryTrain(9, TrainingKind.Speed, out _) ||
                    JsonUtility.FromJson<CareerData>(File.ReadAllText(migrationPath)).Schema != 2 ||
                    File.ReadAllText(migrationPath + ".bak") != legacyJson)
                    errors.Add("First legacy commit did not write schema two with original backup.");
                // Reopening the written file shows the migrated save round-trips: member 9 is
                // reserve slot 0 with speed 1, and coins are 23 - 3 = 20.
                var schema2 = new CareerProgress(migrationPath, 0);
                if (schema2.SaveError != null || schema2.Data.Bench[0].Speed != 1 ||
                    schema2.Data.Coins != 20 || schema2.Data.Squad[0].CharacterId != 18 ||
                    schema2.Data.Squad[1].Speed != 2 || schema2.Data.Round != 1)
                    errors.Add("Migrated reserves did not round-trip.");

                string invalidPath = Path.Combine(folder, "invalid-legacy.json");
                // Changing squad slot 1 to character 3 in the schema-one data must make loading
                // report a SaveError.
                originalLegacy.Squad[1].CharacterId = 3;
                File.WriteAllText(invalidPath, JsonUtility.ToJson(originalLegacy));
                var invalid = new CareerProgress(invalidPath, 0);
                if (invalid.SaveError == null)
                    errors.Add("Legacy squad identity validation was weakened.");
                string invalidSchema2Path = Path.Combine(folder, "invalid-new.json");
                // Data returns a fresh copy each time, so each invalid file below carries one
                // fault: first a reserve duplicating a squad id, then reserve slot 0 given
                // character 8 from the field reserves.
                CareerData invalidSchema2 = schema2.Data;
                invalidSchema2.Bench[1].CharacterId = invalidSchema2.Squad[1].CharacterId;
                File.WriteAllText(invalidSchema2Path, JsonUtility.ToJson(invalidSchema2));
                if (new CareerProgress(invalidSchema2Path, 0).SaveError == null)
                    errors.Add("Schema-two duplicate identity was accepted.");
                invalidSchema2 = schema2.Data;
                invalidSchema2.Bench[0].CharacterId = 8;
                File.WriteAllText(invalidSchema2Path, JsonUtility.ToJson(invalidSchema2));
                if (new CareerProgress(invalidSchema2Path, 0).SaveError == null)
                    errors.Add("Schema-two reserve role was accepted.");

                // Overwrites the main save with unparseable text. The career must load 21 coins,
                // the balance after AddCoins(4) and before the training debit, which is the state
                // one save earlier. All four mutating actions must then be refused, and the
                // corrupt file must stay unchanged.
                File.WriteAllText(path, "{corrupt");
                var readOnly = new CareerProgress(path, 999);
                if (readOnly.SaveError == null || readOnly.Data.Coins != 21 ||
                    readOnly.TryTrain(1, TrainingKind.Speed, out _) || readOnly.TrySwap(1, 1, out _) ||
                    readOnly.TryTrainGroup(0, 3, TrainingKind.Speed, out _) ||
                    readOnly.TryExchange(1, 3, out _) || File.ReadAllText(path) != "{corrupt")
                    errors.Add("Corrupt save was not preserved read-only with backup fallback.");

                string unknownPath = Path.Combine(folder, "unknown.json");
                // A schema number above 2 must also give a SaveError and refuse writes, leaving
                // the file's text unchanged.
                File.WriteAllText(unknownPath, "{\"Schema\":3}");
                var future = new CareerProgress(unknownPath, 999);
                if (future.SaveError == null || future.TryTrain(1, TrainingKind.Speed, out _) ||
                    File.ReadAllText(unknownPath) != "{\"Schema\":3}")
                    errors.Add("Unknown schema was overwritten or made writable.");

                // A plain file named blocked-parent sits where a directory is needed, so saving
                // under it fails. AddCoins must throw IOException and leave Coins at 0.
                string blockedParent = Path.Combine(folder, "blocked-parent");
                File.WriteAllText(blockedParent, "file");
                var failed = new CareerProgress(Path.Combine(blockedParent, "career.json"), 0);
                bool denied = false;
                try { failed.AddCoins(4); }
                catch (IOException) { denied = true; }
                if (failed.SaveError == null || !denied || failed.Coins != 0)
                    errors.Add("Failed save did not roll back coin transaction.");
            }
            catch (Exception exception)
            {
                errors.Add("Career persistence check failed: " + exception.Message);
            }
            return errors.ToArray();
        }
        /// <summary>
        /// Roster checks on a 300-coin in-memory career. TrySwap(slot, reserve) exchanges a squad
        /// slot with a reserve index and carries training with the identity. Slot 0 pairs only with
        /// reserve 0, the keeper pair, and field slots pair only with field reserves.
        /// </summary>
        static void CheckRosterActions(List<string> errors)
        {
            var career = new CareerProgress(null, 300);
            // JSON of the data is compared before and after, so any change from a rejected action
            // is detected, including changes to fields not listed.
            string beforeInvalid = JsonUtility.ToJson(career.Data);
            if (career.CanSwap(1, 0) || career.CanSwap(0, 1) || career.CanSwap(-1, 0) ||
                career.TrySwap(1, 0, out _) || career.TrySwap(0, 1, out _) ||
                career.TryExchange(-1, 3, out _) || career.TryExchange(1, -1, out _) ||
                career.TryExchange(1, 0, out _) || career.TryExchange(0, 3, out _) ||
                career.TryExchange(9, 8, out _) ||
                JsonUtility.ToJson(career.Data) != beforeInvalid)
                errors.Add("Invalid roster action changed career data.");
            // Expected prices: 6 to replace slot 1 with character 3, and 12 to replace slot 0 with
            // character 19. Character 0 already in the squad, or an id equal to
            // CharacterRoster.Count, gives -1.
            if (career.ExchangeCost(1, 3) != 6 || career.ExchangeCost(0, 19) != 12 ||
                career.ExchangeCost(1, 0) != -1 || career.ExchangeCost(1, CharacterRoster.Count) != -1)
                errors.Add("Exchange price or offer guard is wrong.");
            // Worked example: reserve 0 (id 20) gets speed 1 and reserve 1 (id 8) gets throw 1.
            // After swaps (0,0) and (1,1), slot 0 holds 20 with speed 1, member 9 holds 18, slot 1
            // holds 8 with throw 1 and member 10 holds 0. Round and fixtures stay untouched.
            if (!career.TryTrain(9, TrainingKind.Speed, out _) ||
                !career.TryTrain(10, TrainingKind.Throw, out _) ||
                !career.CanSwap(0, 0) || !career.CanSwap(1, 1) ||
                !career.TrySwap(0, 0, out _) || !career.TrySwap(1, 1, out _) ||
                career.Member(0).CharacterId != 20 || career.Member(0).Speed != 1 ||
                career.Member(9).CharacterId != 18 || career.Member(1).CharacterId != 8 ||
                career.Member(1).Throw != 1 || career.Member(10).CharacterId != 0 ||
                career.Data.Round != 0 || career.Data.Fixtures[0].Played)
                errors.Add("Swap failed to carry identity and training across keeper and field reserves.");
            var harness = new MatchSimulation(109);
            harness.StartMatch(1);
            career.ApplyTo(harness, 1);
            if (harness.Players[0].CharacterId != 20 || harness.Players[0].SpeedTraining != 1.02f ||
                harness.Players[1].CharacterId != 8 || harness.Players[1].ThrowTraining != 1.02f)
                errors.Add("Swapped active identities or training were not applied to match.");

            int beforeExchangeCoins = career.Coins;
            int exchangeCost = career.ExchangeCost(1, 3);
            // An exchange replaces slot 1's identity with character 3 at zero training and charges
            // exactly the quoted price. The reserve holding 0 is unaffected, and character 8, now
            // off the roster, becomes a valid offer again.
            if (!career.TryExchange(1, 3, out _) || career.Member(1).CharacterId != 3 ||
                career.Member(1).Speed != 0 || career.Member(1).Throw != 0 ||
                career.Member(1).Impact != 0 || career.Coins != beforeExchangeCoins - exchangeCost ||
                career.Member(10).CharacterId != 0 || career.ExchangeCost(1, 8) < 0 ||
                career.Data.Round != 0 || career.Data.Fixtures[0].Played)
                errors.Add("Exchange failed to replace only target identity at net price.");
            career.ApplyTo(harness, 1);
            // The exchanged slot must reach the match as character 3 with the throw multiplier
            // back at 1.
            if (harness.Players[1].CharacterId != 3 || harness.Players[1].ThrowTraining != 1f)
                errors.Add("Exchanged profile or reset training was not applied to match.");

            // With only 2 coins neither a 6-coin exchange nor a group of three at 3 coins each can
            // be paid, so the data must not change.
            var poor = new CareerProgress(null, 2);
            string beforePoor = JsonUtility.ToJson(poor.Data);
            if (poor.TryExchange(1, 3, out _) || poor.TryTrainGroup(0, 3, TrainingKind.Speed, out _) ||
                JsonUtility.ToJson(poor.Data) != beforePoor)
                errors.Add("Insufficient funds changed roster or group training.");

            // Groups (1,3) and (0,4) and an undefined kind must be priced at -1. The accepted
            // groups used here are the three reserves (9,3) and all twelve members (0,12).
            if (career.GroupTrainingCost(1, 3, TrainingKind.Speed) != -1 ||
                career.GroupTrainingCost(0, 4, TrainingKind.Speed) != -1 ||
                career.GroupTrainingCost(0, 12, (TrainingKind)99) != -1 ||
                career.TryTrainGroup(1, 3, TrainingKind.Speed, out _))
                errors.Add("Invalid training group was accepted.");
            int beforeGroupCoins = career.Coins;
            int reserveCost = career.GroupTrainingCost(9, 3, TrainingKind.Speed);
            if (!career.TryTrainGroup(9, 3, TrainingKind.Speed, out _) ||
                career.Coins != beforeGroupCoins - reserveCost ||
                career.Member(9).Speed != 1 || career.Member(10).Speed != 1 || career.Member(11).Speed != 1)
                errors.Add("Reserve group training cost or levels are wrong.");
            // Raises member 9 to the speed cap so the next group charge skips it. Worked: members
            // 10 and 11 at level 1 cost 6 each, 12 in total.
            while (career.Member(9).Speed < 5)
                if (!career.TryTrain(9, TrainingKind.Speed, out _))
                {
                    errors.Add("Reserve training cap setup failed.");
                    break;
                }
            beforeGroupCoins = career.Coins;
            reserveCost = career.GroupTrainingCost(9, 3, TrainingKind.Speed);
            if (reserveCost != 12 || !career.TryTrainGroup(9, 3, TrainingKind.Speed, out _) ||
                career.Coins != beforeGroupCoins - 12 || career.Member(9).Speed != 5 ||
                career.Member(10).Speed != 2 || career.Member(11).Speed != 2)
                errors.Add("Group training did not skip capped member.");
            beforeGroupCoins = career.Coins;
            // No member has trained impact yet, so each of the twelve costs 3, giving 36.
            int groupCost = career.GroupTrainingCost(0, 12, TrainingKind.Impact);
            if (groupCost != 36 || !career.TryTrainGroup(0, 12, TrainingKind.Impact, out _) ||
                career.Coins != beforeGroupCoins - 36 || career.Member(0).Impact != 1 ||
                career.Member(11).Impact != 1)
                errors.Add("All-member group training failed.");
        }
        /// <summary>
        /// Opponent presets and growth. Clubs 1 to 5 (club 0 is the human side) start at the table
        /// values, are unchanged in season two and gain one level in season three. They are capped
        /// at 5, and the third ApplyTo argument switches league training on or off for opponent
        /// slots 9 to 17.
        /// </summary>
        static void CheckOpponentTraining(List<string> errors)
        {
            var career = new CareerProgress(null, 100);
            // Rows are clubs 1 to 5 and columns are TrainingKind values 0 to 2, in the order
            // speed, throw, impact used by the checks below.
            int[,] expectedSeasonOne =
            {
                { 0, 1, 2 }, { 1, 0, 3 }, { 3, 1, 0 }, { 2, 2, 1 }, { 1, 3, 2 }
            };
            for (int club = 1; club <= 5; club++)
                for (int kind = 0; kind < 3; kind++)
                    if (career.OpponentTrainingLevel(club, (TrainingKind)kind) != expectedSeasonOne[club - 1, kind])
                        errors.Add("Season-one opponent preset is wrong for club " +
                            club + " kind " + kind);
            // Out-of-range club or kind must throw ArgumentOutOfRangeException; reaching the Add
            // line means no exception was thrown.
            try { career.OpponentTrainingLevel(0, TrainingKind.Speed); errors.Add("Opponent training accepted club zero."); }
            catch (ArgumentOutOfRangeException) { }
            try { career.OpponentTrainingLevel(6, TrainingKind.Speed); errors.Add("Opponent training accepted club six."); }
            catch (ArgumentOutOfRangeException) { }
            try { career.OpponentTrainingLevel(1, (TrainingKind)99); errors.Add("Opponent training accepted invalid kind."); }
            catch (ArgumentOutOfRangeException) { }

            // Human training and match results must not change opponent levels.
            if (!career.TryTrain(0, TrainingKind.Speed, out _) ||
                career.OpponentTrainingLevel(5, TrainingKind.Speed) != 1)
                errors.Add("Human training changed opponent level.");
            LeagueFixture fixture = career.NextPlayerFixture();
            if (!career.CompleteRound(fixture.Index, 7, 4, out _) ||
                career.OpponentTrainingLevel(5, TrainingKind.Speed) != 1)
                errors.Add("Round or result changed opponent level.");
            for (int round = 1; round < 10; round++)
            {
                fixture = career.NextPlayerFixture();
                if (fixture == null || !career.CompleteRound(fixture.Index, 2, 1, out _))
                {
                    errors.Add("Opponent cadence setup could not finish season one.");
                    return;
                }
            }
            if (!career.StartNextSeason(out _))
            {
                errors.Add("Opponent cadence could not start season two.");
                return;
            }
            for (int club = 1; club <= 5; club++)
                for (int kind = 0; kind < 3; kind++)
                    if (career.OpponentTrainingLevel(club, (TrainingKind)kind) != expectedSeasonOne[club - 1, kind])
                        errors.Add("Opponent level increased before season three.");
            for (int round = 0; round < 10; round++)
            {
                fixture = career.NextPlayerFixture();
                if (fixture == null || !career.CompleteRound(fixture.Index, 2, 1, out _))
                {
                    errors.Add("Opponent cadence setup could not finish season two.");
                    return;
                }
            }
            if (!career.StartNextSeason(out _))
            {
                errors.Add("Opponent cadence could not start season three.");
                return;
            }
            for (int club = 1; club <= 5; club++)
                for (int kind = 0; kind < 3; kind++)
                    if (career.OpponentTrainingLevel(club, (TrainingKind)kind) != expectedSeasonOne[club - 1, kind] + 1)
                        errors.Add("Opponent level missed season-three increase.");

            string root = Path.GetDirectoryName(Path.GetDirectoryName(Application.dataPath));
            string capPath = Path.Combine(root, "qa", "opponent-cap-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(capPath));
                // Season is set to int.MaxValue in a copy and written to a temporary file, so
                // loading must clamp every level at 5, not overflow. The finally block deletes the
                // file whatever the outcome.
                CareerData data = career.Data;
                data.Season = int.MaxValue;
                File.WriteAllText(capPath, JsonUtility.ToJson(data));
                var capped = new CareerProgress(capPath, 0);
                if (capped.SaveError != null || capped.OpponentTrainingLevel(1, TrainingKind.Speed) != 5 ||
                    capped.OpponentTrainingLevel(2, TrainingKind.Throw) != 5)
                    errors.Add("Opponent training did not clamp at level five in a large valid season.");
            }
            catch (IOException exception)
            {
                errors.Add("Opponent cap setup failed: " + exception.Message);
            }
            finally
            {
                if (File.Exists(capPath)) File.Delete(capPath);
            }

            var leagueHarness = new MatchSimulation(83);
            leagueHarness.StartMatch(1);
            career.ApplyTo(leagueHarness, 5, true);
            bool[] used = new bool[CharacterRoster.Count];
            foreach (var player in leagueHarness.Players)
            {
                if (used[player.CharacterId]) errors.Add("League training reused a character profile.");
                used[player.CharacterId] = true;
            }
            // Opponent slots are 9 to 17, and level n gives 1 + 0.02n, so club 5's season-three
            // levels 2, 4 and 3 must appear on every opponent.
            for (int slot = 9; slot < 18; slot++)
                if (Mathf.Abs(leagueHarness.Players[slot].SpeedTraining - 1.04f) > 0.0001f ||
                    Mathf.Abs(leagueHarness.Players[slot].ThrowTraining - 1.08f) > 0.0001f ||
                    Mathf.Abs(leagueHarness.Players[slot].ImpactTraining - 1.06f) > 0.0001f)
                {
                    errors.Add("League opponent multipliers did not match season-three club five.");
                    break;
                }
            // With league training off, the same simulation must return all opponent multipliers
            // to exactly 1.
            career.ApplyTo(leagueHarness, 5, false);
            for (int slot = 9; slot < 18; slot++)
                if (leagueHarness.Players[slot].SpeedTraining != 1f ||
                    leagueHarness.Players[slot].ThrowTraining != 1f ||
                    leagueHarness.Players[slot].ImpactTraining != 1f)
                {
                    errors.Add("Free match retained opponent league training.");
                    break;
                }

            var leagueSpeed = new MatchSimulation(84);
            var freeSpeed = new MatchSimulation(84);
            leagueSpeed.StartMatch(1);
            freeSpeed.StartMatch(1);
            // The simulation named league gets league training (true) and the free one gets none,
            // so every ratio below is league over free. Club five in season three sits at levels
            // 2, 4 and 3, which gives 1.04, 1.08 and 1.06.
            career.ApplyTo(leagueSpeed, 5, true);
            career.ApplyTo(freeSpeed, 5, false);
            leagueSpeed.Tick(1f / 60f, new PlayerCommand());
            freeSpeed.Tick(1f / 60f, new PlayerCommand());
            // Both runs get the same layout: player 1 at the origin with the ball, player 10 at
            // (0, -2), and the other opponents moved to (8, -14). Player 10's speed can then be
            // compared across the pair.
            foreach (var harness in new[] { leagueSpeed, freeSpeed })
            {
                harness.Players[10].Position = new Vector2(0f, -2f);
                for (int slot = 11; slot < 18; slot++) harness.Players[slot].Position = new Vector2(8f, -14f);
                harness.Players[1].Position = new Vector2(0f, 0f);
                harness.Players[1].HasBall = true;
                harness.Ball.Owner = 1;
            }
            leagueSpeed.Tick(1f / 60f, new PlayerCommand());
            freeSpeed.Tick(1f / 60f, new PlayerCommand());
            if (freeSpeed.Players[10].Velocity.magnitude < 0.01f ||
                Mathf.Abs(leagueSpeed.Players[10].Velocity.magnitude / freeSpeed.Players[10].Velocity.magnitude - 1.04f) > 0.005f)
                errors.Add("Public Tick did not apply amber speed training.");

            var leagueThrow = new MatchSimulation(85);
            var freeThrow = new MatchSimulation(85);
            leagueThrow.StartMatch(1);
            freeThrow.StartMatch(1);
            career.ApplyTo(leagueThrow, 5, true);
            career.ApplyTo(freeThrow, 5, false);
            leagueThrow.Tick(1f / 60f, new PlayerCommand());
            freeThrow.Tick(1f / 60f, new PlayerCommand());
            // Opponent player 14 takes the ball at (0, -9.36). After a 0.2 s tick with no human
            // input, both runs must have released the ball, and the speed ratio must match throw
            // level 4.
            foreach (var harness in new[] { leagueThrow, freeThrow })
            {
                harness.Players[14].Position = new Vector2(0f, -9.36f);
                harness.Players[14].HasBall = true;
                harness.Ball.Owner = 14;
            }
            leagueThrow.Tick(1f / 60f, new PlayerCommand());
            freeThrow.Tick(1f / 60f, new PlayerCommand());
            leagueThrow.Tick(0.2f, new PlayerCommand());
            freeThrow.Tick(0.2f, new PlayerCommand());
            if (leagueThrow.Ball.Owner >= 0 || freeThrow.Ball.Owner >= 0 ||
                freeThrow.Ball.Velocity.magnitude < 0.01f ||
                Mathf.Abs(leagueThrow.Ball.Velocity.magnitude / freeThrow.Ball.Velocity.magnitude - 1.08f) > 0.005f)
                errors.Add("Public Tick did not apply amber throw training.");

            var leagueImpact = new MatchSimulation(86);
            var freeImpact = new MatchSimulation(86);
            leagueImpact.StartMatch(1);
            freeImpact.StartMatch(1);
            career.ApplyTo(leagueImpact, 5, true);
            career.ApplyTo(freeImpact, 5, false);
            leagueImpact.Tick(1f / 60f, new PlayerCommand());
            freeImpact.Tick(1f / 60f, new PlayerCommand());
            // Player 14 is put in a slide with 0.28 recovery beside player 5, which has armor set
            // to 0. The next tick's health loss then depends on impact training, and the ratio
            // must match level 3.
            foreach (var harness in new[] { leagueImpact, freeImpact })
            {
                PlayerState slider = harness.Players[14];
                PlayerState target = harness.Players[5];
                harness.Ball.Owner = -1;
                slider.Position = new Vector2(0f, -2f);
                slider.Action = PlayerAction.Slide;
                slider.Recovery = 0.28f;
                slider.Velocity = Vector2.zero;
                target.Position = slider.Position + Vector2.right * 0.5f;
                target.Armor = 0f;
            }
            leagueImpact.Tick(1f / 60f, new PlayerCommand());
            freeImpact.Tick(1f / 60f, new PlayerCommand());
            float leagueLoss = 100f - leagueImpact.Players[5].Health;
            float freeLoss = 100f - freeImpact.Players[5].Health;
            if (freeLoss <= 0f || Mathf.Abs(leagueLoss / freeLoss - 1.06f) > 0.001f)
                errors.Add("Public Tick did not apply amber impact training.");
        }
        /// <summary>
        /// A valid schedule has 30 fixtures in ten rounds of three, stored in index order. Each
        /// round uses all six clubs once, and each ordered home/away pair occurs exactly once,
        /// since 6 × 5 = 30. A malformed fixture identity stops the check at once, because later
        /// indexing would be invalid.
        /// </summary>
        static void CheckSchedule(LeagueFixture[] fixtures, List<string> errors)
        {
            if (fixtures.Length != 30) { errors.Add("League does not have 30 fixtures."); return; }
            bool[,] played = new bool[6, 6];
            for (int round = 0; round < 10; round++)
            {
                bool[] used = new bool[6];
                for (int index = 0; index < 3; index++)
                {
                    LeagueFixture fixture = fixtures[round * 3 + index];
                    if (fixture.Index != round * 3 + index || fixture.Round != round ||
                        fixture.Home < 0 || fixture.Home >= 6 || fixture.Away < 0 ||
                        fixture.Away >= 6 || fixture.Home == fixture.Away) { errors.Add("Invalid fixture identity."); return; }
                    if (used[fixture.Home] || used[fixture.Away] || played[fixture.Home, fixture.Away])
                        errors.Add("Duplicate club or pairing in round " + round);
                    used[fixture.Home] = used[fixture.Away] = played[fixture.Home, fixture.Away] = true;
                }
                for (int club = 0; club < 6; club++)
                    if (!used[club]) errors.Add("Club omitted from round " + round);
            }
            for (int home = 0; home < 6; home++)
                for (int away = 0; away < 6; away++)
                    if (home != away && !played[home, away]) errors.Add("Home/away pairing missing.");
        }
        /// <summary>
        /// Each club appears once with 10 games played, points of 3 per win plus 1 per draw, and
        /// games equal to wins plus draws plus losses. Rows are ordered by points, then goal
        /// difference, then goals scored, all descending, then by club number ascending.
        /// </summary>
        static void CheckStandings(LeagueStanding[] table, List<string> errors)
        {
            bool[] clubs = new bool[6];
            for (int index = 0; index < table.Length; index++)
            {
                LeagueStanding row = table[index];
                if (clubs[row.Club] || row.Played != 10 ||
                    row.Points != row.Wins * 3 + row.Draws || row.Played != row.Wins + row.Draws + row.Losses)
                    errors.Add("League table totals are inconsistent.");
                clubs[row.Club] = true;
                if (index == 0) continue;
                LeagueStanding previous = table[index - 1];
                if (previous.Points < row.Points ||
                    (previous.Points == row.Points && previous.For - previous.Against < row.For - row.Against) ||
                    (previous.Points == row.Points && previous.For - previous.Against == row.For - row.Against && previous.For < row.For) ||
                    (previous.Points == row.Points && previous.For - previous.Against == row.For - row.Against && previous.For == row.For && previous.Club > row.Club))
                    errors.Add("League table tie break is out of order.");
            }
        }
    }
}
