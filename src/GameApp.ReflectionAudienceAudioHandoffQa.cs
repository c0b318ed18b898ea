/*
 * Drives four scripted QA routines on the game app, each timed by realTime and writing screenshots
 * and a JSON report into captureDirectory. The reflection routine steps through timed stages,
 * changing one reflection input per stage and restoring a baseline at every stage change. The
 * audience routine samples crowd fan bones every 0.1 seconds and grades the drift. The audio
 * routine walks a fixed menu, match, pause and music timeline. The ball handoff routine needs
 * PrepareBallHandoffQA first, then runs staged throw and catch cases through UpdateBallHandoffQA,
 * and FinishBallHandoffQA grades the recorded samples.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using HD = UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Returns every reflection element to the baseline held in the original* fields. Every
        /// seam, LED and roof renderer and every light is enabled, whatever state it had before.
        /// Each stage change calls this first, so a stage only ever differs from baseline by its
        /// own change and changes never pile up.
        /// </summary>
        private void RestoreArenaReflectionQA()
        {
            foreach (var renderer in reflectionSeams) renderer.enabled = true;
            foreach (var renderer in reflectionLeds) renderer.enabled = true;
            foreach (var renderer in reflectionRoof) renderer.enabled = true;
            foreach (var light in reflectionLights) light.enabled = true;
            reflectionPlanar.weight = originalReflectionWeight;
            reflectionFloor.SetFloat("_ReceivesSSR", originalFloorSsr);
            // The _DISABLE_SSR keyword follows the saved flag, whatever value was restored to
            // _ReceivesSSR just above.
            if (originalFloorSsrKeyword) reflectionFloor.EnableKeyword("_DISABLE_SSR");
            else reflectionFloor.DisableKeyword("_DISABLE_SSR");
            // Only athlete mode revalidates the material, because only that mode rewrites
            // _ReceivesSSR and validates it when a stage begins.
            if (reflectionAthletes) HD.HDMaterial.ValidateMaterial(reflectionFloor);
            reflectionPlanar.settingsRaw.cameraSettings.culling.cullingMask = (LayerMask)originalPlanarMask;
            // Each dictionary entry pairs an athlete renderer with the layer it had. Restoring it
            // undoes the move to layer 10 that athlete stages make.
            foreach (var item in reflectionAthleteLayers)
                item.Key.gameObject.layer = item.Value;
            arena.GameCamera.GetComponent<HD.HDAdditionalCameraData>()
                .renderingPathCustomFrameSettings.SetEnabled(HD.FrameSettingsField.SSR, originalCameraSsr);
        }

        /// <summary>
        /// Renders live for the first 3 seconds, then passes a zero delta so the scene freezes and
        /// all stages capture the same frame. From then on the stage is floor((realTime - 3) / 4),
        /// capped at total, so each stage lasts 4 seconds.
        /// </summary>
        private void UpdateArenaReflectionQA(float dt)
        {
            arena.Render(simulation, realTime < 3f ? dt : 0f);
            if (realTime < 3f) return;
            // Worked example: realTime 12 gives floor(9 / 4) = 2. Athlete mode has total 4, so
            // stages run 0 to 4. Plain mode has total 7, so stages run 0 to 7. The stage equal to
            // total changes nothing and shows the restored baseline.
            int total = reflectionAthletes ? 4 : 7, stage = Mathf.Min(total, Mathf.FloorToInt((realTime - 3f) / 4f));
            if (stage != reflectionStage)
            {
                RestoreArenaReflectionQA();
                reflectionStage = stage;
                // Clearing the flag lets the new stage record exactly one entry once it has
                // settled.
                reflectionCaptured = false;
                // Athlete stages turn floor SSR on and move athletes to layer 10, then vary two
                // switches. Stages 1 and 3 turn camera SSR off. Stages 2 and 3 remove layer 10
                // from the planar mask, while stages 0 and 1 add it. The grid is 0 with both, 1
                // planar only, 2 SSR only and 3 neither.
                if (reflectionAthletes && stage < total)
                {
                    reflectionFloor.SetFloat("_ReceivesSSR", 1f);
                    HD.HDMaterial.ValidateMaterial(reflectionFloor);
                    foreach (var item in reflectionAthleteLayers)
                        item.Key.gameObject.layer = 10;
                    if (stage == 1 || stage == 3) arena.GameCamera.GetComponent<HD.HDAdditionalCameraData>()
                        .renderingPathCustomFrameSettings.SetEnabled(HD.FrameSettingsField.SSR, false);
                    // Layer 10 is bit 1 << 10, which is 1024, so the ternary clears or sets just
                    // that bit in the saved planar mask.
                    reflectionPlanar.settingsRaw.cameraSettings.culling.cullingMask =
                        (LayerMask)(stage == 2 || stage == 3
                            ? originalPlanarMask & ~(1 << 10) : originalPlanarMask | (1 << 10));
                }
                // Plain mode turns off one element per stage: 1 seams, 2 floor SSR (property and
                // keyword), 3 planar weight, 4 LEDs, 5 lights and 6 roof. Stages 0 and 7 change
                // nothing.
                if (!reflectionAthletes && stage == 1)
                    foreach (var renderer in reflectionSeams) renderer.enabled = false;
                if (!reflectionAthletes && stage == 2)
                {
                    reflectionFloor.SetFloat("_ReceivesSSR", 0f);
                    reflectionFloor.EnableKeyword("_DISABLE_SSR");
                }
                if (!reflectionAthletes && stage == 3) reflectionPlanar.weight = 0f;
                if (!reflectionAthletes && stage == 4)
                    foreach (var renderer in reflectionLeds) renderer.enabled = false;
                if (!reflectionAthletes && stage == 5)
                    foreach (var light in reflectionLights) light.enabled = false;
                if (!reflectionAthletes && stage == 6)
                    foreach (var renderer in reflectionRoof) renderer.enabled = false;
            }
            // Seconds since this stage began. At realTime 13 in stage 2 this is 13 - 11 = 2, so
            // the capture happens right then.
            float settled = realTime - (3f + stage * 4f);
            if (reflectionCaptured || settled < 2f) return;
            reflectionCaptured = true;
            var data = arena.GameCamera.GetComponent<HD.HDAdditionalCameraData>();
            // The state name is indexed by stage, and stage can equal total, so each state array
            // needs total + 1 names. The four *Enabled flags come from the stage number, not from
            // the renderers.
            reflectionReview.entries.Add(new ReflectionEntry {
                state = reflectionAthletes ? AthleteReflectionStates[stage] : ReflectionStates[stage],
                settledSeconds = settled,
                cameraPosition = arena.GameCamera.transform.position,
                cameraRotation = arena.GameCamera.transform.rotation,
                fieldOfView = arena.GameCamera.fieldOfView,
                aa = data.antialiasing.ToString(),
                planarWeight = reflectionPlanar.weight,
                floorSsr = reflectionFloor.GetFloat("_ReceivesSSR"),
                disableSsrKeyword = reflectionFloor.IsKeywordEnabled("_DISABLE_SSR"),
                baseMipCount = reflectionFloor
                    .GetTexture("_BaseColorMap").mipmapCount,
                maskMipCount = reflectionFloor
                    .GetTexture("_MaskMap").mipmapCount,
                seamsEnabled = reflectionAthletes || stage != 1,
                ceilingLedsEnabled = reflectionAthletes || stage != 4,
                whiteAreaLightsEnabled = reflectionAthletes || stage != 5,
                roofTrussesEnabled = reflectionAthletes || stage != 6,
                planarTextureReady = reflectionPlanar.realtimeTexture != null,
                athleteRendererCount = reflectionAthleteLayers.Count,
                athleteActorCount = arena.GetComponentsInChildren<
                    MeshyMatchAthlete>().Length,
                floorStencilGBuffer = reflectionFloor.GetInt("_StencilRefGBuffer"),
                planarMask = (int)reflectionPlanar.settingsRaw
                    .cameraSettings.culling.cullingMask,
                planarMultiplier = reflectionPlanar.multiplier,
                athleteLayerVisible = (arena.GameCamera.cullingMask &
                    (1 << 10)) != 0,
                cameraSsrOverride = data.renderingPathCustomFrameSettings
                    .IsEnabled(HD.FrameSettingsField.SSR)});
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,
                "reflection-" + (reflectionAthletes ? AthleteReflectionStates[stage]
                    : ReflectionStates[stage]) + ".png"));
            // Only the final restored stage grades the run. It expects one entry per stage, which
            // is total + 1, and floor SSR, keyword and planar weight back at their saved values.
            // The 2-second capture gate lets this run only once.
            if (stage != total) return;
            MeshyCheck(reflectionReview.entries.Count == total + 1 &&
                reflectionFloor.GetFloat("_ReceivesSSR") == originalFloorSsr &&
                reflectionFloor.IsKeywordEnabled("_DISABLE_SSR") ==
                originalFloorSsrKeyword &&
                reflectionPlanar.weight == originalReflectionWeight,
                "reflection settings not restored");
            reflectionReview.restored = true;
            File.WriteAllText(Path.Combine(captureDirectory, "reflection-review.json"),
                JsonUtility.ToJson(reflectionReview, true));
        }

        /// <summary>
        /// Does nothing unless -qaAudienceLive is given. The first call records each fan's foot,
        /// pelvis and left hand positions as a baseline. Later calls sample fan motion, take timed
        /// screenshots, and finally write and grade audience-live.json.
        /// </summary>
        private void UpdateAudienceLiveQA()
        {
            if (!HasArgument("-qaAudienceLive")) return;
            if (audienceLiveReport == null)
            {
                audienceLiveReport = new AudienceLiveReport();
                int fans = arena.MeshyCrowdFanCount;
                audienceLiveReport.fans = fans;
                // Feet are stored two per fan: the left foot at i * 2 and the right foot at i * 2
                // + 1.
                audienceFeet = new Vector3[fans * 2];
                audiencePelvis = new Vector3[fans];
                audienceHands = new Vector3[fans];
                // The feet and pelvis baselines are never refreshed, so their drift is measured
                // against this first frame. The hand entries are overwritten at each sample, so
                // hand distance is a per-sample step.
                for (int i = 0; i < fans; i++)
                {
                    var fan = arena.GetMeshyCrowdFan(i);
                    audienceFeet[i * 2] = fan.LeftFootPosition;
                    audienceFeet[i * 2 + 1] = fan.RightFootPosition;
                    audiencePelvis[i] = fan.PelvisPosition;
                    audienceHands[i] = fan.LeftHandPosition;
                    audienceLiveReport.sources.Add(fan.SourceName);
                }
                // The quiet fixture injures every player and leaves the ball ownerless, still and
                // locked, so the crowd animates without play. The report later requires zero goals
                // in this case.
                if (HasArgument("-qaAudienceQuiet"))
                {
                    foreach (var player in simulation.Players)
                    {
                        player.Health = 0;
                        player.Action = PlayerAction.Injured;
                        player.Recovery = 60;
                        player.Velocity = Vector2.zero;
                    }
                    simulation.Ball.Owner = -1;
                    simulation.Ball.Position = Vector2.zero;
                    simulation.Ball.Velocity = Vector2.zero;
                    simulation.Ball.PickupLock = simulation.Ball.DeviceLock = 60;
                }
            }
            // One sample is taken every 0.1 seconds of realTime, so reaching the 100-sample pass
            // bar takes about 10 seconds.
            if (realTime >= audienceSampleTime)
            {
                audienceSampleTime = realTime + 0.1f;
                audienceLiveReport.samples++;
                int moving = 0, visibleMoving = 0;
                for (int i = 0; i < arena.MeshyCrowdFanCount; i++)
                {
                    var fan = arena.GetMeshyCrowdFan(i);
                    float hand = Vector3.Distance(
                        audienceHands[i], fan.LeftHandPosition);
                    // A fan counts as moving when its left hand moved more than 0.02 since the
                    // previous sample. It counts as visible and moving if its first child
                    // SkinnedMeshRenderer is also visible to some camera.
                    if (hand > 0.02f) moving++;
                    if (hand > 0.02f && fan.GetComponentInChildren<
                        SkinnedMeshRenderer>().isVisible) visibleMoving++;
                    audienceLiveReport.maxHandStep = Mathf.Max(
                        audienceLiveReport.maxHandStep, hand);
                    audienceLiveReport.maxFootDrift = Mathf.Max(
                        new[] { audienceLiveReport.maxFootDrift,
                        Vector3.Distance(audienceFeet[i * 2],
                            fan.LeftFootPosition), Vector3.Distance(
                        audienceFeet[i * 2 + 1], fan.RightFootPosition) });
                    audienceLiveReport.maxPelvisDrift = Mathf.Max(
                        audienceLiveReport.maxPelvisDrift,
                        Vector3.Distance(audiencePelvis[i],
                            fan.PelvisPosition));
                    audienceHands[i] = fan.LeftHandPosition;
                }
                // The counts are peaks over all samples. visibleMotionSamples counts the samples
                // that saw at least one visible mover.
                audienceLiveReport.maxMovingFans = Mathf.Max(
                    audienceLiveReport.maxMovingFans, moving);
                audienceLiveReport.maxVisibleMovingFans = Mathf.Max(
                    audienceLiveReport.maxVisibleMovingFans, visibleMoving);
                if (visibleMoving > 0) audienceLiveReport.visibleMotionSamples++;
            }
            // The screenshots come in pairs 0.35 seconds apart. At most one is taken per call, so
            // missed times catch up one per frame.
            var captures = new[] { 5f, 5.35f, 11f, 11.35f, 17f, 17.35f };
            if (audienceCapture < captures.Length && realTime >= captures[audienceCapture])
            {
                ScreenCapture.CaptureScreenshot(Path.Combine(
                    captureDirectory, "audience-" + audienceCapture + ".png"));
                audienceCapture++;
            }
            // Finalizes once, 0.2 seconds before qaDuration. The written flag stops any repeat.
            if (realTime < qaDuration - 0.2f || audienceLiveReport.written) return;
            audienceLiveReport.quietFixture = HasArgument("-qaAudienceQuiet");
            audienceLiveReport.goals = eventCounts[(int)MatchEventKind.Goal];
            audienceLiveReport.uniqueSources = new HashSet<string>(
                audienceLiveReport.sources).Count;
            audienceLiveReport.captures = audienceCapture;
            // Passing needs all of these: 192 fans from 24 distinct sources, at least 100 samples,
            // feet and pelvis within 0.001 of their first-frame positions, at least two visible
            // movers in some sample, and no goals when quiet.
            audienceLiveReport.passed = audienceLiveReport.fans == 192 &&
                audienceLiveReport.uniqueSources == 24 && audienceLiveReport.samples >= 100 &&
                audienceLiveReport.maxFootDrift < 0.001f &&
                audienceLiveReport.maxPelvisDrift < 0.001f &&
                audienceLiveReport.maxVisibleMovingFans >= 2 &&
                (!audienceLiveReport.quietFixture || audienceLiveReport.goals == 0);
            audienceLiveReport.written = true;
            File.WriteAllText(Path.Combine(captureDirectory, "audience-live.json"),
                JsonUtility.ToJson(audienceLiveReport, true));
            if (!audienceLiveReport.passed) Debug.LogError("STEEL_AUDIENCE_LIVE_FAILED");
        }

        /// <summary>
        /// Adds to the pass or fail tally and logs a tagged line with the check name. Failures are
        /// logged as errors.
        /// </summary>
        private void AudioContextCheck(bool passed, string name)
        {
            if (passed)
            {
                audioContextReport.passed++;
                Debug.Log("STEEL_AUDIO_CONTEXT_OK " + name);
                return;
            }
            audioContextReport.failed++;
            Debug.LogError("STEEL_AUDIO_CONTEXT_FAILED " + name);
        }

        /// <summary>
        /// Runs a timeline that moves at most one stage per call, and each stage waits for its
        /// realTime mark. At 1 s it checks the menu, at 8 s it begins the match, at 17 s it plays a
        /// goal cheer and at 18 s it pauses. Then it resumes at 26 s, cheers at 33 s, returns home
        /// at 34 s, and turns music on at 37 s and off at 40 s. Each time is stored as
        /// audioCapture.RecordedSeconds, so it lines up with the recording.
        /// </summary>
        private void UpdateAudioContextQA()
        {
            if (audioContextStage == 0 && realTime >= 1f)
            {
                AudioContextCheck(menu.activeSelf && paused, "Initial home menu");
                audioContextStage++;
            }
            else if (audioContextStage == 1 && realTime >= 8f)
            {
                BeginMatch();
                audioContextReport.matchAt = audioCapture.RecordedSeconds;
                AudioContextCheck(!paused && hud.activeSelf, "Live match begins");
                audioContextStage++;
            }
            else if (audioContextStage == 2 && realTime >= 17f)
            {
                // The goal sound is played straight through sound, not through the simulation, and
                // one second before the pause so the pause lands during the cheer.
                sound.Play(new MatchEvent(MatchEventKind.Goal, Vector2.zero));
                audioContextStage++;
            }
            else if (audioContextStage == 3 && realTime >= 18f)
            {
                TogglePause();
                audioContextReport.pauseAt = audioCapture.RecordedSeconds;
                AudioContextCheck(paused && pause.activeSelf, "Pause after cheer");
                audioContextStage++;
            }
            else if (audioContextStage == 4 && realTime >= 26f)
            {
                TogglePause();
                audioContextReport.resumeAt = audioCapture.RecordedSeconds;
                AudioContextCheck(!paused && !pause.activeSelf, "Resume same match");
                audioContextStage++;
            }
            else if (audioContextStage == 5 && realTime >= 33f)
            {
                sound.Play(new MatchEvent(MatchEventKind.Goal, Vector2.zero));
                audioContextStage++;
            }
            else if (audioContextStage == 6 && realTime >= 34f)
            {
                // Returning home one second after the second cheer tests menu, pause and HUD state
                // while that cheer is still playing.
                ShowMenu();
                audioContextReport.returnHomeAt = audioCapture.RecordedSeconds;
                AudioContextCheck(menu.activeSelf && paused && !hud.activeSelf,
                    "Return home during cheer");
                audioContextStage++;
            }
            else if (audioContextStage == 7 && realTime >= 37f)
            {
                sound.SetMusic(true);
                audioContextReport.musicOnAt = audioCapture.RecordedSeconds;
                audioContextStage++;
            }
            else if (audioContextStage == 8 && realTime >= 40f)
            {
                sound.SetMusic(false);
                audioContextReport.musicOffAt = audioCapture.RecordedSeconds;
                audioContextStage++;
            }
            // At 45 s the report is written once. Stage 9 means all nine timed steps fired, even
            // if some fired late.
            if (realTime < 45f || audioContextReport.written) return;
            AudioContextCheck(audioContextStage == 9,
                "All audio context transitions completed");
            audioContextReport.written = true;
            audioContextReport.nativeInputTested = false;
            Directory.CreateDirectory(captureDirectory);
            File.WriteAllText(Path.Combine(captureDirectory,
                "audio-context-report.json"),
                JsonUtility.ToJson(audioContextReport, true));
        }
        /// <summary>
        /// Steps per case: 60 for plain cases and 120 for chain cases. In AI chain runs, cases from
        /// index 9 on use 45.
        /// </summary>
        private int HandoffSteps => !handoffChainAI || handoffCase < 9 ? (!handoffChain ? 60 : 120) : 45;
        /// <summary>
        /// The flags nest: -qaBallHandoffChainAll only counts with Chain, and AI only with
        /// ChainAll. The fixture transforms are found by name under the arena. The 18 players'
        /// character ids are saved so each case and FinishBallHandoffQA can put them back.
        /// UpdateBallHandoffQA starts the first case only while handoffCase is negative.
        /// </summary>
        private void PrepareBallHandoffQA()
        {
            qaBallHandoff = true;
            handoffChain = HasArgument("-qaBallHandoffChain");
            handoffChainAll = handoffChain && HasArgument("-qaBallHandoffChainAll");
            handoffChainAI = handoffChainAll && HasArgument("-qaBallHandoffChainAI");
            handoffBall = arena.transform.Find("Flux ball");
            handoffLocator = arena.transform.Find("Ball contrast locator");
            handoffSelection = arena.transform.Find("Selected athlete");
            for (int i = 0; i < 18; i++) handoffOriginalIds[i] = simulation.Players[i].CharacterId;
            // Expected cases: 12 for AI chain, 9 for chain-all, 3 for chain, 5 for pilot, and 20
            // otherwise.
            handoffReport.expectedCases = handoffChainAI ? 12 : handoffChainAll ? 9 :
                handoffChain ? 3 : HasArgument("-qaBallHandoffPilot") ? 5 : 20;
            hud.SetActive(true);
        }
        /// <summary>
        /// Starts the next case. It restarts the match and ticks up to 240 simulation steps until
        /// the phase is Playing, then stages a carrier, a receiver and the ball.
        /// </summary>
        private void StartHandoffCase()
        {
            handoffCase++; handoffStep = 0; simulation.StartMatch(1);
            for (int i = 0; i < 240 && simulation.Phase != MatchPhase.Playing; i++)
                simulation.Tick(SimulationStep, default);
            // Chain cases use scenario 20 + case. Pilot runs pick 0, 6, 10, 18 and 19 in turn.
            // Otherwise the case index is the scenario, from 0 to 19.
            int scenario = handoffChain ? 20 + handoffCase : HasArgument("-qaBallHandoffPilot") ?
                (new[] { 0, 6, 10, 18, 19 })[handoffCase] : handoffCase;
            // Scenarios 9 to 17 use team 1. The source is scenario % 9 below 18, 6 for scenario 18
            // and 8 for 19, while chain modes take it from the case index or {0, 1, 6}. Example:
            // plain case 12 gives team 1, source 3, carrier 10 and receiver 11.
            int team = scenario >= 9 && scenario < 18 ? 1 : 0, source = handoffChainAll ?
                (handoffCase < 9 ? handoffCase : (new[] { 0, 1, 6 })[handoffCase - 9]) :
                handoffChain ? (new[] { 0, 1, 6 })[handoffCase] :
                (scenario < 18 ? scenario % 9 : scenario == 18 ? 6 : 8);
            int carrier = team == 0 ? 1 : 10, receiver = team == 0 ? 2 : 11;
            // In AI chain cases from index 9, the receiver becomes player 10, so the carrier
            // throws to a player of the other team.
            if (handoffChainAI && handoffCase >= 9) receiver = 10;
            // Team 0 starts at (0, -3) facing up and team 1 at (0, -9) facing down. The receiver
            // stands 3 units ahead, at (0, 0) or (0, -12).
            Vector2 carrierPos = new Vector2(0, team == 0 ? -3 : -9),
                direction = team == 0 ? Vector2.up : Vector2.down;
            // Every player is parked at x = ±10 on a 4-unit row by role, stunned with recovery 20,
            // with its saved character restored. Only the players set up below can act at first.
            foreach (var player in simulation.Players)
            {
                player.Position = new Vector2(player.Team == 0 ? -10 : 10, (player.Role - 4) * 4);
                player.Velocity = Vector2.zero; player.Facing = direction;
                player.Action = PlayerAction.Stunned; player.ActionTime = 0; player.Recovery = 20;
                player.Health = 100; player.HasBall = false; player.IsKeeper = false;
                player.CharacterId = handoffOriginalIds[player.Id];
            }
            var carrierPlayer = simulation.Players[carrier];
            carrierPlayer.Position = carrierPos; carrierPlayer.CharacterId = HandoffSources[source];
            carrierPlayer.Action = PlayerAction.Idle; carrierPlayer.Recovery = 0;
            // Scenario 19 leaves the carrier empty-handed. The ball is loose 0.7 units behind it,
            // rising at 8 units per second from height 1.1 with the high flag set, to test an air
            // catch.
            carrierPlayer.HasBall = scenario != 19;
            var receiverPlayer = simulation.Players[receiver];
            receiverPlayer.Position = carrierPos + direction * 3;
            receiverPlayer.Action = PlayerAction.Idle; receiverPlayer.Recovery = handoffChain ? 0 : 10;
            if (handoffChain) receiverPlayer.CharacterId = HandoffSources[source];
            // Team 1 cases also place player 5 idle, 8 units to the right of the carrier.
            if (team == 1)
            {
                simulation.Players[5].Position = carrierPos + Vector2.right * 8;
                simulation.Players[5].Action = PlayerAction.Idle; simulation.Players[5].Recovery = 10;
            }
            simulation.Ball.Owner = scenario == 19 ? -1 : carrier;
            simulation.Ball.Position = scenario == 19 ? carrierPos + Vector2.down * .7f :
                carrierPos + direction * .43f;
            simulation.Ball.Velocity = scenario == 19 ? Vector2.up * 8 : Vector2.zero;
            simulation.Ball.Height = scenario == 19 ? 1.1f : 1.05f;
            simulation.Ball.High = scenario == 19; simulation.Ball.FlightTime = scenario == 19 ? .1f : 0;
            simulation.Ball.FlightDuration = 0.75f; simulation.Ball.Charge = 0;
            simulation.Ball.PickupLock = simulation.Ball.DeviceLock = 0;
            arena.SetShowcase(false);
            // Interpolation is reset so the first render does not blend from the previous case's
            // final state.
            arena.ResetInterpolation(simulation); arena.Render(simulation, 0);
            // A 1-second settle follows. The previous-sample fields are seeded so the first real
            // sample compares against the staged scene.
            handoffSettleUntil = realTime + 1f; handoffPreviousBall = handoffBall.position;
            handoffPreviousOwner = simulation.Ball.Owner; handoffPreviousSelection = simulation.ActivePlayer;
            handoffPreviousAction = (int)carrierPlayer.Action;
            handoffReport.cases.Add(new HandoffCase { scenario = scenario, source = HandoffSources[source], team = team, receiver = receiver, receiverTeam = receiverPlayer.Team });
        }
        /// <summary>
        /// Renders freely for 3 seconds, then starts the first case. Each case holds still while it
        /// settles and then advances one fixed simulation step per call, recording a sample. After
        /// HandoffSteps steps it starts the next case or just keeps rendering.
        /// </summary>
        private void UpdateBallHandoffQA(float dt)
        {
            if (realTime < 3f) { arena.Render(simulation, dt); return; }
            if (handoffCase < 0) StartHandoffCase();
            // During settle the ball position keeps refreshing, so the first sample's jump is
            // measured from the settled pose.
            if (realTime < handoffSettleUntil) { arena.Render(simulation, 0); handoffPreviousBall = handoffBall.position; return; }
            if (handoffStep >= HandoffSteps)
            {
                if (handoffCase + 1 < handoffReport.expectedCases) { StartHandoffCase(); return; }
                arena.Render(simulation, 0); return;
            }
            var record = handoffReport.cases[handoffCase];
            int carrier = record.team == 0 ? 1 : 10;
            var carrierActor = simulation.Players[carrier];
            Vector2 direction = record.team == 0 ? Vector2.up : Vector2.down;
            var receiver = simulation.Players[record.receiver];
            // A jump press only happens in chain cases, when the receiver is the active player,
            // the ball is loose and high, the receiver has recovered and the ball is within 1.6
            // units.
            bool jump = handoffChain && simulation.ActivePlayer == receiver.Id &&
                simulation.Ball.Owner < 0 && simulation.Ball.High &&
                receiver.Recovery <= 0 && Vector2.Distance(receiver.Position, simulation.Ball.Position) < 1.6f;
            var previousPosition = simulation.Ball.Position; float previousHeight = simulation.Ball.Height;
            int previousOwner = simulation.Ball.Owner;
            // Held stays true on every step for chain cases and scenario 18. Scenario 19 never
            // sends a move direction.
            arena.CaptureSimulationStep(simulation);
            // Pressing on step 0 starts the throw, and chain cases stop moving after step 7.
            simulation.Tick(SimulationStep, new PlayerCommand { Pressed = handoffStep == 0 || jump, Held = handoffChain || record.scenario == 18,
                Move = handoffChain && handoffStep >= 7 || record.scenario == 19 ? Vector2.zero : direction });
            simulationSteps++;
            // The throw and catch events counted here are what FinishBallHandoffQA grades. Each
            // event is also passed to the arena.
            foreach (var item in simulation.Events)
            {
                if (item.Kind == MatchEventKind.Throw) record.throws++;
                if (item.Kind == MatchEventKind.Catch) record.catches++;
                arena.HandleEvent(item);
            }
            float renderAlpha = HasArgument("-qaBallHandoffHalfAlpha") ? .5f : 1f;
            arena.Render(simulation, SimulationStep, renderAlpha); UpdateHUD(SimulationStep);
            handoffStep++;
            // Rebuilds the ball's expected position. When the owner is unchanged and the ball
            // moved less than 2 units (squared length under 4), it blends old and new by
            // renderAlpha. For example, at alpha 0.5, a move from (0,0) to (0,1) gives (0,0.5).
            // Otherwise it uses the new position as is.
            var rendered = simulation.Ball.Position; float renderedHeight = simulation.Ball.Height;
            if (previousOwner == simulation.Ball.Owner && (rendered - previousPosition).sqrMagnitude < 4f)
            { rendered = Vector2.Lerp(previousPosition, rendered, renderAlpha); renderedHeight = Mathf.Lerp(previousHeight, renderedHeight, renderAlpha); }
            // The height gets 0.22 added, with 0.23 as the floor. A height of 1.05 gives y = 1.27.
            Vector3 raw = new Vector3(rendered.x,
                Mathf.Max(.23f, renderedHeight + .22f), rendered.y);
            // While the ball is owned, the expected point is the owner's right hand during a Throw
            // action and its catch position otherwise.
            if (simulation.Ball.Owner >= 0 && arena.TryGetMeshyActor(
                simulation.Ball.Owner, out var owner)) raw = simulation.Players[
                    simulation.Ball.Owner].Action == PlayerAction.Throw
                    ? owner.RightHandPosition : owner.CatchPosition;
            var camera = arena.GameCamera;
            var ballScreen = camera.WorldToScreenPoint(handoffBall.position);
            bool ownerChanged = handoffPreviousOwner != simulation.Ball.Owner;
            // jumpMeters is the world distance the ball object moved since the previous step.
            // rawError is its distance from the expected point. screenJump and locatorError are
            // screen-space distances.
            var sample = new HandoffSample { step = handoffStep, owner = simulation.Ball.Owner,
                receiverAction = (int)receiver.Action, receiverActionTime = receiver.ActionTime,
                receiverRecovery = receiver.Recovery, receiverPosition = receiver.Position,
                jumpPressed = jump, previousOwner = handoffPreviousOwner,
                active = simulation.ActivePlayer, previousActive = handoffPreviousSelection,
                carrierAction = (int)carrierActor.Action, previousCarrierAction = handoffPreviousAction,
                rendered = handoffBall.position, raw = raw, simulation = simulation.Ball.Position,
                height = simulation.Ball.Height, velocity = simulation.Ball.Velocity,
                high = simulation.Ball.High, renderAlpha = renderAlpha,
                jumpMeters = Vector3.Distance(handoffPreviousBall, handoffBall.position),
                rawError = Vector3.Distance(raw, handoffBall.position),
                screenJump = Vector2.Distance(camera.WorldToScreenPoint(
                    handoffPreviousBall), ballScreen),
                locatorError = Vector2.Distance(camera.WorldToScreenPoint(
                    handoffLocator.position), ballScreen),
                cameraPosition = camera.transform.position,
                cameraRotation = camera.transform.rotation, ballScreen = ballScreen,
                selectionPosition = handoffSelection.position,
                aa = camera.GetComponent<HD.HDAdditionalCameraData>().antialiasing.ToString() };
            // Selection error is measured in the XZ plane only. It stays at its default when the
            // active player has no actor.
            if (arena.TryGetMeshyActor(simulation.ActivePlayer, out var selected))
                sample.selectionError = Vector2.Distance(
                    new Vector2(handoffSelection.position.x, handoffSelection.position.z),
                    new Vector2(selected.transform.position.x, selected.transform.position.z));
            record.samples.Add(sample);
            MeshyCheck(sample.locatorError < 0.01f && sample.aa == "TemporalAntialiasing",
                "handoff locator/normal camera regression");
            MeshyCheck(sample.selectionError < 0.001f,
                "selection ring detached from actual active athlete");
            // When ownership changes and -qaBallHandoffPause is set, three zero-delta renders must
            // leave the ball within 0.001.
            if (ownerChanged && HasArgument("-qaBallHandoffPause"))
            {
                var before = handoffBall.position;
                for (int i = 0; i < 3; i++) arena.Render(simulation, 0);
                sample.pausedDrift = Vector3.Distance(before, handoffBall.position);
                MeshyCheck(sample.pausedDrift < 0.001f,
                    "ball transfer moves while paused");
            }
            // Extra captures happen at steps 3 to 24, and also 25 to 60 in chain cases, but never
            // in chain-all runs. Steps 1, 7, 45, the final step and every owner change are
            // captured unless captures are off.
            bool capture = !handoffChainAll && (handoffStep >= 3 && handoffStep <= 24 ||
                handoffChain && handoffStep >= 25 && handoffStep <= 60);
            if (!qaNoCaptures && (handoffStep == 1 || handoffStep == 7 || handoffStep == 45 ||
                handoffStep == HandoffSteps || ownerChanged || capture))
                ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "handoff-"
                + record.scenario + "-" + handoffStep + ".png"));
            handoffPreviousBall = handoffBall.position;
            handoffPreviousOwner = simulation.Ball.Owner;
            handoffPreviousSelection = simulation.ActivePlayer;
            handoffPreviousAction = (int)carrierActor.Action;
            // The report is rewritten at the end of each case, so the file always holds every
            // finished case.
            if (handoffStep == HandoffSteps)
                File.WriteAllText(Path.Combine(captureDirectory, "ball-handoff.json"),
                    JsonUtility.ToJson(handoffReport, true));
        }
        /// <summary>
        /// Grades the finished run. It checks the case count and final step, then applies
        /// per-scenario rules, then puts back the players' saved characters and writes the final
        /// report.
        /// </summary>
        private void FinishBallHandoffQA()
        {
            MeshyCheck(handoffReport.cases.Count == handoffReport.expectedCases &&
                handoffStep == HandoffSteps, "incomplete real handoff fixture");
            foreach (var item in handoffReport.cases)
            {
                // Scenario 19 starts with a loose ball, so it needs a catch. Every other scenario
                // needs a throw, and scenarios below 18 also need a catch.
                MeshyCheck(item.scenario == 19 ? item.catches > 0 : item.throws > 0,
                    "missing actual throw/catch event " + item.scenario);
                if (item.scenario < 18) MeshyCheck(item.catches > 0,
                    "missing real ground catch " + item.scenario);
                // A high release is a sample where the ball went from owned to loose with the high
                // flag set.
                if (item.scenario == 18) MeshyCheck(item.samples.Exists(s =>
                    s.owner < 0 && s.previousOwner >= 0 && s.high),
                    "missing actual high release");
                // The air catch needs a sample where the ball went from loose to owned while the
                // carrier-slot player was jumping and the ball was above 0.8.
                if (item.scenario == 19) MeshyCheck(item.samples.Exists(s =>
                    s.owner >= 0 && s.previousOwner < 0 && s.carrierAction == (int)PlayerAction.Jump
                    && s.height > .8f), "missing actual jumping air catch");
                if (handoffChain)
                {
                    MeshyCheck(item.throws == 1 && item.catches == 1,
                        "chain requires exactly one actual throw and catch");
                    MeshyCheck(item.samples.Exists(s => s.owner < 0 && s.previousOwner >= 0 && s.high),
                        "chain missing high release");
                    MeshyCheck(item.samples.Exists(s => s.owner == item.receiver && s.previousOwner < 0 &&
                        s.receiverAction == (int)PlayerAction.Jump), "chain missing receiver jumping catch");
                    // The last sample must show the receiver holding the ball and no longer
                    // jumping, which means it landed with it.
                    MeshyCheck(item.samples[item.samples.Count - 1].owner == item.receiver &&
                        item.samples[item.samples.Count - 1].receiverAction != (int)PlayerAction.Jump,
                        "chain missing landed receiver holding ball");
                }
                if (HasArgument("-qaBallHandoffAccept"))
                {
                    if (handoffChain)
                    {
                        // On the first step after the receiver's jump ends, the ball may move at
                        // most 0.1.
                        for (int i = 1; i < item.samples.Count; i++)
                            if (item.samples[i - 1].receiverAction == (int)PlayerAction.Jump &&
                                item.samples[i].receiverAction != (int)PlayerAction.Jump)
                                MeshyCheck(item.samples[i].jumpMeters <= 0.1f,
                                    "abrupt landed hand target " + item.scenario);
                    }
                    // Starting at -10 keeps the early steps out of the window until a release
                    // happens. Any owner change, or the carrier entering Throw, opens a six-step
                    // window with at most 0.55 movement per step. A release at step 12 checks
                    // steps 12 to 17.
                    int releaseStep = -10;
                    foreach (var sample in item.samples)
                    {
                        if (sample.owner != sample.previousOwner || (sample.carrierAction ==
                            (int)PlayerAction.Throw && sample.previousCarrierAction != (int)PlayerAction.Throw))
                            releaseStep = sample.step;
                        if (sample.step - releaseStep < 6)
                            MeshyCheck(sample.jumpMeters <= .55f, "large rendered transfer jump "
                                + item.scenario + "/" + sample.step);
                    }
                    MeshyCheck(item.samples[item.samples.Count - 1].rawError < .001f,
                        "transfer does not settle to exact ball/hand target");
                }
            }
            for (int i = 0; i < 18; i++) simulation.Players[i].CharacterId = handoffOriginalIds[i];
            // Failures are copied from meshyReport, so the file also counts checks that failed
            // outside this routine.
            handoffReport.complete = handoffReport.cases.Count == handoffReport.expectedCases && handoffStep == HandoffSteps;
            handoffReport.failures = meshyReport.failures;
            File.WriteAllText(Path.Combine(captureDirectory, "ball-handoff.json"), JsonUtility.ToJson(handoffReport, true));
        }
    }
}
