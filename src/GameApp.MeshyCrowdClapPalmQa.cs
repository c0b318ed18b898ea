/*
 * Runs a timed QA pass over the seated crowd fans. Each call to UpdateMeshyCrowdQA renders the
 * arena, then uses realTime thresholds and per-stage counters so that each call takes at most one
 * screenshot. The stages are a game view, per-fan closeups before a staged goal, motion frames,
 * cheer closeups, stand previews, profiles, a clap phase sweep and transition frames, and metrics
 * and failures go into crowdReport and CrowdCheck along the way. SampleClapSurface bakes each
 * fan's skinned meshes, keeps triangles rigidly bound to one hand, clips them to a band along the
 * finger and measures the across-seat gap between left and right palm surfaces;
 * SampleClapTransitions steps every fan through timed clap moments and checks smoothness, contact
 * and a brief closed hold.
 */
using UnityEngine;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        void UpdateMeshyCrowdQA(float dt)
        {
            // Before the normal render, every call makes the static arena visible again and passes
            // -1 instead of a fan index, undoing the hiding and isolation that the previous call's
            // closeup left behind.
            arena.SetCrowdQaStaticHidden(false);
            arena.SetCrowdQaIsolatedFan(-1);
            arena.Render(simulation, dt, 1f);
            // Transitions-only mode samples transitions once after 1 s, then takes two probes of
            // fan 6, after 5 s and after 5.5 s (5 + counter × 0.5). It always returns here, so
            // none of the full-run stages below ever execute in this mode.
            if (HasArgument("-qaClapTransitionsOnly"))
            {
                if (!crowdTransitionsSampled && realTime > 1f)
                {
                    crowdTransitionsSampled = true;
                    SampleClapTransitions();
                }

                if (crowdTransitionCaptured < 2 && realTime > 5f + crowdTransitionCaptured * 0.5f)
                {
                    arena.GetMeshyCrowdFan(6).ApplyClapQaMoment(0.75f, crowdTransitionCaptured == 0 ? 0f : 18.72f);
                    arena.SetCrowdQaStaticHidden(true);
                    arena.SetCrowdQaIsolatedFan(6);
                    arena.SetCrowdQaSeatSupportsVisible(6);
                    arena.RenderMeshyCrowdCloseup(6);
                    // The post-increment inside the file name yields palm-probe-0 and
                    // palm-probe-1, and also advances the counter that gates the next probe time.
                    ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,
                        "palm-probe-" + crowdTransitionCaptured++ + ".png"));
                }

                return;
            }

            // Stages a goal once, at 13 s: an ownerless, pickup-locked ball is placed at (0, 23.3)
            // moving up at 2 per second, and one simulation step is run. The code records whether
            // that tick entered GoalPause and passes only that tick's Goal events to the arena.
            // Later stages that test crowdGoalSent depend on this block having run.
            if (!crowdGoalSent && realTime > 13f)
            {
                crowdGoalSent = true;
                simulation.Ball.Owner = -1;
                simulation.Ball.Position = new Vector2(0f, 23.3f);
                simulation.Ball.Velocity = Vector2.up * 2f;
                simulation.Ball.Height = 0.16f;
                simulation.Ball.High = false;
                simulation.Ball.PickupLock = 1f;
                simulation.Tick(SimulationStep, default(PlayerCommand), false);
                crowdReport.goalPauseObserved = simulation.Phase == MatchPhase.GoalPause;
                foreach (MatchEvent pending in simulation.Events)
                    if (pending.Kind == MatchEventKind.Goal)
                        arena.HandleEvent(pending);
            }

            // Runs once at 13.7 s. The && short-circuit means null or invisible skin entries are
            // never passed to SampleCrowdDeformation, so only visible sources can add to the
            // deforming count.
            if (!crowdSkinSampled && realTime > 13.7f)
            {
                crowdSkinSampled = true;
                for (int i = 0; i < crowdSkin.Length; i++)
                    if (crowdSkin[i] != null && crowdSkin[i].isVisible && SampleCrowdDeformation(i))
                        crowdReport.visibleGoalDeformingSources++;
            }

            // Runs on every call, for every fan, and compares its current pelvis and feet with the
            // stored crowdPelvis and foot arrays to keep the worst drift. Left-hand movement is
            // tracked only after the goal. Side reach is the larger absolute offset of either hand
            // from the seat centre along the fan's right axis.
            for (int i = 0; i < arena.MeshyCrowdFanCount; i++)
            {
                MeshyCrowdFan fan = arena.GetMeshyCrowdFan(i);
                crowdReport.maxPelvisDrift = Mathf.Max(crowdReport.maxPelvisDrift,
                    Vector3.Distance(crowdPelvis[i], fan.PelvisPosition));
                crowdReport.maxFootDrift = Mathf.Max(crowdReport.maxFootDrift,
                    Vector3.Distance(crowdLeftFoot[i], fan.LeftFootPosition),
                    Vector3.Distance(crowdRightFoot[i], fan.RightFootPosition));
                if (crowdGoalSent)
                    crowdReport.maxHandMovement = Mathf.Max(crowdReport.maxHandMovement,
                        Vector3.Distance(crowdLeftHand[i], fan.LeftHandPosition));
                crowdReport.maxHandSideReach = Mathf.Max(crowdReport.maxHandSideReach,
                    Mathf.Abs(Vector3.Dot(fan.LeftHandPosition - fan.SeatCenter, fan.transform.right)),
                    Mathf.Abs(Vector3.Dot(fan.RightHandPosition - fan.SeatCenter, fan.transform.right)));
            }

            if (!crowdGameCaptured && realTime > 1f)
            {
                crowdGameCaptured = true;
                CrowdCheck(arena.CrowdQaStaticRestoredCount == arena.CrowdQaStaticRendererCount,
                    "static arena hidden in game capture");
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory, "meshy-crowd-game.png"));
                return;
            }

            // One closeup per fan, 24 in all, spaced 0.45 s apart starting at 1.5 s. The last one
            // is due after 1.5 + 23 × 0.45 = 11.85 s, which is before the 13 s goal. File names
            // are 1-based, so capture 0 is written as crowd01-before.png.
            if (crowdBeforeCaptured < 24 && realTime > 1.5f + crowdBeforeCaptured * 0.45f)
            {
                int capture = crowdBeforeCaptured++;
                // staticHiddenRenderers keeps the largest count that SetCrowdQaStaticHidden(true)
                // has returned across all closeup stages.
                crowdReport.staticHiddenRenderers = Mathf.Max(crowdReport.staticHiddenRenderers,
                    arena.SetCrowdQaStaticHidden(true));
                arena.SetCrowdQaIsolatedFan(capture);
                arena.RenderMeshyCrowdCloseup(capture);
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,
                    "crowd" + (capture + 1).ToString("00") + "-before.png"));
                return;
            }

            // Takes 32 whole-crowd frames every 0.125 s from 13.25 s, the last one after 17.125 s.
            // These start only once the goal block has run.
            if (crowdGoalSent && crowdMotionCaptured < 32 && realTime > 13.25f + crowdMotionCaptured * 0.125f)
            {
                int capture = crowdMotionCaptured++;
                CrowdCheck(arena.CrowdQaStaticRestoredCount == arena.CrowdQaStaticRendererCount,
                    "static arena hidden in motion capture");
                arena.RenderCrowdPreview(-1);
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,
                    "meshy-crowd-motion-" + capture.ToString("00") + ".png"));
                return;
            }

            // Cheer closeups start at 18.5 s, one per fan every 0.45 s, the last after 28.85 s.
            // Each fan is forced to Cheer and advanced 0.25 s before its deformation is sampled
            // and its closeup captured.
            if (crowdGoalSent && crowdAfterCaptured < 24 && realTime > 18.5f + crowdAfterCaptured * 0.45f)
            {
                int capture = crowdAfterCaptured++;
                MeshyCrowdFan fan = arena.GetMeshyCrowdFan(capture);
                fan.Cheer();
                fan.Advance(0.25f);
                SampleCrowdDeformation(capture);
                crowdReport.staticHiddenRenderers = Mathf.Max(crowdReport.staticHiddenRenderers,
                    arena.SetCrowdQaStaticHidden(true));
                arena.SetCrowdQaIsolatedFan(capture);
                arena.RenderMeshyCrowdCloseup(capture);
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,
                    "crowd" + (capture + 1).ToString("00") + "-cheer.png"));
                return;
            }

            // The left and right stand previews (at 30 s and 32 s) differ only in passing -1 or 1
            // to RenderCrowdPreview. The left call uses the same argument as the motion frames.
            if (!crowdLeftCaptured && realTime > 30f)
            {
                crowdLeftCaptured = true;
                CrowdCheck(arena.CrowdQaStaticRestoredCount == arena.CrowdQaStaticRendererCount,
                    "static arena hidden in left stand capture");
                arena.RenderCrowdPreview(-1);
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory, "meshy-crowd-left.png"));
                return;
            }

            if (!crowdRightCaptured && realTime > 32f)
            {
                crowdRightCaptured = true;
                CrowdCheck(arena.CrowdQaStaticRestoredCount == arena.CrowdQaStaticRendererCount,
                    "static arena hidden in right stand capture");
                arena.RenderCrowdPreview(1);
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory, "meshy-crowd-right.png"));
                return;
            }

            // Profiles run from 32.5 s, one per fan every 0.18 s, the last after 36.64 s. Each
            // needs SetCrowdQaSeatSupportsVisible to return 3, the count of supports named in the
            // failure message.
            if (crowdProfileCaptured < 24 && realTime > 32.5f + crowdProfileCaptured * 0.18f)
            {
                int capture = crowdProfileCaptured++;
                crowdReport.staticHiddenRenderers = Mathf.Max(crowdReport.staticHiddenRenderers,
                    arena.SetCrowdQaStaticHidden(true));
                arena.SetCrowdQaIsolatedFan(capture);
                CrowdCheck(arena.SetCrowdQaSeatSupportsVisible(capture) == 3,
                    "QA seat pad, back, or foot deck missing " + capture);
                arena.RenderMeshyCrowdProfile(capture);
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,
                    "crowd" + (capture + 1).ToString("00") + "-profile.png"));
                return;
            }

            // The clap sweep has 192 captures, which is 24 fans × 8 phases, every 0.08 s from 37
            // s; the last is due after 52.28 s. The counter splits into a fan and a phase, each
            // step π/4 apart. For example, capture 19 is fan 2, phase 3, angle 3π/4. The counter
            // is incremented only at the end because both indices derive from it.
            if (crowdClapCaptured < 192 && realTime > 37f + crowdClapCaptured * 0.08f)
            {
                int sourceIndex = crowdClapCaptured / 8;
                int phaseIndex = crowdClapCaptured % 8;
                MeshyCrowdFan fan = arena.GetMeshyCrowdFan(sourceIndex);
                fan.ApplyClapQaPhase(phaseIndex * Mathf.PI * 0.25f);
                float wristDistance = Vector3.Distance(fan.LeftHandPosition, fan.RightHandPosition);
                // qaSide is the sign of the right-minus-left thigh offset along the fan's right
                // axis. Mathf.Sign returns 1 for zero. Multiplying by qaSide measures hand
                // separation in the direction the thighs define, so a positive value means the
                // right wrist lies on the right thigh's side of the left wrist.
                float qaSide = Mathf.Sign(Vector3.Dot(fan.RightThighPosition - fan.LeftThighPosition, fan.transform.right));
                float signedSeparation = Vector3.Dot(fan.RightHandPosition - fan.LeftHandPosition, fan.transform.right) * qaSide;
                float handAboveChest = (fan.LeftHandPosition.y + fan.RightHandPosition.y) * 0.5f - fan.ChestHeight;
                // Minimum fields are seeded from the first capture instead of relying on a
                // starting value. The maximum fields keep whatever crowdReport already held.
                crowdReport.minClapWristDistance = crowdClapCaptured == 0
                    ? wristDistance : Mathf.Min(crowdReport.minClapWristDistance, wristDistance);
                crowdReport.maxClapWristDistance = Mathf.Max(crowdReport.maxClapWristDistance, wristDistance);
                crowdReport.minClapSignedSeparation = crowdClapCaptured == 0
                    ? signedSeparation
                    : Mathf.Min(crowdReport.minClapSignedSeparation, signedSeparation);
                crowdReport.minClapWristAboveChest = crowdClapCaptured == 0
                    ? handAboveChest
                    : Mathf.Min(crowdReport.minClapWristAboveChest, handAboveChest);
                crowdReport.maxClapWristAboveChest = Mathf.Max(crowdReport.maxClapWristAboveChest, handAboveChest);
                SampleCrowdSoles(fan, out float leftMin, out float rightMin,
                    out float leftMax, out float soleLow, out float soleHigh);
                // Seat and foot contact: leftMax must sit within 0.02 of seat-centre height plus
                // 0.0525. Both minimums must lie within 0.025 of FootSupportY, and the low and
                // high sole values must stay inside [-0.05, 1.05].
                CrowdCheck(Mathf.Abs(leftMax - (fan.SeatCenter.y + 0.0525f)) < 0.020f
                    && Mathf.Abs(leftMin - fan.FootSupportY) < 0.025f
                    && Mathf.Abs(rightMin - fan.FootSupportY) < 0.025f
                    && soleLow >= -0.05f && soleHigh <= 1.05f,
                    "clapping fan loses seat or foot contact phase " + crowdClapCaptured);
                ClapPhaseReport skinningSample = SampleClapSurface(fan, sourceIndex, phaseIndex, qaSide);
                crowdReport.clapPhases[crowdClapCaptured] = skinningSample;
                // The wrists must stay more than 0.025 apart in the thigh-defined direction, and
                // their mean height must be more than 0.02 above ChestHeight.
                CrowdCheck(signedSeparation > 0.025f && handAboveChest > 0.02f,
                    "clapping bones cross or remain below chest " + sourceIndex + "/" + phaseIndex);
                CrowdCheck(skinningSample.leftFingerUp > 0.8f && skinningSample.rightFingerUp > 0.8f,
                    "actual skinned fingers do not point up " + sourceIndex + "/" + phaseIndex);
                // palmGap stays +infinity when no left and right palm samples could be compared,
                // so that case fails here. Overlap of down to -0.003 is tolerated.
                CrowdCheck(!float.IsInfinity(skinningSample.palmGap) && skinningSample.palmGap >= -0.003f,
                    "actual palm surfaces overlap " + sourceIndex + "/" + phaseIndex
                    + " gap " + skinningSample.palmGap);
                CrowdCheck(skinningSample.seatSideClearance > 0.05f,
                    "deformed skin enters neighboring seat envelope " + sourceIndex + "/" + phaseIndex);
                // Only phase 0 (angle 0) requires the palms to come within 0.025, so this is the
                // one phase expected to be near contact.
                if (phaseIndex == 0)
                    CrowdCheck(skinningSample.palmGap <= 0.025f,
                        "actual palms do not approach contact " + sourceIndex);
                crowdReport.staticHiddenRenderers = Mathf.Max(crowdReport.staticHiddenRenderers,
                    arena.SetCrowdQaStaticHidden(true));
                arena.SetCrowdQaIsolatedFan(sourceIndex);
                CrowdCheck(arena.SetCrowdQaSeatSupportsVisible(sourceIndex) == 3,
                    "clap closeup seat supports missing");
                arena.RenderMeshyCrowdCloseup(sourceIndex);
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,
                    "crowd" + (sourceIndex + 1).ToString("00") + "-clap-" + phaseIndex.ToString("00") + ".png"));
                crowdClapCaptured++;
                return;
            }

            // In the full run, transitions are sampled once at 55 s, after the clap sweep finishes
            // at about 52.3 s. The method returns so that this expensive pass has a call to
            // itself.
            if (!crowdTransitionsSampled && realTime > 55f)
            {
                crowdTransitionsSampled = true;
                SampleClapTransitions();
                return;
            }

            // There are 218 captures every 0.08 s from 65 s. The first 144 cover 24 fans × 6
            // preset deltas; for example, capture 10 is fan 1, variant 4, delta 2.75, saved as
            // crowd02-transition-04. The remaining 74 are two 37-frame cycles at frame/12 s,
            // covering 0 to 3 s: captures 144–180 use fan 12 and 181–217 use fan 21. For example,
            // capture 150 is frame 6, delta 0.5, saved as crowd13-cycle-06.
            if (crowdTransitionCaptured < 218 && realTime > 65f + crowdTransitionCaptured * 0.08f)
            {
                int capture = crowdTransitionCaptured++;
                int id;
                float delta;
                string name;
                if (capture < 144)
                {
                    id = capture / 6;
                    int variant = capture % 6;
                    delta = new[] { 0.083333f, 0.25f, 0.65f, 2.35f, 2.75f, 3f }[variant];
                    name = "crowd" + (id + 1).ToString("00") + "-transition-" + variant.ToString("00");
                }
                else
                {
                    int frame = (capture - 144) % 37;
                    id = capture < 181 ? 12 : 21;
                    delta = frame / 12f;
                    name = "crowd" + (id + 1).ToString("00") + "-cycle-" + frame.ToString("00");
                }

                // The second argument uses the same delta × 7.5 + index × 0.37 formula as
                // SampleClapTransitions, so these frames show poses that the sampler also checked.
                arena.GetMeshyCrowdFan(id).ApplyClapQaMoment(delta, delta * 7.5f + id * 0.37f);
                arena.SetCrowdQaStaticHidden(true);
                arena.SetCrowdQaIsolatedFan(id);
                CrowdCheck(arena.SetCrowdQaSeatSupportsVisible(id) == 3,
                    "transition closeup seat supports missing");
                arena.RenderMeshyCrowdCloseup(id);
                ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory, name + ".png"));
            }
        }

        /// <summary>
        /// Loops over a fixed 24 fans. Each fan is stepped through frames -1 to 181 at 1/60 s,
        /// about 3.02 s in all. Per-frame motion steps feed the report, the pelvis and feet must
        /// stay pinned, skin is checked every sixth frame, and the report is stored in
        /// clapTransitions at the fan's index.
        /// </summary>
        void SampleClapTransitions()
        {
            for (int fanIndex = 0; fanIndex < 24; fanIndex++)
            {
                MeshyCrowdFan fan = arena.GetMeshyCrowdFan(fanIndex);
                ClapTransitionReport report = new ClapTransitionReport
                {
                    source = fan.SourceName,
                    minMaturePalmGap = 999f
                };
                float qaSide = Mathf.Sign(Vector3.Dot(fan.RightThighPosition - fan.LeftThighPosition, fan.transform.right));
                Vector3 previousLeftHand = Vector3.zero, previousRightHand = Vector3.zero;
                Vector3 previousLeftElbow = Vector3.zero, previousRightElbow = Vector3.zero;
                Quaternion previousLeftHandRotation = Quaternion.identity, previousRightHandRotation = Quaternion.identity;
                // Frame -1 only seeds the previous-pose variables, so the step measured at frame 0
                // compares against the pose at -1/60 s rather than against zero vectors.
                for (int frame = -1; frame <= 181; frame++)
                {
                    float delta = frame / 60f;
                    fan.ApplyClapQaMoment(delta, delta * 7.5f + fanIndex * 0.37f);
                    if (frame >= 0)
                    {
                        float handStep = Mathf.Max(Vector3.Distance(previousLeftHand, fan.LeftHandPosition),
                            Vector3.Distance(previousRightHand, fan.RightHandPosition));
                        float elbowStep = Mathf.Max(Vector3.Distance(previousLeftElbow, fan.LeftElbowPosition),
                            Vector3.Distance(previousRightElbow, fan.RightElbowPosition));
                        float angleStep = Mathf.Max(
                            Quaternion.Angle(previousLeftHandRotation, fan.LeftHandRotation),
                            Quaternion.Angle(previousRightHandRotation, fan.RightHandRotation));
                        // The frame indices are updated before the maxima, so they compare against
                        // the old maximum and record the first frame that strictly exceeds it.
                        if (handStep > report.maxHandStep)
                            report.maxHandStepAt = frame;
                        if (angleStep > report.maxHandAngleStep)
                            report.maxHandAngleAt = frame;
                        report.maxHandStep = Mathf.Max(report.maxHandStep, handStep);
                        report.maxElbowStep = Mathf.Max(report.maxElbowStep, elbowStep);
                        report.maxHandAngleStep = Mathf.Max(report.maxHandAngleStep, angleStep);
                        // Frames 0, 1, 180 and 181 are the clap's entry and exit. Their steps are
                        // checked against much tighter limits below: 0.0025 and 1 degree, instead
                        // of 0.05 and 15 degrees.
                        if (frame <= 1 || frame >= 180)
                        {
                            report.maxBoundaryHandStep = Mathf.Max(report.maxBoundaryHandStep, handStep);
                            report.maxBoundaryElbowStep = Mathf.Max(report.maxBoundaryElbowStep, elbowStep);
                            report.maxBoundaryHandAngle = Mathf.Max(report.maxBoundaryHandAngle, angleStep);
                        }
                    }

                    report.samples++;
                    // Every frame, including -1, must keep the pelvis and both feet within 0.001
                    // of the positions stored for that fan.
                    CrowdCheck(Vector3.Distance(fan.PelvisPosition, crowdPelvis[fanIndex]) < 0.001f
                        && Vector3.Distance(fan.LeftFootPosition, crowdLeftFoot[fanIndex]) < 0.001f
                        && Vector3.Distance(fan.RightFootPosition, crowdRightFoot[fanIndex]) < 0.001f,
                        "transition moves pelvis or feet " + fanIndex + "/" + frame);
                    // Skin is sampled at frames 0, 6, …, 180, which is 31 samples per fan. Each
                    // sample bakes every skinned mesh on the fan.
                    if (frame >= 0 && frame % 6 == 0)
                    {
                        SampleCrowdSoles(fan, out float leftMin, out float rightMin,
                            out float leftMax, out float soleLow, out float soleHigh);
                        CrowdCheck(Mathf.Abs(leftMax - (fan.SeatCenter.y + 0.0525f)) < 0.020f
                            && Mathf.Abs(leftMin - fan.FootSupportY) < 0.025f
                            && Mathf.Abs(rightMin - fan.FootSupportY) < 0.025f
                            && soleLow >= -0.05f && soleHigh <= 1.05f,
                            "transition skin loses seat or foot contact " + fanIndex + "/" + frame);
                        ClapPhaseReport skinSample = SampleClapSurface(fan, fanIndex, frame, qaSide);
                        CrowdCheck(skinSample.seatSideClearance > 0.05f,
                            "transition skin enters neighboring seat " + fanIndex + "/" + frame);
                        // Only poses between 0.7 s and 2.2 s count as mature. worstMaturePose is
                        // assigned before the minimum is updated, so it holds the sample with the
                        // smallest gap; the minimum starts at 999.
                        if (delta >= 0.7f && delta <= 2.2f)
                        {
                            if (skinSample.palmGap < report.minMaturePalmGap)
                                report.worstMaturePose = skinSample;
                            report.minMaturePalmGap = Mathf.Min(report.minMaturePalmGap, skinSample.palmGap);
                            CrowdCheck(!float.IsInfinity(skinSample.palmGap) && skinSample.palmGap >= -0.003f,
                                "mature temporal clap palms overlap " + fanIndex + "/" + frame
                                + " gap " + skinSample.palmGap);
                        }
                        report.skinSamples++;
                    }

                    previousLeftHand = fan.LeftHandPosition;
                    previousRightHand = fan.RightHandPosition;
                    previousLeftElbow = fan.LeftElbowPosition;
                    previousRightElbow = fan.RightElbowPosition;
                    previousLeftHandRotation = fan.LeftHandRotation;
                    previousRightHandRotation = fan.RightHandRotation;
                }

                CrowdCheck(report.maxHandStep < 0.05f && report.maxElbowStep < 0.05f
                    && report.maxHandAngleStep < 15f, "temporal clap jumps " + fanIndex);
                CrowdCheck(report.maxBoundaryHandStep < 0.0025f
                    && report.maxBoundaryElbowStep < 0.0025f && report.maxBoundaryHandAngle < 1f,
                    "clap entry or exit snaps " + fanIndex);

                // Phase 0 gives the reference wrist distance. qaFrame -8 to 8 then applies phases
                // from -1.0 to 1.0 in steps of 0.125, and frames that match that distance within
                // 0.0001 mark the hold. qaFrame 0 reapplies phase 0. The span is divided by 60, so
                // passing the 0.08–0.15 range needs a span of 5 to 9 frames; for example, -4 to 4
                // gives 8/60 ≈ 0.133.
                fan.ApplyClapQaPhase(0f);
                float touchingWristDistance = Vector3.Distance(fan.LeftHandPosition, fan.RightHandPosition);
                int firstTouch = 99, lastTouch = -99;
                for (int qaFrame = -8; qaFrame <= 8; qaFrame++)
                {
                    fan.ApplyClapQaPhase(qaFrame * 7.5f / 60f);
                    if (Mathf.Abs(Vector3.Distance(fan.LeftHandPosition, fan.RightHandPosition)
                        - touchingWristDistance) < 0.0001f)
                    {
                        firstTouch = Mathf.Min(firstTouch, qaFrame);
                        lastTouch = Mathf.Max(lastTouch, qaFrame);
                    }
                }

                report.closedHoldSeconds = (lastTouch - firstTouch) / 60f;
                CrowdCheck(report.closedHoldSeconds >= 0.08f && report.closedHoldSeconds <= 0.15f,
                    "clap has no brief closed hold " + fanIndex);

                crowdReport.clapTransitions[fanIndex] = report;
                fan.Advance(0f);
            }
        }

        /// <summary>
        /// Builds one ClapPhaseReport. Elbows, wrists and inner points are stored in fan-local
        /// space. palmGap starts at +infinity and can only shrink, through ComparePalmAt.
        /// </summary>
        ClapPhaseReport SampleClapSurface(MeshyCrowdFan fan, int source, int phase, float side)
        {
            ClapPhaseReport sample = new ClapPhaseReport
            {
                source = fan.SourceName,
                phase = phase,
                leftElbow = fan.transform.InverseTransformPoint(fan.LeftElbowPosition),
                rightElbow = fan.transform.InverseTransformPoint(fan.RightElbowPosition),
                leftWrist = fan.transform.InverseTransformPoint(fan.LeftHandPosition),
                rightWrist = fan.transform.InverseTransformPoint(fan.RightHandPosition),
                palmGap = float.PositiveInfinity
            };
            // acrossSeat points along the fan's right axis, multiplied by the thigh-derived side.
            // The left hand's inner extent is therefore its maximum projection and the right
            // hand's is its minimum, so projectedEnvelopeGap is positive when those extents do not
            // overlap.
            Vector3 acrossSeat = fan.transform.right * side;
            Vector3 leftPoint = Vector3.zero, rightPoint = Vector3.zero;
            float leftInner = float.NegativeInfinity;
            float rightInner = float.PositiveInfinity;
            System.Collections.Generic.List<Vector3> leftFingers = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<Vector3> rightFingers = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<PalmTriangle> leftPalm = new System.Collections.Generic.List<PalmTriangle>();
            System.Collections.Generic.List<PalmTriangle> rightPalm = new System.Collections.Generic.List<PalmTriangle>();
            // A triangle clipped by two planes has at most five vertices, so eight slots are
            // enough. The same two arrays are reused for every triangle.
            PalmVertex[] palmPolygon = new PalmVertex[8], palmScratch = new PalmVertex[8];
            float maximumAcross = 0f;
            // Finger-band limits are divided (per vertex) or multiplied (per triangle) by the
            // absolute x lossy scale, so 0.045–0.13 holds in the fan's unscaled units.
            float scale = Mathf.Abs(fan.transform.lossyScale.x);
            int triangleId = 0;
            Animator sourceAnimator = fan.GetComponent<Animator>();
            Transform leftHand = sourceAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
            Transform rightHand = sourceAnimator.GetBoneTransform(HumanBodyBones.RightHand);
            foreach (SkinnedMeshRenderer renderer in fan.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                Mesh mesh = new Mesh();
                renderer.BakeMesh(mesh, true);
                Vector3[] vertices = mesh.vertices;
                // Bone weights are read from sharedMesh by the baked vertex index, which relies on
                // baking preserving vertex order.
                BoneWeight[] skinning = renderer.sharedMesh.boneWeights;
                Vector3[] worldVertices = new Vector3[vertices.Length];
                bool[] leftHandWeight = new bool[vertices.Length];
                bool[] rightHandWeight = new bool[vertices.Length];
                int leftIndex = System.Array.IndexOf(renderer.bones, leftHand);
                int rightIndex = System.Array.IndexOf(renderer.bones, rightHand);
                for (int v = 0; v < vertices.Length; v++)
                {
                    Vector3 world = renderer.transform.TransformPoint(vertices[v]);
                    worldVertices[v] = world;
                    maximumAcross = Mathf.Max(maximumAcross,
                        Mathf.Abs(Vector3.Dot(world - fan.SeatCenter, fan.transform.right)));
                    BoneWeight weight = skinning[v];
                    float left = HandWeight(weight, leftIndex);
                    float right = HandWeight(weight, rightIndex);
                    // A vertex counts as a hand vertex when HandWeight for that bone index is
                    // above 0.5. Every such vertex feeds the finger-direction estimate, but only
                    // those 0.045–0.13 along the finger can become the inner point.
                    if (left > 0.5f)
                    {
                        leftHandWeight[v] = true;
                        leftFingers.Add(world - fan.LeftHandPosition);
                        float along = Vector3.Dot(world - fan.LeftHandPosition, fan.LeftFingerDirection) / scale;
                        if (along > 0.045f && along < 0.13f)
                        {
                            // leftPoint is updated before leftInner, so it keeps the vertex with
                            // the largest projection. The right side below mirrors this with the
                            // smallest projection.
                            if (Vector3.Dot(world, acrossSeat) > leftInner)
                                leftPoint = world;
                            leftInner = Mathf.Max(leftInner, Vector3.Dot(world, acrossSeat));
                        }
                    }
                    if (right > 0.5f)
                    {
                        rightHandWeight[v] = true;
                        rightFingers.Add(world - fan.RightHandPosition);
                        float along = Vector3.Dot(world - fan.RightHandPosition, fan.RightFingerDirection) / scale;
                        if (along > 0.045f && along < 0.13f)
                        {
                            if (Vector3.Dot(world, acrossSeat) < rightInner)
                                rightPoint = world;
                            rightInner = Mathf.Min(rightInner, Vector3.Dot(world, acrossSeat));
                        }
                    }
                }

                int[] triangles = mesh.triangles;
                for (int t = 0; t < triangles.Length; t += 3)
                {
                    int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                    // Only a triangle fully inside one hand's rigid influence
                    // may support the palm proof.
                    if (leftHandWeight[a] && leftHandWeight[b] && leftHandWeight[c])
                        AddPalmTriangles(leftPalm, worldVertices[a], worldVertices[b], worldVertices[c], fan.LeftHandPosition,
                            fan.LeftFingerDirection, fan.SeatCenter, acrossSeat, fan.transform.forward, scale,
                            triangleId, palmPolygon, palmScratch);
                    if (rightHandWeight[a] && rightHandWeight[b] && rightHandWeight[c])
                        AddPalmTriangles(rightPalm, worldVertices[a], worldVertices[b], worldVertices[c],
                            fan.RightHandPosition, fan.RightFingerDirection, fan.SeatCenter, acrossSeat,
                            fan.transform.forward, scale, triangleId, palmPolygon, palmScratch);
                    // triangleId keeps counting across renderers, so the palm triangle ids
                    // recorded in the report are unique within the fan.
                    triangleId++;
                }
                Object.Destroy(mesh);
            }

            // The caller requires both values to exceed 0.8.
            sample.leftFingerUp = PrincipalFingerUp(leftFingers);
            sample.rightFingerUp = PrincipalFingerUp(rightFingers);
            sample.projectedEnvelopeGap = rightInner - leftInner;
            sample.leftInnerPoint = fan.transform.InverseTransformPoint(leftPoint);
            sample.rightInnerPoint = fan.transform.InverseTransformPoint(rightPoint);
            // Every left palm triangle is paired with every right one, so the cost grows with the
            // product of the two counts.
            foreach (PalmTriangle left in leftPalm)
                foreach (PalmTriangle right in rightPalm)
                    ComparePalmTriangles(left, right, fan, acrossSeat, sample);

            // Other fans whose seat centres lie within 0.02 in height and in forward offset count
            // as same-row neighbours. Clearance is half the nearest lateral neighbour distance
            // minus the widest lateral reach of any baked vertex. For example, neighbours 0.6
            // apart with a widest vertex at 0.22 give 0.08. With no neighbour, the clearance stays
            // infinite.
            float seatSideDistance = float.PositiveInfinity;
            for (int other = 0; other < arena.MeshyCrowdFanCount; other++)
            {
                if (other == source) continue;
                Vector3 delta = arena.GetMeshyCrowdFan(other).SeatCenter - fan.SeatCenter;
                if (Mathf.Abs(delta.y) < 0.02f && Mathf.Abs(Vector3.Dot(delta, fan.transform.forward)) < 0.02f)
                    seatSideDistance = Mathf.Min(seatSideDistance, Mathf.Abs(Vector3.Dot(delta, fan.transform.right)));
            }
            sample.seatSideClearance = seatSideDistance * 0.5f - maximumAcross;
            return sample;
        }

        /// <summary>
        /// Converts three world vertices into palm space, clips them to heights of at least 0.045 ×
        /// scale and then at most 0.13 × scale, and fans the remaining polygon out from vertex 0.
        /// When fewer than three vertices survive, nothing is added.
        /// </summary>
        static void AddPalmTriangles(System.Collections.Generic.List<PalmTriangle> output,
            Vector3 a, Vector3 b, Vector3 c, Vector3 wrist, Vector3 finger,
            Vector3 seat, Vector3 across, Vector3 forward, float scale, int id,
            PalmVertex[] polygon, PalmVertex[] scratch)
        {
            polygon[0] = PalmPoint(a, wrist, finger, seat, across, forward);
            polygon[1] = PalmPoint(b, wrist, finger, seat, across, forward);
            polygon[2] = PalmPoint(c, wrist, finger, seat, across, forward);
            int count = ClipPalmPlane(polygon, 3, scratch, 0.045f * scale, true);
            count = ClipPalmPlane(scratch, count, polygon, 0.13f * scale, false);
            for (int triangle = 1; triangle < count - 1; triangle++)
                output.Add(new PalmTriangle(polygon[0], polygon[triangle], polygon[triangle + 1], id));
        }

        /// <summary>
        /// The point is (across, up, forward) relative to the seat centre. The height is the
        /// unscaled projection of the wrist offset onto the finger direction, which is why the clip
        /// limits are multiplied by scale.
        /// </summary>
        static PalmVertex PalmPoint(Vector3 world, Vector3 wrist, Vector3 finger,
            Vector3 seat, Vector3 across, Vector3 forward)
        {
            Vector3 local = world - seat;
            return new PalmVertex(new Vector3(
                Vector3.Dot(local, across), local.y, Vector3.Dot(local, forward)),
                Vector3.Dot(world - wrist, finger));
        }

        /// <summary>
        /// Clips a polygon against one height plane, emitting an interpolated vertex at each edge
        /// that crosses it. For example, with a lower limit of 0.05, a previous height of 0.03 and
        /// a current height of 0.07, factor 0.5 inserts the midpoint at height 0.05, and then the
        /// current vertex is kept. The division is safe because a change in inside state implies
        /// the two heights differ.
        /// </summary>
        static int ClipPalmPlane(PalmVertex[] input, int count, PalmVertex[] output,
            float limit, bool lower)
        {
            if (count == 0)
                return 0;
            int clippedCount = 0;
            PalmVertex previous = input[count - 1];
            bool previousInside = lower ? previous.height >= limit : previous.height <= limit;
            for (int i = 0; i < count; i++)
            {
                PalmVertex current = input[i];
                bool currentInside = lower ? current.height >= limit : current.height <= limit;
                if (currentInside != previousInside)
                {
                    float factor = (limit - previous.height) / (current.height - previous.height);
                    output[clippedCount++] = new PalmVertex(Vector3.LerpUnclamped(previous.point, current.point, factor), limit);
                }
                if (currentInside)
                    output[clippedCount++] = current;
                previous = current;
                previousInside = currentInside;
            }
            return clippedCount;
        }

        /// <summary>
        /// Pairs are skipped when their up/forward bounding ranges do not overlap. Otherwise the
        /// gap is probed at all six vertices and at every crossing of the nine edge pairs projected
        /// onto the (up, forward) plane.
        /// </summary>
        static void ComparePalmTriangles(PalmTriangle left, PalmTriangle right,
            MeshyCrowdFan fan, Vector3 across, ClapPhaseReport sample)
        {
            if (left.maxY < right.minY || right.maxY < left.minY
                || left.maxZ < right.minZ || right.maxZ < left.minZ)
                return;
            for (int i = 0; i < 3; i++)
            {
                Vector3 a = left.Vertex(i);
                Vector3 b = right.Vertex(i);
                ComparePalmAt(new Vector2(a.y, a.z), left, right, fan, across, sample);
                ComparePalmAt(new Vector2(b.y, b.z), left, right, fan, across, sample);
                Vector3 a2 = left.Vertex((i + 1) % 3);
                for (int j = 0; j < 3; j++)
                {
                    Vector3 b2 = right.Vertex((j + 1) % 3);
                    if (PalmEdgesCross(new Vector2(a.y, a.z), new Vector2(a2.y, a2.z),
                        new Vector2(right.Vertex(j).y, right.Vertex(j).z), new Vector2(b2.y, b2.z),
                        out Vector2 crossing))
                        ComparePalmAt(crossing, left, right, fan, across, sample);
                }
            }
        }

        /// <summary>
        /// TryPalmX gives each surface's across coordinate at an (up, forward) location. A negative
        /// right-minus-left gap means the left palm lies past the right one. Only a new minimum
        /// records the triangle ids and the shared point, which is rebuilt at the mean across
        /// position and stored in fan-local space.
        /// </summary>
        static void ComparePalmAt(Vector2 location, PalmTriangle left,
            PalmTriangle right, MeshyCrowdFan fan, Vector3 across, ClapPhaseReport sample)
        {
            if (!TryPalmX(left, location, out float leftX) || !TryPalmX(right, location, out float rightX))
                return;
            sample.comparablePalmSamples++;
            float gap = rightX - leftX;
            if (gap >= sample.palmGap)
                return;
            sample.palmGap = gap;
            sample.leftPalmTriangleId = left.id;
            sample.rightPalmTriangleId = right.id;
            Vector3 shared = fan.SeatCenter + across * ((leftX + rightX) * 0.5f)
                    + Vector3.up * location.x
                    + fan.transform.forward * location.y;
            sample.palmSharedPoint = fan.transform.InverseTransformPoint(shared);
        }
    }
}
