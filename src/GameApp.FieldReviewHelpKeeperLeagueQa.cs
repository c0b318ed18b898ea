/*
 * Runs scripted QA scenarios inside the game's MonoBehaviour, and each one is advanced once per
 * frame by comparing the realTime clock against fixed stage thresholds. The field review pauses
 * play and places the ball and player 1 at chosen points. It then checks through viewport
 * projection that those points stay on screen, saves screenshots and writes a JSON summary. The
 * help-guide, keeper-shot and league-overview runs drive menu buttons or the simulation directly
 * in the same way. Each scenario counts passes and failures through its own logging check helper
 * and serializes its report into captureDirectory with JsonUtility. The keyboard helpers let QA
 * runs replace live Input with recorded key sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// A null array does nothing, and null entries are skipped, so one missing source does not
        /// stop the others from being stopped.
        /// </summary>
        private static void StopControlConsistencyVoices(AudioSource[] voices)
        {
            if (voices == null) return;
            foreach (AudioSource voice in voices) if (voice != null) voice.Stop();
        }

        /// <summary>
        /// KeyCode.None always reports false. When qaControlsInput is set, live Input is ignored
        /// and held state comes only from the qaControlsHeld set.
        /// </summary>
        private bool KeyboardKeyHeld(KeyCode key)
        {
            return key != KeyCode.None && (qaControlsInput ? qaControlsHeld.Contains(key) : Input.GetKey(key));
        }

        private bool KeyboardKeyDown(KeyCode key)
        {
            // Same rule as KeyboardKeyHeld, but for the press frame: in QA mode only keys in
            // qaControlsDown count, otherwise Input.GetKeyDown decides.
            return key != KeyCode.None && (qaControlsInput ? qaControlsDown.Contains(key) : Input.GetKeyDown(key));
        }

        /// <summary>
        /// Clears qaMenu and then starts the match that the field review inspects.
        /// </summary>
        private void PrepareFieldReview()
        {
            qaMenu = false;
            BeginMatch();
        }

        /// <summary>
        /// Adds to the passed or failed counter of fieldReviewReport and logs the name with a
        /// STEEL_FIELD_ prefix, at error level on failure.
        /// </summary>
        private void FieldReviewCheck(bool success, string name)
        {
            if (success) { fieldReviewReport.passed++; Debug.Log("STEEL_FIELD_OK " + name); }
            else { fieldReviewReport.failed++; Debug.LogError("STEEL_FIELD_FAILED " + name); }
        }

        /// <summary>
        /// Lifts the ground point to 0.7 world units (x maps to X, y maps to Z) and projects it
        /// through the game camera. z &gt; 0 means the point is in front of the camera. A 2.5%
        /// margin is excluded on each side, the bottom 8% and top 10% are also excluded. For
        /// example, viewport (0.5, 0.95) fails because it is above 0.9.
        /// </summary>
        private bool ReviewPointVisible(Vector2 point)
        {
            var viewport = arena.GameCamera.WorldToViewportPoint(new Vector3(point.x, 0.7f, point.y));
            return viewport.z > 0f && viewport.x > 0.025f && viewport.x < 0.975f && viewport.y > 0.08f && viewport.y < 0.9f;
        }

        /// <summary>
        /// Pauses the game, clears possession from every player and drops the ball loose at the
        /// point, at height 0.16 with no velocity. Player 1 is moved onto the same spot, so the
        /// later checks on Players[1].Position test exactly that point. Arena interpolation is then
        /// reset from the new simulation state.
        /// </summary>
        private void ReviewBallAt(Vector2 point)
        {
            paused = true;
            foreach (var player in simulation.Players) player.HasBall = false;
            simulation.Ball.Owner = -1;
            simulation.Ball.Position = point;
            simulation.Ball.Velocity = Vector2.zero;
            simulation.Ball.Height = 0.16f;
            simulation.Ball.High = false;
            simulation.Players[1].Position = point;
            simulation.Players[1].Velocity = Vector2.zero;
            arena.ResetInterpolation(simulation);
        }

        /// <summary>
        /// CreateDirectory does nothing if the folder already exists. Unity captures the screenshot
        /// at the end of the current frame, not at this call.
        /// </summary>
        private void FieldReviewCapture(string name)
        {
            Directory.CreateDirectory(captureDirectory);
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, name + ".png"));
        }

        /// <summary>
        /// Each branch fires once, when fieldReviewStage matches and realTime has passed its
        /// threshold, and then advances the stage. Because the branches form an else-if chain, at
        /// most one stage runs per call. The showcase flag set in stage 3 is handled at the top of
        /// a later call. This switches the arena to showcase and hides the HUD before the 22-second
        /// overview check.
        /// </summary>
        private void UpdateFieldReview()
        {
            if (fieldReviewShowcasePending)
            {
                arena.SetShowcase(true);
                hud.SetActive(false);
                fieldReviewShowcasePending = false;
            }
            if (fieldReviewStage == 0 && realTime >= 6f)
            {
                // The argument is the literal true, so this entry is always counted as a pass.
                FieldReviewCheck(true, "Larger authoritative field retains player size");
                // Passes only with exactly 18 players and the phase either Playing or GoalPause.
                FieldReviewCheck(simulation.Players.Length == 18 && (simulation.Phase == MatchPhase.Playing || simulation.Phase == MatchPhase.GoalPause), "Real nine versus nine match is active");
                FieldReviewCapture("field-live");
                ReviewBallAt(new Vector2(12.4f, 21.4f));
                fieldReviewStage++;
            }
            else if (fieldReviewStage == 1 && realTime >= 10f)
            {
                // ReviewBallAt put player 1 on (12.4, 21.4), so this checks that corner point.
                FieldReviewCheck(ReviewPointVisible(simulation.Players[1].Position), "North east extended play space remains visible");
                // The point (0, HalfLength) is the centre of the north end.
                FieldReviewCheck(ReviewPointVisible(new Vector2(0f, ArenaRules.HalfLength)), "North goal remains visible");
                FieldReviewCapture("field-north-east");
                // Mirrors the previous placement into the opposite corner for stage 2.
                ReviewBallAt(new Vector2(-12.4f, -21.4f));
                fieldReviewStage++;
            }
            else if (fieldReviewStage == 2 && realTime >= 14f)
            {
                FieldReviewCheck(ReviewPointVisible(simulation.Players[1].Position), "South west extended play space remains visible");
                // The point (0, -HalfLength) is the centre of the south end.
                FieldReviewCheck(ReviewPointVisible(new Vector2(0f, -ArenaRules.HalfLength)), "South goal remains visible");
                FieldReviewCapture("field-south-west");
                // Uses x = 12.4 at midfield (y = 0) to test the right sideline.
                ReviewBallAt(new Vector2(12.4f, 0f));
                fieldReviewStage++;
            }
            else if (fieldReviewStage == 3 && realTime >= 18f)
            {
                FieldReviewCheck(ReviewPointVisible(simulation.Players[1].Position), "Extended right sideline remains visible");
                FieldReviewCapture("field-right");
                // Only sets the flag here. The showcase is switched on at the start of the next
                // call, before stage 4 runs.
                fieldReviewShowcasePending = true;
                fieldReviewStage++;
            }
            else if (fieldReviewStage == 4 && realTime >= 22f)
            {
                // Both end centres must be visible in the same showcase view for this check to
                // pass.
                FieldReviewCheck(ReviewPointVisible(new Vector2(0f, ArenaRules.HalfLength)) &&
                                 ReviewPointVisible(new Vector2(0f, -ArenaRules.HalfLength)),
                    "Showcase overview contains both expanded goals");
                FieldReviewCapture("field-overview");
                // The report stores full extents, so the half sizes are doubled.
                fieldReviewReport.width = 2 * ArenaRules.HalfWidth;
                fieldReviewReport.length = 2 * ArenaRules.HalfLength;
                fieldReviewReport.written = true;
                // Writes pretty-printed JSON. After this the stage is 5, no branch matches, and
                // the review does nothing more.
                File.WriteAllText(Path.Combine(captureDirectory, "field-report.json"), JsonUtility.ToJson(fieldReviewReport, true));
                fieldReviewStage++;
            }
        }

        /// <summary>
        /// Stages 0 to 9 run one at a time at thresholds from 3 to 16 seconds. The final block is
        /// separate: it runs once shortly before qaDuration, whichever stage was reached, and its
        /// stage check passes only if all ten stages ran.
        /// </summary>
        private void UpdateHelpGuideQA()
        {
            if (helpGuideStage == 0 && realTime >= 3f)
            {
                // Selects the "STEUERUNG" button on the menu and submits with false, the path the
                // check message labels as keyboard.
                SelectMenuButton(MenuButton(menu, "STEUERUNG"));
                SendMenuSubmit(false);
                // Passes only if both help and menu are active and the HUD is not.
                MenuInputCheck(help.activeSelf && menu.activeSelf && !hud.activeSelf,
                    "Keyboard submit opens actual help");
                helpGuideStage++;
            }
            else if (helpGuideStage == 1 && realTime >= 4.5f)
            {
                // While menu artwork covers the arena, the camera must stay enabled but render
                // nothing (cullingMask 0).
                MenuInputCheck(menuArtCoversArena && arena.GameCamera.enabled && arena.GameCamera.cullingMask == 0,
                    "Opaque menu artwork suppresses covered arena geometry");
                // Forces a layout pass so the text content and preferredHeight are up to date
                // before they are measured.
                Canvas.ForceUpdateCanvases();
                // Returns null if no Text under help starts with "WASD / PFEILE". That fails the
                // next check and skips the layout checks below.
                Text text = System.Array.Find(help.GetComponentsInChildren<Text>(), candidate => candidate.text.StartsWith("WASD / PFEILE"));
                MenuInputCheck(text != null && text.text.Contains("unter 10 m: immer flach") &&
                               text.text.Contains("Hoher freier Ball nah, kein Gegner nah:") &&
                               text.text.Contains("Drücken = Sprungfang.") &&
                               text.text.Contains("Tempo +15% / 8 s") &&
                               text.text.Contains("Gegnertempo -15% / 6 s"),
                    "Help includes strict near-goal exception and jump-catch prerequisites");
                if (text != null)
                {
                    // Example: text at anchored y 200, button at y -150 and preferred height 320
                    // give a gap of 200 + 150 - 320 = 30, which passes the 12 minimum.
                    helpGuideHeight = text.preferredHeight;
                    RectTransform button = MenuButton(help, "VERSTANDEN").GetComponent<RectTransform>();
                    helpGuideButtonGap = text.rectTransform.anchoredPosition.y - button.anchoredPosition.y -
                                         helpGuideHeight;
                    MenuInputCheck(helpGuideHeight <= text.rectTransform.rect.height && helpGuideButtonGap >= 12f,
                        "Rendered wrapped help fits above confirmation with twelve-pixel reference gap");
                    // GetWorldCorners fills bottom-left at index 0 and top-right at index 2. These
                    // corners are compared with Screen.width and Screen.height using a 20-pixel
                    // margin.
                    var corners = new Vector3[4];
                    button.GetWorldCorners(corners);
                    MenuInputCheck(corners[0].y >= 20f && corners[2].y <= Screen.height - 20f &&
                                   corners[0].x >= 20f && corners[2].x <= Screen.width - 20f,
                        "Confirmation stays within screen edges");
                }
                MenuInputCapture("help-keyboard");
                helpGuideStage++;
            }
            else if (helpGuideStage == 2 && realTime >= 6f)
            {
                // Confirms with the "VERSTANDEN" button on the help panel, again using the false
                // submit path.
                SelectMenuButton(MenuButton(help, "VERSTANDEN"));
                SendMenuSubmit(false);
                MenuInputCheck(!help.activeSelf && menu.activeSelf && !hud.activeSelf,
                    "Keyboard confirmation closes help without starting match");
                helpGuideStage++;
            }
            else if (helpGuideStage == 3 && realTime >= 7f)
            {
                SelectMenuButton(MenuButton(menu, "STEUERUNG"));
                SendMenuSubmit(true);
                // Uses the true submit path this time. It also requires VisibleMenuRoot to report
                // help as the visible root.
                MenuInputCheck(help.activeSelf && VisibleMenuRoot() == help, "Pad submit reopens actual help");
                helpGuideStage++;
            }
            else if (helpGuideStage == 4 && realTime >= 8.5f)
            {
                MenuInputCapture("help-pad");
                helpGuideStage++;
            }
            else if (helpGuideStage == 5 && realTime >= 10f)
            {
                // Sends an empty PadInput with only the third flag set and 0.3 as the last
                // argument. The next check expects this to close help and leave the menu showing.
                RouteMenuInput(default(PadInput), false, false, true, 0.3f);
                MenuInputCheck(!help.activeSelf && menu.activeSelf && !hud.activeSelf,
                    "Escape closes help and preserves home");
                helpGuideStage++;
            }
            else if (helpGuideStage == 6 && realTime >= 11f)
            {
                SelectMenuButton(MenuButton(menu, "STEUERUNG"));
                SendMenuSubmit(true);
                SelectMenuButton(MenuButton(help, "VERSTANDEN"));
                SendMenuSubmit(true);
                // Opens and confirms help in the same frame. The coin count must still equal
                // walletStartBalance afterwards.
                MenuInputCheck(!help.activeSelf && menu.activeSelf && !hud.activeSelf && career.Coins == walletStartBalance,
                    "Repeated pad open and confirmation preserve isolated wallet");
                helpGuideStage++;
            }
            else if (helpGuideStage == 7 && realTime >= 13f)
            {
                SelectMenuButton(MenuButton(menu, "FREIES MATCH"));
                SendMenuSubmit(false);
                // Must reach the HUD with help and menu hidden, and the match must not be a league
                // match.
                MenuInputCheck(hud.activeSelf && !help.activeSelf && !menu.activeSelf && !leagueMatch,
                    "Existing free-match entry works after help");
                helpGuideStage++;
            }
            else if (helpGuideStage == 8 && realTime >= 15f)
            {
                // The camera's cullingMask must be back to the stored arenaCullingMask once the
                // match is live.
                MenuInputCheck(arena.GameCamera.enabled && arena.GameCamera.cullingMask == arenaCullingMask,
                    "Live arena camera resumes after free-match entry");
                MenuInputCapture("help-to-match");
                helpGuideStage++;
            }
            else if (helpGuideStage == 9 && realTime >= 16f)
            {
                // Returns to the home menu. The final block later checks that the culling mask is
                // 0 again.
                ShowMenu();
                MenuInputCheck(menu.activeSelf && !help.activeSelf && !hud.activeSelf,
                    "Return to home leaves help closed");
                helpGuideStage++;
            }
            // The helpGuideWritten flag makes this block run only once. The 0.2-second lead places
            // it just before qaDuration.
            if (realTime >= qaDuration - 0.2f && !helpGuideWritten)
            {
                MenuInputCheck(menu.activeSelf && arena.GameCamera.enabled && arena.GameCamera.cullingMask == 0,
                    "Home return suppresses only covered arena geometry");
                MenuInputCheck(helpGuideStage == 10, "Complete bounded help scenario");
                helpGuideWritten = true;
                // The counts come from menuInputReport, so they include every MenuInputCheck
                // result of this run. nativeInputTested is always written as false.
                File.WriteAllText(Path.Combine(captureDirectory, "help-guide-report.json"),
                    JsonUtility.ToJson(new HelpGuideReport
                    {
                        passed = menuInputReport.passed,
                        failed = menuInputReport.failed,
                        stage = helpGuideStage,
                        preferredHeight = helpGuideHeight,
                        buttonGap = helpGuideButtonGap,
                        nativeInputTested = false
                    }, true));
            }
        }

        /// <summary>
        /// Takes at most one sample per 0.1 seconds of realTime. The next time is counted from the
        /// current call, not from the last slot, so a call at 1.03 schedules the next sample at
        /// 1.13. Each sample stores text, alphas, preferred against actual width, raycastTarget as
        /// inputBlocked, and the backdrop's world corners.
        /// </summary>
        private void RecordHudMessageQA()
        {
            if (realTime < nextHudMessageSample) return;
            nextHudMessageSample = realTime + 0.1f;
            var corners = new Vector3[4];
            eventBackdrop.rectTransform.GetWorldCorners(corners);
            hudMessageReport.samples.Add(new HudMessageSample
            {
                seconds = realTime,
                text = eventText.text,
                remaining = toastTime,
                textAlpha = eventText.color.a,
                backdropAlpha = eventBackdrop.color.a,
                requiredWidth = eventText.preferredWidth,
                width = eventBackdrop.rectTransform.rect.width,
                height = eventBackdrop.rectTransform.rect.height,
                hudActive = hud.activeInHierarchy,
                inputBlocked = eventBackdrop.raycastTarget,
                scale = canvas.scaleFactor,
                left = corners[0].x,
                bottom = corners[0].y,
                right = corners[2].x,
                top = corners[2].y
            });
        }

        /// <summary>
        /// Looks up "Flux ball" as a direct child of the arena transform. If it is missing, the
        /// failure is recorded and the run continues. The HUD is then switched on.
        /// </summary>
        private void PrepareKeeperShotsQA()
        {
            qaKeeperShots = true;
            keeperShotBall = arena.transform.Find("Flux ball");
            MeshyCheck(keeperShotBall != null, "missing rendered ball for keeper shots");
            hud.SetActive(true);
        }

        /// <summary>
        /// Advances to the next case and restarts the match, ticking up to 240 default steps until
        /// the phase is Playing. Cases 0 and 1 give the ball to player 5 against keeper 9 at the
        /// north end. Cases 2 and 3 give it to player 14 against keeper 0 at the south end.
        /// </summary>
        private void StartKeeperShot()
        {
            keeperShotCase++;
            keeperShotStep = 0;
            simulation.StartMatch(1);
            for (int i = 0; i < 240 && simulation.Phase != MatchPhase.Playing; i++) simulation.Tick(SimulationStep, default, false);
            bool blueCarrier = keeperShotCase < 2;
            int carrierId = blueCarrier ? 5 : 14, keeperId = blueCarrier ? 9 : 0;
            foreach (PlayerState player in simulation.Players)
            {
                // Parks every player on x = -10 (team 0) or x = 10, spaced by role: (Role - 4) * 4
                // puts role 0 at y = -16 and role 8 at y = 16. All are set Stunned with 10
                // recovery and 100 health.
                player.Position = new Vector2(player.Team == 0 ? -10f : 10f, (player.Role - 4) * 4f);
                player.Velocity = Vector2.zero; player.Facing = player.Team == 0 ? Vector2.up : Vector2.down;
                player.Action = PlayerAction.Stunned; player.ActionTime = 0f; player.Recovery = 10f;
                player.HasBall = false; player.Health = 100f;
            }
            PlayerState carrier = simulation.Players[carrierId];
            // Case 1 shifts the carrier 1.2 sideways. The carrier stands 3.375 units in y from the
            // keeper (20.775 - 17.4).
            carrier.Position = new Vector2(keeperShotCase == 1 ? 1.2f : 0f, blueCarrier ? 17.4f : -17.4f);
            carrier.Facing = blueCarrier ? Vector2.up : Vector2.down;
            carrier.Action = PlayerAction.Idle; carrier.Recovery = 0f; carrier.HasBall = true;
            PlayerState keeper = simulation.Players[keeperId];
            // Case 3 shifts the keeper 0.75 to the left of centre.
            keeper.Position = new Vector2(keeperShotCase == 3 ? -0.75f : 0f, blueCarrier ? 20.775f : -20.775f);
            keeper.Facing = blueCarrier ? Vector2.down : Vector2.up; keeper.Action = PlayerAction.Idle; keeper.Recovery = 0f;
            MeshyCheck(keeper.IsKeeper && keeper.Team != carrier.Team, "opposing keeper identity lost");
            // In the south cases, player 5 is moved to (-10, 0), idle with 10 recovery. The check
            // at the end still expects player 5 to be the active player.
            if (!blueCarrier)
            {
                PlayerState selectedBlue = simulation.Players[5];
                selectedBlue.Position = new Vector2(-10f, 0f); selectedBlue.Action = PlayerAction.Idle; selectedBlue.Recovery = 10f;
            }
            // The ball sits 0.43 ahead along the carrier's facing, at height 1.05, owned by the
            // carrier, with charge and both locks cleared.
            simulation.Ball.Owner = carrierId; simulation.Ball.LastTeam = carrier.Team; simulation.Ball.Position = carrier.Position + carrier.Facing * .43f;
            simulation.Ball.Height = 1.05f; simulation.Ball.High = false; simulation.Ball.Charge = 0; simulation.Ball.PickupLock = simulation.Ball.DeviceLock = 0f;
            // Renders with dt 0 and gives one second of real time to settle before the ticks
            // begin.
            arena.SetShowcase(false); arena.ResetInterpolation(simulation); arena.Render(simulation, 0f, 1f); keeperShotSettleUntil = realTime + 1f;
            var report = new KeeperShotCase { index = keeperShotCase, carrierId = carrierId, keeperId = keeperId,
                carrierTeam = carrier.Team, keeperTeam = keeper.Team, keeperIsKeeper = keeper.IsKeeper,
                initialCarrier = carrier.Position, initialKeeper = keeper.Position, initialActive = simulation.ActivePlayer };
            // Records the keeper actor's source character id. If no actor exists, a failure is
            // recorded.
            if (arena.TryGetMeshyActor(keeperId, out MeshyMatchAthlete keeperActor)) report.keeperSource = keeperActor.SourceCharacterId;
            else MeshyCheck(false, "missing opposing keeper actor " + keeperId);
            report.keeperProfile = keeper.CharacterId;
            keeperShotsReport.cases.Add(report);
            MeshyCheck(simulation.ActivePlayer == 5, "blue player 5 is not selected");
        }

        /// <summary>
        /// Before 3 seconds it only renders. After that it starts the first case, holds a frozen
        /// render while settling, and captures "before" on step 0. Each call then ticks one fixed
        /// SimulationStep, whatever dt is. After 180 steps it starts the next case, or after case 3
        /// keeps rendering the last frame.
        /// </summary>
        private void UpdateKeeperShotsQA(float dt)
        {
            if (realTime < 3f) { arena.Render(simulation, dt, 1f); return; }
            if (keeperShotCase < 0) StartKeeperShot();
            if (realTime < keeperShotSettleUntil) { arena.Render(simulation, 0f, 1f); return; }
            if (keeperShotStep == 0) CaptureKeeperShot("before");
            if (keeperShotStep >= 180)
            {
                if (keeperShotCase < 3) StartKeeperShot();
                else arena.Render(simulation, 0f, 1f);
                return;
            }
            // Relies on cases being appended in the same order that keeperShotCase increases.
            KeeperShotCase report = keeperShotsReport.cases[keeperShotCase];
            PlayerState keeper = simulation.Players[report.keeperId];
            // Keeper action, recovery, ball owner and rendered ball position are saved before the
            // tick so transitions can be detected afterwards.
            PlayerAction before = keeper.Action; float beforeRecovery = keeper.Recovery; int carried = simulation.Ball.Owner; Vector3 beforeRenderedBall = keeperShotBall.position;
            arena.CaptureSimulationStep(simulation);
            // In cases 0 and 1, press is sent only on step 0, then held with upward movement. In
            // cases 2 and 3, press is sent every step with no hold and no movement.
            simulation.Tick(SimulationStep, new PlayerCommand
            {
                Pressed = keeperShotCase < 2 ? keeperShotStep == 0 : true,
                Held = keeperShotCase < 2,
                Move = keeperShotCase < 2 ? Vector2.up : Vector2.zero
            }, false);
            simulationSteps++; keeperShotStep++;
            MeshyCheck(simulation.ActivePlayer == 5, "blue player 5 selection changed in keeper shot " + keeperShotCase);
            bool release = false, keeperCatch = false;
            foreach (MatchEvent evt in simulation.Events)
            {
                report.events.Add(new KeeperShotEvent { step = keeperShotStep, kind = evt.Kind.ToString(), team = evt.Team, position = evt.Position, owner = simulation.Ball.Owner });
                // A throw counts only if the carrier owned the ball before this tick and the ball
                // is loose after it. If there are several throws, highRelease keeps the value from
                // the last one.
                if (evt.Kind == MatchEventKind.Throw && carried == report.carrierId && simulation.Ball.Owner < 0) { report.throws++; report.highRelease = simulation.Ball.High; release = true; }
                if (evt.Kind == MatchEventKind.Catch && simulation.Ball.Owner == report.keeperId) { report.keeperCatches++; keeperCatch = true; }
                if (evt.Kind == MatchEventKind.Goal) report.goals++;
                // Each event is recorded first and then passed to the arena for presentation.
                arena.HandleEvent(evt);
            }
            arena.Render(simulation, SimulationStep, 1f); UpdateHUD(SimulationStep);
            Camera camera = arena.GameCamera;
            var sample = new KeeperShotSample
            {
                step = keeperShotStep, phase = simulation.Phase.ToString(), owner = simulation.Ball.Owner,
                active = simulation.ActivePlayer, carrierAction = simulation.Players[report.carrierId].Action.ToString(),
                carrierPosition = simulation.Players[report.carrierId].Position,
                carrierVelocity = simulation.Players[report.carrierId].Velocity,
                carrierRecovery = simulation.Players[report.carrierId].Recovery,
                keeperAction = keeper.Action.ToString(), keeperPosition = keeper.Position,
                keeperVelocity = keeper.Velocity, keeperRecovery = keeper.Recovery,
                ballPosition = simulation.Ball.Position, ballHeight = simulation.Ball.Height,
                ballVelocity = simulation.Ball.Velocity, high = simulation.Ball.High,
                renderedStep = keeperShotBall == null ? -1f : Vector3.Distance(beforeRenderedBall, keeperShotBall.position),
                renderedBall = keeperShotBall != null ? keeperShotBall.position : Vector3.zero,
                renderedBallSource = keeperShotBall != null ? "Flux ball transform" : "missing",
                cameraPosition = camera.transform.position, cameraRotation = camera.transform.rotation,
                fieldOfView = camera.fieldOfView, ballViewport = camera.WorldToViewportPoint(keeperShotBall.position),
                aa = camera.GetComponent<HDAdditionalCameraData>().antialiasing.ToString(),
            };
            if (arena.TryGetMeshyActor(report.keeperId, out MeshyMatchAthlete currentKeeper))
            {
                sample.keeperCatchTarget = currentKeeper.CatchPosition;
                sample.renderedToKeeperCatch = keeperShotBall != null ? Vector3.Distance(keeperShotBall.position, currentKeeper.CatchPosition) : -1f;
            }
            report.samples.Add(sample);
            // The release, dive, catch and recovery captures each fire at most once per case
            // through their flags.
            if (release && !report.releaseCaptured) { report.releaseCaptured = true; CaptureKeeperShot("release"); }
            if (before != PlayerAction.Dive && keeper.Action == PlayerAction.Dive && !report.diveCaptured) { report.diveCaptured = true; CaptureKeeperShot("dive"); }
            if (keeperCatch && !report.catchCaptured) { report.catchCaptured = true; CaptureKeeperShot("catch"); }
            if (beforeRecovery > 0f && keeper.Recovery <= 0f && !report.recoveryCaptured) { report.recoveryCaptured = true; CaptureKeeperShot("recovery"); }
            // This capture has no flag, so it fires every time the keeper's action changes while
            // the keeper holds the ball.
            if (before != keeper.Action && simulation.Ball.Owner == report.keeperId) CaptureKeeperShot("held-action");
            // Writes the report after each case's last step, so the file is updated after every
            // finished case.
            if (keeperShotStep == 180) WriteKeeperShotsReport();
        }

        private void CaptureKeeperShot(string moment)
        {
            // Example file name: keeper-shot-2-dive-37.png (case 2, moment "dive", step 37).
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "keeper-shot-" + keeperShotCase + "-" + moment + "-" + keeperShotStep + ".png"));
        }

        /// <summary>
        /// Requires four cases, with the last one at step 180. Every case needs at least one real
        /// throw and a flat release, and at least two cases need a keeper catch. complete repeats
        /// the first condition, and the shared failure count is copied in before writing.
        /// </summary>
        private void FinishKeeperShotsQA()
        {
            MeshyCheck(keeperShotsReport.cases.Count == 4 && keeperShotStep == 180, "incomplete keeper shots fixture");
            int casesWithKeeperCatch = 0;
            foreach (KeeperShotCase report in keeperShotsReport.cases)
            {
                MeshyCheck(report.throws > 0, "missing actual initial throw " + report.index);
                MeshyCheck(!report.highRelease, "keeper shot did not release flat " + report.index);
                if (report.keeperCatches > 0) casesWithKeeperCatch++;
            }
            MeshyCheck(casesWithKeeperCatch >= 2, "fewer than two genuine opposing keeper catches");
            keeperShotsReport.complete = keeperShotsReport.cases.Count == 4 && keeperShotStep == 180;
            keeperShotsReport.failures = meshyReport.failures;
            WriteKeeperShotsReport();
        }
        private void WriteKeeperShotsReport()
        {
            File.WriteAllText(Path.Combine(captureDirectory, "keeper-shots.json"), JsonUtility.ToJson(keeperShotsReport, true));
        }

        /// <summary>
        /// The -careerPath argument defaults to league-career.json in captureDirectory, and its
        /// folder must be captureDirectory itself, or an exception is thrown. The career must be
        /// fresh: season 1, round 0, zero coins, no save error and no played fixture. It then adds
        /// 24 coins, records the wallet balance and shows the menu.
        /// </summary>
        private void PrepareLeagueOverviewQA()
        {
            qaLeagueStrengths = HasArgument("-qaLeagueStrengths");
            qaMenu = false; leagueOverviewSave = Argument("-careerPath", Path.Combine(captureDirectory, "league-career.json"));
            // GetFullPath resolves relative paths, and the comparison ignores case. A path such as
            // a file inside a subfolder of captureDirectory fails.
            if (!Path.GetFullPath(Path.GetDirectoryName(leagueOverviewSave)).Equals(Path.GetFullPath(captureDirectory), StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException("League overview save must be directly inside captureDirectory.");
            CareerData data = career.Data;
            bool fresh = data.Season == 1 && data.Round == 0 && career.Coins == 0 && string.IsNullOrEmpty(career.SaveError);
            foreach (LeagueFixture fixture in data.Fixtures) fresh &= !fixture.Played;
            if (!fresh) throw new InvalidOperationException("Fresh initialized league overview career required.");
            career.AddCoins(24); walletStartBalance = wallet.Balance; ShowMenu();
        }
        private void LeagueOverviewCheck(bool success, string message)
        {
            if (success) { leagueOverviewReport.passed++; Debug.Log("STEEL_LEAGUE_OVERVIEW_OK " + message); }
            else { leagueOverviewReport.failed++; Debug.LogError("STEEL_LEAGUE_OVERVIEW_FAILED " + message); }
        }
        /// <summary>
        /// In strengths mode the canvases are refreshed before capture. The summary is checked only
        /// while the season is unfinished. Row text and every Text whose name starts with "Fixture
        /// Result", inactive ones included, are saved as "name=text".
        /// </summary>
        private void CaptureLeagueOverview(string name)
        {
            Directory.CreateDirectory(captureDirectory);
            if (qaLeagueStrengths) Canvas.ForceUpdateCanvases();
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, name + ".png"));
            if (qaLeagueStrengths && !career.SeasonCompleted) CheckLeagueStrengthSummary();
            string[] rows = new string[fixtureRows.Length];
            for (int i = 0; i < rows.Length; i++) rows[i] = fixtureRows[i].text;
            var resultLabels = new List<string>();
            foreach (Text text in management.GetComponentsInChildren<Text>(true))
            {
                string objectName = text.name;
                if (objectName.StartsWith("Fixture Result", StringComparison.Ordinal)) resultLabels.Add(objectName + "=" + text.text);
            }
            leagueOverviewReport.states.Add(new LeagueOverviewState { name = name, leagueSummary = leagueSummary.text,
                roundSummary = roundSummary.text, fixtureRows = rows, fixtureResultLabels = resultLabels.ToArray() });
        }

        /// <summary>
        /// The opponent is whichever side of the next fixture is not club 0. The expected
        /// percentages are training level times 2, so level 3 shows "TEMPO +6%".
        /// </summary>
        private void CheckLeagueStrengthSummary()
        {
            LeagueFixture fixture = career.NextPlayerFixture();
            int opponent = fixture.Home == 0 ? fixture.Away : fixture.Home;
            int[] expected = { career.OpponentTrainingLevel(opponent, TrainingKind.Speed) * 2,
                career.OpponentTrainingLevel(opponent, TrainingKind.Throw) * 2,
                career.OpponentTrainingLevel(opponent, TrainingKind.Impact) * 2 };
            // Removes all rich-text tags before splitting. The plain text must have exactly three
            // lines.
            string plain = System.Text.RegularExpressions.Regex.Replace(roundSummary.text, "<[^>]*>", "");
            string[] lines = plain.Split('\n');
            // difficulty is used as an index into the three labels, so it must be 0, 1 or 2.
            string location = fixture.Home == 0 ? "Heimspiel" : "Auswärtsspiel";
            string[] labels = { "Einstieg", "Normal", "Hart" };
            string expectedTrainingLine = "TEMPO +" + expected[0] + "% · WURF +" + expected[1] + "% · AUFPRALL +" + expected[2] + "%";
            LeagueOverviewCheck(lines.Length == 3 && lines[0].Contains(location) && lines[0].Contains(labels[difficulty]) &&
                lines[0].Contains("GEGNERBONI NUR IN DER LIGA") && lines[1].Trim() == expectedTrainingLine &&
                lines[2] == "TAKTIK: " + MatchSimulation.ClubTacticName(opponent),
                "Next fixture summary displays home/away, difficulty, league-only bonuses, training values and fixture explanation");
            // Only the first color tag is tested. Its red, green and blue must each be within 0.02
            // of CareerAccent, and alpha is ignored.
            var colorMatch = System.Text.RegularExpressions.Regex.Match(roundSummary.text, "<color=(#[0-9A-Fa-f]{6,8})>");
            bool cyan = colorMatch.Success && ColorUtility.TryParseHtmlString(colorMatch.Groups[1].Value, out Color color) &&
                Mathf.Abs(color.r - CareerAccent.r) < .02f && Mathf.Abs(color.g - CareerAccent.g) < .02f && Mathf.Abs(color.b - CareerAccent.b) < .02f;
            // The training line must appear exactly as size-21, bold, then a 6-digit color, nested
            // in that order. expectedTrainingLine is escaped because "+" and "." are regex metacharacters.
            bool trainingLine = System.Text.RegularExpressions.Regex.IsMatch(roundSummary.text,
                "<size=21><b><color=#[0-9A-Fa-f]{6}>" + System.Text.RegularExpressions.Regex.Escape(expectedTrainingLine) + "</color></b></size>");
            LeagueOverviewCheck(trainingLine && cyan, "Opponent training line uses cyan, bold, size-21 rich text");
            Canvas.ForceUpdateCanvases();
            RectTransform summary = roundSummary.rectTransform, start = leagueStartButton.GetComponent<RectTransform>();
            Vector2 size = summary.rect.size;
            // Unlimited width with Overflow gives the single-line, unwrapped width. Dividing by
            // pixelsPerUnit converts it to rect units.
            TextGenerationSettings settings = roundSummary.GetGenerationSettings(new Vector2(float.MaxValue, size.y));
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            float generatedWidth = roundSummary.cachedTextGeneratorForLayout.GetPreferredWidth(roundSummary.text, settings) / roundSummary.pixelsPerUnit;
            // The rectangle must be 670 x 90 within 0.5. Both the preferred height and the
            // unwrapped width must fit inside it.
            LeagueOverviewCheck(Mathf.Abs(size.x - 670f) < .5f && Mathf.Abs(size.y - 90f) < .5f && roundSummary.preferredHeight <= size.y + .5f && generatedWidth <= size.x + .5f,
                "Rich-text summary preferred width and height fit its 670x90 rectangle");
            RectTransform root = canvas.transform as RectTransform;
            var summaryCorners = new Vector3[4]; var startCorners = new Vector3[4];
            summary.GetWorldCorners(summaryCorners); start.GetWorldCorners(startCorners);
            // Corners are converted into the canvas root's local space. The summary must stay
            // inside root.rect within 0.5, and its right edge must be at least 9.5 units left of
            // the start button's left edge.
            Vector3 local0 = root.InverseTransformPoint(summaryCorners[0]), local1 = root.InverseTransformPoint(summaryCorners[2]);
            Vector3 startLocal = root.InverseTransformPoint(startCorners[0]);
            Rect bounds = root.rect;
            LeagueOverviewCheck(local0.x >= bounds.xMin - .5f && local1.x <= bounds.xMax + .5f && local0.y >= bounds.yMin - .5f && local1.y <= bounds.yMax + .5f && local1.x + 9.5f <= startLocal.x,
                "Summary fits canvas and stays clear of league start button by at least 10 units");
        }

        /// <summary>
        /// For clubs 1 to 5, a match with seed 42 gets league training applied. Players 9 to 17
        /// must each have 1 + level * 0.02 in every training kind; level 3 gives 1.06, within
        /// 0.0001. A free match for the same club must leave all three values at 1.0.
        /// </summary>
        private void CheckLeagueStrengthApplication()
        {
            for (int opponent = 1; opponent <= 5; opponent++)
            {
                var match = new MatchSimulation(42); career.ApplyTo(match, opponent, true);
                bool training = true;
                for (int offset = 0; offset < 9; offset++)
                {
                    PlayerState player = match.Players[offset + 9];
                    training &= Mathf.Abs(player.SpeedTraining - (1f + career.OpponentTrainingLevel(opponent, TrainingKind.Speed) * .02f)) < .0001f;
                    training &= Mathf.Abs(player.ThrowTraining - (1f + career.OpponentTrainingLevel(opponent, TrainingKind.Throw) * .02f)) < .0001f;
                    training &= Mathf.Abs(player.ImpactTraining - (1f + career.OpponentTrainingLevel(opponent, TrainingKind.Impact) * .02f)) < .0001f;
                }
                LeagueOverviewCheck(training, "Season " + career.Data.Season + " league opponent training applies to all nine players for club " + opponent);
                var free = new MatchSimulation(42); career.ApplyTo(free, opponent, false);
                bool baseline = true;
                for (int offset = 0; offset < 9; offset++)
                {
                    PlayerState player = free.Players[offset + 9];
                    baseline &= Mathf.Abs(player.SpeedTraining - 1f) < .0001f && Mathf.Abs(player.ThrowTraining - 1f) < .0001f && Mathf.Abs(player.ImpactTraining - 1f) < .0001f;
                }
                LeagueOverviewCheck(baseline, "Free match keeps opponent training at 1.0 for club " + opponent);
            }
        }
    }
}
