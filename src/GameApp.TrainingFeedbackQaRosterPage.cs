/*
 * Runs two scripted QA passes inside the game app and builds the roster page of the career screen.
 * UpdateTrainingConsoleQA moves a stage counter forward on realTime thresholds. At each stage it
 * clicks real squad and training buttons, reloads saves, checks results and finally writes a JSON
 * report just before qaDuration. The user-feedback pass first records athlete appearance in
 * PrepareUserFeedbackQA. UpdateUserFeedbackQA then takes two floor-reflection screenshots and
 * plays eight scripted throws set up by StartFeedbackShot, and FinishUserFeedbackQA checks and
 * writes the result. BuildRosterManagement creates the bank and transfer page once, and
 * OpenRosterManagement shows and scales it; its buttons go through career and AdvanceRosterOffer
 * before refreshing.
 */
using System;
using System.Collections.Generic;

namespace RalbeLor
{
    public sealed partial class GameApp : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Called every frame. A fresh run moves trainingConsoleStage through 0 to 8 at 3, 5, 8,
        /// 11, 14, 17, 20 and 23 s. A reload run jumps from stage 0 straight to 6 and uses the 6 s
        /// and 8 s thresholds instead. The capture blocks come first and return, so each screenshot
        /// is taken on its own frame before that stage's action runs. Each capture has a flag so it
        /// fires only once.
        /// </summary>
        private void UpdateTrainingConsoleQA()
        {
            if (trainingConsoleStage == 1 && realTime >= 4f && !trainingNoCoinsCaptured)
            {
                TrainingConsoleCapture("training-no-coins");
                trainingNoCoinsCaptured = true;
                return;
            }
            if (trainingConsoleStage == 4 && realTime >= 13f && !trainingMaximumCaptured)
            {
                TrainingConsoleCapture("training-maximum");
                trainingMaximumCaptured = true;
                return;
            }
            // In a reload run stage 6 is already reached at 3 s, so its capture comes at 4 s
            // rather than 18 s.
            if (trainingConsoleStage == 6 && realTime >= (trainingConsoleReload ? 4f : 18f) && !trainingReloadCaptured)
            {
                TrainingConsoleCapture("training-reloaded");
                trainingReloadCaptured = true;
                return;
            }
            if (trainingConsoleStage == 7 && realTime >= (trainingConsoleReload ? 7f : 22f) && !trainingLockedCaptured)
            {
                TrainingConsoleCapture("training-save-locked");
                trainingLockedCaptured = true;
                return;
            }

            if (trainingConsoleStage == 0 && realTime >= 3f)
            {
                OpenCareer(true);
                var portrait = FindTrainingPortrait();
                bool meshy = MeshyAthletesEnabled;
                // The portrait texture must be 1536×1536 when MeshyAthletesEnabled is set,
                // otherwise 2048×1536. That matches a 3×3 grid of 512-pixel cells or an 8×6 grid
                // of 256-pixel cells.
                TrainingConsoleCheck(portrait != null && portrait.texture != null && portrait.texture.width == (meshy ? 1536 : 2048) && portrait.texture.height == 1536, meshy ? "Meshy 9-portrait atlas visible in selected profile" : "Imported 48-portrait atlas visible in selected profile");
                // Clicks each of the nine starter buttons through onClick. Each click must update
                // selectedSquad, and the detail text must contain the athlete's upper-cased name.
                for (int slot = 0; slot < 9; slot++)
                {
                    squadButtons[slot].onClick.Invoke();
                    var member = CharacterRoster.Get(career.Data.Squad[slot].CharacterId);
                    TrainingConsoleCheck(selectedSquad == slot && squadDetail.text.Contains(member.Name.ToUpperInvariant()), "Select squad profile " + slot);
                    int id = career.Data.Squad[slot].CharacterId;
                    int sourceIndex = MeshyMatchAthlete.ResolveSourceIndex(id);
                    // Expected UV cell: with the Meshy grid, sourceIndex 4 gives x = 1/3 and y = 1
                    // - 2/3 = 1/3 (size 1/3 × 1/3). With the 8×6 grid, id 10 gives x = 2/8 = 0.25
                    // and y = 1 - 2/6 = 2/3 (size 0.125 × 1/6). Rows count downward from the top
                    // of the texture.
                    var expected = meshy
                        ? new UnityEngine.Rect((sourceIndex % 3) / 3f, 1f - (sourceIndex / 3 + 1) / 3f, 1f / 3f, 1f / 3f)
                        : new UnityEngine.Rect((id % 8) / 8f, 1f - (id / 8 + 1) / 6f, 0.125f, 1f / 6f);
                    TrainingConsoleCheck(portrait != null && portrait.uvRect == expected, "Correct atlas portrait for squad " + slot);
                }

                // Sends synthetic move events. Moving right from slot 0 must reach slot 1, and
                // moving down from slot 1 must reach slot 4, which the checks treat as a
                // three-column grid.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(squadButtons[0].gameObject);
                UnityEngine.EventSystems.ExecuteEvents.Execute(squadButtons[0].gameObject, new UnityEngine.EventSystems.AxisEventData(UnityEngine.EventSystems.EventSystem.current)
                {
                    moveDir = UnityEngine.EventSystems.MoveDirection.Right,
                    moveVector = UnityEngine.Vector2.right
                }, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
                TrainingConsoleCheck(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == squadButtons[1].gameObject, "Grid navigation moves right to adjacent player");
                UnityEngine.EventSystems.ExecuteEvents.Execute(squadButtons[1].gameObject, new UnityEngine.EventSystems.AxisEventData(UnityEngine.EventSystems.EventSystem.current)
                {
                    moveDir = UnityEngine.EventSystems.MoveDirection.Down,
                    moveVector = UnityEngine.Vector2.down
                }, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
                TrainingConsoleCheck(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == squadButtons[4].gameObject, "Grid navigation moves down to next row");
                // Leaves squad slot 1 selected. Every later check expects the training purchases
                // to land on career.Data.Squad[1].
                squadButtons[1].onClick.Invoke();
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(squadButtons[1].gameObject);
                // A reload run expects the saved state that a full run leaves behind: Speed 5,
                // Throw 1, Impact 1 and 73 coins. It then skips straight to stage 6.
                if (trainingConsoleReload)
                {
                    var reloadedMember = career.Data.Squad[1];
                    TrainingConsoleCheck(reloadedMember.Speed == 5 && reloadedMember.Throw == 1 && reloadedMember.Impact == 1 && career.Coins == 73, "New process reloads all training and exact coin balance");
                    TrainingConsoleCheck(!trainingButtons[0].interactable, "Reloaded maximum cannot be bought again");
                    trainingConsoleStage = 6;
                }
                else
                {
                    // A fresh save is expected to hold zero coins, so every training button must
                    // start disabled.
                    TrainingConsoleCheck(career.Coins == 0 && TrainingButtonsDisabled(), "Insufficient coins disable all training purchases");
                    trainingConsoleStage = 1;
                }
            }
            else if (trainingConsoleStage == 1 && realTime >= 5f)
            {
                // Grants 24 coins and buys one level of each of the three kinds. The check expects
                // 15 coins left, so the three purchases cost 9 together. The width of attribute
                // bar 0 is read before and after to show that the display follows real
                // progression.
                career.AddCoins(24);
                RefreshTraining();
                float beforeAttributeWidth = TrainingAttributeWidth(0);
                TrainingConsoleCheck(beforeAttributeWidth > 0f, "Effective attribute bar rendered");
                for (int i = 0; i < 3; i++)
                {
                    TrainingConsoleCheck(trainingButtons[i].interactable, "Affordable training enabled " + i);
                    trainingButtons[i].onClick.Invoke();
                }
                var trained = career.Data.Squad[1];
                TrainingConsoleCheck(career.Coins == 15 && trained.Speed == 1 && trained.Throw == 1 && trained.Impact == 1, "Three real UI purchases debit nine coins once");
                TrainingConsoleCheck(TrainingAttributeWidth(0) > beforeAttributeWidth, "Effective attribute bar grows after actual training");
                trainingConsoleStage = 2;
            }
            else if (trainingConsoleStage == 2 && realTime >= 8f)
            {
                TrainingConsoleCapture("training-trained");
                trainingConsoleStage = 3;
            }
            else if (trainingConsoleStage == 3 && realTime >= 11f)
            {
                // Starts from 15 + 100 = 115 coins. Four Speed purchases take Speed from 1 to 5
                // and must leave 73, so those four levels cost 42.
                career.AddCoins(100);
                RefreshTraining();
                // Enough coins may be visible, but the reached maximum must be enforced by progression state.
                for (int training = 0; training < 4; training++) trainingButtons[0].onClick.Invoke();
                TrainingConsoleCheck(career.Coins == 73 && career.Data.Squad[1].Speed == 5 && !trainingButtons[0].interactable, "Five-level cap and increasing prices retained");
                // Invoking onClick directly skips the interactable flag. This checks that the
                // purchase path itself rejects the capped level.
                trainingButtons[0].onClick.Invoke();
                TrainingConsoleCheck(career.Coins == 73 && career.Data.Squad[1].Speed == 5, "Rejected capped callback preserves balance");
                trainingConsoleStage = 4;
            }
            else if (trainingConsoleStage == 4 && realTime >= 14f)
            {
                // Player 1's multipliers are checked to within 0.0001, to absorb float error. The
                // test expects 1.1 for Speed level 5 and 1.02 for Throw and Impact level 1. The
                // match is paused afterwards so it does not run on during later stages.
                StartPlayableMatch(false);
                TrainingConsoleCheck(UnityEngine.Mathf.Abs(simulation.Players[1].SpeedTraining - 1.1f) < 0.0001f && UnityEngine.Mathf.Abs(simulation.Players[1].ThrowTraining - 1.02f) < 0.0001f && UnityEngine.Mathf.Abs(simulation.Players[1].ImpactTraining - 1.02f) < 0.0001f, "Visible training applies to actual playable match");
                paused = true;
                trainingConsoleStage = 5;
            }
            else if (trainingConsoleStage == 5 && realTime >= 17f)
            {
                // Rebuilds career from trainingConsoleSave, as a restart would. The wallet is
                // rebuilt too, because it is constructed from the current career object.
                career = new CareerProgress(trainingConsoleSave, 0);
                wallet = new CoinWallet(career);
                ShowMenu();
                OpenCareer(true);
                squadButtons[1].onClick.Invoke();
                TrainingConsoleCheck(career.Coins == 73 && career.Data.Squad[1].Speed == 5, "Save reload and repeated reopening preserve progress");
                trainingConsoleStage = 6;
            }
            else if (trainingConsoleStage == 6 && realTime >= (trainingConsoleReload ? 6f : 20f))
            {
                // Writes non-JSON text to a separate file and loads it. CareerProgress must then
                // report SaveError and the page must disable purchases. trainingConsoleSave itself
                // is never written here.
                string bad = System.IO.Path.Combine(captureDirectory, "isolated-corrupt-career.json");
                System.IO.File.WriteAllText(bad, "invalid isolated test save");
                career = new CareerProgress(bad, 0);
                wallet = new CoinWallet(career);
                OpenCareer(true);
                TrainingConsoleCheck(!string.IsNullOrEmpty(career.SaveError) && TrainingButtonsDisabled(), "Read-only save disables purchases with visible error");
                trainingConsoleStage = 7;
            }
            else if (trainingConsoleStage == 7 && realTime >= (trainingConsoleReload ? 8f : 23f))
            {
                // The stage-7 capture above was taken on the corrupt save. This step returns to
                // the valid save, closes and reopens the page, and reaches stage 8, which the
                // final check requires.
                career = new CareerProgress(trainingConsoleSave, 0);
                wallet = new CoinWallet(career);
                OpenCareer(false);
                OpenCareer(true);
                squadButtons[1].onClick.Invoke();
                trainingConsoleStage = 8;
            }
            // Runs once, 0.2 s before qaDuration. If stage 8 was not reached, the completeness
            // check fails but the report is still written.
            if (realTime >= qaDuration - 0.2f && !trainingConsoleReport.written)
            {
                TrainingConsoleCheck(trainingConsoleStage == 8, "Complete graphical training runtime scenario");
                trainingConsoleReport.coins = career.Coins;
                trainingConsoleReport.nativeInputTested = false;
                trainingConsoleReport.written = true;
                System.IO.File.WriteAllText(System.IO.Path.Combine(captureDirectory, "training-ui-report.json"), UnityEngine.JsonUtility.ToJson(trainingConsoleReport, true));
            }
        }

        /// <summary>
        /// Must run before the update and finish steps. It stores the probe's multiplier and player
        /// 5's CharacterId so FinishUserFeedbackQA can restore them, and it audits up to 18
        /// athletes.
        /// </summary>
        private void PrepareUserFeedbackQA()
        {
            qaUserFeedback = true;
            feedbackMirror = arena.GetComponentInChildren<UnityEngine.Rendering.HighDefinition.PlanarReflectionProbe>();
            feedbackOriginalMultiplier = feedbackMirror.multiplier;
            feedbackOriginalCharacter = simulation.Players[5].CharacterId;
            hud.SetActive(true);
            for (int i = 0; i < 18; i++)
            {
                MeshyMatchAthlete actor;
                // Indices without an actor are skipped, so the list can hold fewer than 18
                // entries. In that case the accept check on the athlete count fails.
                if (!arena.TryGetMeshyActor(i, out actor)) continue;
                // The cue is found by path; index 3, for example, gives "Athlete 03/Team floor
                // cue". A missing cue records zero width, points and radius and a clear color
                // instead of throwing.
                UnityEngine.Transform cueTransform = arena.transform.Find("Athlete " + i.ToString("00") + "/Team floor cue");
                UnityEngine.LineRenderer cue = cueTransform != null ? cueTransform.GetComponent<UnityEngine.LineRenderer>() : null;
                var renderer = actor.VisualRoot.GetComponentInChildren<UnityEngine.SkinnedMeshRenderer>();
                feedbackReport.athletes.Add(new FeedbackAthlete
                {
                    profile = simulation.Players[i].CharacterId,
                    source = actor.SourceCharacterId,
                    team = actor.Team,
                    model = actor.VisualRoot.GetChild(0).name,
                    baseColor = renderer.sharedMaterial.GetColor("_BaseColor"),
                    cueReady = cue != null,
                    cueWidth = cue != null ? cue.widthMultiplier : 0f,
                    cuePoints = cue != null ? cue.positionCount : 0,
                    cueRadius = cue != null ? cue.GetPosition(0).magnitude : 0f,
                    cueColor = cue != null ? cue.sharedMaterial.GetColor("_UnlitColor") : UnityEngine.Color.clear
                });
            }
        }

        /// <summary>
        /// Before 3 s the scene renders normally. From 3 to 11 s reflection screenshots are taken
        /// with the simulation frozen. From 11 s eight scripted throws play, each after one second
        /// of settling and then lasting 90 simulation ticks.
        /// </summary>
        private void UpdateUserFeedbackQA(float dt)
        {
            if (realTime < 3f)
            {
                arena.Render(simulation, dt, 1f);
                return;
            }

            if (realTime < 11f)
            {
                // Phase 0 (3–7 s) forces the mirror multiplier to 1 and captures at 5 s. Phase 1
                // (7–11 s) restores the stored multiplier and captures at 9 s, giving a
                // prior/current pair. Changing phase clears the captured flag, so each phase takes
                // one screenshot.
                int phase = realTime < 7f ? 0 : 1;
                if (phase != feedbackReflectionStage)
                {
                    feedbackReflectionStage = phase;
                    feedbackReflectionCaptured = false;
                    feedbackMirror.multiplier = phase == 0 ? 1f : feedbackOriginalMultiplier;
                }
                // A dt of 0 renders the current state without advancing it.
                arena.Render(simulation, 0f, 1f);
                if (!feedbackReflectionCaptured && realTime >= (phase == 0 ? 5f : 9f))
                {
                    feedbackReflectionCaptured = true;
                    feedbackReport.reflections.Add(new FeedbackReflection
                    {
                        multiplier = feedbackMirror.multiplier,
                        weight = feedbackMirror.weight,
                        textureReady = feedbackMirror.realtimeTexture != null,
                        cameraPosition = arena.GameCamera.transform.position,
                        cameraRotation = arena.GameCamera.transform.rotation,
                        aa = arena.GameCamera.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>().antialiasing.ToString()
                    });
                    UnityEngine.ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory, phase == 0 ? "feedback-reflection-prior.png" : "feedback-reflection-current.png"));
                }
                return;
            }

            // feedbackCase starts below 0, which triggers the first shot. Each time a shot reaches
            // 90 steps the next one starts, until case 7 has finished.
            if (feedbackCase < 0 || (feedbackStep >= 90 && feedbackCase < 7)) StartFeedbackShot();
            // During the one-second settle, and after the last shot ends, the scene is only
            // rendered and no tick runs.
            if (realTime < feedbackSettleUntil || feedbackStep >= 90)
            {
                arena.Render(simulation, 0f, 1f);
                return;
            }

            var shot = feedbackReport.shots[feedbackCase];
            // Pressed is true only on the first tick, so each shot issues exactly one press. Held
            // comes from the shot setup, and Move points up except in the sideways case 7.
            var command = new PlayerCommand
            {
                Pressed = feedbackStep == 0,
                Held = shot.held,
                Move = feedbackCase == 7 ? UnityEngine.Vector2.right : UnityEngine.Vector2.up
            };
            arena.CaptureSimulationStep(simulation);
            simulation.Tick(SimulationStep, command, false);
            simulationSteps++;
            // The step is incremented before sampling, so samples are numbered 1 to 90.
            feedbackStep++;
            foreach (var ev in simulation.Events)
            {
                // highRelease keeps Ball.High as it is at the throw event. bounceHeight keeps the
                // ball height at the latest bounce.
                if (ev.Kind == MatchEventKind.Throw) { shot.throws++; shot.highRelease = simulation.Ball.High; }
                if (ev.Kind == MatchEventKind.Goal) shot.goals++;
                if (ev.Kind == MatchEventKind.Bounce) { shot.bounces++; shot.bounceHeight = simulation.Ball.Height; }
                arena.HandleEvent(ev);
            }
            arena.Render(simulation, SimulationStep, 1f);
            UpdateHUD(SimulationStep);
            shot.samples.Add(new FeedbackShotSample
            {
                step = feedbackStep,
                owner = simulation.Ball.Owner,
                active = simulation.ActivePlayer,
                height = simulation.Ball.Height,
                high = simulation.Ball.High,
                position = simulation.Ball.Position,
                velocity = simulation.Ball.Velocity,
                phase = simulation.Phase.ToString()
            });
            // Screenshots are taken at steps 7, 24, 45 and 90 and on any tick with a goal or
            // bounce. Names carry the case and step, for example feedback-shot-2-24.png.
            if (feedbackStep == 7 || feedbackStep == 24 || feedbackStep == 45 || feedbackStep == 90 || simulation.Events.Exists(e => e.Kind == MatchEventKind.Goal || e.Kind == MatchEventKind.Bounce))
            {
                UnityEngine.ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory, "feedback-shot-" + feedbackCase + "-" + feedbackStep + ".png"));
            }
            // The report is rewritten at the end of every shot, so partial results exist if the
            // run stops early.
            if (feedbackStep == 90) WriteFeedbackReport();
        }

        /// <summary>
        /// Resets the match and stages one shot. feedbackCase picks the distance and input, every
        /// other player is parked and stunned, and player 5 gets the ball.
        /// </summary>
        private void StartFeedbackShot()
        {
            feedbackCase++;
            feedbackStep = 0;
            simulation.StartMatch(1);
            // Ticks with an empty command until the phase is Playing, for at most 240 steps, so a
            // stuck kick-off cannot loop forever.
            for (int settle = 0; settle < 240 && simulation.Phase != MatchPhase.Playing; settle++)
                simulation.Tick(SimulationStep, default(PlayerCommand), false);
            foreach (var member in simulation.Players)
            {
                // Parks each player at x = -10 or 10 by team, with y spaced by role (role 6 gives
                // y = 8). Each is stunned with Recovery 20 so none reaches the ball during the
                // shot.
                member.Position = new UnityEngine.Vector2(member.Team == 0 ? -10 : 10, (member.Role - 4) * 4);
                member.Action = PlayerAction.Stunned;
                member.Recovery = 20;
                member.Velocity = UnityEngine.Vector2.zero;
                member.HasBall = false;
                member.IsKeeper = false;
            }
            // Cases 0–5 use 3, 6 and 9 in pairs (case 3 gives index 1, so 6). Case 6 uses
            // ArenaRules.HalfLength, placing the shooter on the centre line, and case 7 uses 3.
            float distance = feedbackCase < 6 ? new[] { 3f, 6f, 9f }[feedbackCase / 2] : feedbackCase == 6 ? ArenaRules.HalfLength : 3f;
            var player = simulation.Players[5];
            player.CharacterId = 18;
            // The shooter stands distance short of y = HalfLength and faces up, or right in case
            // 7. The ball sits 0.43 ahead along Facing at height 1.05, with charge and locks
            // cleared so it can be thrown at once.
            player.Position = new UnityEngine.Vector2(0f, ArenaRules.HalfLength - distance);
            player.Facing = feedbackCase == 7 ? UnityEngine.Vector2.right : UnityEngine.Vector2.up;
            player.Action = PlayerAction.Idle;
            player.Recovery = 0f;
            player.ActionTime = 0f;
            player.HasBall = true;
            simulation.Ball.Owner = 5;
            simulation.Ball.Position = player.Position + player.Facing * 0.43f;
            simulation.Ball.Velocity = UnityEngine.Vector2.zero;
            simulation.Ball.Height = 1.05f;
            simulation.Ball.High = false;
            simulation.Ball.Charge = 0;
            simulation.Ball.PickupLock = simulation.Ball.DeviceLock = 0f;
            // held is true for odd cases and for cases 6 and 7, so each near distance is tried
            // first as a tap and then as a hold.
            feedbackReport.shots.Add(new FeedbackShot { distance = distance, held = feedbackCase >= 6 || feedbackCase % 2 == 1 });
            arena.SetShowcase(false);
            arena.ResetInterpolation(simulation);
            arena.Render(simulation, 0f, 1f);
            // Ticking for this shot waits one second of realTime.
            feedbackSettleUntil = realTime + 1f;
        }

        /// <summary>
        /// Runs the pass/fail checks through MeshyCheck. It then restores the mirror multiplier and
        /// player 5's CharacterId and writes the final report, with failures copied from
        /// meshyReport. The stricter checks run only when -qaUserFeedbackAccept is given.
        /// </summary>
        private void FinishUserFeedbackQA()
        {
            MeshyCheck(feedbackCase == 7 && feedbackStep == 90 && feedbackReport.reflections.Count == 2, "incomplete user feedback fixture");
            foreach (var shot in feedbackReport.shots)
                MeshyCheck(shot.throws == 1, "missing actual feedback throw");
            if (HasArgument("-qaUserFeedbackAccept"))
            {
                // Both the stored and the current multiplier must be 0.5. Phase 1 has already set
                // the current value back to the stored one.
                MeshyCheck(feedbackOriginalMultiplier == 0.5f && feedbackMirror.multiplier == 0.5f, "floor reflection multiplier is not halved");
                // Shots 0–5 are near-goal taps and holds. Each must score once, with no bounce and
                // a release that is not high.
                for (int i = 0; i < 6; i++)
                    MeshyCheck(feedbackReport.shots[i].goals == 1 && feedbackReport.shots[i].bounces == 0 && !feedbackReport.shots[i].highRelease, "near-goal tap/held throw did not score cleanly " + i);
                MeshyCheck(feedbackReport.shots[6].highRelease && feedbackReport.shots[7].highRelease, "midfield/sideways lob changed");
                MeshyCheck(feedbackReport.athletes.Count == 18, "missing athlete appearance audit");
                var ravenSources = new HashSet<int>();
                foreach (var athlete in feedbackReport.athletes)
                {
                    if (athlete.team == 0) ravenSources.Add(athlete.source);
                    // Every athlete's base color must be white. Its cue must have 20 points, a
                    // radius of 0.31 within 0.001 and a width of 0.04.
                    MeshyCheck(athlete.baseColor == UnityEngine.Color.white &&
                        athlete.cueReady && athlete.cuePoints == 20 && UnityEngine.Mathf.Abs(athlete.cueRadius - 0.31f) < 0.001f && athlete.cueWidth == 0.04f, "metal/team cue binding regression");
                    // Team 0 cues must have more blue than red, and other teams' cues more red
                    // than blue.
                    MeshyCheck(athlete.team == 0 ? athlete.cueColor.b > athlete.cueColor.r : athlete.cueColor.r > athlete.cueColor.b, "wrong team floor cue color");
                }
                // Sources are counted in a HashSet, so any repeat among team 0 pushes the count
                // below nine.
                MeshyCheck(ravenSources.Count == 9, "initial Ravens do not use nine different sources");
                // One render applies showcase mode before every cue's activeSelf is checked.
                // Showcase is switched off and rendered again afterwards.
                arena.SetShowcase(true);
                arena.Render(simulation, 0f, 1f);
                for (int i = 0; i < 18; i++)
                    MeshyCheck(!arena.transform.Find("Athlete " + i.ToString("00") + "/Team floor cue").gameObject.activeSelf, "team floor cue visible in showcase");
                arena.SetShowcase(false);
                arena.Render(simulation, 0f, 1f);
                feedbackReport.showcaseCuesHidden = true;
            }
            feedbackMirror.multiplier = feedbackOriginalMultiplier;
            simulation.Players[5].CharacterId = feedbackOriginalCharacter;
            // complete uses the same condition as the fixture check above: case 7 reached step 90.
            feedbackReport.complete = feedbackCase == 7 && feedbackStep == 90;
            feedbackReport.failures = meshyReport.failures;
            WriteFeedbackReport();
        }

        private void WriteFeedbackReport()
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(captureDirectory, "user-feedback.json"), UnityEngine.JsonUtility.ToJson(feedbackReport, true));
        }
        /// <summary>
        /// Builds the page hidden under content, with three boxes: selection, the 12-slot squad and
        /// changes. Each closure captures a copy of its loop index, so every button keeps its own
        /// slot, reserve or kind.
        /// </summary>
        private void BuildRosterManagement(UnityEngine.Transform content)
        {
            rosterTabButton = CareerButton(content, "BANK & TRANSFERS", new UnityEngine.Vector2(592f, -132f), new UnityEngine.Vector2(330f, 52f), OpenRosterManagement);
            rosterPage = new UnityEngine.GameObject("Reserve and transfers", typeof(UnityEngine.RectTransform));
            FullRectParent(rosterPage, content);

            var selected = CareerBox(rosterPage.transform, "Roster selection", 0f, 216f, 420f, 648f);
            Label(selected, "GEWÄHLTER ATHLET", new UnityEngine.Vector2(18f, -16f), new UnityEngine.Vector2(380f, 30f), 21, CareerAccent, UnityEngine.FontStyle.Bold);
            rosterSelectedPortrait = Portrait(selected, "Roster selected portrait", new UnityEngine.Vector2(90f, -57f), new UnityEngine.Vector2(240f, 240f));
            rosterName = Label(selected, "", new UnityEngine.Vector2(18f, -312f), new UnityEngine.Vector2(384f, 35f), 27, UnityEngine.Color.white, UnityEngine.FontStyle.Bold);
            rosterStats = Label(selected, "", new UnityEngine.Vector2(18f, -357f), new UnityEngine.Vector2(384f, 55f), 17, CareerMuted, UnityEngine.FontStyle.Normal);
            // Toggling rosterTrainTeam switches the group buttons between the whole squad and the
            // selected athlete's trio.
            rosterGroupScopeToggle = CareerButton(selected, "", new UnityEngine.Vector2(18f, -425f), new UnityEngine.Vector2(384f, 42f), () => { rosterTrainTeam = !rosterTrainTeam; RefreshRosterManagement(); });
            rosterGroupScopeToggle.GetComponentInChildren<UnityEngine.UI.Text>().fontSize = 17;
            rosterGroupText = Label(selected, "", new UnityEngine.Vector2(18f, -478f), new UnityEngine.Vector2(384f, 30f), 15, CareerMuted, UnityEngine.FontStyle.Normal);
            string[] kinds = { "TEMPO", "WURF", "AUFPRALL" };
            for (int i = 0; i < 3; i++)
            {
                int kind = i;
                rosterGroupButtons[i] = CareerButton(selected, "", new UnityEngine.Vector2(18f, -515f - i * 42f), new UnityEngine.Vector2(384f, 36f), () =>
                {
                    // The trio is the block of three that contains rosterSlot; slot 7, for
                    // example, gives first 6 and athletes 6–8. Team scope starts at 0 and covers
                    // all 12.
                    int first = rosterTrainTeam ? 0 : (rosterSlot / 3) * 3;
                    int athletes = rosterTrainTeam ? 12 : 3;
                    if (career.TryTrainGroup(first, athletes, (TrainingKind)kind, out string groupMessage)) careerMessage.text = "Gemeinsames " + kinds[kind] + "-Training gespeichert.";
                    else careerMessage.text = groupMessage;
                    RefreshRosterManagement();
                });
                rosterGroupButtons[i].GetComponentInChildren<UnityEngine.UI.Text>().fontSize = 16;
            }

            var squad = CareerBox(rosterPage.transform, "Twelve athlete squad", 450f, 216f, 770f, 648f);
            Label(squad, "STARTAUFSTELLUNG 09  /  ERSATZBANK 03", new UnityEngine.Vector2(18f, -16f), new UnityEngine.Vector2(730f, 32f), 21, CareerAccent, UnityEngine.FontStyle.Bold);
            for (int slot = 0; slot < 12; slot++)
            {
                int selectedSlot = slot;
                // Three columns 250 apart and rows 143 apart: slot 7 is column 1, row 2, placed at
                // (266, -348).
                float x = 16f + slot % 3 * 250f;
                float y = 62f + slot / 3 * 143f;
                rosterButtons[slot] = CareerButton(squad, "", new UnityEngine.Vector2(x, -y), new UnityEngine.Vector2(238f, 132f), () =>
                {
                    rosterSlot = selectedSlot;
                    // Only slots 0–8 are starters, so reserve slots 9–11 move rosterSlot but leave
                    // selectedSquad unchanged. Any shown offer is dropped.
                    if (selectedSlot < 9) selectedSquad = selectedSlot;
                    rosterOfferId = -1;
                    RefreshRosterManagement();
                });
                var text = rosterButtons[slot].GetComponentInChildren<UnityEngine.UI.Text>();
                text.fontSize = 15;
                text.alignment = UnityEngine.TextAnchor.LowerLeft;
                text.rectTransform.anchoredPosition = new UnityEngine.Vector2(8f, -90f);
                text.rectTransform.sizeDelta = new UnityEngine.Vector2(222f, 38f);
                rosterPortraits[slot] = Portrait(rosterButtons[slot].transform, "Roster portrait " + slot, new UnityEngine.Vector2(90f, -22f), new UnityEngine.Vector2(58f, 58f));
            }

            var actions = CareerBox(rosterPage.transform, "Squad changes", 1250f, 216f, 430f, 648f);
            Label(actions, "WECHSEL & TRANSFER", new UnityEngine.Vector2(18f, -16f), new UnityEngine.Vector2(394f, 32f), 21, CareerAccent, UnityEngine.FontStyle.Bold);
            for (int reserve = 0; reserve < 3; reserve++)
            {
                int reserveSlot = reserve;
                rosterSwapButtons[reserve] = CareerButton(actions, "", new UnityEngine.Vector2(18f, -64f - reserve * 48f), new UnityEngine.Vector2(394f, 40f), () =>
                {
                    // Pairs the selected slot with reserve 0–2 and shows career's message on
                    // failure. The offer is cleared and training refreshed, since the lineup may
                    // have changed.
                    if (career.TrySwap(rosterSlot, reserveSlot, out string swapMessage)) careerMessage.text = "Aufstellung gewechselt und gespeichert. Werte bleiben beim Athleten.";
                    else careerMessage.text = swapMessage;
                    rosterOfferId = -1;
                    RefreshRosterManagement();
                    RefreshTraining();
                });
                rosterSwapButtons[reserve].GetComponentInChildren<UnityEngine.UI.Text>().fontSize = 17;
            }
            Label(actions, "Startspieler wählen, dann Ersatz einwechseln.\nNur gleiche Rolle. Wechsel vor dem Match.", new UnityEngine.Vector2(18f, -216f), new UnityEngine.Vector2(394f, 52f), 16, CareerMuted, UnityEngine.FontStyle.Normal);
            rosterOfferPortrait = Portrait(actions, "Transfer offer portrait", new UnityEngine.Vector2(151f, -280f), new UnityEngine.Vector2(128f, 128f));
            rosterOfferText = Label(actions, "", new UnityEngine.Vector2(18f, -420f), new UnityEngine.Vector2(394f, 82f), 17, UnityEngine.Color.white, UnityEngine.FontStyle.Bold);
            rosterOfferNextButton = CareerButton(actions, "NÄCHSTES ANGEBOT", new UnityEngine.Vector2(18f, -516f), new UnityEngine.Vector2(394f, 42f), () =>
            {
                AdvanceRosterOffer();
                RefreshRosterManagement();
            });
            rosterOfferNextButton.GetComponentInChildren<UnityEngine.UI.Text>().fontSize = 17;
            rosterExchangeButton = CareerButton(actions, "", new UnityEngine.Vector2(18f, -572f), new UnityEngine.Vector2(394f, 44f), () =>
            {
                // Uses the current rosterOfferId, which is -1 when no offer has been picked.
                // Failure text from career is shown as is.
                if (career.TryExchange(rosterSlot, rosterOfferId, out string exchangeMessage)) careerMessage.text = "Spielertausch gespeichert. Neuer Athlet startet ohne Training.";
                else careerMessage.text = exchangeMessage;
                rosterOfferId = -1;
                RefreshRosterManagement();
                RefreshTraining();
            });
            rosterExchangeButton.GetComponentInChildren<UnityEngine.UI.Text>().fontSize = 17;
            rosterPage.SetActive(false);
        }
        /// <summary>
        /// Shows the roster page in place of training and league and shrinks it to fit: scale =
        /// min(1, parent width / 1680), so a width of 1260 gives 0.75. 1680 is the right edge of
        /// the changes box (1250 + 430).
        /// </summary>
        private void OpenRosterManagement()
        {
            OpenCareer(true);
            trainingPage.SetActive(false);
            leaguePage.SetActive(false);
            rosterPage.SetActive(true);
            var page = rosterPage.GetComponent<UnityEngine.RectTransform>();
            page.pivot = new UnityEngine.Vector2(0f, 1f);
            page.offsetMin = page.offsetMax = UnityEngine.Vector2.zero;
            float scale = UnityEngine.Mathf.Min(1f, ((UnityEngine.RectTransform)page.parent).rect.width / 1680f);
            page.localScale = new UnityEngine.Vector3(scale, scale, 1f);
            careerHeading.text = "BANK, TEAMTRAINING & TRANSFERS";
            // A save error replaces the help text, so the user sees why purchases are unavailable.
            careerMessage.text = string.IsNullOrEmpty(career.SaveError) ? "Gruppentraining: +1 Stufe je Athlet. Buttons zeigen Gesamtkosten; Maximum kostet nichts. Werte bleiben beim Athleten." : career.SaveError;
            RefreshRosterManagement();
            // Selecting the current slot's button gives keyboard and gamepad navigation a starting
            // point.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(rosterButtons[rosterSlot].gameObject);
        }

        /// <summary>
        /// Moves rosterOfferId forward, wrapping modulo CharacterRoster.Count, and stops at the
        /// first id whose ExchangeCost for the selected slot is 0 or more. Starting from -1, the
        /// first candidate is 0. If Count tries find no valid id, the offer resets to -1.
        /// </summary>
        private void AdvanceRosterOffer()
        {
            for (int guard = 0; guard < CharacterRoster.Count; guard++)
            {
                rosterOfferId = (rosterOfferId + 1) % CharacterRoster.Count;
                if (career.ExchangeCost(rosterSlot, rosterOfferId) >= 0) return;
            }
            rosterOfferId = -1;
        }

    }
}
