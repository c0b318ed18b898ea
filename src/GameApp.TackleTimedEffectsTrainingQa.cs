/*
 * Runs in-game QA scenarios on the match simulation and records the results as JSON reports,
 * console log lines and screenshots in captureDirectory. The tackle scenario tests nine slots in
 * turn. For each slot it steps the simulation with a held command, samples that slot's feet, and
 * checks player 10 at fixed step times. The timed-effects scenario is a stage machine that
 * UpdateTimedEffectsQA and RecordTimedEffectsTick share through timedEffectsStage and
 * timedEffectsNextAction. Odd pickup stages move forward only when RecordTimedEffectsTick sees a
 * real Effect event, and FinishTimedEffectsQA writes its report once. The training-console helpers
 * set up an isolated career save and look up UI elements by name.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Nothing happens until realTime reaches 3 s. After that, each slot gets a cycle of at
        /// least 3 s of unscaled time. Within that cycle, only the first 1.65 s of fixed simulation
        /// steps are run, and every measurement is keyed to tackleStepTime, not wall time.
        /// </summary>
        void UpdateTackleScenario(float dt)
        {
            if (realTime >= 3f && !tackleDone)
            {
                // Sets up the next slot lazily, so each slot is prepared on the first frame after
                // the previous flags were reset.
                if (!tackleReady)
                    PrepareTackleScenario();
                tackleCycleTime += Time.unscaledDeltaTime;
                if (tackleStepTime < 1.65f)
                {
                    // This is a fixed-step accumulator. For example, a 0.05 s frame with a 0.02 s
                    // step runs two ticks and carries 0.01 s into the next frame. The 1.65 s cap
                    // stops ticking mid-frame once the scripted window ends.
                    accumulator += dt;
                    while (accumulator >= SimulationStep && tackleStepTime < 1.65f)
                    {
                        // Captures the arena's view of the simulation before the tick advances it.
                        arena.CaptureSimulationStep(simulation);
                        simulation.Tick(SimulationStep,
                            new PlayerCommand { Held = true },
                            false);
                        simulationSteps++;
                        tackleStepTime += SimulationStep;
                        accumulator -= SimulationStep;
                        // Every event of this tick is counted by kind and passed on to the arena,
                        // sound and event display. Only Tackle events raise tacklesInCycle, which
                        // the pass rule needs to be exactly 1.
                        foreach (MatchEvent evt in simulation.Events)
                        {
                            eventCounts[(int)evt.Kind]++;
                            if (evt.Kind == MatchEventKind.Tackle)
                                tacklesInCycle++;
                            arena.HandleEvent(evt);
                            sound.Play(evt);
                            ShowEvent(evt);
                        }
                    }
                }
            }
            // Rendering and camera placement run every frame, even after the scenario is done.
            // Slot 0 moves both the camera and its look-at point 18.775 units down the z axis.
            arena.Render(simulation, dt, 1f);
            Camera camera = arena.GameCamera;
            float zOffset = tackleSlot == 0 ? -18.775f : 0f;
            camera.transform.position = new Vector3(4.5f, 5.8f,
                zOffset - 6.5f);
            camera.transform.LookAt(new Vector3(0f, 0.5f,
                zOffset - 0.6f));
            UpdateHUD(dt);
            // Feet are sampled only on frames where the tackler is mid-slide or mid-strike, so
            // activeFootSamples counts those frames alone.
            if (tackleReady && !tackleDone &&
                (simulation.Players[tackleSlot].Action ==
                 PlayerAction.Slide ||
                 simulation.Players[tackleSlot].Action ==
                 PlayerAction.Strike))
                SampleTackleFeet();
            if (!tackleReady || tackleDone)
                return;
            // The launch screenshot only fires for slot 5 inside the 0.12 to 0.22 s window. If a
            // frame skips past that window, no launch shot is taken.
            if (!tackleLaunchCaptured && !qaNoCaptures &&
                tackleSlot == 5 &&
                tackleStepTime >= 0.12f && tackleStepTime < 0.22f)
            {
                tackleLaunchCaptured = true;
                Directory.CreateDirectory(captureDirectory);
                ScreenCapture.CaptureScreenshot(Path.Combine(
                    captureDirectory, "tackle-launch-slot-5.png"));
            }
            // The impact flag is set for every slot at 0.22 s, but the screenshot is written only
            // for slot 5 when captures are on.
            if (!tackleImpactCaptured && tackleStepTime >= 0.22f)
            {
                tackleImpactCaptured = true;
                if (!qaNoCaptures && tackleSlot == 5)
                {
                    Directory.CreateDirectory(captureDirectory);
                    ScreenCapture.CaptureScreenshot(Path.Combine(
                        captureDirectory, "tackle-impact.png"));
                }
            }
            // At 0.55 s the opponent (player 10) is judged. It counts as fallen only if it is
            // Stunned and its upright alignment is below 0.25. Displacement is the straight-line
            // distance from where it started, and settled means speed below 0.1 (squared speed
            // under 0.01).
            if (!tackleCaptured && tackleStepTime >= 0.55f)
            {
                tackleCaptured = true;
                tackleReport.fallen[tackleSlot] =
                    simulation.Players[10].Action == PlayerAction.Stunned &&
                    arena.AthleteUprightAlignment(10) < 0.25f;
                tackleReport.displacement[tackleSlot] = Vector2.Distance(
                    tackleOpponentStart, simulation.Players[10].Position);
                tackleReport.settled[tackleSlot] =
                    simulation.Players[10].Velocity.sqrMagnitude < 0.01f;
                if (!qaNoCaptures && (tackleSlot == 0 || tackleSlot == 5 ||
                                      tackleSlot == 8))
                {
                    Directory.CreateDirectory(captureDirectory);
                    ScreenCapture.CaptureScreenshot(
                        Path.Combine(captureDirectory,
                            "tackle-slot-" + tackleSlot + ".png"));
                }
            }
            // At 1.55 s the opponent must have left Stunned and be almost fully upright (alignment
            // above 0.98) to count as recovered.
            if (!tackleRiseCaptured && tackleStepTime >= 1.55f)
            {
                tackleRiseCaptured = true;
                tackleReport.recovered[tackleSlot] =
                    simulation.Players[10].Action != PlayerAction.Stunned &&
                    arena.AthleteUprightAlignment(10) > 0.98f;
                if (!qaNoCaptures && tackleSlot == 5)
                    ScreenCapture.CaptureScreenshot(Path.Combine(
                        captureDirectory, "tackle-recovered.png"));
            }
            // The verdict at 1.65 s combines all earlier samples. The opponent must have lost
            // health while the tackler kept exactly 100. Displacement must lie strictly between
            // 0.55 and 1.50, so 0.6 passes and 1.5 fails. At least one foot sample must exist, and
            // every sample must have been grounded.
            if (!tackleRecorded && tackleStepTime >= 1.65f)
            {
                tackleRecorded = true;
                tackleReport.opponentHealth[tackleSlot] = simulation.Players[10].Health;
                tackleReport.passed[tackleSlot] = tacklesInCycle == 1 &&
                    simulation.Players[10].Health < 100f &&
                    simulation.Players[tackleSlot].Health == 100f &&
                    tackleReport.fallen[tackleSlot] &&
                    tackleReport.recovered[tackleSlot] &&
                    tackleReport.settled[tackleSlot] &&
                    tackleReport.displacement[tackleSlot] > 0.55f &&
                    tackleReport.displacement[tackleSlot] < 1.50f &&
                    tackleReport.finiteFeet[tackleSlot] &&
                    tackleReport.activeFootSamples[tackleSlot] > 0 &&
                    tackleReport.groundedFootSamples[tackleSlot] ==
                        tackleReport.activeFootSamples[tackleSlot];
                if (!tackleReport.passed[tackleSlot])
                    Debug.LogError("STEEL_TACKLE_FAIL slot=" + tackleSlot +
                        " contacts=" + tacklesInCycle);
            }
            // The slot only advances after its verdict is recorded and 3 s of cycle time have
            // passed. Clearing every flag and timer here is what lets the next frame call
            // PrepareTackleScenario again.
            if (tackleCycleTime >= 3f && tackleRecorded)
            {
                tackleSlot++;
                tackleReady = tackleCaptured = tackleRiseCaptured =
                    tackleRecorded = tackleImpactCaptured =
                    tackleLaunchCaptured = false;
                tackleCycleTime = tackleStepTime = accumulator = 0f;
                // Slots 0 through 8 are tested. Reaching 9 ends the scenario, writes the full
                // report to disk and logs a compact copy.
                if (tackleSlot >= 9)
                {
                    tackleDone = true;
                    Directory.CreateDirectory(captureDirectory);
                    File.WriteAllText(Path.Combine(captureDirectory,
                        "tackle-scenario.json"),
                        JsonUtility.ToJson(tackleReport, true));
                    Debug.Log("STEEL_TACKLE_SCENARIO " +
                        JsonUtility.ToJson(tackleReport));
                }
            }
        }

        /// <summary>
        /// Takes one sample of both feet of the current tackler and folds it into that slot's
        /// running foot statistics.
        /// </summary>
        void SampleTackleFeet()
        {
            ArenaView.FootSample leftFoot = arena.SampleAthleteFoot(
                tackleSlot, true);
            ArenaView.FootSample rightFoot = arena.SampleAthleteFoot(
                tackleSlot, false);
            // The sample is counted before the validity check. A non-finite sample therefore still
            // raises activeFootSamples without adding a grounded sample, so the slot cannot pass.
            tackleReport.activeFootSamples[tackleSlot]++;
            if (!FiniteFoot(leftFoot) || !FiniteFoot(rightFoot))
            {
                tackleReport.finiteFeet[tackleSlot] = false;
                Debug.LogError("STEEL_TACKLE_FAIL non-finite foot slot=" + tackleSlot);
                return;
            }
            float lowest = Mathf.Min(leftFoot.soleWorld.y, rightFoot.soleWorld.y);
            float highest = Mathf.Max(leftFoot.soleWorld.y, rightFoot.soleWorld.y);
            // The first sample sets the minimum sole height directly. Later samples keep the lower
            // value. The maximum is always compared with the value already stored.
            tackleReport.minimumSoleHeight[tackleSlot] =
                tackleReport.activeFootSamples[tackleSlot] == 1 ? lowest :
                Mathf.Min(tackleReport.minimumSoleHeight[tackleSlot], lowest);
            tackleReport.maximumSoleHeight[tackleSlot] = Mathf.Max(
                tackleReport.maximumSoleHeight[tackleSlot], highest);
            // A sample counts as grounded only if both soles are within 0.02 of zero height and
            // both feet report planted. For example, heights 0.01 and -0.015 qualify, but 0.03
            // does not.
            if (Mathf.Abs(leftFoot.soleWorld.y) <= 0.02f &&
                Mathf.Abs(rightFoot.soleWorld.y) <= 0.02f &&
                leftFoot.planted && rightFoot.planted)
                tackleReport.groundedFootSamples[tackleSlot]++;
        }

        /// <summary>
        /// A blank capture directory is rejected because every report and screenshot from this
        /// scenario is written there. The first stage waits until 0.2 s after setup.
        /// </summary>
        void PrepareTimedEffectsQA()
        {
            if (string.IsNullOrWhiteSpace(captureDirectory))
                throw new InvalidOperationException(
                    "Timed-effects QA requires an isolated capture directory.");
            Directory.CreateDirectory(captureDirectory);
            StartPlayableMatch(false);
            timedEffectsNextAction = realTime + 0.2f;
            timedEffectsReport.captureDirectory = Path.GetFullPath(captureDirectory);
        }

        void UpdateTimedEffectsQA()
        {
            // Stage 0 sets up the collection test. Every player except player 5 is stunned with
            // full recovery and zero velocity, all pickups are switched off, and a sprint pickup
            // is placed 1.2 units to the right of the actor. The walk toward it comes from
            // TimedEffectsQACommand.
            if (timedEffectsStage == 0 && realTime >= timedEffectsNextAction &&
                simulation.Phase == MatchPhase.Playing)
            {
                PlayerState actor = simulation.Players[5];
                for (int index = 0; index < simulation.Players.Length; index++)
                    if (index != actor.Id)
                    {
                        PlayerState player = simulation.Players[index];
                        player.Action = PlayerAction.Stunned;
                        player.Recovery = 100f;
                        player.Velocity = Vector2.zero;
                    }
                for (int index = 0; index < simulation.Pickups.Length; index++)
                    simulation.Pickups[index].Active = false;
                PlaceTimedEffectsPickup(PickupKind.Sprint,
                    actor.Position + Vector2.right * 1.2f);
                TimedEffectsCapture("pickup-sprint");
                timedEffectsStage = 1;
                return;
            }

            // Stage 2 is reached only after RecordTimedEffectsTick sees the sprint collection.
            // From here the stage order is 2, 5, 3, 4, so the pause test runs before the slow
            // pickup.
            if (timedEffectsStage == 2 && realTime >= timedEffectsNextAction)
            {
                CheckTimedEffects("own-sprint-ui",
                    HasTimedEffect(TeamEffectKind.Sprint, 0) &&
                    TimedEffectsLabelIs(TeamEffectKind.Sprint, 0) &&
                    EffectLabelFits() && IsEffectColor(0),
                    "Team 0 sprint is active and its HUD label, color and bounds match the simulation");
                TimedEffectsCapture("own-sprint");
                timedEffectsStage = 5;
                timedEffectsNextAction = realTime + 0.15f;
                return;
            }

            if (timedEffectsStage == 5 && realTime >= timedEffectsNextAction)
            {
                // The effect's remaining time and label text are stored before pausing, so stage 3
                // can show that neither changed while paused.
                timedEffectsPausedRemaining = simulation.EffectRemaining;
                timedEffectsPausedLabel = effectLabel.text;
                // Sends a cancel through the normal menu input routing, not by setting the pause
                // state directly.
                RouteMenuInput(default(PadInput), false, false, true, 1f / 60f);
                CheckTimedEffects("pause-open", paused && pause.activeSelf,
                    "Normal cancel input opens the actual pause panel");
                timedEffectsStage = 3;
                timedEffectsNextAction = realTime + 0.65f;
                return;
            }

            if (timedEffectsStage == 3 && realTime >= timedEffectsNextAction)
            {
                // After 0.65 s paused, the countdown must match the stored value within 0.00001
                // and the label text must be unchanged. The second cancel then unpauses before the
                // slow pickup is placed.
                CheckTimedEffects("pause-freeze", paused &&
                    Mathf.Abs(simulation.EffectRemaining - timedEffectsPausedRemaining) < 0.00001f &&
                    effectLabel.text == timedEffectsPausedLabel,
                    "Pause freezes both effect countdown and displayed seconds");
                TimedEffectsCapture("paused-sprint");
                RouteMenuInput(default(PadInput), false, false, true, 1f / 60f);
                PlayerState actor = simulation.Players[5];
                PlaceTimedEffectsPickup(PickupKind.Slow,
                    actor.Position + Vector2.right * 1.2f);
                timedEffectsStage = 4;
                return;
            }

            // The actor collected a slow pickup, which the check expects to land on team 1 as an
            // 0.85 multiplier. The next pickup is placed directly on player 10, who is freed so it
            // collects on its own tick.
            if (timedEffectsStage == 6 && realTime >= timedEffectsNextAction)
            {
                CheckTimedEffects("own-slow-ui",
                    HasTimedEffect(TeamEffectKind.Slow, 1) &&
                    TimedEffectsLabelIs(TeamEffectKind.Slow, 1) &&
                    EffectLabelFits() && IsEffectColor(1),
                    "Team 0 collection applies a team 1 slow with matching HUD label and color");
                TimedEffectsCapture("opponent-slow");
                PlayerState opponent = simulation.Players[10];
                PlaceTimedEffectsPickup(PickupKind.Sprint, opponent.Position);
                opponent.Action = PlayerAction.Idle;
                opponent.Recovery = 0f;
                opponent.Velocity = Vector2.zero;
                timedEffectsStage = 7;
                return;
            }

            // After player 10's sprint collection, a slow pickup is placed at its position, and
            // its action and recovery are reset to idle so it can pick that up next.
            if (timedEffectsStage == 8 && realTime >= timedEffectsNextAction)
            {
                CheckTimedEffects("enemy-sprint-ui",
                    HasTimedEffect(TeamEffectKind.Sprint, 1) &&
                    TimedEffectsLabelIs(TeamEffectKind.Sprint, 1) &&
                    EffectLabelFits() && IsEffectColor(1),
                    "Team 1 collection replaces the active effect with team 1 sprint");
                TimedEffectsCapture("enemy-sprint");
                PlayerState opponent = simulation.Players[10];
                opponent.Action = PlayerAction.Stunned;
                opponent.Recovery = 100f;
                opponent.Velocity = Vector2.zero;
                PlaceTimedEffectsPickup(PickupKind.Slow, opponent.Position);
                opponent.Action = PlayerAction.Idle;
                opponent.Recovery = 0f;
                timedEffectsStage = 9;
                return;
            }

            // The last collection must have replaced team 1's sprint with a slow on team 0. The 7
            // s deadline stops the expiry stage from waiting forever if the effect never clears.
            if (timedEffectsStage == 10 && realTime >= timedEffectsNextAction)
            {
                CheckTimedEffects("enemy-slow-ui",
                    HasTimedEffect(TeamEffectKind.Slow, 0) &&
                    TimedEffectsLabelIs(TeamEffectKind.Slow, 0) &&
                    EffectLabelFits() && IsEffectColor(0),
                    "Team 1 collection replaces the active effect with team 0 slow");
                TimedEffectsCapture("enemy-slow");
                timedEffectsExpireDeadline = realTime + 7f;
                timedEffectsStage = 11;
                timedEffectsNextAction = realTime + 0.15f;
                return;
            }

            // Stage 11 continues when the effect has cleared and its label is hidden, or when the
            // deadline passes. Expiry is checked strictly either way, so reaching the deadline
            // with an effect still active is recorded as a failure.
            if (timedEffectsStage == 11 && realTime >= timedEffectsNextAction &&
                ((simulation.EffectKind == TeamEffectKind.None &&
                  !effectLabel.gameObject.activeSelf) ||
                 realTime >= timedEffectsExpireDeadline))
            {
                bool expired = simulation.EffectKind == TeamEffectKind.None &&
                    simulation.EffectTeam == -1 &&
                    simulation.EffectRemaining == 0f &&
                    !effectLabel.gameObject.activeSelf;
                CheckTimedEffects("natural-expiry", expired,
                    "Last team effect counts down to zero and hides its HUD label");
                TimedEffectsCapture("effect-expired");
                RouteMenuInput(default(PadInput), false, false, true, 1f / 60f);
                CheckTimedEffects("expiry-pause", paused && pause.activeSelf,
                    "Normal cancel input opens pause after effect expiry");
                timedEffectsStage = 12;
                timedEffectsNextAction = realTime + 0.35f;
                return;
            }

            if (timedEffectsStage == 12 && realTime >= timedEffectsNextAction)
            {
                // Pressed through the real pause-panel button found above practiceResetText, not
                // by calling the restart directly. The phase must already be Ready on the same
                // frame.
                practiceResetText.GetComponentInParent<Button>().onClick.Invoke();
                CheckTimedEffects("restart-clears",
                    simulation.Phase == MatchPhase.Ready &&
                    simulation.EffectKind == TeamEffectKind.None &&
                    simulation.EffectTeam == -1 &&
                    simulation.EffectRemaining == 0f &&
                    !effectLabel.gameObject.activeSelf,
                    "Actual pause restart clears the effect and hides its HUD label");
                timedEffectsStage = 13;
                timedEffectsNextAction = realTime + 0.65f;
                return;
            }

            // Checked 0.65 s after the restart, the match must be Playing again with between 89
            // and 90 seconds left on its clock and no effect.
            if (timedEffectsStage == 13 && realTime >= timedEffectsNextAction)
            {
                CheckTimedEffects("restart-ready",
                    simulation.Phase == MatchPhase.Playing &&
                    simulation.EffectKind == TeamEffectKind.None &&
                    simulation.RemainingSeconds < 90f &&
                    simulation.RemainingSeconds > 89f &&
                    !effectLabel.gameObject.activeSelf,
                    "Restarted regular match resumes with normal timing and no active effect");
                TimedEffectsCapture("restart-no-effect");
                timedEffectsStage = 14;
            }
        }

        /// <summary>
        /// The actor is steered right only in stages 1 and 4, which is toward the pickup placed 1.2
        /// units to its right. In every other stage it gets an empty command.
        /// </summary>
        PlayerCommand TimedEffectsQACommand()
        {
            if (timedEffectsStage == 1 || timedEffectsStage == 4)
                return new PlayerCommand { Move = Vector2.right };
            return default;
        }

        /// <summary>
        /// Counts each call as one tick and checks every Effect event in the current simulation
        /// events. The collector, team and points it expects depend on the current stage. Stages 1
        /// and 4 expect player 5, and stages 7 and 9 expect player 10.
        /// </summary>
        void RecordTimedEffectsTick()
        {
            if (!qaTimedEffects)
                return;
            timedEffectsTicks++;
            foreach (MatchEvent evt in simulation.Events)
            {
                if (evt.Kind != MatchEventKind.Effect)
                    continue;
                timedEffectsCollections++;
                int collector = timedEffectsStage == 1 ||
                    timedEffectsStage == 4 ? 5 : 10;
                // The expected results follow the stage. Stage 1 is sprint for team 0 (+15), stage
                // 4 is slow for team 1 (-15), stage 7 is sprint for team 1 (+15) and stage 9 is
                // slow for team 0 (-15). In any other stage the expected team is -1, so the check
                // fails.
                int expectedTeam = timedEffectsStage == 1 ? 0 :
                    timedEffectsStage == 4 ? 1 :
                    timedEffectsStage == 7 ? 1 :
                    timedEffectsStage == 9 ? 0 : -1;
                int expectedPoints = timedEffectsStage == 1 ||
                    timedEffectsStage == 7 ? 15 : -15;
                TeamEffectKind expectedKind = expectedPoints > 0 ?
                    TeamEffectKind.Sprint : TeamEffectKind.Slow;
                // Only the affected team's multiplier may change, to 1.15 for sprint or 0.85 for
                // slow. The other team must stay at 1, each within 0.0001.
                bool correct = evt.Team == expectedTeam &&
                    evt.Points == expectedPoints &&
                    simulation.EffectKind == expectedKind &&
                    simulation.EffectTeam == expectedTeam &&
                    Mathf.Abs(simulation.TeamMovementMultiplier(0) -
                        (expectedTeam == 0 ? (expectedKind ==
                            TeamEffectKind.Sprint ? 1.15f : 0.85f) :
                        1f)) < 0.0001f &&
                    Mathf.Abs(simulation.TeamMovementMultiplier(1) -
                        (expectedTeam == 1 ? (expectedKind ==
                            TeamEffectKind.Sprint ? 1.15f : 0.85f) :
                        1f)) < 0.0001f;
                CheckTimedEffects("collection-" + timedEffectsCollections,
                    correct,
                    "Actual simulation tick collected " + expectedKind +
                    " and applied it to the expected team");
                timedEffectsReport.collections.Add(new TimedEffectCollection {
                    kind = expectedKind.ToString(), collector = collector,
                    team = evt.Team, points = evt.Points,
                    tick = timedEffectsTicks,
                    remaining = simulation.EffectRemaining,
                    team0Multiplier = simulation.TeamMovementMultiplier(0),
                    team1Multiplier = simulation.TeamMovementMultiplier(1),
                    collectorVelocity = simulation.Players[collector].Velocity,
                    stage = timedEffectsStage });
                // After the opponent collects, it is stunned again with zero velocity so it stays
                // where it is for the UI check that follows.
                if (collector == 10)
                {
                    PlayerState opponent = simulation.Players[10];
                    opponent.Action = PlayerAction.Stunned;
                    opponent.Recovery = 100f;
                    opponent.Velocity = Vector2.zero;
                }
                // The four collection stages move to their follow-up stages (1→2, 4→6, 7→8, 9→10),
                // and the UI check waits 0.65 s. A collection seen in any other stage leaves the
                // stage unchanged.
                timedEffectsStage = timedEffectsStage == 1 ? 2 :
                    timedEffectsStage == 4 ? 6 :
                    timedEffectsStage == 7 ? 8 :
                    timedEffectsStage == 9 ? 10 : timedEffectsStage;
                timedEffectsNextAction = realTime + 0.65f;
            }
        }

        /// <summary>
        /// Always reuses pickup slot 0 for the test pickup and resets slots 1 and 2 as active armor
        /// pickups at fixed positions, so the simulation needs at least three pickups. Each gets 30
        /// s of lifetime.
        /// </summary>
        void PlaceTimedEffectsPickup(PickupKind kind, Vector2 position)
        {
            PickupState pickup = simulation.Pickups[0];
            pickup.Kind = kind;
            pickup.Position = position;
            pickup.RemainingSeconds = 30f;
            pickup.Active = true;
            simulation.Pickups[1].Kind = PickupKind.Armor;
            simulation.Pickups[1].Position = new Vector2(-11f, 20f);
            simulation.Pickups[1].RemainingSeconds = 30f;
            simulation.Pickups[1].Active = true;
            simulation.Pickups[2].Kind = PickupKind.Armor;
            simulation.Pickups[2].Position = new Vector2(11f, -20f);
            simulation.Pickups[2].RemainingSeconds = 30f;
            simulation.Pickups[2].Active = true;
        }

        /// <summary>
        /// Passes only when the simulation reports the given kind and team, some time is left, and
        /// the movement multipliers match: 1.15 or 0.85 for the team with the effect and 1 for the
        /// other team.
        /// </summary>
        bool HasTimedEffect(TeamEffectKind kind, int team)
        {
            return simulation.EffectKind == kind && simulation.EffectTeam == team &&
                   simulation.EffectRemaining > 0f &&
                   Mathf.Abs(simulation.TeamMovementMultiplier(team) -
                       (kind == TeamEffectKind.Sprint ? 1.15f : 0.85f)) < 0.0001f &&
                   Mathf.Abs(simulation.TeamMovementMultiplier(1 - team) - 1f) <
                       0.0001f;
        }

        /// <summary>
        /// Rebuilds the text the label is expected to show. For example, a team 0 sprint with 4.2 s
        /// left gives "VOLT RAVENS · TEMPO +15% · 5 S", because the seconds are rounded up.
        /// </summary>
        bool TimedEffectsLabelIs(TeamEffectKind kind, int team)
        {
            string name = team == 0 ? "VOLT RAVENS" :
                CareerProgress.ClubNames[opponentClub].ToUpperInvariant();
            string delta = kind == TeamEffectKind.Sprint ? "+15%" : "-15%";
            return effectLabel.gameObject.activeSelf &&
                   effectLabel.text == name + " · TEMPO " + delta + " · " +
                       Mathf.CeilToInt(simulation.EffectRemaining) + " S";
        }

        /// <summary>
        /// Forces a canvas update first so the rect sizes and text layout are current. The
        /// preferred text size is divided by pixelsPerUnit so it can be compared with the rect
        /// size.
        /// </summary>
        bool EffectLabelFits()
        {
            Canvas.ForceUpdateCanvases();
            TextGenerationSettings settings = effectLabel.GetGenerationSettings(
                effectLabel.rectTransform.rect.size);
            float preferredWidth = effectLabel.cachedTextGeneratorForLayout.
                GetPreferredWidth(effectLabel.text, settings) /
                effectLabel.pixelsPerUnit;
            float preferredHeight = effectLabel.cachedTextGeneratorForLayout.
                GetPreferredHeight(effectLabel.text, settings) /
                effectLabel.pixelsPerUnit;
            RectTransform rect = effectLabel.rectTransform;
            RectTransform canvasRect = canvas.transform as RectTransform;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // GetWorldCorners puts the bottom-left corner at index 0 and the top-right at index 2.
            // Converting both into canvas space allows a direct comparison with the canvas bounds.
            Vector3 localMinimum = canvasRect.InverseTransformPoint(corners[0]);
            Vector3 localMaximum = canvasRect.InverseTransformPoint(corners[2]);
            Rect canvasBounds = canvasRect.rect;
            // Every limit allows 0.5 units of slack. Each call also appends a layout record,
            // whether the label fits or not.
            bool fits = preferredWidth <= rect.rect.width + 0.5f &&
                preferredHeight <= rect.rect.height + 0.5f &&
                localMinimum.x >= canvasBounds.xMin - 0.5f &&
                localMaximum.x <= canvasBounds.xMax + 0.5f &&
                localMinimum.y >= canvasBounds.yMin - 0.5f &&
                localMaximum.y <= canvasBounds.yMax + 0.5f;
            timedEffectsReport.layout.Add(new TimedEffectsLayout {
                width = Screen.width, height = Screen.height,
                preferredWidth = preferredWidth, preferredHeight = preferredHeight,
                rectWidth = rect.rect.width, rectHeight = rect.rect.height,
                canvasMinX = canvasBounds.xMin, canvasMinY = canvasBounds.yMin,
                canvasMaxX = canvasBounds.xMax, canvasMaxY = canvasBounds.yMax,
                fits = fits });
            return fits;
        }

        /// <summary>
        /// Checks only which colour channel dominates. Team 0 needs green and blue both above red,
        /// and team 1 needs red above both.
        /// </summary>
        bool IsEffectColor(int team)
        {
            return team == 0 ? effectLabel.color.g > effectLabel.color.r &&
                               effectLabel.color.b > effectLabel.color.r :
                               effectLabel.color.r > effectLabel.color.g &&
                               effectLabel.color.r > effectLabel.color.b;
        }

        void TimedEffectsCapture(string name)
        {
            // Only one capture is allowed per frame. A second call in the same frame is dropped
            // completely, so neither its state record nor its screenshot is stored.
            if (Time.frameCount == timedEffectsLastCaptureFrame)
                return;
            timedEffectsLastCaptureFrame = Time.frameCount;
            TimedEffectsState state = new TimedEffectsState {
                name = name, frame = Time.frameCount,
                tick = timedEffectsTicks, stage = timedEffectsStage,
                screenWidth = Screen.width, screenHeight = Screen.height,
                phase = simulation.Phase.ToString(),
                effect = simulation.EffectKind.ToString(),
                effectTeam = simulation.EffectTeam,
                remaining = simulation.EffectRemaining,
                label = effectLabel.text,
                labelVisible = effectLabel.gameObject.activeSelf,
                paused = paused,
                actorPosition = simulation.Players[5].Position,
                actorVelocity = simulation.Players[5].Velocity,
                actorMultiplier = simulation.TeamMovementMultiplier(0),
                opponentMultiplier = simulation.TeamMovementMultiplier(1) };
            timedEffectsReport.states.Add(state);
            Directory.CreateDirectory(captureDirectory);
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,
                "timed-effects-" + name + ".png"));
        }

        /// <summary>
        /// Every check is stored under its stage name, and the pass or fail totals are updated. The
        /// log prefix shows the outcome.
        /// </summary>
        void CheckTimedEffects(string stage, bool passed, string description)
        {
            timedEffectsReport.checks.Add(new TimedEffectsCheck {
                stage = stage, passed = passed, description = description });
            if (passed)
            {
                timedEffectsReport.passed++;
                Debug.Log("STEEL_TIMED_EFFECTS_OK " + description);
            }
            else
            {
                timedEffectsReport.failed++;
                Debug.LogError("STEEL_TIMED_EFFECTS_FAILED " + description);
            }
        }

        void FinishTimedEffectsQA()
        {
            // The written flag makes repeat calls do nothing, so the report and the closing check
            // are produced only once.
            if (timedEffectsReport.written)
                return;
            CheckTimedEffects("complete", timedEffectsStage == 14 &&
                timedEffectsCollections == 4,
                "All four actual pickup collections, pause, natural expiry and restart stages completed");
            timedEffectsReport.stage = timedEffectsStage;
            timedEffectsReport.ticks = timedEffectsTicks;
            timedEffectsReport.collectionsObserved = timedEffectsCollections;
            // The "complete" check is added above before this line, so a failure there also makes
            // completed false.
            timedEffectsReport.completed = timedEffectsStage == 14 &&
                timedEffectsCollections == 4 && timedEffectsReport.failed == 0;
            timedEffectsReport.seconds = realTime;
            timedEffectsReport.width = Screen.width;
            timedEffectsReport.height = Screen.height;
            timedEffectsReport.written = true;
            Directory.CreateDirectory(captureDirectory);
            File.WriteAllText(Path.Combine(captureDirectory,
                "timed-effects.json"),
                JsonUtility.ToJson(timedEffectsReport, true));
            Debug.Log("STEEL_TIMED_EFFECTS_DONE " +
                JsonUtility.ToJson(timedEffectsReport));
        }

        /// <summary>
        /// The save path can be overridden from the command line and otherwise defaults to the
        /// capture directory. An existing save is allowed only in reload mode, so a fresh run never
        /// starts from an earlier career.
        /// </summary>
        void PrepareTrainingConsoleQA()
        {
            trainingConsoleSave = Argument("-trainingSavePath",
                Path.Combine(captureDirectory, "training-career.json"));
            trainingConsoleReload = HasArgument("-qaTrainingConsoleReload");
            if (!trainingConsoleReload && File.Exists(trainingConsoleSave))
                throw new InvalidOperationException(
                    "Fresh isolated training save required.");
            career = new CareerProgress(trainingConsoleSave, 0);
            wallet = new CoinWallet(career);
            walletStartBalance = career.Coins;
            qaMenu = false;
        }

        void TrainingConsoleCheck(bool success, string name)
        {
            if (success)
            {
                trainingConsoleReport.passed++;
                Debug.Log("STEEL_TRAINING_UI_OK " + name);
            }
            else
            {
                trainingConsoleReport.failed++;
                Debug.LogError("STEEL_TRAINING_UI_FAILED " + name);
            }
        }

        /// <summary>
        /// Searches inactive children as well and returns the first image with that exact name, or
        /// null if there is none.
        /// </summary>
        RawImage FindTrainingPortrait()
        {
            foreach (RawImage image in trainingPage.GetComponentsInChildren<RawImage>(true))
                if (image.name == "Selected Training Portrait")
                    return image;
            return null;
        }

        /// <summary>
        /// Returns the width of the first fill image named for this attribute. If no such image
        /// exists it returns -1, which no real rect width can be.
        /// </summary>
        float TrainingAttributeWidth(int kind)
        {
            foreach (Image image in trainingPage.GetComponentsInChildren<Image>(true))
                if (image.name == "Training Attribute Fill " + kind)
                    return image.rectTransform.rect.width;
            return -1f;
        }

        void TrainingConsoleCapture(string name)
        {
            Directory.CreateDirectory(captureDirectory);
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,
                name + ".png"));
        }

        /// <summary>
        /// Returns true when no button is interactable, which includes an empty trainingButtons
        /// collection.
        /// </summary>
        bool TrainingButtonsDisabled()
        {
            foreach (Button button in trainingButtons)
                if (button.interactable)
                    return false;
            return true;
        }
    }
}
