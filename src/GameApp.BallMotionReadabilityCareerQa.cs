/*
 * Runs scripted QA scenarios on top of the live game, each advanced by realTime and writing
 * screenshots and JSON reports into captureDirectory. The ball-motion scenario moves the ball
 * through nine two-second stages and checks its single wake renderer. The readability scenario
 * re-poses the whole fixture every frame through nine four-second stages and samples camera
 * projections of the ball and its cues. The career scenario drives the real menu buttons through a
 * league round and can also check that a reloaded save kept its state. For each scenario, its
 * Prepare method must run before its Update method, because Prepare sets the fixture state and
 * counters that Update reads.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        private void PrepareBallMotionQA()
        {
            qaMenu = false; menu.SetActive(false); hud.SetActive(true); arena.SetShowcase(false);
            simulation.StartMatch(1);
            // The loop stops after 240 ticks, so a match that never reaches Playing does not hang;
            // the first check below then fails instead.
            for (int attempt = 0; attempt < 240 && simulation.Phase != MatchPhase.Playing; attempt++) simulation.Tick(SimulationStep, default(PlayerCommand), false);
            // Places team 0 at x = -8 and the other team at x = 8, with y spaced by role: role 0
            // gives y = -16 and role 4 gives y = 0.
            foreach (PlayerState player in simulation.Players) { player.Position = new Vector2(player.Team == 0 ? -8f : 8f, (player.Role - 4) * 4f); player.Velocity = Vector2.zero; player.Facing = Vector2.up; player.HasBall = false; player.Action = PlayerAction.Idle; }
            motionBall = arena.transform.Find("Flux ball");
            // Passing true includes inactive children, so wake and trail renderers are found even
            // while hidden.
            foreach (Renderer renderer in arena.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.name == "Ball motion wake") motionWake = renderer as LineRenderer;
                if (renderer.name == "Ball trail") legacyBallCrumbs.Add(renderer);
            }
            // Interpolation is reset after the ball is centred, so the reset sees the ball's new
            // position.
            simulation.Ball.Position = Vector2.zero; simulation.Ball.Owner = -1; simulation.Ball.Velocity = Vector2.zero; arena.ResetInterpolation(simulation);
            BallMotionCheck(simulation.Phase == MatchPhase.Playing, "playing fixture");
            BallMotionCheck(motionWake != null && legacyBallCrumbs.Count == 0, "one continuous wake instead of separate spheres");
            // The material must be serialized as transparent: HDRP's _SurfaceType set to 1
            // together with the transparent surface keyword.
            BallMotionCheck(motionWake != null && motionWake.sharedMaterial.GetFloat("_SurfaceType") == 1f && motionWake.sharedMaterial.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT"), "serialized transparent wake material");
            // The ball object must have exactly one child, and that child's x scale must be 0.4
            // within 0.001.
            BallMotionCheck(motionBall.childCount == 1 && Mathf.Abs(motionBall.GetChild(0).localScale.x - 0.4f) < 0.001f, "single unchanged spherical shell");
        }
        private bool MotionWakeVisible()
        {
            // The wake counts as visible only if it is both enabled and active in the hierarchy;
            // otherwise any active legacy crumb makes this true.
            if (motionWake != null && motionWake.enabled && motionWake.gameObject.activeInHierarchy) return true;
            foreach (Renderer legacy in legacyBallCrumbs) if (legacy.enabled && legacy.gameObject.activeInHierarchy) return true;
            return false;
        }
        private float MotionWakeLength()
        {
            float longest = 0f;
            // Returns the largest distance from the rendered ball to any wake point or active
            // crumb, or 0 when none exist. Wake points are measured whenever the renderer is
            // enabled, even if its object is inactive.
            if (motionWake != null && motionWake.enabled) for (int index = 0; index < motionWake.positionCount; index++) longest = Mathf.Max(longest, Vector3.Distance(motionBall.position, motionWake.GetPosition(index)));
            foreach (Renderer legacy in legacyBallCrumbs) if (legacy.enabled && legacy.gameObject.activeInHierarchy) longest = Mathf.Max(longest, Vector3.Distance(motionBall.position, legacy.transform.position));
            return longest;
        }
        private void BallMotionCheck(bool success, string name)
        {
            // Each call adds to exactly one of the two counters, so passed plus failed equals the
            // number of checks made.
            if (success) ballMotionReport.passed++; else ballMotionReport.failed++;
            Debug.Log((success ? "STEEL_BALL_WAKE_OK " : "STEEL_BALL_WAKE_FAILED ") + name);
        }
        private void UpdateBallMotionQA(float dt)
        {
            // The first three seconds only render, as a warm-up.
            if (realTime < 3f) { arena.Render(simulation, 0f, 1f); return; }
            // Stages last two seconds each and are clamped to 0 to 8. For example, realTime 7.5
            // gives stage floor(4.5 / 2) = 2 and local time 0.5. After 21 seconds the stage stays
            // at 8 while local time keeps growing.
            int stage = Mathf.Clamp(Mathf.FloorToInt((realTime - 3f) / 2f), 0, 8); float local = realTime - 3f - stage * 2f;
            if (stage != ballMotionStage)
            {
                // On entering a stage, both flags are cleared so that the visibility check and the
                // screenshot run once for the new stage.
                ballMotionStage = stage; ballMotionChecked = ballMotionCaptured = false;
                simulation.Ball.Owner = -1; simulation.Ball.Charge = stage == 7 ? 1 : 0;
                // Every stage starts the ball at height 1 with velocity (4, 7). Stage 3 starts it
                // at (-8, -15) instead of (-2, 0).
                simulation.Ball.Position = stage == 3 ? new Vector2(-8f, -15f) : new Vector2(-2f, 0f); simulation.Ball.Height = 1f; simulation.Ball.Velocity = new Vector2(4f, 7f);
                // Stage 1 gives the ball to player 1, stage 5 stops it, and stage 6 switches on
                // the showcase view.
                if (stage == 1) simulation.Ball.Owner = 1; if (stage == 5) simulation.Ball.Velocity = Vector2.zero; arena.SetShowcase(stage == 6);
                // Stage 8 resets interpolation before anything is captured, so the wake must be
                // gone on this very frame.
                if (stage == 8) { arena.ResetInterpolation(simulation); BallMotionCheck(!MotionWakeVisible(), "new match interpolation reset clears wake immediately"); }
                arena.CaptureSimulationStep(simulation);
                // Stage 4 always renders with a zero delta, so it simulates a paused frame.
                arena.Render(simulation, stage == 4 ? 0f : dt, 1f);
                // Stages 2, 3, 7 and 8 begin a new motion, so right after the first render the
                // wake must still be shorter than 0.01.
                if (stage == 2 || stage == 3 || stage == 7 || stage == 8) BallMotionCheck(MotionWakeLength() < 0.01f, "fresh history after transition " + stage);
            }
            else
            {
                arena.CaptureSimulationStep(simulation);
                // The test moves the ball itself, and only in stages 0, 2, 3, 7 and 8. The owned,
                // paused, stopped and showcase stages keep it in place.
                if (stage == 0 || stage == 2 || stage == 3 || stage == 7 || stage == 8) simulation.Ball.Position += simulation.Ball.Velocity * dt;
                // The close-up argument swaps the full arena render for the ball preview render;
                // the dt rule for stage 4 is the same in both.
                if (HasArgument("-qaBallMotionCloseup"))
                    arena.RenderBallPreview(simulation, stage == 4 ? 0f : dt);
                else
                    arena.Render(simulation, stage == 4 ? 0f : dt, 1f);
            }
            if (local > 0.3f && !ballMotionChecked)
            {
                // In the owned, paused, stopped and showcase stages the wake must be hidden; in
                // every other stage it must show.
                bool hideWake = stage == 1 || stage == 4 || stage == 5 || stage == 6;
                BallMotionCheck(MotionWakeVisible() != hideWake, "visibility stage " + stage);
                if (!hideWake)
                {
                    float wakeLength = MotionWakeLength(); ballMotionReport.maximumTailLength = Mathf.Max(ballMotionReport.maximumTailLength, wakeLength);
                    // While the wake is visible, no wake point may lie more than 0.701 from the
                    // ball, and the first point must match the ball's position within 0.001.
                    BallMotionCheck(wakeLength <= 0.701f, "bounded tail stage " + stage);
                    BallMotionCheck(motionWake != null && Vector3.Distance(motionWake.GetPosition(0), motionBall.position) < 0.001f, "wake attached to rendered sphere stage " + stage);
                }
                ballMotionChecked = true;
            }
            if (local > 1f && !ballMotionCaptured)
            {
                // Takes one screenshot per stage, once the stage is one second old.
                Directory.CreateDirectory(captureDirectory); ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "ball-wake-" + stage + ".png")); ballMotionCaptured = true;
            }
            if (realTime >= qaDuration - 0.15f && !ballMotionWritten)
            {
                // The report counts as complete only if the run reached stage 8 and that stage's
                // visibility check ran. It is written once, in the last 0.15 seconds before
                // qaDuration.
                ballMotionReport.complete = stage == 8 && ballMotionChecked;
                File.WriteAllText(Path.Combine(captureDirectory, "ball-motion-report.json"), JsonUtility.ToJson(ballMotionReport, true)); ballMotionWritten = true;
            }
        }
        private void PrepareBallReadabilityQA()
        {
            // The prior argument switches this run to showing the older cue, which is restyled
            // each frame in UpdateBallReadabilityQA.
            qaBallReadability = true; readabilityPrior = HasArgument("-qaBallReadabilityPrior");
            readabilityBall = arena.transform.Find("Flux ball");
            readabilityLocator = arena.transform.Find("Ball contrast locator");
            readabilitySelection = arena.transform.Find("Selected athlete");
            // Looks through every loaded material; if several share the name, the last match found
            // is kept.
            foreach (Material material in Resources.FindObjectsOfTypeAll<Material>()) if (material.name == "Silver chrome edge") readabilityOldSilver = material;
            // A single check covers all four lookups, so the report does not say which one is
            // missing.
            MeshyCheck(readabilityBall != null && readabilityLocator != null && readabilitySelection != null && readabilityOldSilver != null, "readability fixture sources missing");
            hud.SetActive(true);
            readabilityReport.priorCue = readabilityPrior;
        }
        private void UpdateBallReadabilityQA(float dt)
        {
            if (realTime < 3f) { arena.Render(simulation, dt, 1f); return; }
            // Stages last four seconds and are capped at 8. For example, realTime 14.5 gives stage
            // floor(11.5 / 4) = 2 and local time 3.5.
            int stage = Mathf.Min(8, Mathf.FloorToInt((realTime - 3f) / 4f));
            float local = realTime - 3f - stage * 4f;
            // On each stage change the sample counter is cleared, showcase is turned on only for
            // stage 8, and interpolation is reset so the previous pose is not blended in.
            if (stage != readabilityStage) { readabilityStage = stage; readabilityCapture = 0; arena.SetShowcase(stage == 8); arena.ResetInterpolation(simulation); }
            // Stage 7 holds the phase at 0, so its pose stays fixed for the whole stage, which is
            // what the pause test needs.
            float phase = stage == 7 ? 0f : local;
            // Every frame, the simulation's players are placed on a grid by Id. x is (Id % 3 - 1)
            // * 5, giving -5, 0 or 5, and y is (Id / 3 - 2) * 4. For example, Id 7 lands at (0,
            // 0).
            foreach (PlayerState player in simulation.Players) { player.Position = new Vector2((player.Id % 3 - 1) * 5f, (player.Id / 3 - 2) * 4f); player.Velocity = Vector2.zero; player.Facing = player.Team == 0 ? Vector2.up : Vector2.down; player.Action = PlayerAction.Idle; player.HasBall = false; player.ActionTime = phase; player.Recovery = 0f; }
            // By default the ball starts at (-3, -4) and moves (1.5, 1.1) per second. In stage 1
            // it starts at (0, 3) and moves along y.
            Vector2 ball = new Vector2(-3f + phase * 1.5f, -4f + phase * 1.1f); if (stage == 1) ball = new Vector2(0f, 3f + phase);
            // In stages 4 to 6 the ball starts at (-9, -10) and moves (6, 4) per second, with the
            // phase capped at 3.4, so it stops at (11.4, 3.6).
            if (stage >= 4 && stage <= 6) ball = new Vector2(-9f, -10f) + new Vector2(6f, 4f) * Mathf.Min(phase, 3.4f);
            // Player 1 carries the ball in stage 2 and player 10 in stage 3; in all other stages
            // the ball is loose (-1).
            int carrier = stage == 2 ? 1 : stage == 3 ? 10 : -1;
            // The active player runs just behind and beside the ball, standing idle in stage 7. If
            // the active player is also the carrier, the next line moves them onto the ball.
            PlayerState active = simulation.Players[simulation.ActivePlayer]; active.Position = ball + new Vector2(-1.2f, -0.5f); active.Velocity = stage == 7 ? Vector2.zero : new Vector2(1.5f, 1.1f); active.Action = stage == 7 ? PlayerAction.Idle : PlayerAction.Run;
            if (carrier >= 0) { PlayerState player = simulation.Players[carrier]; player.Position = ball; player.Velocity = new Vector2(1.5f, 1.1f); player.Action = PlayerAction.Run; player.HasBall = true; }
            // The ball's height is 2.2 in stage 5, 0.6 while carried, and 0.16 otherwise. Its
            // velocity matches the moving path only in stages 4 to 6, and it is charged in stage
            // 6.
            simulation.Ball.Owner = carrier; simulation.Ball.Position = ball; simulation.Ball.Height = stage == 5 ? 2.2f : carrier >= 0 ? 0.6f : 0.16f;
            simulation.Ball.Velocity = stage == 4 || stage == 5 || stage == 6 ? new Vector2(6f, 4f) : Vector2.zero; simulation.Ball.Charge = stage == 6 ? 1 : 0;
            arena.CaptureSimulationStep(simulation);
            arena.Render(simulation, stage == 7 ? 0f : dt, 1f);
            UpdateHUD(dt);
            if (readabilityPrior)
            {
                // In prior mode the locator and the first selection child are hidden after every
                // render, and the second child is restyled with the old silver material and a
                // 0.055 x scale.
                readabilityLocator.gameObject.SetActive(false);
                readabilitySelection.GetChild(0).gameObject.SetActive(false);
                Transform priorFill = readabilitySelection.GetChild(1);
                priorFill.localPosition = Vector3.zero;
                foreach (Renderer renderer in priorFill.GetComponentsInChildren<Renderer>())
                {
                    renderer.sharedMaterial = readabilityOldSilver;
                    Vector3 scale = renderer.transform.localScale;
                    scale.x = 0.055f;
                    renderer.transform.localScale = scale;
                }
            }
            // During stage 7's first 0.1 seconds the ball and camera positions are stored; every
            // later stage-7 sample must match them.
            if (stage == 7 && local < 0.1f) { readabilityPausedBall = readabilityBall.position; readabilityPausedCamera = arena.GameCamera.transform.position; }
            // Each stage takes three samples, at local times 2.1, 2.3 and 2.5. Nine stages times
            // three samples gives the 27 entries that FinishBallReadabilityQA expects.
            if (readabilityCapture >= 3 || local < 2.1f + readabilityCapture * 0.2f) return;
            Camera camera = arena.GameCamera;
            Vector3 screen = camera.WorldToScreenPoint(readabilityBall.position), locatorScreen = camera.WorldToScreenPoint(readabilityLocator.position);
            float diameter = readabilityBall.GetChild(0).localScale.x;
            // Measures the on-screen diameter in pixels as the distance between the projected ball
            // centre and a point one diameter to the camera's right.
            float projected = Vector2.Distance(screen, camera.WorldToScreenPoint(readabilityBall.position + camera.transform.right * diameter));
            ReadabilityEntry entry = new ReadabilityEntry { state = ReadabilityStates[stage], sample = readabilityCapture, age = local,
                ballOwner = carrier, ballPosition = readabilityBall.position, ballScreen = screen, cameraPosition = camera.transform.position,
                cameraRotation = camera.transform.rotation, sphereDiameter = diameter, projectedDiameterPixels = projected,
                locatorCenterErrorPixels = Vector2.Distance(screen, locatorScreen), locatorVisible = readabilityLocator.gameObject.activeSelf,
                selectionVisible = readabilitySelection.gameObject.activeSelf, selectionScreen = camera.WorldToScreenPoint(readabilitySelection.position),
                aa = camera.GetComponent<HDAdditionalCameraData>().antialiasing.ToString(),
                shellMipCount = ((Texture2D)readabilityBall.GetChild(0).GetComponent<Renderer>().sharedMaterial.GetTexture("_BaseColorMap")).mipmapCount,
                pausedMovement = stage == 7 ? Vector3.Distance(readabilityPausedBall, readabilityBall.position) + Vector3.Distance(readabilityPausedCamera, camera.transform.position) : 0f };
            // The sphere's scale must be 0.28 when Meshy athletes are enabled and 0.4 otherwise,
            // and the ball must still have a single child.
            MeshyCheck(Mathf.Abs(diameter - (MeshyAthletesEnabled ? 0.28f : 0.4f)) < 0.001f && readabilityBall.childCount == 1, "physical sphere changed");
            // The cast assumes the shell's _BaseColorMap is a Texture2D. The check needs exactly
            // 10 mip levels and temporal antialiasing.
            MeshyCheck(entry.aa == "TemporalAntialiasing" && entry.shellMipCount == 10, "normal TAA/mips missing");
            // The locator must sit on the ball within 0.01 pixels and must be visible unless the
            // run is in prior mode or in the showcase stage.
            MeshyCheck(entry.locatorCenterErrorPixels < 0.01f && entry.locatorVisible == (!readabilityPrior && stage != 8), "ball cue detached or wrong visibility");
            // The selection may hide only in stage 8. pausedMovement is 0 outside stage 7, so the
            // pause condition only matters there.
            MeshyCheck(entry.selectionVisible == (stage != 8) && entry.pausedMovement < 0.001f, "selection/showcase/pause regression");
            // The hand distance is checked only in the carrying stages, and only when a Meshy
            // actor exists for the carrier.
            if (carrier >= 0 && arena.TryGetMeshyActor(carrier, out MeshyMatchAthlete actor)) { entry.ballHandDistance = Vector3.Distance(readabilityBall.position, actor.CatchPosition); MeshyCheck(entry.ballHandDistance < 0.001f, "carried ball detached from real hands"); }
            readabilityReport.entries.Add(entry);
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "readability-" + stage + "-" + readabilityCapture + ".png")); readabilityCapture++;
            // The report is written again after every sample, so a run that stops early still
            // leaves the entries gathered so far on disk.
            File.WriteAllText(Path.Combine(captureDirectory, "ball-readability.json"), JsonUtility.ToJson(readabilityReport, true));
        }
        private void FinishBallReadabilityQA()
        {
            MeshyCheck(readabilityReport.entries.Count == 27, "incomplete moving camera readability sequence");
            // Completion means exactly 27 entries, and the failure list is copied from
            // meshyReport.
            readabilityReport.complete = readabilityReport.entries.Count == 27; readabilityReport.failures = meshyReport.failures;
            File.WriteAllText(Path.Combine(captureDirectory, "ball-readability.json"), JsonUtility.ToJson(readabilityReport, true));
        }
        private void PrepareCareerQA()
        {
            if (HasArgument("-qaLeagueOverview")) { PrepareLeagueOverviewQA(); return; }
            // Stores the saved round, coins and the three stats of squad member 1, so that a
            // reload run can compare against them.
            qaMenu = false; careerQaReport.reload = HasArgument("-qaCareerReload"); careerQaReport.savedRound = career.Data.Round; careerQaReport.savedCoins = career.Data.Coins;
            careerQaReport.savedSpeed = career.Data.Squad[1].Speed; careerQaReport.savedThrow = career.Data.Squad[1].Throw; careerQaReport.savedImpact = career.Data.Squad[1].Impact;
            // Only a fresh run adds 24 coins; the starting balance is read afterwards, so it
            // already includes them.
            if (!careerQaReport.reload) career.AddCoins(24);
            careerQaInitialCoins = career.Data.Coins;
        }
        private void CareerCheck(bool success, string message) { if (success) { careerQaReport.passed++; Debug.Log("STEEL_CAREER_OK " + message); } else { careerQaReport.failed++; Debug.LogError("STEEL_CAREER_FAILED " + message); } }
        private void CareerCapture(string name) { Directory.CreateDirectory(captureDirectory); ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, name + ".png")); }
        /// <summary>
        /// Works as a stage machine whose steps are gated by realTime. A fresh run goes 0, 1, 2, 3,
        /// 4, 5, 6, 7. A reload run jumps from stage 3 straight to 7.
        /// </summary>
        private void UpdateCareerQA()
        {
            if (HasArgument("-qaLeagueOverview")) { UpdateLeagueOverviewQA(); return; }
            if (careerQaStage == 0 && realTime >= 3f)
            {
                CareerCapture("career-menu"); careerEntryButton.onClick.Invoke();
                CareerCheck(management.activeSelf && leaguePage.activeSelf && !menu.activeSelf, "Menu button opens league");
                // A reload run expects the earlier process to have saved round 1 and level 1 in
                // speed, throw and impact.
                if (careerQaReport.reload) CareerCheck(career.Data.Round == 1 && career.Data.Squad[1].Speed == 1 && career.Data.Squad[1].Throw == 1 && career.Data.Squad[1].Impact == 1, "New Windows process reloads completed round and all three training levels");
                careerQaStage = 1;
            }
            else if (careerQaStage == 1 && realTime >= 5f)
            {
                CareerCapture("career-league"); CareerCheck(!string.IsNullOrEmpty(leagueSummary.text) && fixtureRows[0].text.Length > 5 && tableRows[0].text.Length > 0, "League table and fixture calendar visible");
                trainingTabButton.onClick.Invoke(); squadButtons[1].onClick.Invoke(); CareerCheck(trainingPage.activeSelf && selectedSquad == 1, "Training tab and player selection callbacks");
                careerQaStage = 2;
            }
            else if (careerQaStage == 2 && realTime >= 7f)
            {
                if (!careerQaReport.reload)
                {
                    // Clicks each of the three training buttons once, after checking that each can
                    // be clicked. Taken together, the check below expects nine coins gone and each
                    // stat at level 1.
                    for (int index = 0; index < 3; index++) { CareerCheck(trainingButtons[index].interactable, "Affordable training button " + index); trainingButtons[index].onClick.Invoke(); }
                    CareerCheck(career.Data.Coins == careerQaInitialCoins - 9 && career.Data.Squad[1].Speed == 1 && career.Data.Squad[1].Throw == 1 && career.Data.Squad[1].Impact == 1, "Three UI purchases debit nine coins and train selected player once each");
                }
                else CareerCheck(career.Data.Coins == careerQaReport.savedCoins, "Opening training preserves saved coin balance");
                CareerCapture("career-training"); careerQaStage = 3;
            }
            else if (careerQaStage == 3 && realTime >= 10f)
            {
                if (careerQaReport.reload)
                {
                    ShowMenu(); careerEntryButton.onClick.Invoke();
                    CareerCheck(management.activeSelf && leaguePage.activeSelf, "Repeated close and open"); CareerCapture("career-reloaded-league"); careerQaStage = 7;
                }
                else
                {
                    // Stores the next fixture's index and the current round before starting, so
                    // that stage 4 can check the match was recorded against them.
                    leagueTabButton.onClick.Invoke(); careerQaFixture = career.NextPlayerFixture().Index; careerQaRound = career.Data.Round; leagueStartButton.onClick.Invoke();
                    CareerCheck(leagueMatch && activeLeagueFixture == careerQaFixture && !management.activeSelf && hud.activeSelf, "League start button enters authoritative match");
                    // Level-1 training is expected to show up in the match as a 1.02 multiplier,
                    // compared within 1e-05.
                    CareerCheck(simulation.Players[1].CharacterId == career.Data.Squad[1].CharacterId && Mathf.Abs(simulation.Players[1].SpeedTraining - 1.02f) < 1e-05f && Mathf.Abs(simulation.Players[1].ThrowTraining - 1.02f) < 1e-05f && Mathf.Abs(simulation.Players[1].ImpactTraining - 1.02f) < 1e-05f, "Persistent trained squad applied to real Windows match");
                    careerQaStage = 4;
                }
            }
            else if (careerQaStage == 4)
            {
                // Stage 4 has no time gate; it waits for the match to finish and the result panel
                // to appear. A screenshot is taken once at 20 seconds.
                if (realTime >= 20f && !careerQaReport.matchCaptured) { CareerCapture("career-match"); careerQaReport.matchCaptured = true; }
                if (simulation.Phase == MatchPhase.Finished && result.activeSelf)
                {
                    careerQaReport.scoreBlue = simulation.Score[0]; careerQaReport.scoreAmber = simulation.Score[1]; careerQaReport.matchCoins = simulation.Coins[0];
                    CareerCheck(career.Data.Round == careerQaRound + 1 && career.Data.Fixtures[careerQaFixture].Played && activeLeagueFixture < 0, "Full two-half Windows match records league round once");
                    CareerCheck(career.Data.Coins == careerQaInitialCoins - 9 + simulation.Coins[0], "Collected match coins credited once to career account");
                    // Submitting the same fixture a second time must return false.
                    CareerCheck(!career.CompleteRound(careerQaFixture, simulation.Score[0], simulation.Score[1], out _), "Duplicate completed fixture rejected");
                    CareerCapture("career-result"); careerQaFinishTime = realTime; careerQaStage = 5;
                }
            }
            else if (careerQaStage == 5 && realTime >= careerQaFinishTime + 3f)
            {
                // The result button is found as the nearest Button above resultActionText.
                resultActionText.GetComponentInParent<Button>().onClick.Invoke();
                CareerCheck(management.activeSelf && leaguePage.activeSelf && !result.activeSelf && career.NextPlayerFixture().Round == 1, "Result button returns to advanced league calendar"); careerQaStage = 6;
            }
            else if (careerQaStage == 6 && realTime >= careerQaFinishTime + 5f)
            {
                CareerCheck(management.activeSelf && !result.activeSelf && VisibleMenuRoot() == management, "Completed result stays dismissed across frames in league"); CareerCapture("career-league-completed");
                // Selects the league start button, then routes one frame of default pad input at
                // 1/60 seconds. The next check expects this to start the next fixture; the game is
                // paused afterwards.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(leagueStartButton.gameObject); RouteMenuInput(default(PadInput), true, false, false, 1f / 60f);
                CareerCheck(hud.activeSelf && !management.activeSelf && !result.activeSelf && activeLeagueFixture >= 0 && simulation.Phase != MatchPhase.Finished, "Return starts the next fixture after completed Windows league match"); paused = true; careerQaStage = 7;
            }
            // The report is written once, in the last 0.2 seconds before qaDuration, and only
            // passes if the stage machine reached stage 7.
            if (realTime < qaDuration - 0.2f || careerQaReport.written) return;
            CareerCheck(careerQaStage == 7, "Complete requested career runtime scenario");
            careerQaReport.round = career.Data.Round; careerQaReport.coins = career.Data.Coins; careerQaReport.nativeInputTested = false; careerQaReport.written = true;
            Directory.CreateDirectory(captureDirectory);
            File.WriteAllText(Path.Combine(captureDirectory, "career-report.json"), JsonUtility.ToJson(careerQaReport, true));
        }
        private void PrepareCareerNavigationQA()
        {
            // Any failed precondition throws, stopping the run before it can change a save.
            if (!HasArgument("-qaCareer")) throw new InvalidOperationException("Career navigation QA requires -qaCareer and an isolated -careerPath.");
            careerNavigationSavePath = Argument("-careerPath", "");
            // The save file's folder must be captureDirectory itself, compared case-insensitively.
            // For example, qa/career.json passes when captureDirectory is qa, but
            // qa/sub/career.json fails.
            if (string.IsNullOrEmpty(careerNavigationSavePath) || !Path.GetFullPath(Path.GetDirectoryName(careerNavigationSavePath)).Equals(Path.GetFullPath(captureDirectory), StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException("Career navigation QA save must be directly inside -captureDir.");
            CareerData data = career.Data;
            // The save must be fresh and writable: season 1, round 0, zero coins, no save error,
            // and no played fixtures.
            if (data.Season != 1 || data.Round != 0 || career.Coins != 0 || !string.IsNullOrEmpty(career.SaveError)) throw new InvalidOperationException("Career navigation QA requires a fresh, writable zero-coin save.");
            foreach (LeagueFixture fixture in data.Fixtures) if (fixture.Played) throw new InvalidOperationException("Career navigation QA save contains a played fixture.");
            // Adds 200 test coins, then records both the wallet and the career balance as this
            // test's starting values.
            career.AddCoins(200); walletStartBalance = wallet.Balance; careerNavigationStartCoins = career.Coins;
            careerNavigationReport.careerPath = Path.GetFullPath(careerNavigationSavePath); careerNavigationReport.testCoins = 200;
            careerNavigationCheck(wallet.Balance == 200 && CareerNavigationSaveMatches(), "Isolated test coins persisted");
            ShowMenu();
        }
    }
}
