/*
 * Runs scripted visual checks for the partial GameApp. Each frame, the update dispatches to
 * whichever QA mode flag is set. If none is set, it runs a nine-stage action fixture: it poses
 * simulation players, renders them through the arena, verifies that rendering left the simulation
 * untouched, samples rigged actors' bones and materials, and captures a screenshot per stage. The
 * medic fixture must be prepared before it is updated. Preparation creates a reusable bake mesh
 * and collects stretcher beds. Each update stages one injured player per team, measures baked
 * skinned vertices against that player's bed, and finishing grades every player and writes a JSON
 * report. The report objects and cached bone, skin and bed arrays are fields shared across frames,
 * so their values build up until the matching Finish call reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Per-frame driver. The first set QA flag wins and returns at once, so only one fixture
        /// runs per frame. Otherwise the default action fixture advances on realTime, with a
        /// three-second warm-up before any stage begins.
        /// </summary>
        private void UpdateMeshyMatchQA(float dt)
        {
            if (qaPrediction) { UpdatePredictionQA(dt); return; }
            if (qaAggression) { UpdateAggressionQA(dt); return; }
            if (qaContactSkills) { UpdateContactSkillsQA(dt); return; }
            if (qaMultiplierPassage) { UpdateMultiplierPassageQA(dt); return; }
            if (qaMultiplierContest) { UpdateMultiplierContestQA(dt); return; }
            if (qaStarCycle) { UpdateStarCycleQA(dt); return; }
            if (qaArenaFeedback) { UpdateArenaFeedbackQA(dt); return; }
            if (qaUserFeedback) { UpdateUserFeedbackQA(dt); return; }
            if (qaKeeperShots) { UpdateKeeperShotsQA(dt); return; }
            if (qaTackleChain) { UpdateTackleChainQA(dt); return; }
            if (qaBallHandoff) { UpdateBallHandoffQA(dt); return; }
            if (qaBallReadability) { UpdateBallReadabilityQA(dt); return; }
            if (qaArenaReflection) { UpdateArenaReflectionQA(dt); return; }
            if (qaMeshyPortraitExport) { UpdateMeshyPortraitQA(dt); return; }
            if (qaMeshyManager) { UpdateMeshyManagerQA(dt); return; }
            if (qaMeshyMedic) { UpdateMeshyMedicQA(dt); return; }
            if (qaMeshyFeet) { UpdateMeshyFeetQA(dt); return; }
            if (qaMeshySurface) { UpdateMeshySurfaceQA(dt); return; }
            // During the warm-up the scene is only drawn with zero dt. No stage is entered and
            // nothing is sampled.
            if (realTime < 3f) { arena.Render(simulation, 0f, 1f); return; }
            float age = realTime - 3f;
            // Stage boundaries in seconds after warm-up: 0–5 run, 5–9 hold ball, 9–12 throw, 12–16
            // slide, 16–20 stunned, 20–33 injury and medics, 33–37 stun recovery, 37–41 pause,
            // then stage 8 from 41 on. For example, age 10 gives stage 2.
            int stage = age < 5f ? 0 : age < 9f ? 1 : age < 12f ? 2 : age < 16f ? 3 : age < 20f ? 4 : age < 33f ? 5 : age < 37f ? 6 : age < 41f ? 7 : 8;
            // One-time layout of the fixture origins, reused on every later frame.
            if (!meshyFixtureReady)
            {
                meshyFixtureReady = true;
                // Builds a three-column grid: x is -5, 0 or 5, and y steps by 4 from -10. For
                // example, player 4 gets (0, -6). meshyOrigins must hold at least as many entries
                // as there are players.
                for (int i = 0; i < simulation.Players.Length; i++)
                    meshyOrigins[i] = new Vector2((i % 3 - 1) * 5f, (i / 3 - 2.5f) * 4f);
                // Player 1 is the scripted actor at the ball spot. Player 10 stands 2 units beside
                // it as the stage-5 victim.
                meshyOrigins[1] = new Vector2(0f, -3f);
                meshyOrigins[10] = new Vector2(2f, -3f);
                arena.ResetInterpolation(simulation);
            }
            // Read before meshyStage is updated at the end of the method, so it is true for
            // exactly the first frame of each stage.
            bool enteringStage = stage != meshyStage;
            // Stage 7 skips re-posing, so the simulation keeps the previous frame's state.
            // Together with the zero dt passed to Render, this makes the pause test possible.
            if (stage != 7)
            {
                foreach (PlayerState athlete in simulation.Players)
                {
                    // Every player is reset to a neutral baseline each frame, so each stage's pose
                    // depends only on age and not on earlier frames.
                    athlete.Position = meshyOrigins[athlete.Id];
                    athlete.Velocity = Vector2.zero;
                    athlete.Facing = athlete.Team == 0 ? Vector2.up : Vector2.down;
                    athlete.Action = PlayerAction.Idle;
                    athlete.HasBall = false;
                    athlete.ActionTime = age;
                    athlete.Recovery = 0f;
                    athlete.Health = 100f;
                    if (stage == 0)
                    {
                        // Team 1's vertical sway is mirrored. Role is added as a phase offset so
                        // players do not move in lockstep.
                        float sign = athlete.Team == 0 ? 1f : -1f;
                        athlete.Position += new Vector2(Mathf.Sin(age * 1.6f + athlete.Role) * 0.8f, sign * Mathf.Sin(age * 1.5f) * 1.5f);
                        // The velocity is the time derivative of the offset above: 0.8·1.6 = 1.28
                        // and 1.5·1.5 = 2.25. This keeps the animation speed consistent with the
                        // actual motion.
                        athlete.Velocity = new Vector2(Mathf.Cos(age * 1.6f + athlete.Role) * 1.28f, sign * Mathf.Cos(age * 1.5f) * 2.25f);
                        athlete.Facing = athlete.Velocity.normalized;
                        athlete.Action = PlayerAction.Run;
                    }
                }
                PlayerState actor = simulation.Players[1];
                // Player 1 owns the ball only in the hold and throw stages. In every other stage
                // -1 leaves the ball unowned.
                simulation.Ball.Owner = stage == 1 || stage == 2 ? 1 : -1;
                simulation.Ball.Position = new Vector2(0f, -3f);
                simulation.Ball.Height = 0.2f;
                simulation.Ball.Velocity = Vector2.zero;
                actor.HasBall = simulation.Ball.Owner == 1;
                // Mathf.Repeat wraps ActionTime into 0–0.35 s, so the throw replays continuously
                // for the whole stage.
                if (stage == 2) { actor.Action = PlayerAction.Throw; actor.ActionTime = Mathf.Repeat(age - 9f, 0.35f); actor.Recovery = 0.2f; }
                if (stage == 3) { actor.Action = PlayerAction.Slide; actor.ActionTime = Mathf.Repeat(age - 12f, 0.5f); actor.Recovery = 0.3f; }
                // Recovery counts down as ActionTime rises, so the two always sum to 1.2 s.
                if (stage == 4) { actor.Action = PlayerAction.Stunned; actor.ActionTime = Mathf.Repeat(age - 16f, 1.2f); actor.Recovery = 1.2f - actor.ActionTime; }
                // Stage 5 spans local time 0–13 s. The victim is injured with zero health while
                // Recovery runs from 12 to 0, then stands idle at 60 health for the final second.
                if (stage == 5)
                {
                    PlayerState victim = simulation.Players[10];
                    float local = age - 20f;
                    victim.Action = local < 12f ? PlayerAction.Injured : PlayerAction.Idle;
                    victim.Health = local < 12f ? 0f : 60f;
                    victim.ActionTime = local;
                    victim.Recovery = Mathf.Max(0f, 12f - local);
                }
                // ActionTime is pinned at 0.95 while Recovery ramps from 0.3 to 0 each second,
                // repeating the tail of a stun.
                if (stage == 6) { actor.Action = PlayerAction.Stunned; actor.ActionTime = 0.95f; actor.Recovery = 0.3f * (1f - Mathf.Repeat(age - 33f, 1f)); }
                // Resetting interpolation on stage entry stops the renderer from blending in the
                // previous stage's pose. Stage 8 resets it every frame.
                if (enteringStage || stage == 8) arena.ResetInterpolation(simulation);
            }
            // Player 1's position, health and action are snapshotted so the check below can detect
            // any write made by Render.
            Vector2 before = simulation.Players[1].Position;
            float beforeHealth = simulation.Players[1].Health;
            PlayerAction beforeAction = simulation.Players[1].Action;
            // Stage 7 renders with zero dt, so the visible pose should hold still for the pause
            // drift check.
            arena.Render(simulation, stage == 7 ? 0f : dt, 1f);
            MeshyCheck(simulation.Players[1].Position == before
                       && simulation.Players[1].Health == beforeHealth
                       && simulation.Players[1].Action == beforeAction, "presentation mutated simulation");
            // An optional command-line close-up that switches to a perspective camera. It is set
            // after Render on each frame.
            if (HasArgument("-qaMeshyClose"))
            {
                arena.GameCamera.orthographic = false;
                arena.GameCamera.fieldOfView = 36f;
                arena.GameCamera.transform.position = new Vector3(4.6f, 2.6f, 2.4f);
                arena.GameCamera.transform.LookAt(new Vector3(0.5f, 0.75f, -3f));
            }
            // Detailed actor sampling runs only when the report is enabled. Per-stage frame counts
            // are recorded either way.
            if (meshyReport.enabled) SampleMeshyActors(stage);
            meshyReport.stageSamples[stage]++;
            // Records the largest number of active medics seen during the injury stage.
            // FinishMeshyMatchQA requires it to be above zero.
            if (stage == 5) meshyReport.maximumMedics = Mathf.Max(meshyReport.maximumMedics, arena.ActiveMedicCount);
            // Runs once per stage. FinishMeshyMatchQA expects stages to reach 9, meaning each
            // stage was entered exactly once.
            if (enteringStage)
            {
                meshyStage = stage;
                meshyReport.stages++;
                StartCoroutine(CaptureMeshyStage(stage));
            }
        }

        /// <summary>
        /// Checks all 18 rendered actors for rig validity, team, identity and finite bones, and
        /// counts how many were found. Material checks and bone lookups run only on an actor's
        /// first sample, after which its bone arrays are cached.
        /// </summary>
        private void SampleMeshyActors(int stage)
        {
            int found = 0;
            for (int i = 0; i < 18; i++)
            {
                // A missing actor fails the check but does not stop the loop, so the found count
                // shows how many actors exist.
                if (!arena.TryGetMeshyActor(i, out MeshyMatchAthlete actor)) { MeshyCheck(false, "missing mesh actor " + i); continue; }
                found++;
                MeshyCheck(actor.Ready && actor.Animator != null && actor.Animator.isHuman, "invalid rig " + i);
                MeshyCheck(actor.Team == simulation.Players[i].Team, "wrong visual team " + i);
                // Only the first nine players are checked against their simulation CharacterId.
                if (i < 9)
                    MeshyCheck(actor.SourceCharacterId == simulation.Players[i].CharacterId, "wrong Ravens identity " + i);
                if (meshyBones[i] == null)
                {
                    // The catalog entry is chosen from the actor's source character, and its
                    // team-specific textures are what the materials must match.
                    var catalog = Resources.Load<MeshyMatchCatalog>("MeshyMatch/Team");
                    int source = MeshyMatchAthlete.ResolveSourceIndex(actor.SourceCharacterId);
                    MeshyMatchCatalog.Entry entry = catalog.Entries[source];
                    Color shellColor = Color.white;
                    foreach (SkinnedMeshRenderer renderer in actor.VisualRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    {
                        Material material = renderer.sharedMaterial;
                        // A material passes only with a white base colour, the cyan base map for
                        // team 0 or the amber one otherwise, and the shared team mask.
                        bool modelMaterials = material != null
                                              && material.GetColor("_BaseColor") == shellColor
                                              && material.GetTexture("_BaseColorMap") == (actor.Team == 0 ? entry.CyanBaseColor : entry.AmberBaseColor)
                                              && entry.CyanBaseColor != null && entry.AmberBaseColor != null
                                              && entry.TeamMask != null
                                              && material.GetTexture("_MaskMap") == entry.TeamMask;
                        MeshyCheck(modelMaterials, "wrong visible team material " + i);
                        meshyReport.actualMaterialBindings++;
                    }
                    // Later code reads index 6 as the knee and indices 2 and 3 as the hands, so
                    // the order of MeshySampleBones matters.
                    meshyBones[i] = new Transform[MeshySampleBones.Length];
                    meshyPausedPositions[i] = new Vector3[MeshySampleBones.Length];
                    meshyPausedRotations[i] = new Quaternion[MeshySampleBones.Length];
                    for (int b = 0; b < MeshySampleBones.Length; b++) meshyBones[i][b] = actor.Animator.GetBoneTransform(MeshySampleBones[b]);
                }
                for (int b = 0; b < meshyBones[i].Length; b++)
                {
                    Transform bone = meshyBones[i][b];
                    MeshyCheck(bone != null && IsFiniteMeshy(bone.position), "non-finite/missing bone " + i + "/" + b);
                    if (bone == null) continue;
                    meshyReport.actualBoneSamples++;
                    Quaternion rotation = bone.rotation;
                    // Summing the components is enough here, because one NaN makes the whole sum
                    // NaN.
                    MeshyCheck(!float.IsNaN(rotation.x + rotation.y + rotation.z + rotation.w) && !float.IsInfinity(rotation.x + rotation.y + rotation.z + rotation.w), "non-finite bone rotation " + i);
                    // The first stage-7 call stores a reference pose for every actor.
                    // meshyPauseSampled is set only after the actor loop, so every later call
                    // compares against that same frame.
                    if (stage == 7)
                    {
                        if (!meshyPauseSampled) { meshyPausedPositions[i][b] = bone.position; meshyPausedRotations[i][b] = bone.rotation; }
                        else
                        {
                            float drift = Vector3.Distance(bone.position, meshyPausedPositions[i][b]);
                            float angle = Quaternion.Angle(bone.rotation, meshyPausedRotations[i][b]);
                            meshyReport.maximumPausedMovement = Mathf.Max(meshyReport.maximumPausedMovement, drift);
                            // While paused, the pose may drift less than 1 mm and 0.1 degrees from
                            // the stored reference.
                            MeshyCheck(drift < 0.001f && angle < 0.1f, "visible pose moves while paused " + i);
                        }
                    }
                }
                if (stage == 0)
                {
                    // Records the largest knee rotation away from the first running sample.
                    // FinishMeshyMatchQA requires more than 10 degrees per actor.
                    Quaternion knee = meshyBones[i][6].localRotation;
                    if (!meshyKneeSampled[i]) { meshyFirstKnee[i] = knee; meshyKneeSampled[i] = true; }
                    meshyReport.kneeMotion[i] = Mathf.Max(meshyReport.kneeMotion[i], Quaternion.Angle(meshyFirstKnee[i], knee));
                }
                if (stage == 1 || stage == 2)
                {
                    // The hand check applies only to the ball carrier, player 1, and is skipped
                    // when meshyBall is null.
                    if (i == 1 && meshyBall != null)
                    {
                        // Uses the nearer of the two hand bones. For example, 0.3 m to one hand
                        // and 0.7 m to the other gives 0.3 m, which passes the 0.5 m limit.
                        float distance = Mathf.Min(Vector3.Distance(meshyBall.position, meshyBones[i][2].position),
                                                    Vector3.Distance(meshyBall.position, meshyBones[i][3].position));
                        meshyReport.maximumBallHandDistance = Mathf.Max(meshyReport.maximumBallHandDistance, distance);
                        MeshyCheck(distance < 0.5f, "ball not attached to real hands");
                    }
                }
            }
            // Keeps the lowest actor count seen on any sampled frame.
            meshyReport.minimumActors = Mathf.Min(meshyReport.minimumActors, found);
            if (stage == 7) meshyPauseSampled = true;
        }

        private static bool IsFiniteMeshy(Vector3 value)
        {
            // Returns false if any component is NaN or infinite, because such a value carries
            // through the sum.
            return !float.IsNaN(value.x + value.y + value.z) && !float.IsInfinity(value.x + value.y + value.z);
        }

        /// <summary>
        /// Ends whichever fixture ran, checking the flags in the same order as the update so the
        /// matching Finish handler is chosen.
        /// </summary>
        private void FinishMeshyMatchQA()
        {
            if (qaPrediction) { FinishPredictionQA(); return; }
            if (qaAggression) { FinishAggressionQA(); return; }
            if (qaContactSkills) { FinishContactSkillsQA(); return; }
            if (qaMultiplierPassage) { FinishMultiplierPassageQA(); return; }
            if (qaMultiplierContest) { FinishMultiplierContestQA(); return; }
            if (qaStarCycle) { FinishStarCycleQA(); return; }
            if (qaArenaFeedback)
            {
                // Writes the arena feedback report if it has not been written yet, then requires
                // it to be both complete and passed.
                if (!arenaFeedbackReport.written) WriteArenaFeedbackReport();
                MeshyCheck(arenaFeedbackReport.complete && arenaFeedbackReport.passed,
                           "incomplete or failed arena feedback fixture");
                return;
            }
            if (qaUserFeedback) { FinishUserFeedbackQA(); return; }
            if (qaKeeperShots) { FinishKeeperShotsQA(); return; }
            if (qaTackleChain) { FinishTackleChainQA(); return; }
            if (qaBallHandoff) { FinishBallHandoffQA(); return; }
            if (qaBallReadability) { FinishBallReadabilityQA(); return; }
            if (qaArenaReflection)
            {
                // The expected entry count is 5 with reflectionAthletes and 8 without it. The
                // scene is restored after the check either way.
                MeshyCheck(reflectionReview.restored
                           && reflectionReview.entries.Count == (reflectionAthletes ? 5 : 8),
                           "incomplete reflection fixture");
                RestoreArenaReflectionQA();
                return;
            }
            if (qaMeshyPortraitExport) { FinishMeshyPortraitQA(); return; }
            if (qaMeshyManager) { FinishMeshyManagerQA(); return; }
            if (qaMeshyMedic) { FinishMeshyMedicQA(); return; }
            if (qaMeshyFeet) { FinishMeshyFeetQA(); return; }
            if (qaMeshySurface) { FinishMeshySurfaceQA(); return; }
            // Stage 8 begins only 44 s after start, so a shorter run fails this check.
            MeshyCheck(meshyReport.stages == 9, "incomplete action fixture");
            // The knee and medic checks depend on data gathered only when sampling was enabled.
            if (!meshyReport.enabled) return;
            for (int i = 0; i < meshyReport.kneeMotion.Length; i++)
                MeshyCheck(meshyReport.kneeMotion[i] > 10f, "locomotion does not bend actual knee " + i);
            MeshyCheck(meshyReport.maximumMedics > 0, "medical extraction not observed");
        }

        /// <summary>
        /// Runs once per stage. It waits 0.3 s for the pause stage or 0.8 s otherwise, then waits
        /// for the end of the frame so the screenshot shows the fully rendered image.
        /// </summary>
        private IEnumerator CaptureMeshyStage(int stage)
        {
            yield return new WaitForSeconds(stage == 7 ? 0.3f : 0.8f);
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "meshy-stage-" + stage + ".png"));
            // Waits one more frame before writing the JSON, which is overwritten on each stage so
            // the newest report is always on disk.
            yield return null;
            File.WriteAllText(Path.Combine(captureDirectory, "meshy-match.json"), JsonUtility.ToJson(meshyReport, true));
        }

        /// <summary>
        /// Sets up the medic fixture. The bake mesh created here is reused for every vertex sample
        /// and destroyed in FinishMeshyMedicQA.
        /// </summary>
        private void PrepareMeshyMedicQA()
        {
            qaMeshyMedic = true;
            meshyMedicBake = new Mesh();
            int beds = 0;
            // Beds are collected by name in hierarchy order, up to the length of the array. The
            // sampler looks up a bed by player id, so this order must match the players.
            foreach (Transform candidate in arena.GetComponentsInChildren<Transform>(true))
                if (candidate.name == "Chrome stretcher bed" && beds < meshyMedicBeds.Length)
                    meshyMedicBeds[beds++] = candidate;
            meshyMedicReport.bedsFound = beds;
            for (int i = 0; i < 18; i++)
            {
                PlayerState athlete = simulation.Players[i];
                // Both teams share the nine squad identities, so player i and player i+9 use the
                // same character.
                athlete.CharacterId = MedicSquad[i % 9];
                // Team 0 lines up at x = -8 and team 1 at x = 8, with y from -8 to 8 in steps of
                // 2. For example, player 13 is placed at (8, 0).
                athlete.Position = new Vector2(i < 9 ? -8f : 8f, (i % 9 - 4) * 2f);
                athlete.Velocity = Vector2.zero;
                athlete.Facing = i < 9 ? Vector2.up : Vector2.down;
                athlete.Action = PlayerAction.Idle;
                athlete.HasBall = false;
            }
            simulation.Ball.Owner = -1;
            // The ball is placed unowned, away from the fixture's players.
            simulation.Ball.Position = new Vector2(15f, 15f);
            arena.ResetInterpolation(simulation);
        }

        /// <summary>
        /// Runs nine five-second stages. Stage s injures player s and player s+9, positions the
        /// camera on a patient, and samples both patients every 0.12 s.
        /// </summary>
        private void UpdateMeshyMedicQA(float dt)
        {
            if (realTime < 3f) { arena.Render(simulation, 0f, 1f); return; }
            float fixtureTime = realTime - 3f;
            // For example, 17.3 s gives stage 3 at age 2.3. Because the stage is capped at 8, age
            // keeps growing past 5 s in the final stage.
            int stage = Mathf.Min(8, (int)(fixtureTime / 5f));
            float age = fixtureTime - stage * 5f;
            if (stage != meshyMedicStage)
            {
                // The previous pair of patients is returned to Idle. The check of meshyMedicStage
                // against -1 skips this on the first stage.
                if (meshyMedicStage >= 0)
                {
                    int previous = meshyMedicStage;
                    simulation.Players[previous].Action = PlayerAction.Idle;
                    simulation.Players[previous + 9].Action = PlayerAction.Idle;
                }
                meshyMedicStage = stage;
                meshyMedicCaptured = false;
                meshyMedicAmberCaptured = false;
                meshyMedicReport.stages++;
                for (int team = 0; team < 2; team++)
                {
                    int id = stage + team * 9;
                    PlayerState athlete = simulation.Players[id];
                    // The two patients start 2 units either side of the centre, and their timing
                    // is restarted.
                    athlete.Position = new Vector2(team == 0 ? -2f : 2f, 0f);
                    athlete.Action = PlayerAction.Injured;
                    athlete.Health = 0f;
                    athlete.ActionTime = 0f;
                }
                arena.ResetInterpolation(simulation);
            }
            // Hold the fixture clock at 2.8 seconds to sample a paused pose.
            if (age >= 2.8f && age < 3.15f) age = 2.8f;
            // Recovery and ActionTime are recomputed from age on every frame, so they also freeze
            // while the clock is held.
            for (int team = 0; team < 2; team++)
            {
                PlayerState athlete = simulation.Players[stage + team * 9];
                athlete.Recovery = 12f - age;
                athlete.ActionTime = age;
            }
            // Snapshot of the patients' state. A change after Render is counted in the report
            // instead of failing immediately.
            PlayerState cyan = simulation.Players[stage], amber = simulation.Players[stage + 9];
            Vector2 cyanPosition = cyan.Position, amberPosition = amber.Position;
            PlayerAction cyanAction = cyan.Action, amberAction = amber.Action;
            float cyanRecovery = cyan.Recovery, amberRecovery = amber.Recovery;
            // Zero dt during the hold window keeps the rendered pose still for the pause drift
            // checks.
            arena.Render(simulation, age >= 2.8f && age < 3.15f ? 0f : dt, 1f);
            if (cyan.Position != cyanPosition || amber.Position != amberPosition
                || cyan.Action != cyanAction || amber.Action != amberAction
                || cyan.Recovery != cyanRecovery || amber.Recovery != amberRecovery)
                meshyMedicReport.presentationMutations++;
            // For 0.4 s after the hold, the camera switches to the amber patient so its transport
            // can be captured.
            bool amberTransport = age >= 3.25f && age < 3.65f;
            Vector3 cameraTarget = arena.MedicPatientPosition(stage + (amberTransport ? 9 : 0));
            arena.GameCamera.fieldOfView = 39f;
            arena.GameCamera.transform.position = cameraTarget + new Vector3(3f, 2.2f, -4.2f);
            arena.GameCamera.transform.LookAt(cameraTarget + Vector3.up * 0.12f);
            // Sampling and screenshots are throttled to one every 0.12 s of real time, even though
            // the camera is set every frame.
            if (realTime < nextMeshyMedicSample) return;
            nextMeshyMedicSample = realTime + 0.12f;
            for (int team = 0; team < 2; team++) SampleMeshyMedic(stage + team * 9, age);
            // One screenshot per stage, taken shortly before the hold. The flags are cleared on
            // stage entry.
            if (!meshyMedicCaptured && age >= 2.55f)
            {
                meshyMedicCaptured = true;
                ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "medic-" + stage + ".png"));
            }
            if (amberTransport && !meshyMedicAmberCaptured)
            {
                meshyMedicAmberCaptured = true;
                ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "medic-amber-" + stage + ".png"));
            }
        }

        /// <summary>
        /// Measures one patient's baked skinned mesh against its bed. By age, samples are ignored
        /// below 1 s, counted as loading up to 2.2 s and as transport up to 3.65 s; after that the
        /// actor should be hidden.
        /// </summary>
        private void SampleMeshyMedic(int id, float age)
        {
            MeshyMedicPlayer sample = meshyMedicReport.players[id];
            sample.characterId = simulation.Players[id].CharacterId;
            if (!arena.TryGetMeshyActor(id, out MeshyMatchAthlete actor)) { sample.missingActor++; return; }
            if (actor.Animator == null || !actor.Animator.isHuman) sample.invalidHumanoid++;
            if (age >= 3.65f)
            {
                sample.exitSamples++;
                if (actor.Visible) sample.visibleAfterExit++;
                return;
            }
            if (age < 1f) return;
            if (age < 2.2f) sample.loadingSamples++; else sample.transportSamples++;
            if (!actor.Visible) sample.hiddenDuringCarry++;
            Transform bed = meshyMedicBeds[id];
            if (bed == null) { sample.missingBed++; return; }
            // The renderer list is cached per player on first use, so renderers added later are
            // not seen.
            if (meshyMedicSkins[id] == null) meshyMedicSkins[id] = actor.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (meshyMedicSkins[id].Length == 0) { sample.missingSkin++; return; }
            // The top of the bed is taken as the world height of the point half a local unit above
            // the bed's origin.
            float bedTopWorld = bed.TransformPoint(Vector3.up * 0.5f).y;
            float lowestWorld = float.PositiveInfinity;
            float lowestCenter = float.PositiveInfinity;
            string lowestRenderer = null, lowestCenterRenderer = null;
            int lowestVertex = -1, lowestCenterVertex = -1;
            Vector3 lowestWorldPoint = default, lowestBedPoint = default;
            Vector3 lowestCenterWorldPoint = default, lowestCenterBedPoint = default;
            float xMin = float.PositiveInfinity, xMax = float.NegativeInfinity;
            float zMin = float.PositiveInfinity, zMax = float.NegativeInfinity;
            Transform torsoLow = actor.Bone(HumanBodyBones.Hips);
            Transform torsoHigh = actor.Bone(HumanBodyBones.Chest) ?? actor.Bone(HumanBodyBones.Spine);
            if (torsoLow == null || torsoHigh == null) { sample.missingTorsoBones++; return; }
            // Multiplying bed-local coordinates by lossyScale turns them into metres along the
            // bed.
            float lowTorsoZ = bed.InverseTransformPoint(torsoLow.position).z * bed.lossyScale.z;
            float highTorsoZ = bed.InverseTransformPoint(torsoHigh.position).z * bed.lossyScale.z;
            // Torso corridor between hips and chest, widened by 0.18 m on each side.
            float torsoMinZ = Mathf.Min(lowTorsoZ, highTorsoZ) - 0.18f;
            float torsoMaxZ = Mathf.Max(lowTorsoZ, highTorsoZ) + 0.18f;
            const float bedHalfLengthMeters = 1.25f;
            int lowestCenterSamples = 0;
            foreach (SkinnedMeshRenderer renderer in meshyMedicSkins[id])
            {
                renderer.BakeMesh(meshyMedicBake, true);
                meshyMedicBake.GetVertices(meshyMedicVertices);
                // HashSet.Add returns true only the first time, so each renderer's coordinates are
                // audited once and the actor is marked as audited.
                if (meshyMedicCoordinateAuditedRenderers.Add(renderer.GetInstanceID()))
                {
                    meshyMedicReport.coordinateAudits.Add(AuditMeshyCoordinates(id, renderer, meshyMedicVertices));
                    meshyMedicCoordinateAuditedActors[id] = true;
                }
                for (int v = 0; v < meshyMedicVertices.Count; v++)
                {
                    Vector3 world = renderer.transform.TransformPoint(meshyMedicVertices[v]);
                    if (float.IsNaN(world.x) || float.IsInfinity(world.x)
                        || float.IsNaN(world.y) || float.IsInfinity(world.y)
                        || float.IsNaN(world.z) || float.IsInfinity(world.z))
                    { sample.nonFiniteVertices++; continue; }
                    Vector3 bedLocal = bed.InverseTransformPoint(world);
                    float xMeters = bedLocal.x * bed.lossyScale.x;
                    float zMeters = bedLocal.z * bed.lossyScale.z;
                    // Tracks the lowest vertex of the whole body, along with the bed's x and z
                    // extent.
                    if (world.y < lowestWorld)
                    { lowestWorld = world.y; lowestRenderer = renderer.name; lowestVertex = v;
                        lowestWorldPoint = world; lowestBedPoint = bedLocal; }
                    xMin = Mathf.Min(xMin, xMeters); xMax = Mathf.Max(xMax, xMeters);
                    zMin = Mathf.Min(zMin, zMeters); zMax = Mathf.Max(zMax, zMeters);
                    // Only vertices within 0.28 m of the bed centreline and inside the torso
                    // corridor count as supporting contact.
                    if (Mathf.Abs(xMeters) <= 0.28f && zMeters >= torsoMinZ && zMeters <= torsoMaxZ)
                    {
                        if (world.y < lowestCenter)
                        {
                            lowestCenter = world.y; lowestCenterRenderer = renderer.name; lowestCenterVertex = v;
                            lowestCenterWorldPoint = world; lowestCenterBedPoint = bedLocal;
                        }
                        lowestCenterSamples++;
                    }
                }
            }
            // A sample with no vertex in the torso corridor is counted as missing support, and its
            // gaps are not recorded.
            if (lowestCenterSamples == 0) { sample.missingSupport++; return; }
            // A positive gap means the lowest torso vertex floats above the bed top, and a
            // negative one means it sinks into the bed.
            float gap = lowestCenter - bedTopWorld;
            // Full diagnostics are kept only for the sample with the worst float so far. This is
            // compared before maximumSupportGap is updated below.
            if (gap > sample.maximumSupportGap)
            {
                sample.worstSupportContact = new MeshyMedicContactProbe
                {
                    age = age, bedTop = bedTopWorld, wholeBodyGap = lowestWorld - bedTopWorld,
                    centralTorsoGap = gap, torsoMinZ = torsoMinZ, torsoMaxZ = torsoMaxZ,
                    hipsBedMeters = Vector3.Scale(bed.InverseTransformPoint(torsoLow.position), bed.lossyScale),
                    chestBedMeters = Vector3.Scale(bed.InverseTransformPoint(torsoHigh.position), bed.lossyScale),
                    lowestBody = MedicVertexProbe(actor, bed, lowestRenderer, lowestVertex,
                                                  lowestWorldPoint, lowestBedPoint),
                    lowestCentralTorso = MedicVertexProbe(actor, bed, lowestCenterRenderer, lowestCenterVertex,
                                                          lowestCenterWorldPoint, lowestCenterBedPoint)
                };
            }
            sample.minimumSupportGap = Mathf.Min(sample.minimumSupportGap, gap);
            sample.maximumSupportGap = Mathf.Max(sample.maximumSupportGap, gap);
            sample.minimumWholeBodyGap = Mathf.Min(sample.minimumWholeBodyGap, lowestWorld - bedTopWorld);
            // This is the distance of the body's midpoint along the bed from the bed centre. For
            // example, z from -0.9 to 0.8 gives 0.05.
            sample.maximumCenterOffset = Mathf.Max(sample.maximumCenterOffset, Mathf.Abs((zMin + zMax) * 0.5f));
            sample.maximumLength = Mathf.Max(sample.maximumLength, zMax - zMin);
            sample.maximumWidth = Mathf.Max(sample.maximumWidth, xMax - xMin);
            // The bed is taken to span ±1.25 m. For example, zMax = 1.3 gives an overhang of 0.05;
            // a body fully inside the bed gives a negative value.
            sample.maximumEndOverhang = Mathf.Max(sample.maximumEndOverhang, Mathf.Max(-bedHalfLengthMeters - zMin, zMax - bedHalfLengthMeters));
            // During the hold, each sample is compared with the previous hold sample, so the drift
            // values record the largest frame-to-frame change.
            if (age >= 2.8f && age < 3.15f)
            {
                if (sample.pauseSamples > 0)
                {
                    sample.maximumPauseGapDrift = Mathf.Max(sample.maximumPauseGapDrift, Mathf.Abs(gap - sample.lastPauseGap));
                    sample.maximumPauseRootDrift = Mathf.Max(sample.maximumPauseRootDrift, Vector3.Distance(actor.VisualRoot.position, sample.lastPauseRoot));
                    sample.maximumPauseChestDrift = Mathf.Max(sample.maximumPauseChestDrift, Vector3.Distance(torsoHigh.position, sample.lastPauseChest));
                }
                sample.lastPauseGap = gap;
                sample.lastPauseRoot = actor.VisualRoot.position;
                sample.lastPauseChest = torsoHigh.position;
                sample.pauseSamples++;
            }
        }

        /// <summary>
        /// Returns the last patients to Idle and renders once with zero dt so the actors can
        /// reappear before they are graded. It then grades every player, writes the report and
        /// frees the bake mesh.
        /// </summary>
        private void FinishMeshyMedicQA()
        {
            if (meshyMedicStage >= 0)
            {
                simulation.Players[meshyMedicStage].Action = PlayerAction.Idle;
                simulation.Players[meshyMedicStage + 9].Action = PlayerAction.Idle;
                arena.Render(simulation, 0f, 1f);
            }
            for (int i = 0; i < 18; i++)
            {
                MeshyMedicPlayer sample = meshyMedicReport.players[i];
                // Marks a player as returned only if its actor is visible after that final render.
                if (arena.TryGetMeshyActor(i, out MeshyMatchAthlete actor) && actor.Visible) sample.returnedVisible = true;
                // A player passes only with samples in every phase, no recorded faults, a torso
                // gap between 5 mm and 6 cm, a whole-body gap of at least 5 mm, a centre offset of
                // at most 18 cm, an overhang of at most 8 cm, and hold drift of at most 1 mm.
                sample.passed = sample.loadingSamples > 0 && sample.transportSamples > 0 && sample.exitSamples > 0
                    && sample.pauseSamples > 0
                    && sample.missingActor == 0 && sample.missingBed == 0 && sample.missingSkin == 0
                    && sample.missingSupport == 0 && sample.missingTorsoBones == 0 && sample.invalidHumanoid == 0 && sample.nonFiniteVertices == 0
                    && sample.hiddenDuringCarry == 0 && sample.visibleAfterExit == 0 && sample.returnedVisible
                    && sample.minimumSupportGap >= 0.005f && sample.maximumSupportGap <= 0.06f
                    && sample.minimumWholeBodyGap >= 0.005f
                    && sample.maximumCenterOffset <= 0.18f && sample.maximumEndOverhang <= 0.08f
                    && sample.maximumPauseGapDrift <= 0.001f && sample.maximumPauseRootDrift <= 0.001f && sample.maximumPauseChestDrift <= 0.001f;
                if (!sample.passed) meshyMedicReport.failedPlayers++;
            }
            // The coordinate check needs every actor to have been audited and every audit to have
            // passed.
            bool coordinateConventionPassed = true;
            foreach (bool audited in meshyMedicCoordinateAuditedActors)
                coordinateConventionPassed &= audited;
            foreach (MeshyCoordinateAudit audit in meshyMedicReport.coordinateAudits)
                coordinateConventionPassed &= audit.passed;
            // The report is written whether or not acceptance is asserted.
            if (HasArgument("-qaMeshyMedicAccept"))
                MeshyCheck(meshyMedicReport.stages == 9 && meshyMedicReport.bedsFound == 18
                           && meshyMedicReport.presentationMutations == 0 && meshyMedicReport.failedPlayers == 0
                           && coordinateConventionPassed,
                           "actual skinned medic patient does not fit bed or coordinate audit failed");
            File.WriteAllText(Path.Combine(captureDirectory, "meshy-medic.json"), JsonUtility.ToJson(meshyMedicReport, true));
            Destroy(meshyMedicBake);
        }

        /// <summary>
        /// Builds a diagnostic record for one vertex, listing up to three of the nearest probe
        /// bones the actor has.
        /// </summary>
        private static MeshyMedicVertexProbe MedicVertexProbe(MeshyMatchAthlete actor, Transform bed,
                                                              string rendererName, int vertexIndex,
                                                              Vector3 worldPoint, Vector3 bedLocalPoint)
        {
            // Keep the three probe bones nearest to the vertex, sorted by distance.
            var nearby = new System.Collections.Generic.List<MeshyMedicBoneHint>(3);
            foreach (HumanBodyBones bone in MedicProbeBones)
            {
                Transform transform = actor.Bone(bone);
                if (transform == null) continue;
                var hint = new MeshyMedicBoneHint
                {
                    bone = bone.ToString(),
                    worldPoint = transform.position,
                    distance = Vector3.Distance(worldPoint, transform.position)
                };
                // Finds the insertion point after every entry at the same or smaller distance, so
                // ties keep the earlier bone first. For example, [0.1, 0.4, 0.6] with 0.3 inserts
                // at 1 and drops 0.6.
                int index = 0;
                while (index < nearby.Count && nearby[index].distance <= hint.distance) index++;
                if (index < 3) { nearby.Insert(index, hint); if (nearby.Count > 3) nearby.RemoveAt(3); }
            }
            return new MeshyMedicVertexProbe
            {
                rendererName = rendererName, vertexIndex = vertexIndex,
                worldPoint = worldPoint, bedLocalPoint = bedLocalPoint,
                bedMeters = Vector3.Scale(bedLocalPoint, bed.lossyScale),
                nearbyBones = nearby.ToArray()
            };
        }
    }
}
