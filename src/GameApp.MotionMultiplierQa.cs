/*
 * Runs three scripted QA fixtures inside the game app, each driving the shared simulation, arena
 * view, HUD and sound, and writing a JSON report into captureDirectory. The motion scenario
 * advances the simulation in fixed steps under a frame-indexed script, samples the rendered
 * athlete pose, and evaluates one combined pass condition at step 2100. The multiplier contest
 * fixture runs a prepared step list on a 1.6 s timer, and the passage fixture runs six ball-path
 * cases on a 4 s timer; both check multiplier levels, Multiplier events, toast and HUD text
 * against expectations. Screenshots run in coroutines that raise a pending counter, and reports
 * are written only once that counter is back to zero. The Finish methods write a report if none
 * exists yet and pass its result to MeshyCheck.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Called each frame. For 3 s it only renders. After that it stages the actor once and runs
        /// fixed-step frames of a script keyed on motionFrame, checking the pose after every step.
        /// After the loop it moves the camera, takes periodic screenshots, and evaluates the report
        /// when step 2100 is reached.
        /// </summary>
        private void UpdateMotionScenario(float dt)
        {
            // During the first 3 s of real time nothing ticks, and the scene is rendered with a
            // zero delta.
            if (realTime < 3f)
            {
                arena.Render(simulation, 0f, 1f);
                return;
            }

            // motionReady keeps the initial staging to a single call, on the first frame after the
            // 3 s lead-in.
            if (!motionReady)
            {
                motionReady = true;
                StageMotionActor(new Vector2(0f, -7f), false, false, -1);
            }

            if (!motionDone)
            {
                accumulator += dt;
                // The accumulator turns variable frame time into whole SimulationStep steps. A
                // long frame runs several steps and a short one may run none. The whole script
                // ends after 2100 steps.
                while (accumulator >= SimulationStep && motionFrame < 2100)
                {
                    // From step 660 the run is split into 180-step recovery cycles. Step 1200
                    // gives index (1200-660)/180 = 3 and in-cycle frame 0. Step 2099 gives index 7
                    // and frame 179, so there are eight cycles. Before 660 both values are -1.
                    int recoveryIndex = motionFrame >= 660 ? (motionFrame - 660) / 180 : -1;
                    int recoveryFrame = motionFrame >= 660 ? (motionFrame - 660) % 180 : -1;
                    // Each recovery cycle restarts by restaging at (0,-7) with recoveryIndex * 6
                    // as the last argument, so the cycles pass 0, 6, … 42.
                    if (recoveryFrame == 0) StageMotionActor(new Vector2(0f, -7f), false, false, recoveryIndex * 6);
                    if (motionFrame == 220) StageMotionActor(new Vector2(-3f, -7f), true, false, -1);
                    // Player 10 is placed 2 units ahead of the actor restaged at (0,-3) and set
                    // idle. The pass condition later requires exactly one Tackle event in the
                    // whole run.
                    if (motionFrame == 350)
                    {
                        StageMotionActor(new Vector2(0f, -3f), false, false, -1);
                        simulation.Players[10].Position = new Vector2(0f, -1f);
                        simulation.Players[10].Action = PlayerAction.Idle;
                    }
                    if (motionFrame == 510) StageMotionActor(new Vector2(0f, -7f), false, true, -1);
                    // Script of movement input: up for steps 30–109, right for 110–174, up for
                    // 220–299, and the normalized diagonal (about 0.707 on each axis) for 540–619.
                    // Every other step gets zero input.
                    Vector2 move = motionFrame >= 30 && motionFrame < 110
                        ? Vector2.up
                        : motionFrame >= 110 && motionFrame < 175
                            ? Vector2.right
                            : motionFrame >= 220 && motionFrame < 300
                                ? Vector2.up
                                : motionFrame >= 540 && motionFrame < 620
                                    ? new Vector2(1f, 1f).normalized
                                    : Vector2.zero;
                    // Inside recovery cycles this script replaces the one above: up for in-cycle
                    // frames 30–119, right for 120–149, and zero otherwise.
                    if (recoveryIndex >= 0) move = recoveryFrame >= 30 && recoveryFrame < 120
                        ? Vector2.up
                        : recoveryFrame >= 120 && recoveryFrame < 150
                            ? Vector2.right
                            : Vector2.zero;
                    // Presses happen on steps 300 and 350 only. The pass condition expects exactly
                    // one Throw event.
                    bool press = motionFrame == 300 || motionFrame == 350;
                    // Steps 120–149 are a pause. No Tick runs and the render delta is zero, even
                    // though the right-move window is active. The frozen-pose checks below use
                    // this window.
                    bool pause = motionFrame >= 120 && motionFrame < 150;
                    if (!pause)
                    {
                        arena.CaptureSimulationStep(simulation);
                        simulation.Tick(SimulationStep, new PlayerCommand { Move = move, Pressed = press });
                        simulationSteps++;
                        foreach (MatchEvent matchEvent in simulation.Events)
                        {
                            // eventCounts is indexed by the enum's integer value, so it needs a
                            // slot for every MatchEventKind value.
                            eventCounts[(int)matchEvent.Kind]++;
                            arena.HandleEvent(matchEvent);
                            sound.Play(matchEvent);
                            if (matchEvent.Kind == MatchEventKind.Tackle) motionReport.contacts++;
                            if (matchEvent.Kind == MatchEventKind.Throw) motionReport.throws++;
                        }
                    }
                    // The render delta is one SimulationStep per step, or zero while paused, so
                    // the view does not advance during the pause.
                    arena.Render(simulation, pause ? 0f : SimulationStep, 1f);
                    // The sampled vector for actor 1 is used as knee (x), lean (y) and heading
                    // (z). The pass condition compares z against 90° and 0° with DeltaAngle.
                    Vector3 motion = arena.SampleAthleteMotion(1);
                    SampleMotionFeet(recoveryIndex);
                    // A non-finite pose only logs an error here. The run continues and the report
                    // is not changed.
                    if (float.IsNaN(motion.x) || float.IsNaN(motion.y) || float.IsNaN(motion.z)
                        || float.IsInfinity(motion.x) || float.IsInfinity(motion.y) || float.IsInfinity(motion.z))
                        Debug.LogError("STEEL_MOTION_FAIL non-finite pose");
                    // The knee and lean maxima cover the whole run window 30–174, including the
                    // paused steps. To pass, the knee maximum must exceed 25 and the lean maximum
                    // 6.
                    if (motionFrame >= 30 && motionFrame < 175)
                    {
                        motionReport.maximumRunKnee = Mathf.Max(motionReport.maximumRunKnee, Mathf.Abs(motion.x));
                        motionReport.maximumRunLean = Mathf.Max(motionReport.maximumRunLean, Mathf.Abs(motion.y));
                    }
                    // The heading is taken on the last step of the rightward run and must lie
                    // within 3° of 90°.
                    if (motionFrame == 174) motionReport.turnHeading = motion.z;
                    Quaternion rightShoulder = arena.SampleAthleteRightShoulder(1);
                    // After the restaging at step 220 with the second flag set, the right shoulder
                    // must be within 1° of the fixed rotation Euler(-54, 12, 19).
                    if (motionFrame == 220) motionReport.resetShoulderError = Quaternion.Angle(Quaternion.Euler(-54f, 12f, 19f), rightShoulder);
                    // The shoulder at step 299 is the baseline for measuring the jump on the press
                    // step 300.
                    if (motionFrame == 299) motionPreviousShoulder = rightShoulder;
                    // For steps 300–315, the frame-to-frame shoulder angle is measured when the
                    // press arrives and when player 1 leaves the Throw action. If Throw ends more
                    // than once, the last exit is kept. The exit step must be above 0 and below
                    // 25°, so Throw has to end inside this window.
                    if (motionFrame >= 300 && motionFrame <= 315)
                    {
                        if (motionFrame == 300) motionReport.throwEntryShoulderStep = Quaternion.Angle(motionPreviousShoulder, rightShoulder);
                        bool currentThrow = simulation.Players[1].Action == PlayerAction.Throw;
                        if (motionWasThrow && !currentThrow) motionReport.throwExitShoulderStep = Quaternion.Angle(motionPreviousShoulder, rightShoulder);
                        motionPreviousShoulder = rightShoulder;
                        motionWasThrow = currentThrow;
                    }
                    // Player 10's upright alignment must be below 0.25 at step 390 (fallen) and
                    // above 0.98 at step 470 (recovered).
                    if (motionFrame == 390) motionReport.fallen = arena.AthleteUprightAlignment(10) < 0.25f;
                    if (motionFrame == 470) motionReport.recovered = arena.AthleteUprightAlignment(10) > 0.98f;
                    PlayerState stunned = simulation.Players[10];
                    // Player 10's pose is sampled on every step where it is Stunned with Recovery
                    // in (0, 0.3]. To pass, at least one sample is needed, all must be finite, and
                    // the peak knee must exceed 70.
                    if (stunned.Action == PlayerAction.Stunned && stunned.Recovery <= 0.3f && stunned.Recovery > 0f)
                    {
                        Vector3 recoveryPose = arena.SampleAthleteMotion(10);
                        motionReport.recoverySamples++;
                        if (float.IsNaN(recoveryPose.x) || float.IsNaN(recoveryPose.y) || float.IsNaN(recoveryPose.z)
                            || float.IsInfinity(recoveryPose.x) || float.IsInfinity(recoveryPose.y) || float.IsInfinity(recoveryPose.z))
                            motionReport.finiteRecovery = false;
                        else motionReport.maximumRecoveryKnee = Mathf.Max(motionReport.maximumRecoveryKnee, Mathf.Abs(recoveryPose.x));
                    }
                    // Step 120 is the first paused step. Its pose, shoulder and feet become the
                    // reference that later paused steps are compared against, so step 120 compares
                    // against itself.
                    if (motionFrame == 120)
                    {
                        motionPausedSample = motion;
                        motionPausedShoulder = rightShoulder;
                        motionPausedLeftFoot = arena.SampleAthleteFoot(1, true);
                        motionPausedRightFoot = arena.SampleAthleteFoot(1, false);
                    }
                    if (pause)
                    {
                        // A squared tolerance of 0.0001 allows about 0.01 of pose drift. The
                        // frozen flags below are only ever cleared in this method, so they must
                        // start true for the run to pass.
                        if ((motion - motionPausedSample).sqrMagnitude > 0.0001f) motionReport.pauseFrozen = false;
                    }
                    if (pause && Quaternion.Angle(rightShoulder, motionPausedShoulder) > 0.01f) motionReport.shoulderPauseFrozen = false;
                    if (pause)
                    {
                        // The feet tolerance is 1e-6 squared, about 0.001 world units of sole
                        // movement per foot.
                        if ((arena.SampleAthleteFoot(1, true).soleWorld - motionPausedLeftFoot.soleWorld).sqrMagnitude > 1e-6f || (arena.SampleAthleteFoot(1, false).soleWorld - motionPausedRightFoot.soleWorld).sqrMagnitude > 1e-6f) motionReport.feetPauseFrozen = false;
                    }
                    // Step 510 follows the restaging with the third flag set, and its heading must
                    // be within 3° of 0°.
                    if (motionFrame == 510) motionReport.resetHeading = motion.z;

                    motionFrame++;
                    accumulator -= SimulationStep;
                }
            }

            // The camera follows player 1. Simulation x/y map to world x/z, and the camera sits
            // 4.5 up, offset by +3.4 in x and -4.4 in z. It looks at a point 0.65 up and 0.25
            // ahead in z.
            Camera gameCamera = arena.GameCamera;
            Vector2 focus = simulation.Players[1].Position;
            gameCamera.transform.position = new Vector3(focus.x + 3.4f, 4.5f, focus.y - 4.4f);
            gameCamera.transform.LookAt(new Vector3(focus.x, 0.65f, focus.y + 0.25f));
            UpdateHUD(dt);
            // A screenshot is taken at most once per frame, once at least 4 steps have passed
            // since the last one, up to step 660. When several steps run in one frame the gap can
            // exceed 4. sampleSteps needs an entry for every capture index.
            if (!qaNoCaptures && !motionDone && motionFrame <= 660 && motionFrame - motionLastCapture >= 4)
            {
                Directory.CreateDirectory(captureDirectory);
                ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, $"motion-{motionCapture:D3}.png"));
                motionReport.sampleSteps[motionCapture] = motionFrame;
                motionCapture++;
                motionLastCapture = motionFrame;
            }
            // The evaluation runs once, when the step cap is reached. The JSON report is written
            // whether or not the run passed.
            if (!motionDone && motionFrame >= 2100)
            {
                motionDone = true;
                motionReport.capturedFrames = motionCapture;
                motionReport.passed = motionReport.maximumRunKnee > 25f
                    && motionReport.maximumRunLean > 6f
                    && Mathf.Abs(Mathf.DeltaAngle(motionReport.turnHeading, 90f)) < 3f
                    && Mathf.Abs(Mathf.DeltaAngle(motionReport.resetHeading, 0f)) < 3f
                    && motionReport.contacts == 1
                    && motionReport.throws == 1
                    && motionReport.throwEntryShoulderStep < 25f
                    && motionReport.throwExitShoulderStep > 0f
                    && motionReport.throwExitShoulderStep < 25f
                    && motionReport.resetShoulderError < 1f
                    && motionReport.shoulderPauseFrozen
                    && motionReport.fallen
                    && motionReport.recovered
                    && motionReport.pauseFrozen
                    && motionReport.recoverySamples > 0
                    && motionReport.finiteRecovery
                    && motionReport.maximumRecoveryKnee > 70f
                    && motionReport.finiteFeet
                    && motionReport.feetPauseFrozen
                    && motionReport.minimumSoleHeight >= -0.02f
                    && motionReport.maximumFootLift > 0.05f
                    && motionReport.maximumFootLift < 0.25f
                    && motionReport.maximumPlantedSlip < 0.02f
                    && Array.TrueForAll(motionReport.profileContacts, n => n > 0);
                if (!motionReport.passed) Debug.LogError("STEEL_MOTION_FAIL scenario");
                Directory.CreateDirectory(captureDirectory);
                File.WriteAllText(Path.Combine(captureDirectory, "motion-scenario.json"), JsonUtility.ToJson(motionReport, true));
            }
        }

        /// <summary>
        /// Sets up the contest fixture. Steps begin 3 s later. Every player is parked at x = -10 or
        /// +10 by team, with y = (Role-4)*3 (role 6 gives y = 6), marked Injured with Recovery 100
        /// and no ball. The free ball sits at the origin with a pickup lock.
        /// </summary>
        private void PrepareMultiplierContestQA()
        {
            qaMultiplierContest = true;
            multiplierContestStarted = realTime + 3f;
            Directory.CreateDirectory(captureDirectory);
            hud.SetActive(true);
            sound.SetArenaActive(true);
            arena.SetShowcase(false);
            foreach (PlayerState player in simulation.Players)
            {
                player.Position = new Vector2(player.Team == 0 ? -10f : 10f, (player.Role - 4) * 3f);
                player.Action = PlayerAction.Injured;
                player.Recovery = 100f;
                player.Velocity = Vector2.zero;
                player.HasBall = false;
            }
            simulation.Ball.Owner = -1;
            simulation.Ball.Position = Vector2.zero;
            simulation.Ball.Velocity = Vector2.zero;
            simulation.Ball.Height = 0.16f;
            simulation.Ball.High = false;
            simulation.Ball.PickupLock = 2f;
            // The starting levels (0, 2) are what the step list is written against. The first step
            // expects team 1 to drop from 2 to 1.
            simulation.Multipliers[0] = 0;
            simulation.Multipliers[1] = 2;
            // The arguments are id, zone, last team, expected levels for team 0 and team 1, and
            // capture. The blue sequence lowers team 1 to 0, raises team 0 to 2, then shows it
            // stays at 2. The warm sequence mirrors this in zone 1. A last team of -1 must change
            // nothing. Exactly five entries, counting the reset, request a capture.
            AddMultiplierStep("blue-drain-amber-1", 0, 0, 0, 1, true);
            AddMultiplierStep("blue-hold", 0, 0, 0, 1, false, true);
            AddMultiplierStep("blue-drain-amber-0", 0, 0, 0, 0, false);
            AddMultiplierStep("blue-raise-1", 0, 0, 1, 0, false);
            AddMultiplierStep("blue-raise-2", 0, 0, 2, 0, true);
            AddMultiplierStep("blue-cap", 0, 0, 2, 0, false);
            AddMultiplierStep("warm-drain-blue-1", 1, 1, 1, 0, false);
            AddMultiplierStep("warm-drain-blue-0", 1, 1, 0, 0, true);
            AddMultiplierStep("warm-raise-1", 1, 1, 0, 1, false);
            AddMultiplierStep("warm-raise-2", 1, 1, 0, 2, true);
            AddMultiplierStep("warm-cap", 1, 1, 0, 2, false);
            AddMultiplierStep("neutral-no-change", 1, -1, 0, 2, false);
            // The final step restarts the match, which must zero both levels and both scores and
            // raise no Multiplier event.
            multiplierContestSteps.Add(new MultiplierContestStep { id = "start-match-reset", expected0 = 0, expected1 = 0, reset = true, capture = true });
            arena.ResetInterpolation(simulation);
        }

        private void AddMultiplierStep(string id, int zone, int last, int expected0, int expected1, bool capture, bool hold = false) =>
            multiplierContestSteps.Add(new MultiplierContestStep
            {
                id = id,
                zone = zone,
                last = last,
                expected0 = expected0,
                expected1 = expected1,
                capture = capture,
                hold = hold
            });

        /// <summary>
        /// Each step is due every 1.6 s after the start. At 5 s elapsed, due = 3, so indices up to
        /// 3 may run. Only one step runs per frame, so a late frame is caught up over the following
        /// frames. The report is written once all steps have run and no screenshot is pending.
        /// </summary>
        private void UpdateMultiplierContestQA(float dt)
        {
            if (realTime < multiplierContestStarted)
            {
                arena.Render(simulation, dt, 1f);
                UpdateHUD(dt);
                return;
            }

            int due = Mathf.FloorToInt((realTime - multiplierContestStarted) / 1.6f);
            if (multiplierContestIndex < multiplierContestSteps.Count && multiplierContestIndex <= due)
                RunMultiplierContestStep(multiplierContestSteps[multiplierContestIndex++]);

            arena.Render(simulation, dt, 1f);
            UpdateHUD(dt);
            if (multiplierContestIndex >= multiplierContestSteps.Count && multiplierContestPending == 0 && !multiplierContestWritten)
                WriteMultiplierContestReport();
        }

        /// <summary>
        /// Records levels, scores and ball charge before the step. It then restarts the match,
        /// idles, or rolls the ball through the step's zone, and checks the resulting levels,
        /// Multiplier events, toast, and the unchanged score and charge.
        /// </summary>
        private void RunMultiplierContestStep(MultiplierContestStep step)
        {
            int[] before = { simulation.Multipliers[0], simulation.Multipliers[1] };
            int beforeScore0 = simulation.Score[0], beforeScore1 = simulation.Score[1], beforeCharge = simulation.Ball.Charge;
            if (step.reset)
            {
                simulation.StartMatch(1);
            }
            else if (step.hold)
            {
                // A hold step runs 20 idle ticks with the ball wherever the previous step left it.
                // Its expected levels equal the previous ones.
                for (int tick = 0; tick < 20; tick++) simulation.Tick(SimulationStep, default);
            }
            else
            {
                // A roll step first parks the ball at the origin with 20 idle ticks. It then
                // starts the ball 0.9 before the zone centre moving up at 12 and ticks until the
                // ball is 0.65 past the centre, or for 30 ticks at most.
                MultiplierContestExit();
                Vector2 center = ArenaRules.MultiplierPosition(step.zone);
                simulation.Ball.Position = center - Vector2.up * 0.9f;
                simulation.Ball.LastTeam = step.last;
                simulation.Ball.Velocity = Vector2.up * 12f;
                simulation.Ball.Height = 0.16f;
                simulation.Ball.High = false;
                simulation.Ball.PickupLock = 2f;
                for (int tick = 0; tick < 30; tick++)
                {
                    simulation.Tick(SimulationStep, default);
                    if (simulation.Ball.Position.y - center.y >= 0.65f) break;
                }
                simulation.Ball.Velocity = Vector2.zero;
            }

            int changedTeam = -1;
            // If both levels changed, changedTeam keeps team 1. A reset step forces -1, so no
            // Multiplier event may appear.
            for (int team = 0; team < 2; team++) if (simulation.Multipliers[team] != before[team]) changedTeam = team;
            if (step.reset) changedTeam = -1;
            MultiplierContestCase item = new MultiplierContestCase
            {
                id = step.id,
                before0 = before[0],
                before1 = before[1],
                level0 = simulation.Multipliers[0],
                level1 = simulation.Multipliers[1],
                score0 = simulation.Score[0],
                score1 = simulation.Score[1],
                charge = simulation.Ball.Charge,
                capture = step.capture,
                events = new List<MultiplierContestEvent>()
            };
            int observedEvents = 0;
            foreach (MatchEvent matchEvent in simulation.Events)
            {
                arena.HandleEvent(matchEvent);
                sound.Play(matchEvent);
                ShowEvent(matchEvent);
                item.events.Add(new MultiplierContestEvent
                {
                    kind = matchEvent.Kind.ToString(),
                    team = matchEvent.Team,
                    points = matchEvent.Points
                });
                if (matchEvent.Kind == MatchEventKind.Multiplier)
                {
                    observedEvents++;
                    // Every Multiplier event must belong to the team whose level changed and carry
                    // zero points.
                    if (changedTeam < 0 || matchEvent.Team != changedTeam || matchEvent.Points != 0)
                        MultiplierContestFail(step.id + " event team/points");

                    // The expected toast names team 0 with a fixed label and team 1 with the
                    // upper-cased opponent club name. It then shows 1 + 0.5·level with one
                    // decimal, so level 2 gives 2.0 and level 1 gives 1.5. ShowEvent runs just
                    // before, so eventText must already hold it.
                    string expectedToast = (matchEvent.Team == 0 ? "VOLT RAVENS" : CareerProgress.ClubNames[opponentClub].ToUpperInvariant())
                        + "  ·  MULTIPLIKATOR ×"
                        + (1f + 0.5f * simulation.Multipliers[matchEvent.Team]).ToString("0.0");
                    if (eventText.text != expectedToast) MultiplierContestFail(step.id + " toast");
                    item.expectedToast = expectedToast;
                }
            }
            // A level change must come with exactly one Multiplier event, and no change with none.
            if (observedEvents != (changedTeam < 0 ? 0 : 1)) MultiplierContestFail(step.id + " event count");
            if (item.level0 != step.expected0 || item.level1 != step.expected1) MultiplierContestFail(step.id + " levels");
            if (!step.reset && (item.score0 != beforeScore0 || item.score1 != beforeScore1 || item.charge != beforeCharge))
                MultiplierContestFail(step.id + " score/charge changed");
            if (step.reset && (item.score0 != 0 || item.score1 != 0))
                MultiplierContestFail(step.id + " score reset");

            // The HUD is refreshed with a zero delta before its text is recorded, so the case
            // stores the post-step labels.
            UpdateHUD(0f);
            item.hud = leftMultiplier.text + " | " + rightMultiplier.text;
            item.toast = eventText.text;
            multiplierContestReport.cases.Add(item);
            arena.ResetInterpolation(simulation);
            // Only steps marked capture start the screenshot coroutine. Each one holds
            // multiplierContestPending above zero until it finishes.
            if (step.capture) StartCoroutine(CaptureMultiplierContest(item));
        }

        /// <summary>
        /// Puts the ball back at the origin, at rest and low with a pickup lock, and runs 20 idle
        /// ticks before the next roll is staged.
        /// </summary>
        private void MultiplierContestExit()
        {
            simulation.Ball.Position = Vector2.zero;
            simulation.Ball.Velocity = Vector2.zero;
            simulation.Ball.Height = 0.16f;
            simulation.Ball.High = false;
            simulation.Ball.PickupLock = 2f;
            for (int tick = 0; tick < 20; tick++) simulation.Tick(SimulationStep, default);
        }

        /// <summary>
        /// The pending count goes up before the first yield, so the report cannot be written while
        /// this capture waits. After 0.65 s and the end of the frame, the visuals are checked and
        /// the screenshot is taken.
        /// </summary>
        private System.Collections.IEnumerator CaptureMultiplierContest(MultiplierContestCase item)
        {
            multiplierContestPending++;
            yield return new WaitForSeconds(0.65f);
            yield return new WaitForEndOfFrame();
            CheckMultiplierContestVisuals(item);

            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, $"multiplier-contest-{item.id}.png"));
            item.captured = true;
            multiplierContestReport.captured++;
            multiplierContestPending--;
        }

        /// <summary>
        /// Reads ArenaView's non-public "multipliers" transforms by reflection and caches the
        /// array. Each ring's x scale must be 0.84 for level 0, 1.08 for level 1, and 1.16
        /// otherwise, within 0.001. Both HUD labels must show 1 + 0.5·level.
        /// </summary>
        private void CheckMultiplierContestVisuals(MultiplierContestCase item)
        {
            try
            {
                if (multiplierContestVisuals == null)
                {
                    var field = typeof(ArenaView).GetField("multipliers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    multiplierContestVisuals = (Transform[])field.GetValue(arena);
                }
                for (int team = 0; team < 2; team++)
                {
                    float expectedScale = simulation.Multipliers[team] == 1 ? 1.08f : simulation.Multipliers[team] == 0 ? 0.84f : 1.16f;
                    if (Mathf.Abs(multiplierContestVisuals[team].localScale.x - expectedScale) > 0.001f) MultiplierContestFail(item.id + " arena scale " + team);
                }
                string expectedLeft = "PUNKTE ×" + (1f + simulation.Multipliers[0] * 0.5f).ToString("0.0");
                string expectedRight = "PUNKTE ×" + (1f + simulation.Multipliers[1] * 0.5f).ToString("0.0");
                if (leftMultiplier.text != expectedLeft || rightMultiplier.text != expectedRight) MultiplierContestFail(item.id + " HUD levels");
                // The toast is checked again after settling only for cases whose step produced a
                // Multiplier event.
                if (!string.IsNullOrEmpty(item.expectedToast) && eventText.text != item.expectedToast) MultiplierContestFail(item.id + " settled toast");
                item.visualsChecked = true;
                item.hud = leftMultiplier.text + " | " + rightMultiplier.text;
                item.toast = eventText.text;
                item.scale0 = multiplierContestVisuals[0].localScale.x;
                item.scale1 = multiplierContestVisuals[1].localScale.x;
            }
            catch (Exception exception)
            {
                // Any exception, such as a missing field or a failed cast, counts as a single
                // failure named by its exception type. visualsChecked then stays false, so the
                // report is incomplete.
                MultiplierContestFail("visual inspection: " + exception.GetType().Name);
            }
        }

        /// <summary>
        /// Every failure adds to the counter, and the report passes only when the counter is zero.
        /// </summary>
        private void MultiplierContestFail(string message)
        {
            multiplierContestReport.failures++;
            Debug.LogError("STEEL_MULTIPLIER_CONTEST_FAIL " + message);
        }

        /// <summary>
        /// Complete means every step ran, each produced one case, nothing is pending, exactly five
        /// screenshots exist, and every capture case was both visually checked and captured.
        /// </summary>
        private void WriteMultiplierContestReport()
        {
            multiplierContestReport.complete = multiplierContestIndex == multiplierContestSteps.Count
                && multiplierContestReport.cases.Count == multiplierContestSteps.Count
                && multiplierContestPending == 0
                && multiplierContestReport.captured == 5;
            foreach (MultiplierContestCase item in multiplierContestReport.cases)
                if (item.capture) multiplierContestReport.complete &= item.visualsChecked && item.captured;
            multiplierContestReport.passed = multiplierContestReport.complete && multiplierContestReport.failures == 0;
            // Adding back the 3 s lead-in measures from the moment the fixture was prepared.
            // Started at 13 and ended at 33, this gives 23 s.
            multiplierContestReport.runtimeSeconds = realTime - multiplierContestStarted + 3f;
            multiplierContestWritten = true;
            File.WriteAllText(Path.Combine(captureDirectory, "multiplier-contest-report.json"), JsonUtility.ToJson(multiplierContestReport, true));
        }

        private void FinishMultiplierContestQA()
        {
            if (!multiplierContestWritten) WriteMultiplierContestReport();
            MeshyCheck(multiplierContestReport.complete && multiplierContestReport.passed, "incomplete or failed multiplier contest fixture");
        }


        /// <summary>
        /// Sets up the passage fixture. Case scheduling measures from 3 s after this call.
        /// </summary>
        private void PrepareMultiplierPassageQA()
        {
            qaMultiplierPassage = true;
            passageStarted = realTime + 3f;
            hud.SetActive(true);
            sound.SetArenaActive(true);
            arena.SetShowcase(false);
            Directory.CreateDirectory(captureDirectory);
        }

        /// <summary>
        /// Restarts the match and parks all players as the contest fixture does. It then stages one
        /// of six ball paths through a multiplier zone and records the expected levels before any
        /// ticking.
        /// </summary>
        private void StartPassageCase(int index)
        {
            simulation.StartMatch(1);
            simulation.Tick(SimulationStep, default);
            foreach (PlayerState player in simulation.Players)
            {
                player.Position = new Vector2(player.Team == 0 ? -10f : 10f, (player.Role - 4) * 3f);
                player.Action = PlayerAction.Injured;
                player.Recovery = 100f;
                player.Velocity = Vector2.zero;
                player.HasBall = false;
            }

            string[] ids = {"human-blue-throw", "warm-opposite-passage", "blue-foreign-ring", "same-side-rebound", "off-center-graze", "stationary-center"};
            // Zone 1 is used for cases 1, 2 and 4, and zone 0 for the rest. Team 1 last touched
            // the ball in cases 1 and 4. Only case 1 travels downward.
            int zone = (index == 1 || index == 2 || index == 4) ? 1 : 0;
            int team = (index == 1 || index == 4) ? 1 : 0;
            Vector2 direction = index == 1 ? Vector2.down : Vector2.up;
            Vector2 center = ArenaRules.MultiplierPosition(zone);
            simulation.Multipliers[0] = 0;
            simulation.Multipliers[1] = 1;
            // Cases 1 and 4 start with levels (1, 0) and the others with (0, 1).
            if (index == 1 || index == 4) { simulation.Multipliers[0] = 1; simulation.Multipliers[1] = 0; }
            simulation.Ball.Owner = -1;
            simulation.Ball.LastTeam = team;
            simulation.Ball.Height = 0.16f;
            simulation.Ball.High = false;
            simulation.Ball.DeviceLock = 0f;
            simulation.Ball.PickupLock = 2f;
            // The ball starts 0.9 before the centre along its direction and moves at 6 toward it.
            // Case 4 is shifted 0.45 sideways.
            simulation.Ball.Position = center - direction * 0.9f + (index == 4 ? Vector2.right * 0.45f : Vector2.zero);
            simulation.Ball.Velocity = direction * 6f;
            if (index == 5)
            {
                simulation.Ball.Position = center;
                simulation.Ball.Velocity = Vector2.zero;
            }
            // In case 0 the ball is instead held by player 5, standing 1.33 before the centre and
            // facing the direction. One extra tick runs with possession set. The throw itself
            // comes from the press in the update.
            if (index == 0)
            {
                PlayerState passer = simulation.Players[5];
                passer.CharacterId = 18;
                passer.Action = PlayerAction.Idle;
                passer.Recovery = 0f;
                passer.Facing = direction;
                passer.Position = center - direction * 1.33f;
                passer.HasBall = true;
                simulation.Ball.Owner = passer.Id;
                simulation.Ball.Velocity = Vector2.zero;
                simulation.Tick(SimulationStep, default);
            }
            // Expected levels: case 1 drops team 0 to 0, and cases 0 and 2 drop team 1 to 0. Cases
            // 3–5 keep their starting levels.
            passageReport.cases.Add(new PassageCase {
                id = ids[index], zone = zone, team = team, direction = direction,
                before0 = simulation.Multipliers[0], before1 = simulation.Multipliers[1],
                expected0 = index == 1 ? 0 : simulation.Multipliers[0],
                expected1 = index < 3 && index != 1 ? 0 : simulation.Multipliers[1]
            });
            passageTick = 0;
            passageDone = false;
            arena.ResetInterpolation(simulation);
            UpdateHUD(0f);
        }

        /// <summary>
        /// Before the start it only renders. After that it starts a new case every 4 s and ticks
        /// the current case one step per frame until its end condition holds. It then captures the
        /// case and writes the report after case 5.
        /// </summary>
        private void UpdateMultiplierPassageQA(float dt)
        {
            if (realTime < passageStarted)
            {
                arena.Render(simulation, dt, 1f);
                return;
            }
            int due = Mathf.FloorToInt((realTime - passageStarted) / 4f);
            // passageIndex starts below zero, so case 0 begins at once. At 9 s elapsed, due = 2. A
            // new case waits for any pending capture, and an unfinished previous case counts as a
            // failure.
            if (due > passageIndex && passageIndex < 5 && passagePending == 0)
            {
                if (passageIndex >= 0 && !passageDone) PassageFail("case did not finish: " + passageReport.cases[passageIndex].id);
                StartPassageCase(++passageIndex);
            }
            if (!passageDone && passageIndex >= 0)
            {
                PassageCase item = passageReport.cases[passageIndex];
                Vector2 center = ArenaRules.MultiplierPosition(item.zone);
                // Case 3 reverses the ball once it comes within 0.08 of the centre along its path,
                // so it never crosses and must raise no event.
                if (passageIndex == 3 && !item.reversed && Vector2.Dot(simulation.Ball.Position - center, item.direction) >= -0.08f)
                {
                    simulation.Ball.Velocity = -item.direction * 6f;
                    item.reversed = true;
                }
                arena.CaptureSimulationStep(simulation);
                // Only the first tick of case 0 presses with upward input, which should release
                // exactly one throw.
                PlayerCommand command = new PlayerCommand { Pressed = passageIndex == 0 && passageTick == 0, Move = passageIndex == 0 && passageTick == 0 ? Vector2.up : Vector2.zero };
                simulation.Tick(SimulationStep, command);
                passageTick++;
                simulationSteps++;
                foreach (MatchEvent matchEvent in simulation.Events)
                {
                    arena.HandleEvent(matchEvent); sound.Play(matchEvent); ShowEvent(matchEvent);
                    if (matchEvent.Kind == MatchEventKind.Throw) item.throws++;
                    if (matchEvent.Kind == MatchEventKind.Multiplier)
                    {
                        item.events++;
                        item.changedTeam = matchEvent.Team;
                        // A Multiplier event is valid only when the ball is at least 0.65 from the
                        // zone centre and the event carries no points.
                        if (Vector2.Distance(matchEvent.Position, center) < 0.65f || matchEvent.Points != 0)
                            PassageFail(item.id + " premature/invalid event");
                    }
                }
                item.samples.Add(new PassageSample {
                    tick = passageTick, position = simulation.Ball.Position, velocity = simulation.Ball.Velocity,
                    height = simulation.Ball.Height, owner = simulation.Ball.Owner,
                    level0 = simulation.Multipliers[0], level1 = simulation.Multipliers[1], events = item.events
                });
                // along is the signed distance past the centre in the travel direction. For
                // downward case 1, positive means below the centre.
                float along = Vector2.Dot(simulation.Ball.Position - center, item.direction);
                // Case 5 ends after 30 ticks, and case 3 once reversed and 0.7 back before the
                // centre. The others end when the ball is free and 0.7 past the centre.
                bool done = passageIndex == 5 ? passageTick >= 30 : passageIndex == 3
                    ? item.reversed && along <= -0.7f
                    : simulation.Ball.Owner < 0 && along >= 0.7f;
                if (done)
                {
                    passageDone = true;
                    simulation.Ball.Velocity = Vector2.zero;
                    item.level0 = simulation.Multipliers[0]; item.level1 = simulation.Multipliers[1];
                    // Cases 0–2 need exactly one event, from team 0 in case 1 and team 1
                    // otherwise. Cases 3–5 need none.
                    if (item.level0 != item.expected0 || item.level1 != item.expected1 || item.events != (passageIndex < 3 ? 1 : 0)) PassageFail(item.id + " levels/events");
                    if (passageIndex < 3 && item.changedTeam != (passageIndex == 1 ? 0 : 1)) PassageFail(item.id + " event team");
                    if (passageIndex == 0 && item.throws != 1) PassageFail("regular human throw was not released");
                    StartCoroutine(CapturePassage(item));
                }
            }
            arena.Render(simulation, dt, 1f);
            UpdateHUD(dt);
            if (passageIndex == 5 && passageDone && passagePending == 0 && !passageWritten) WritePassageReport();
        }

        /// <summary>
        /// Repeats the contest's ring scale and HUD checks for the passage case, 0.65 s later at
        /// the end of the frame. It reads the field by reflection on every call, with no exception
        /// handling.
        /// </summary>
        private System.Collections.IEnumerator CapturePassage(PassageCase item)
        {
            passagePending++;
            yield return new WaitForSeconds(0.65f);
            yield return new WaitForEndOfFrame();
            var field = typeof(ArenaView).GetField("multipliers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Transform[] visuals = (Transform[])field.GetValue(arena);
            for (int team = 0; team < 2; team++)
            {
                float expected = simulation.Multipliers[team] == 1 ? 1.08f : simulation.Multipliers[team] == 0 ? 0.84f : 1.16f;
                if (Mathf.Abs(visuals[team].localScale.x - expected) > 0.001f) PassageFail(item.id + " ring scale");
            }
            string expectedLeft = "PUNKTE ×" + (1f + simulation.Multipliers[0] * 0.5f).ToString("0.0");
            string expectedRight = "PUNKTE ×" + (1f + simulation.Multipliers[1] * 0.5f).ToString("0.0");
            if (leftMultiplier.text != expectedLeft || rightMultiplier.text != expectedRight) PassageFail(item.id + " HUD");
            item.hud = leftMultiplier.text + " | " + rightMultiplier.text;
            item.toast = eventText.text;
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "passage-" + item.id + ".png"));
            item.captured = true;
            passagePending--;
        }

        private void PassageFail(string message)
        {
            passageReport.failures++;
            Debug.LogError("STEEL_MULTIPLIER_PASSAGE_FAIL " + message);
        }

        /// <summary>
        /// Complete requires all six cases, the last one finished, no pending capture, and every
        /// case captured.
        /// </summary>
        private void WritePassageReport()
        {
            passageReport.complete = passageReport.cases.Count == 6 && passageDone && passagePending == 0;
            foreach (PassageCase item in passageReport.cases) passageReport.complete &= item.captured;
            passageReport.passed = passageReport.complete && passageReport.failures == 0;
            passageWritten = true;
            File.WriteAllText(Path.Combine(captureDirectory, "multiplier-passage-report.json"), JsonUtility.ToJson(passageReport, true));
        }

        private void FinishMultiplierPassageQA()
        {
            if (!passageWritten) WritePassageReport();
            MeshyCheck(passageReport.complete && passageReport.passed, "incomplete or failed multiplier passage fixture");
        }
    }
}
