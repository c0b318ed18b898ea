/*
 * Runs scripted in-game QA fixtures and writes their results as JSON reports and screenshots under
 * captureDirectory. The roster and portrait checks compare live career, wallet, save-file and HUD
 * state against expected values. The star-cycle fixture queues scripted steps, releases one every
 * 1.2 seconds from the per-frame update, and checks scores, events, HUD text and star materials.
 * The tackle chain sets up three scripted tackles between players 5 and 14, runs each for 360
 * ticks, then restores the original characters. All fixtures share the simulation, arena and HUD,
 * and report failures through counters and MeshyCheck.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Builds and writes the roster report once; the written flag makes later calls return at
        /// once. Completion needs stage 31 and zero recorded failures; the final checks below add
        /// to that failure count before it is read.
        /// </summary>
        private void FinishRosterToolsQA()
        {
            if (rosterToolsReport.written) return;
            RosterToolsCheck(rosterToolsStage == 31, "All roster save, match, portrait and practice stages completed");
            // Compares the serialized career with the snapshot taken at the last intended save,
            // the wallet with the career coins, and the save file's current hash with the hash
            // recorded at that save.
            RosterToolsCheck(JsonUtility.ToJson(career.Data) == rosterToolsExpectedCareer && wallet.Balance == career.Coins && RosterToolsFileHash(rosterToolsSavePath) == rosterToolsReport.committedSaveHash, "Final career and wallet match last intentional roster save");
            rosterToolsReport.stage = rosterToolsStage; rosterToolsReport.ticks = simulationSteps; rosterToolsReport.groupSpeedCost = rosterToolsGroupSpeedCost; rosterToolsReport.teamThrowCost = rosterToolsTeamThrowCost; rosterToolsReport.exchangeCost = rosterToolsExchangeCost;
            rosterToolsReport.initialActiveId = rosterToolsInitialActiveId; rosterToolsReport.initialBenchId = rosterToolsInitialBenchId; rosterToolsReport.offerId = rosterToolsOfferId; rosterToolsReport.finalWallet = wallet.Balance; rosterToolsReport.finalSaveHash = RosterToolsFileHash(rosterToolsSavePath); rosterToolsReport.nativeInputTested = false;
            // Completion is judged only after the two checks above have run, so a failure in
            // either check clears it.
            rosterToolsReport.completed = rosterToolsStage == 31 && rosterToolsReport.failed == 0; rosterToolsReport.seconds = realTime; rosterToolsReport.written = true;
            // The report goes to roster-tools.json and is also logged on one line with a fixed
            // prefix, so the result appears in the log as well as on disk.
            Directory.CreateDirectory(captureDirectory); File.WriteAllText(Path.Combine(captureDirectory, "roster-tools.json"), JsonUtility.ToJson(rosterToolsReport, true)); Debug.Log("STEEL_ROSTER_TOOLS_DONE " + JsonUtility.ToJson(rosterToolsReport));
        }
        private static bool SameTraining(SquadMember left, SquadMember right) { return left.Speed == right.Speed && left.Throw == right.Throw && left.Impact == right.Impact; }
        /// <summary>
        /// Each training multiplier must equal 1 + stat × 0.02 within 0.0001; for example, a Speed
        /// of 5 must give SpeedTraining 1.10.
        /// </summary>
        private static bool TrainingMatches(PlayerState player, SquadMember member) { return Mathf.Abs(player.SpeedTraining - (1f + member.Speed * .02f)) < .0001f && Mathf.Abs(player.ThrowTraining - (1f + member.Throw * .02f)) < .0001f && Mathf.Abs(player.ImpactTraining - (1f + member.Impact * .02f)) < .0001f; }
        /// <summary>
        /// Returns an empty string when the file does not exist; otherwise returns the SHA-256
        /// digest as 64 uppercase hex characters, with BitConverter's dashes removed.
        /// </summary>
        private static string RosterToolsFileHash(string path) { if (!File.Exists(path)) return ""; using (SHA256 hash = SHA256.Create()) using (FileStream file = File.OpenRead(path)) return BitConverter.ToString(hash.ComputeHash(file)).Replace("-", ""); }

        /// <summary>
        /// Runs only in QA mode with -qaSelectedPortrait. Every call counts a sample and checks the
        /// portrait binding, but the layout check runs only the first time each character id is
        /// seen.
        /// </summary>
        private void CheckSelectedPortraitQA(int characterId)
        {
            if (!qa || !HasArgument("-qaSelectedPortrait")) return;
            portraitQaReport.samples++; int source = MeshyMatchAthlete.ResolveSourceIndex(characterId);
            // The atlas is a 3×3 grid: column is source % 3, and the row counts down from the top
            // because UV y starts at the bottom. Source 4 gives (1/3, 1/3), and source 0 gives (0,
            // 2/3).
            Rect expected = new Rect((source % 3) / 3f, 1f - (source / 3 + 1) / 3f, .33333334f, .33333334f);
            MeshyMatchAthlete actor;
            // Any mismatch counts as a single failure. This covers a missing image, the wrong
            // texture or UV rect, an image that takes raycasts, a stale character id, or an
            // active-player actor whose source maps to a different atlas cell.
            if (selectedAthletePortrait == null || selectedAthletePortrait.texture != trainingPortraitAtlas || !(selectedAthletePortrait.uvRect == expected) || selectedAthletePortrait.raycastTarget || selectedAthletePortraitCharacterId != characterId || !arena.TryGetMeshyActor(simulation.ActivePlayer, out actor) || actor.SourceCharacterId < 0 || MeshyMatchAthlete.ResolveSourceIndex(actor.SourceCharacterId) != source) { portraitQaReport.failures++; errors++; }
            // HashSet.Add returns false for an id already seen, which limits the layout check to
            // once per character.
            if (!portraitQaIds.Add(characterId)) return;
            // The canvases are updated first so that the corner positions reflect the current
            // layout rather than the previous frame's.
            Canvas.ForceUpdateCanvases(); Vector3[] portrait = new Vector3[4], energy = new Vector3[4];
            selectedAthletePortrait.rectTransform.GetWorldCorners(portrait); ((RectTransform)hud.transform.Find("Energy")).GetWorldCorners(energy); portraitQaReport.layoutChecks++;
            // GetWorldCorners fills bottom-left at index 0 and top-right at index 2. The portrait
            // must sit at least 20 units in from the origin and at least 4 units inside the Energy
            // rect on every side.
            if (portrait[0].x < 20f || portrait[0].y < 20f || portrait[0].x < energy[0].x + 4f || portrait[0].y < energy[0].y + 4f || portrait[2].x > energy[2].x - 4f || portrait[2].y > energy[2].y - 4f) { portraitQaReport.failures++; errors++; }
        }

        private void SaveSelectedPortraitQA()
        {
            if (!qa || !HasArgument("-qaSelectedPortrait")) return;
            // Copies the set of ids into an array field so that JsonUtility can serialize the list
            // of checked characters.
            portraitQaReport.characterIds = new int[portraitQaIds.Count]; portraitQaIds.CopyTo(portraitQaReport.characterIds);
            // A run in which no portrait was ever sampled counts as a failure, not as a pass.
            if (portraitQaReport.samples == 0) { portraitQaReport.failures++; errors++; }
            File.WriteAllText(Path.Combine(captureDirectory, "selected-portrait.json"), JsonUtility.ToJson(portraitQaReport, true));
        }

        private void PrepareStarCycleQA()
        {
            // Steps start three seconds after preparation. All players are made Injured with a
            // long recovery and lined up at x = ±10, and the ball is parked free at the centre, so
            // only the scripted ball placements touch the stars.
            qaStarCycle = true; starCycleStarted = realTime + 3f; Directory.CreateDirectory(captureDirectory); hud.SetActive(true); sound.SetArenaActive(true); arena.SetShowcase(false);
            foreach (PlayerState player in simulation.Players) { player.Position = new Vector2(player.Team == 0 ? -10f : 10f, (player.Role - 4) * 3f); player.Action = PlayerAction.Injured; player.Recovery = 100f; player.Velocity = Vector2.zero; player.HasBall = false; }
            simulation.Ball.Owner = -1; simulation.Ball.Position = Vector2.zero; simulation.Ball.Velocity = Vector2.zero; simulation.Ball.Height = .16f; simulation.Ball.High = false; simulation.Ball.PickupLock = 2f;
            // Team 0 uses multiplier 2 and team 1 uses multiplier 1, so the two teams get
            // different expected point values: 4 and 3 per star, and 20 and 15 per row bonus.
            simulation.Multipliers[0] = 2; simulation.Multipliers[1] = 1;
            // Arguments are id, owner, star, touching team, hold and capture. Team 0 collects its
            // own five stars; the fifth completes the row. The capture flags across the whole list
            // add up to six screenshots, and the final report requires exactly that number.
            for (int i = 0; i < 5; i++) AddStarCycleStep("team0-row1-star" + i, 0, i, 0, false, i == 3 || i == 4);
            // The hold step leaves owner and capture at their defaults. It re-ticks with no ball
            // placement to prove that a finished row is not scored again.
            starCycleSteps.Add(new StarCycleStep { id = "team0-hold-after-row1", team = 0, star = 4, hold = true });
            AddStarCycleStep("team0-new-row-star4", 0, 4, 0, false, true);
            for (int i = 0; i < 4; i++) AddStarCycleStep("team0-row2-star" + i, 0, i, 0, false, i == 3);
            // Team 1 collects star 0, then team 0 touches that lit star and removes it, then team
            // 1 collects it again.
            AddStarCycleStep("team1-partial-star0", 1, 0, 1, false, false); AddStarCycleStep("team1-opponent-removes-star0", 1, 0, 0, false, true); AddStarCycleStep("team1-recollects-star0", 1, 0, 1, false, false);
            for (int i = 1; i < 5; i++) AddStarCycleStep("team1-row1-star" + i, 1, i, 1, false, i == 4);
            for (int i = 0; i < 5; i++) AddStarCycleStep("team1-row2-star" + i, 1, i, 1, false, false);
            arena.ResetInterpolation(simulation);
        }

        private void AddStarCycleStep(string id, int owner, int star, int team, bool hold, bool capture) { starCycleSteps.Add(new StarCycleStep { id = id, owner = owner, star = star, team = team, hold = hold, capture = capture }); }

        /// <summary>
        /// Before the start time the scene is only rendered. After it, the due index grows by one
        /// every 1.2 seconds; at 3.7 s it is 3, for example. At most one step runs per frame, so a
        /// step that falls behind catches up over the following frames.
        /// </summary>
        private void UpdateStarCycleQA(float dt)
        {
            if (realTime < starCycleStarted) { arena.Render(simulation, dt, 1f); UpdateHUD(dt); return; }
            int due = Mathf.FloorToInt((realTime - starCycleStarted) / 1.2f);
            if (starCycleIndex < starCycleSteps.Count && starCycleIndex <= due) RunStarCycleStep(starCycleSteps[starCycleIndex++]);
            arena.Render(simulation, dt, 1f); UpdateHUD(dt);
            // Visuals are read once per case, on the first update after its step runs and after
            // rendering. Flat index t × 5 + i must match simulation.Stars[t, i].
            if (starCycleCurrentCase != null && !starCycleCurrentCase.visualsChecked) { starCycleCurrentCase.visualsChecked = true; starCycleCurrentCase.visualStars = ReadStarCycleVisuals(); for (int t = 0; t < 2; t++) for (int i = 0; i < 5; i++) if (starCycleCurrentCase.visualStars[t * 5 + i] != simulation.Stars[t, i]) StarCycleFail(starCycleCurrentCase.id + " rendered star material"); }
            // The report is written only when every step has run and no screenshot coroutine is
            // still waiting.
            if (starCycleIndex >= starCycleSteps.Count && starCyclePendingCaptures == 0 && !starCycleWritten) WriteStarCycleReport();
        }

        private void RunStarCycleStep(StarCycleStep step)
        {
            // Scores and the owner's star flags are taken before the step runs, because every
            // later check is relative to this snapshot.
            int score0 = simulation.Score[0], score1 = simulation.Score[1];
            bool[] before = new bool[5]; int ownerBefore = 0;
            for (int i = 0; i < 5; i++) { before[i] = simulation.Stars[step.owner, i]; if (before[i]) ownerBefore++; }
            List<int> expected = new List<int>();
            if (step.hold)
            {
                bool unwanted = false;
                // Runs 24 ticks with a default command; any Star event or score change during the
                // hold fails the step.
                for (int i = 0; i < 24; i++) { simulation.Tick(SimulationStep, default, false); foreach (MatchEvent evt in simulation.Events) unwanted |= evt.Kind == MatchEventKind.Star; }
                if (simulation.Score[0] != score0 || simulation.Score[1] != score1 || unwanted) StarCycleFail(step.id + " repeated while held");
            }
            else
            {
                StarCycleExitDevice();
                simulation.Ball.Position = ArenaRules.StarPosition(step.owner, step.star); simulation.Ball.Velocity = Vector2.zero; simulation.Ball.Height = .16f; simulation.Ball.High = false;
                simulation.Ball.LastTeam = step.team; simulation.Ball.PickupLock = 2f; simulation.Tick(SimulationStep, default, false);
                // Collecting an own unlit star is worth round(2 × (1 + 0.5m)): 4 when m = 2 and 3
                // when m = 1. If four stars were already lit, a row bonus of round(10 × (1 +
                // 0.5m)) follows, which is 20 or 15.
                if (step.team == step.owner && !before[step.star]) { expected.Add(Mathf.RoundToInt(2 * (1 + .5f * simulation.Multipliers[step.team]))); if (ownerBefore == 4) expected.Add(Mathf.RoundToInt(10 * (1 + .5f * simulation.Multipliers[step.team]))); }
                else if (step.team != step.owner && before[step.star]) expected.Add(-Mathf.Min(2, step.owner == 0 ? score0 : score1));
            }
            StarCycleCase item = new StarCycleCase { id = step.id, phase = simulation.Phase.ToString(), team = step.team, score0 = simulation.Score[0], score1 = simulation.Score[1], hud = eventText.text, stars0 = StarCycleFlags(0), stars1 = StarCycleFlags(1), events = new List<StarCycleEvent>() };
            // Events are passed on to the arena, sound and HUD as in play. Star events are matched
            // in order against the expected list, and each must be credited to the star owner.
            int changes = 0; foreach (MatchEvent evt in simulation.Events) { arena.HandleEvent(evt); sound.Play(evt); ShowEvent(evt); item.events.Add(new StarCycleEvent { kind = evt.Kind.ToString(), team = evt.Team, points = evt.Points }); if (evt.Kind == MatchEventKind.Star) { if (changes >= expected.Count || evt.Points != expected[changes] || evt.Team != step.owner) StarCycleFail(step.id + " event team/points"); changes++; } }
            if (changes != expected.Count) StarCycleFail(step.id + " event count");
            // Expected final scores add every expected change to the owner's score only; the other
            // team's score must stay the same.
            int e0 = score0, e1 = score1; foreach (int points in expected) { if (step.owner == 0) e0 += points; else e1 += points; }
            if (item.score0 != e0 || item.score1 != e1) StarCycleFail(step.id + " score");
            for (int i = 0; i < 5; i++) {
                bool expectedFlag = before[i];
                // A row completion clears all five flags, because ownerBefore is 4; otherwise the
                // newly collected star is lit on top of the earlier flags.
                if (!step.hold && step.team == step.owner && !before[step.star]) expectedFlag = ownerBefore != 4 && (i == step.star || before[i]);
                else if (!step.hold && step.team != step.owner && i == step.star && before[i]) expectedFlag = false;
                if (simulation.Stars[step.owner, i] != expectedFlag) StarCycleFail(step.id + " flags");
            }
            // The HUD must show the last expected change. Values of 10 or more use the row label,
            // and non-negative values get a plus sign; for example, a team 0 row completion at
            // multiplier 2 ends in "STERNREIHE +20".
            if (expected.Count > 0) { int last = expected[expected.Count - 1]; string expectedText = StarCycleTeam(step.owner) + "  ·  " + (last >= 10 ? "STERNREIHE " : "STERN ") + (last >= 0 ? "+" : "") + last; if (eventText.text != expectedText) StarCycleFail(step.id + " HUD"); item.hud = eventText.text; }
            // Making this the current case lets the next update check its star materials.
            // Resetting interpolation makes the render show the new state directly instead of
            // blending from the previous one.
            item.visualStars = new bool[10]; starCycleCurrentCase = item; item.capture = step.capture; starCycleReport.cases.Add(item); arena.ResetInterpolation(simulation);
            if (step.capture) StartCoroutine(CaptureStarCycle(item));
        }

        private void StarCycleExitDevice()
        {
            // Returns the ball to the centre and advances 20 ticks, so that the ball is away from
            // the previous star before the next placement.
            simulation.Ball.Position = Vector2.zero; simulation.Ball.Velocity = Vector2.zero; simulation.Ball.Height = .16f; simulation.Ball.High = false; simulation.Ball.PickupLock = 2f;
            for (int i = 0; i < 20; i++) simulation.Tick(SimulationStep, default, false);
        }
        private bool[] StarCycleFlags(int team) { bool[] values = new bool[5]; for (int i = 0; i < 5; i++) values[i] = simulation.Stars[team, i]; return values; }
        private bool[] ReadStarCycleVisuals()
        {
            bool[] values = new bool[10];
            // Reads ArenaView's private starRenderers, gold and copper fields through reflection.
            // A star is read as lit when its first renderer uses the gold material.
            try { BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic; Type type = typeof(ArenaView); Renderer[][] renderers = (Renderer[][])type.GetField("starRenderers", flags).GetValue(arena); Material gold = (Material)type.GetField("gold", flags).GetValue(arena), copper = (Material)type.GetField("copper", flags).GetValue(arena);
                // Each star needs at least one renderer. Every renderer must agree with the first
                // one and use either gold or copper, otherwise the star counts as mixed.
                for (int i = 0; i < values.Length; i++) { values[i] = renderers[i].Length > 0 && renderers[i][0].sharedMaterial == gold; if (renderers[i].Length == 0) StarCycleFail("star has no renderers: " + i); foreach (Renderer renderer in renderers[i]) if ((renderer.sharedMaterial == gold) != values[i] || (renderer.sharedMaterial != gold && renderer.sharedMaterial != copper)) StarCycleFail("mixed star materials: " + i); }
            }
            catch (Exception exception) { StarCycleFail("could not inspect star materials: " + exception.GetType().Name); }
            return values;
        }
        /// <summary>
        /// Team 0 has a fixed name; the opponent name comes from the club table through
        /// opponentClub, in uppercase to match the HUD text.
        /// </summary>
        private string StarCycleTeam(int team) { return team == 0 ? "VOLT RAVENS" : CareerProgress.ClubNames[opponentClub].ToUpperInvariant(); }
        private void StarCycleFail(string message) { starCycleReport.failures++; Debug.LogError("STEEL_STAR_CYCLE_FAIL " + message); }
        private System.Collections.IEnumerator CaptureStarCycle(StarCycleCase item)
        {
            // The pending counter is raised before the first yield, so the report cannot be
            // written while this capture is waiting. The wait of 0.65 s plus end of frame lets the
            // scene render before the screenshot is taken.
            starCyclePendingCaptures++; yield return new WaitForSeconds(.65f); yield return new WaitForEndOfFrame(); ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "star-cycle-" + item.id + ".png")); item.captured = true; starCycleReport.captured++; starCyclePendingCaptures--;
        }
        private void WriteStarCycleReport()
        {
            // Completion needs all steps run, one case per step, no pending captures and exactly
            // six screenshots. Every case must also have had its visuals checked, and any case
            // marked for capture must have been captured.
            starCycleReport.complete = starCycleIndex == starCycleSteps.Count && starCycleReport.cases.Count == starCycleSteps.Count && starCyclePendingCaptures == 0 && starCycleReport.captured == 6;
            foreach (StarCycleCase item in starCycleReport.cases) starCycleReport.complete &= item.visualsChecked && (!item.capture || item.captured);
            // Runtime adds back the three-second lead-in that starCycleStarted excludes.
            starCycleReport.passed = starCycleReport.complete && starCycleReport.failures == 0; starCycleReport.runtimeSeconds = realTime - starCycleStarted + 3f; starCycleWritten = true;
            File.WriteAllText(Path.Combine(captureDirectory, "star-cycle-report.json"), JsonUtility.ToJson(starCycleReport, true));
        }
        /// <summary>
        /// Writes the report if the update loop never did, so an unfinished cycle still leaves a
        /// report, and then records an incomplete or failed cycle as a Meshy failure.
        /// </summary>
        private void FinishStarCycleQA() { if (!starCycleWritten) WriteStarCycleReport(); MeshyCheck(starCycleReport.complete && starCycleReport.passed, "incomplete or failed star cycle fixture"); }

        private void PrepareTackleChainQA()
        {
            qaTackleChain = true;
            // Saves all 18 character ids so FinishTackleChainQA can restore them after the
            // defender profiles are overwritten.
            for (int i = 0; i < 18; i++) tackleOriginalCharacters[i] = simulation.Players[i].CharacterId;
            hud.SetActive(true);
        }

        private void StartTackleCase()
        {
            // tackleCase starts below zero, as UpdateTackleChainQA's first check shows, so the
            // first call moves it to case 0.
            tackleCase++; tackleStep = 0; tackleCaseFinished = false;
            simulation.StartMatch(1);
            // Ticks up to 240 times until play begins; the check after the loop reports a fixture
            // that never reached Playing.
            for (int safety = 0; safety < 240 && simulation.Phase != MatchPhase.Playing; safety++) simulation.Tick(SimulationStep, default, false);
            MeshyCheck(simulation.Phase == MatchPhase.Playing, "tackle fixture did not enter Playing");
            foreach (PlayerState player in simulation.Players)
            {
                player.Position = new Vector2(player.Team == 0 ? -10f : 10f, (player.Role - 4) * 4f);
                player.Velocity = Vector2.zero; player.Facing = player.Team == 0 ? Vector2.up : Vector2.down;
                // Every player is stunned at full health with no armor, so only the two players
                // set up below can act, and any damage to the defender comes from the tackle.
                player.Action = PlayerAction.Stunned; player.ActionTime = 0f; player.Recovery = 10f; player.HasBall = false; player.Health = 100f; player.Armor = 0f;
            }
            PlayerState attacker = simulation.Players[5];
            if (HasArgument("-qaDownedBall")) attacker.CharacterId = 6;
            // With -qaDownedBall, player 5 uses character 6. Its ball-theft stat must be below the
            // defender's ball control, so the tackle fells the defender without a profile steal.
            attacker.Position = new Vector2(0f, -2.7f); attacker.Facing = Vector2.up; attacker.Action = PlayerAction.Idle; attacker.Recovery = 0f;
            PlayerState defender = simulation.Players[14]; defender.CharacterId = TackleSources[tackleCase];
            if (HasArgument("-qaDownedBall")) MeshyCheck(CharacterRoster.Get(attacker.CharacterId).BallTheft < CharacterRoster.Get(defender.CharacterId).BallControl, "downed-ball fixture must use an unsuccessful profile steal");
            // The defender stands one unit in front of the attacker, facing it, and holds the ball
            // 0.43 units ahead at height 1.05 with both ball locks cleared.
            defender.Position = new Vector2(0f, -1.7f); defender.Facing = Vector2.down; defender.Action = PlayerAction.Idle; defender.Recovery = 0f; defender.HasBall = true;
            simulation.Ball.Owner = defender.Id; simulation.Ball.LastTeam = defender.Team; simulation.Ball.Position = defender.Position + defender.Facing * .43f; simulation.Ball.Height = 1.05f; simulation.Ball.High = false; simulation.Ball.Charge = 0; simulation.Ball.Velocity = Vector2.zero; simulation.Ball.PickupLock = simulation.Ball.DeviceLock = 0f;
            arena.SetShowcase(false); arena.ResetInterpolation(simulation); arena.Render(simulation, 0f, 1f);
            // The scene renders without ticking for one second before the tackle command is sent.
            tackleSettleUntil = realTime + 1f;
            tackleChainReport.cases.Add(new TackleCase { index = tackleCase, attackerId = attacker.Id, defenderId = defender.Id, defenderProfile = defender.CharacterId, initialActive = simulation.ActivePlayer, initialOwner = simulation.Ball.Owner, initialHealth = defender.Health });
            MeshyCheck(simulation.ActivePlayer == 5, "tackle did not start with player 5 selected");
        }

        private void UpdateTackleChainQA(float dt)
        {
            // Nothing runs during the first three seconds of real time except rendering.
            if (realTime < 3f) { arena.Render(simulation, dt, 1f); return; }
            if (tackleCase < 0) StartTackleCase();
            if (realTime < tackleSettleUntil) { arena.Render(simulation, 0f, 1f); return; }
            TackleCase test = tackleChainReport.cases[tackleCase];
            if (tackleStep == 0) { RecordTackleSample(test); CaptureTackle("pre"); }
            // Each case lasts 360 ticks. The report is rewritten after each case, and a new case
            // starts while tackleCase is below 2, giving cases 0 to 2.
            if (tackleStep >= 360)
            {
                if (!tackleCaseFinished)
                {
                    tackleCaseFinished = true;
                    WriteTackleReport();
                    if (tackleCase < 2) StartTackleCase();
                }
                if (tackleCaseFinished) arena.Render(simulation, 0f, 1f);
                return;
            }
            // The defender's action and recovery are read before the tick, so changes made by this
            // tick can be detected as crossings.
            PlayerState target = simulation.Players[14]; PlayerAction beforeAction = target.Action; float beforeRecovery = target.Recovery;
            arena.CaptureSimulationStep(simulation);
            // The button is pressed and the player moves up only on the first tick; later ticks
            // send empty commands.
            simulation.Tick(SimulationStep, new PlayerCommand { Pressed = tackleStep == 0, Move = tackleStep == 0 ? Vector2.up : Vector2.zero }, false); simulationSteps++;
            tackleStep++;
            foreach (MatchEvent evt in simulation.Events)
            {
                test.events.Add(new TackleEvent { step = tackleStep, kind = evt.Kind.ToString(), team = evt.Team, position = evt.Position, owner = simulation.Ball.Owner });
                // A hit counts only if it is a team 0 Tackle event and the defender is now stunned
                // with health below the starting value.
                if (evt.Kind == MatchEventKind.Tackle && evt.Team == 0 && target.Action == PlayerAction.Stunned && target.Health < test.initialHealth) test.genuineHits++;
                arena.HandleEvent(evt);
            }
            arena.Render(simulation, SimulationStep, 1f); UpdateHUD(SimulationStep);
            RecordTackleSample(test);
            if (test.genuineHits > 0 && !test.contactCaptured) { test.contactCaptured = true; CaptureTackle("contact"); }
            if (target.Action == PlayerAction.Stunned)
            {
                test.stunnedSamples++;
                // Screenshots are taken once per moment: down after 0.2 s stunned, and get-up
                // start and mid when recovery crosses 0.3 and then 0.15 on the way down.
                if (target.ActionTime >= .2f && !test.downCaptured) { test.downCaptured = true; CaptureTackle("down"); }
                if (target.Recovery <= .3f && beforeRecovery > .3f && !test.riseCaptured) { test.riseCaptured = true; CaptureTackle("get-up-start"); }
                if (target.Recovery <= .15f && beforeRecovery > .15f && !test.midRiseCaptured) { test.midRiseCaptured = true; CaptureTackle("get-up-mid"); }
            }
            if (beforeAction == PlayerAction.Stunned && target.Action != PlayerAction.Stunned && !test.terminalCaptured) { test.terminalCaptured = true; CaptureTackle("terminal"); }
            // The next-locomotion shot needs the terminal shot first, a Run action on a tick after
            // the stun ended, and a speed above about 0.22, from a squared magnitude above 0.05.
            if (test.terminalCaptured && !test.locomotionCaptured && target.Action == PlayerAction.Run && beforeAction != PlayerAction.Stunned && target.Velocity.sqrMagnitude > .05f) { test.locomotionCaptured = true; CaptureTackle("next-locomotion"); }
        }

        private void RecordTackleSample(TackleCase test)
        {
            Camera camera = arena.GameCamera; PlayerState attacker = simulation.Players[5], defender = simulation.Players[14];
            // Records both players' state, the ball, the camera pose, the HDRP antialiasing mode
            // and the screen positions of the tracked bones for this tick.
            TackleSample sample = new TackleSample { step = tackleStep, phase = simulation.Phase.ToString(), active = simulation.ActivePlayer, owner = simulation.Ball.Owner, attackerAction = attacker.Action.ToString(), attackerActionTime = attacker.ActionTime, attackerRecovery = attacker.Recovery, attackerPosition = attacker.Position, attackerVelocity = attacker.Velocity, attackerFacing = attacker.Facing, attackerHealth = attacker.Health, defenderAction = defender.Action.ToString(), defenderActionTime = defender.ActionTime, defenderRecovery = defender.Recovery, defenderPosition = defender.Position, defenderHasBall = defender.HasBall, defenderVelocity = defender.Velocity, defenderFacing = defender.Facing, defenderHealth = defender.Health, ballPosition = simulation.Ball.Position, cameraPosition = camera.transform.position, cameraRotation = camera.transform.rotation, fieldOfView = camera.fieldOfView, aa = camera.GetComponent<HDAdditionalCameraData>().antialiasing.ToString(), attackerPose = TacklePose(5, camera), defenderPose = TacklePose(14, camera) };
            test.samples.Add(sample);
            // In the downed-ball variant, a stunned defender must neither hold the ball nor be its
            // owner.
            if (HasArgument("-qaDownedBall") && defender.Action == PlayerAction.Stunned) MeshyCheck(!defender.HasBall && simulation.Ball.Owner != defender.Id, "knocked-down defender retained or recaught the ball " + tackleCase + "/" + tackleStep);
            if (sample.defenderAction == PlayerAction.Stunned.ToString()) test.enteredStunned = true;
            // clearedStunned is set only after enteredStunned, so the stun has to start and then
            // end within the case.
            if (test.enteredStunned && sample.defenderAction != PlayerAction.Stunned.ToString()) test.clearedStunned = true;
            if (sample.defenderHealth < test.minimumHealth) test.minimumHealth = sample.defenderHealth;
            // The rendered defender must come from the profile assigned to this case.
            if (sample.defenderPose.sourceCharacterId != test.defenderProfile) MeshyCheck(false, "wrong tackle visual source in case " + tackleCase);
        }

        private TacklePoseSample TacklePose(int playerId, Camera camera)
        {
            TacklePoseSample pose = new TacklePoseSample { playerId = playerId };
            MeshyMatchAthlete actor;
            // A missing or unready actor fails the check and returns a pose with only the player
            // id and no bones.
            if (!arena.TryGetMeshyActor(playerId, out actor) || !actor.Ready) { MeshyCheck(false, "missing tackle actor " + playerId); return pose; }
            pose.sourceCharacterId = actor.SourceCharacterId;
            for (int i = 0; i < TackleBones.Length; i++)
            {
                Transform bone = actor.Bone(TackleBones[i]);
                // Each missing bone fails on its own. Found bones store their world position and
                // their screen position from WorldToScreenPoint.
                if (bone == null) MeshyCheck(false, "missing tackle bone " + playerId + "/" + TackleBones[i]);
                else pose.bones.Add(new TackleBoneSample { name = TackleBones[i].ToString(), world = bone.position, screen = camera.WorldToScreenPoint(bone.position) });
            }
            return pose;
        }

        /// <summary>
        /// File names contain the case, the moment and the tick, so each screenshot gets its own
        /// file.
        /// </summary>
        private void CaptureTackle(string moment) { ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "tackle-chain-" + tackleCase + "-" + moment + "-" + tackleStep + ".png")); }

        private void FinishTackleChainQA()
        {
            // Expects three cases, with the last one having run its full 360 ticks.
            MeshyCheck(tackleChainReport.cases.Count == 3 && tackleStep == 360, "incomplete tackle chain fixture");
            foreach (TackleCase test in tackleChainReport.cases)
            {
                // initialOwner is 14 because the case setup gives the ball to player 14.
                MeshyCheck(test.initialActive == 5 && test.initialOwner == 14, "wrong tackle setup " + test.index);
                MeshyCheck(test.genuineHits > 0, "missing actual tackle on defender " + test.index);
                MeshyCheck(test.enteredStunned && test.clearedStunned, "stun did not naturally clear " + test.index);
                MeshyCheck(test.minimumHealth < test.initialHealth, "tackle did not damage defender " + test.index);
                MeshyCheck(test.contactCaptured && test.downCaptured && test.riseCaptured && test.midRiseCaptured && test.terminalCaptured && test.locomotionCaptured, "incomplete tackle captures " + test.index);
            }
            // Character ids are restored before the final report is written.
            for (int i = 0; i < 18; i++) simulation.Players[i].CharacterId = tackleOriginalCharacters[i];
            // completion also requires that no Meshy check failed anywhere in the run, and the
            // failure count is copied into the report.
            tackleChainReport.complete = tackleChainReport.cases.Count == 3 && tackleStep == 360 && meshyReport.failures == 0; tackleChainReport.failures = meshyReport.failures;
            WriteTackleReport();
        }

        private void WriteTackleReport() { File.WriteAllText(Path.Combine(captureDirectory, "tackle-chain.json"), JsonUtility.ToJson(tackleChainReport, true)); }

        private void PrepareTackleScenario()
        {
            simulation.StartMatch(1); simulation.Tick(SimulationStep, default, false);
            // Lines the players up at x = ±7 with y = -14 + 3 × role, idle and without the ball,
            // and gives them a long recovery.
            foreach (PlayerState player in simulation.Players) { player.Position = new Vector2(player.Team == 0 ? -7 : 7, -14f + player.Role * 3f); player.Action = PlayerAction.Idle; player.Recovery = 100f; player.Velocity = Vector2.zero; player.HasBall = false; }
            // Slots 0 to 7 get character slot × 6 (slot 3 becomes 18), and other slots get 47.
            // Slot 0 works near y = -18.775 and every other slot near 0, with the attacker two
            // units below that line and facing down.
            PlayerState attacker = simulation.Players[tackleSlot]; attacker.CharacterId = tackleSlot < 8 ? tackleSlot * 6 : 47; float limitY = tackleSlot == 0 ? -18.775f : 0f; attacker.Position = new Vector2(0f, limitY - 2f); attacker.Action = PlayerAction.Idle; attacker.Recovery = 0f; attacker.Facing = Vector2.down;
            PlayerState oppositeBack = simulation.Players[10]; oppositeBack.Position = new Vector2(0f, limitY); tackleOpponentStart = oppositeBack.Position; oppositeBack.Health = 100f;
            // The ball sits on the attacker with a pickup lock of 100, so the next tick can select
            // the attacker without the ball being picked up.
            simulation.Ball.Owner = -1; simulation.Ball.Position = attacker.Position; simulation.Ball.Velocity = Vector2.zero; simulation.Ball.PickupLock = 100f;
            simulation.Tick(SimulationStep, default, false);
            if (simulation.ActivePlayer != tackleSlot) Debug.LogError("STEEL_TACKLE_FAIL actor selection");
            // The ball is moved away after selection, so the following press starts a tackle
            // rather than an action on the ball.
            simulation.Ball.Position = new Vector2(7f, 10f);
            arena.ResetInterpolation(simulation); arena.CaptureSimulationStep(simulation);
            // The step count grows by 3 to match the three ticks in this setup. After the press,
            // the selected attacker must be in Slide.
            simulation.Tick(SimulationStep, new PlayerCommand { Pressed = true, Held = true }, false); simulationSteps += 3;
            if (simulation.ActivePlayer != tackleSlot || attacker.Action != PlayerAction.Slide) Debug.LogError("STEEL_TACKLE_FAIL standing command did not start selected actor");
            tackleReady = true; tacklesInCycle = 0;
        }
    }
}
