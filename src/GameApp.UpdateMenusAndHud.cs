/*
 * Drives one frame of the game and, in test runs, the automated checks and their report. Update
 * first dispatches to preview scenarios when a preview flag is set; each of those renders a
 * scripted scene, then ends the diagnostics frame, runs UpdateQA and returns early. Otherwise it
 * reads keyboard and pad input and routes menu input. It then advances the match in fixed
 * SimulationStep ticks through an accumulator and passes each match event to the arena, sound,
 * wallet and HUD toast. Last, it renders with the leftover accumulator and refreshes the HUD at
 * most about 30 times a second. UpdateQA collects frame timings and screenshots, and once
 * qaDuration has passed it writes a JSON report and quits with an exit code.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        private void Update()
        {
            // dt is capped at 0.1 s, so after a long hitch such as 0.5 s the fixed-step loop
            // catches up at most 0.1 s. realTime uses the uncapped delta, so the timed preview and
            // test schedules follow wall-clock time.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            realTime += Time.unscaledDeltaTime;
            if (qaAudioContext) UpdateAudioContextQA();
            // BeginFrame runs before any branch so that every path, the early-returning previews
            // included, pairs it with its own EndFrame call.
            frameDiagnostics?.BeginFrame(realTime,Time.unscaledDeltaTime*1000,Application.isFocused,simulation.Phase,menu.activeSelf);
            // The preview flags are checked in this order and only the first one set runs. Each
            // preview skips input, simulation ticks and result handling, and always calls UpdateQA
            // even when qa is false.
            if(qaMeshyCrowd){UpdateMeshyCrowdQA(dt);frameDiagnostics?.EndFrame();UpdateQA();return;}
            if(qaMeshyMatch){UpdateMeshyMatchQA(dt);frameDiagnostics?.EndFrame();UpdateQA();return;}
            if (qaBallMotion) { UpdateBallMotionQA(dt); frameDiagnostics?.EndFrame(); UpdateQA(); return; }
            if (qaMotionPreview) { UpdateMotionScenario(dt); frameDiagnostics?.EndFrame(); UpdateQA(); return; }
            if (qaOriginalPreview) { UpdateOriginalScenario(dt); frameDiagnostics?.EndFrame(); UpdateQA(); return; }
            if (qaTacklePreview) { UpdateTackleScenario(dt); frameDiagnostics?.EndFrame(); UpdateQA(); return; }
            if (qaMedicPreview) { UpdateMedicScenario(dt); frameDiagnostics?.EndFrame(); UpdateQA(); return; }
            // The ball shows charge 0 for the first 8 seconds and charge 1 after that.
            if (qaBallPreview) { simulation.Ball.Charge = realTime < 8 ? 0 : 1; arena.RenderBallPreview(simulation, dt); frameDiagnostics?.EndFrame(); UpdateQA(); return; }
            if (qaRoster) { arena.RenderRosterPreview(realTime, dt); frameDiagnostics?.EndFrame(); UpdateQA(); return; }
            if (qaArenaPreview)
            {
                // The ball steps along the y axis over time: -17 before 8 s, 0 until 15 s, 17
                // until 22 s, then 0 again. For example, realTime 10 gives (0, 0).
                simulation.Ball.Position = new Vector2(0,realTime<8?-17:realTime<15?0:realTime<22?17:0);
                simulation.Ball.Owner=-1;arena.Render(simulation,dt,1);UpdateHUD(dt);
                // The crowd preview hides the HUD and shows side -1 before 15 s and side 1 after.
                // Without it, the arena overview replaces the normal view from 22 s on.
                if(qaCrowdPreview){hud.SetActive(false);arena.RenderCrowdPreview(realTime<15?-1:1);}
                else if(realTime>=22){hud.SetActive(false);arena.RenderArenaOverview();}
                frameDiagnostics?.EndFrame();UpdateQA();return;
            }
            if (qaBonusesPreview)
            {
                // Pickup i is given kind (PickupKind)i and x = (i - 1) * 2.5. With three pickups
                // this places them at -2.5, 0 and 2.5, all active with 30 s remaining. The values
                // are rewritten every frame and no Tick runs here.
                for (int i = 0; i < simulation.Pickups.Length; i++)
                {
                    simulation.Pickups[i].Active = true;
                    simulation.Pickups[i].Kind = (PickupKind)i;
                    simulation.Pickups[i].Position = new Vector2((i - 1) * 2.5f, 0);
                    simulation.Pickups[i].RemainingSeconds = 30f;
                }
                PlayerState player = simulation.Players[simulation.ActivePlayer];
                player.Position = new Vector2(0, -2.5f);
                player.Health = 65; player.Armor = ArenaRules.ArmorCapacity;
                simulation.Ball.Position = new Vector2(0, 3); simulation.Ball.Owner = -1;
                arena.RenderPickupPreview(simulation, dt);
                UpdateHUD(dt); frameDiagnostics?.EndFrame(); UpdateQA(); return;
            }
            if (qaHealthPreview)
            {
                PlayerState player = simulation.Players[simulation.ActivePlayer];
                player.Position = new Vector2(0, -1.5f);
                // The health preview is a timeline. Health is 100 until 8 s, 40 until 15 s, 0
                // until 22 s, then 60. Energy is 100 until 8 s, 35 until 22 s, then 65. The player
                // is Injured only between 15 s and 22 s, and only then is Recovery set to
                // InjuryRecoverySeconds.
                player.Health = realTime<8 ? 100 : realTime<15 ? 40 : realTime<22 ? 0 : 60;
                player.Energy = realTime<8 ? 100 : realTime<22 ? 35 : 65;
                player.Action = realTime>=15 && realTime<22 ? PlayerAction.Injured : PlayerAction.Idle;
                player.Recovery = player.Action == PlayerAction.Injured ? ArenaRules.InjuryRecoverySeconds : 0;
                simulation.Ball.Position = Vector2.zero; simulation.Ball.Owner = -1;
                arena.Render(simulation, dt, 1); UpdateHUD(dt); frameDiagnostics?.EndFrame(); UpdateQA(); return;
            }
            // With qaSkipPad a default PadInput stands in for the real pad, so only keyboard input
            // reaches the match.
            PadInput pad = qaSkipPad ? new PadInput() : ReadPad();
            frameDiagnostics?.EndInput();
            bool bindingBusy = UpdateBindingCapture(pad);
            bool actionHeld = KeyboardHeld(KeyboardAction.Action) || (pad.Buttons & PadButtons.Primary) != 0;
            // suppressMatchAction blocks the action button until it has been released once. A
            // press that began before the flag was set therefore never registers as a match press.
            if (suppressMatchAction)
            {
                if (!actionHeld) suppressMatchAction = false;
                actionHeld = false;
            }
            // The edges are OR-ed into queues rather than assigned. A press on a frame with no
            // simulation tick stays queued until the next Tick uses it, after which the queues are
            // cleared.
            pressQueued |= !suppressMatchAction && actionHeld && !held;
            releaseQueued |= !suppressMatchAction && !actionHeld && held;
            held = actionHeld;
            // While binding capture is using the input, menu routing is skipped for the frame. The
            // cancel argument is the Pause action when no menu is visible. With a menu visible it
            // is Escape, or Pause only when the pause panel is open.
            if (!bindingBusy)
            RouteMenuInput(pad, KeyboardKeyDown(KeyCode.Return) || KeyboardKeyDown(KeyCode.KeypadEnter),
                KeyboardKeyDown(KeyCode.Space), VisibleMenuRoot() == null ? KeyboardDown(KeyboardAction.Pause) :
                KeyboardKeyDown(KeyCode.Escape) || pause.activeSelf && KeyboardDown(KeyboardAction.Pause), dt);

            // Each keyboard axis yields -1, 0 or 1, so holding opposite keys cancels out and a
            // diagonal is (1, 1) without normalising. The pad stick is used only when the keyboard
            // gives the zero vector.
            Vector2 move = new Vector2((KeyboardHeld(KeyboardAction.Right) ? 1 : 0) - (KeyboardHeld(KeyboardAction.Left) ? 1 : 0),
                                        (KeyboardHeld(KeyboardAction.Up) ? 1 : 0) - (KeyboardHeld(KeyboardAction.Down) ? 1 : 0));
            if (move == Vector2.zero) move = pad.Move;
            bool playing = !paused && !menu.activeSelf && !management.activeSelf && !help.activeSelf && !options.activeSelf;

            // The practice reset fires only on the rising edge of this pad bit. The previous state
            // is stored every frame, even when not playing, so a bit held through a menu does not
            // trigger a reset on return.
            bool practiceResetHeld = (pad.Buttons & 32768) != 0;
            if (playing && simulation.Practice)
            {
                if (KeyboardDown(KeyboardAction.ResetPractice) || practiceResetHeld && !previousPracticeResetHeld) ResetPracticeAttempt();
            }
            previousPracticeResetHeld = practiceResetHeld;

            sound.SetArenaActive(playing);
            if (playing)
            {
                // This is a fixed-timestep accumulator. Whole SimulationStep amounts are consumed
                // by ticks and the remainder carries into the next frame.
                accumulator += dt;
                while (accumulator >= SimulationStep)
                {
                    // The arena records the state before each Tick, and Render later blends from
                    // it.
                    arena.CaptureSimulationStep(simulation);
                    // The command comes from the timed-effects test driver, else the practice test
                    // driver, else live input. The last argument is true only in test runs that
                    // are not driven by practice, timed-effects or controls-input commands.
                    simulation.Tick(SimulationStep, qaTimedEffects ? TimedEffectsQACommand() : qaPractice ? PracticeQACommand() : new PlayerCommand
                    {
                        Move = move,
                        Pressed = pressQueued,
                        Held = held,
                        Released = releaseQueued
                    }, qa && !qaPractice && !qaTimedEffects && !qaControlsInput);
                    if (qaPractice) RecordPracticeTick();
                    if (qaTimedEffects) RecordTimedEffectsTick();
                    simulationSteps++;
                    // Clearing the queued edges after the first tick means one press reaches
                    // exactly one Tick, even when a frame runs several steps. Held keeps its value
                    // for all of them.
                    pressQueued = releaseQueued = false;
                    accumulator -= SimulationStep;
                    // simulation.Events is read after each Tick, so each step's events are handled
                    // before the next step runs.
                    foreach (MatchEvent evt in simulation.Events)
                    {
                        arena.HandleEvent(evt);
                        sound.Play(evt);
                        bool walletSaveFailed = false;
                        // Coins go to the persistent wallet only outside practice and only for
                        // team 0. An IOException is caught so a failed save does not stop event
                        // handling.
                        if (!simulation.Practice && evt.Kind == MatchEventKind.Coin && evt.Team == 0)
                        {
                            try { wallet.Add(evt.Points); }
                            catch (IOException error)
                            {
                                walletSaveFailed = true;
                                Debug.LogWarning("Coin save failed: " + error.Message);
                            }
                        }
                        // The counter is bumped only when the event kind's value falls within
                        // eventCounts, so unexpected kinds are not counted.
                        int index = (int)evt.Kind; if (index >= 0 && index < eventCounts.Length) eventCounts[index]++;
                        ShowEvent(evt);
                        // This runs after ShowEvent, so the save-failure notice replaces the coin
                        // toast and stays for 5 s.
                        if (walletSaveFailed)
                        {
                            eventText.text = "MÜNZE NICHT GESPEICHERT · " + career.SaveError;
                            toastTime = 5f;
                        }
                    }
                }
            }
            else
            {
                // While not playing, leftover time and queued edges are dropped. Resuming
                // therefore starts without a burst of catch-up ticks, and a press made in a menu
                // does not reach the match.
                accumulator = 0;
                pressQueued = releaseQueued = false;
            }

            frameDiagnostics?.EndSimulation();
            // A culling mask of 0 stops the game camera from drawing anything while the menu art
            // covers the arena.
            arena.GameCamera.cullingMask = menu.activeSelf && menuArtCoversArena ? 0 : arenaCullingMask;
            // With the game paused or the menu open, time stands still (dt 0) and the blend factor
            // is 1. Otherwise the leftover accumulator is scaled by 60 for the blend.
            arena.Render(simulation, paused || menu.activeSelf ? 0 : dt, paused || menu.activeSelf ? 1 : accumulator * 60f);
            // hudClock collects the real elapsed time, so the toast fade in UpdateHUD uses the
            // full interval. At 144 Hz, frames of about 6.9 ms cross 1/30 s on the fifth frame, so
            // the HUD gets about 34.7 ms.
            hudClock += dt;
            if (hudClock >= 1f / 30f)
            {
                UpdateHUD(hudClock);
                hudClock = 0;
            }
            UpdateHalftimeAnnouncement(dt);
            sound.SetMatchState(simulation.Phase, simulation.RemainingSeconds,
                simulation.Score[0], simulation.Score[1]);
            // The result.activeSelf check makes this run once per finished match, so
            // FinishLeagueMatch is not called every frame while the result panel is open. A score
            // of 3 to 1 shows "SIEG", then "03 : 01".
            if (simulation.Phase == MatchPhase.Finished && !menu.activeSelf && !management.activeSelf && !result.activeSelf)
            {
                result.SetActive(true);
                resultText.text = (simulation.Score[0] > simulation.Score[1] ? "SIEG" :
                    simulation.Score[0] < simulation.Score[1] ? "NIEDERLAGE" : "UNENTSCHIEDEN") + "\n" +
                    simulation.Score[0].ToString("00") + " : " + simulation.Score[1].ToString("00");
                FinishLeagueMatch();
            }
            frameDiagnostics?.EndPresentation();
            frameDiagnostics?.EndFrame();
            if (qa) UpdateQA();
        }

        private void UpdateQA()
        {
            // The hooks up to here run independently. In the chain that starts with club tactics,
            // only the first enabled check runs each frame.
            if(HasArgument("-qaAudienceLive"))UpdateAudienceLiveQA();
            if (qaMenuInput) UpdateMenuInputQA();
            if (qaFieldReview) UpdateFieldReview();
            if (qaLeagueTraining) UpdateLeagueTrainingQA();
            if (qaTrainingConsole) UpdateTrainingConsoleQA();
            if (qaClubTactics) UpdateClubTacticsQA();
            else if (qaTimedEffects) UpdateTimedEffectsQA();
            else if (qaRosterTools) UpdateRosterToolsQA();
            else if (qaControlConsistency) UpdateControlConsistencyQA();
            else if (qaPractice) UpdatePracticeQA();
            else if (qaCareer) UpdateCareerQA();
            // The menu check takes a screenshot at 3 s, moving captureNumber from 0 to 1. Before 6
            // s it returns, so no timing, captures or report happen in that window. At 6 s it
            // starts a match and sets the first gameplay capture for 9 s.
            if (qaMenu)
            {
                if (realTime >= 3f && captureNumber == 0)
                {
                    if (!qaNoCaptures)
                    {
                        Directory.CreateDirectory(captureDirectory);
                        ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "menu.png"));
                    }
                    captureNumber = 1;
                }
                if (realTime < 6f) return;
                qaMenu = false;
                BeginMatch();
                nextCapture = 9f;
            }
            // Timings are recorded from 3 s until frameTimes reaches its capacity, so the sample
            // count is bounded. Frames over 25 ms count as slow. The steady set only includes
            // frames from 10 s on, and focused and unfocused frames are tallied separately.
            if (realTime > 3f && frameTimes.Count < frameTimes.Capacity)
            {
                float frameMs = Time.unscaledDeltaTime * 1000;
                frameTimes.Add(frameMs);
                maximumFrameMs = Mathf.Max(maximumFrameMs, frameMs);
                if(realTime>=10f){steadyFrameTimes.Add(frameMs);steadyMaximumFrameMs=Mathf.Max(steadyMaximumFrameMs,frameMs);if(frameMs>25)steadySlowFrames++;}
                if (frameMs > 25) slowFrames++;
                if (Application.isFocused) { focusedFrameTimes.Add(frameMs); if (frameMs > 25) focusedSlowFrames++; }
                else unfocusedFrames++;
            }
            // Gameplay screenshots are taken every 7 s while captureNumber is below 6 and none of
            // the listed checks are running. The menu check leaves captureNumber at 1, so its
            // files run from gameplay-01 to gameplay-05.
            if (!qaMeshyMatch && !qaMeshyCrowd && !qaMedicPreview && !qaTacklePreview && !qaOriginalPreview && !qaMotionPreview && !qaCareer && !qaMenuInput && !qaLeagueTraining && !qaTrainingConsole && !qaFieldReview && !qaNoCaptures && realTime >= nextCapture && captureNumber < 6)
            {
                Directory.CreateDirectory(captureDirectory);
                ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,
                    "gameplay-" + captureNumber.ToString("00") + ".png"));
                captureNumber++;
                nextCapture = realTime + 7;
            }
            // A finished match is restarted and counted in qaMatches, so a long run keeps playing
            // instead of sitting on the result screen.
            if (!qaCareer && !qaMenuInput && !qaLeagueTraining && !qaFieldReview && !qaMatchCycle && simulation.Phase == MatchPhase.Finished && !HasArgument("-qaHalftimeKickoff"))
            {
                qaMatches++;
                BeginMatch();
            }
            if (qaMatchCycle) UpdateMatchCycleQA();
            // Everything below runs only once realTime reaches qaDuration.
            if (realTime < qaDuration) return;
            if(qaMeshyMatch)FinishMeshyMatchQA();
            if(qaMeshyCrowd)FinishMeshyCrowdQA();
            if (qaMatchCycle) FinishMatchCycleQA();
            // The lists must be sorted before the report is built, because Percentile picks a
            // value by its index.
            frameTimes.Sort();
            focusedFrameTimes.Sort();
            steadyFrameTimes.Sort();
            if (qaClubTactics) FinishClubTacticsQA();
            if (qaTimedEffects) FinishTimedEffectsQA();
            if (qaRosterTools) FinishRosterToolsQA();
            if (qaPractice) FinishPracticeQA();
            if (qaControlConsistency) FinishControlConsistencyQA();
            var report = new QAReport
            {
                seconds = realTime,
                frames = frameTimes.Count,
                errors = errors,
                matches = qaMatches,
                gpu = SystemInfo.graphicsDeviceName,
                width = Screen.width,
                height = Screen.height,
                fullScreenMode = Screen.fullScreenMode.ToString(),
                graphicsApi = SystemInfo.graphicsDeviceType.ToString(),
                stadiumSpectators = arena.StadiumSpectatorCount,
                stadiumCrowdRenderers = arena.StadiumCrowdRendererCount,
                stadiumCrowdVertices = arena.StadiumCrowdVertexCount,
                crowdLogicalUpdates = arena.CrowdLogicalUpdates,
                crowdPoseUpdates = arena.CrowdPoseUpdates,
                crowdHiddenSkips = arena.CrowdHiddenSkips,
                crowdPauseSkips = arena.CrowdPauseSkips,
                crowdFrozenSkips = arena.CrowdFrozenSkips,
                medianMs = Percentile(.5f),
                p95Ms = Percentile(.95f),
                p99Ms = Percentile(.99f),
                scoreBlue = simulation.Score[0],
                scoreAmber = simulation.Score[1],
                eventCounts = eventCounts,
                coinsBlue = simulation.Coins[0],
                coinsAmber = simulation.Coins[1],
                walletBalance = wallet.Balance,
                walletStartBalance = walletStartBalance,
                focusedFrames = focusedFrameTimes.Count,
                unfocusedFrames = unfocusedFrames,
                slowFrames = slowFrames,
                focusedSlowFrames = focusedSlowFrames,
                maximumFrameMs = maximumFrameMs,
                steadyFrames=steadyFrameTimes.Count,steadySlowFrames=steadySlowFrames,
                steadyP99Ms=Percentile(steadyFrameTimes,.99f),steadyMaximumFrameMs=steadyMaximumFrameMs,
                focusedP95Ms = Percentile(focusedFrameTimes, .95f),
                focusedP99Ms = Percentile(focusedFrameTimes, .99f),
                simulationSteps = simulationSteps,
                vSync = QualitySettings.vSyncCount,
                refreshRate = (float)Screen.currentResolution.refreshRateRatio.value
            };
            // Audio is saved, and its peak and RMS reported, only when a capture exists and is
            // complete.
            if(audioCapture!=null && audioCapture.IsComplete){
                report.audioSaved=audioCapture.Save(Path.Combine(captureDirectory,"audio-mix.wav"));
                report.audioPeak=audioCapture.Peak;report.audioRms=audioCapture.Rms;
            }
            // The report's folder is created first. Frame diagnostics are saved into the same
            // folder.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(reportPath)));
            frameDiagnostics?.Save(Path.GetDirectoryName(Path.GetFullPath(reportPath)));SaveSelectedPortraitQA();
            if(qaHudMessages)File.WriteAllText(Path.Combine(captureDirectory,"hud-messages.json"),JsonUtility.ToJson(hudMessageReport,true));
            File.WriteAllText(reportPath, JsonUtility.ToJson(report, true));
            if(qaMeshyMatch)File.WriteAllText(Path.Combine(captureDirectory,"meshy-match.json"),JsonUtility.ToJson(meshyReport,true));
            Debug.Log("STEEL_QA_DONE " + JsonUtility.ToJson(report));
            // The exit code is 0 when no errors were recorded and 2 otherwise.
            Application.Quit(errors == 0 ? 0 : 2);
        }

        /// <summary>
        /// Nearest-rank percentile over the sorted frameTimes list: it takes index floor(count ×
        /// quantile), capped at the last element. For 200 frames, 0.95 gives index 190 and 0.99
        /// gives 198. An empty list yields 0.
        /// </summary>
        private float Percentile(float quantile)
        {
            return frameTimes.Count == 0 ? 0 : frameTimes[Mathf.Min(frameTimes.Count - 1, (int)(frameTimes.Count * quantile))];
        }
        /// <summary>
        /// Same rule for any list, which must already be sorted. For example, 50 values at 0.99
        /// give index 49, the last one.
        /// </summary>
        private static float Percentile(List<float> values,float quantile)
        {
            return values.Count==0?0:values[Mathf.Min(values.Count-1,(int)(values.Count*quantile))];
        }

        private void BeginMatch() => StartPlayableMatch(false);

        /// <summary>
        /// ShowMenu pauses the game, hides every other panel and switches the arena to showcase
        /// mode, leaving only the menu visible.
        /// </summary>
        private void ShowMenu()
        {
            paused = true; menu.SetActive(true); hud.SetActive(false); pause.SetActive(false);
            result.SetActive(false); help.SetActive(false); options.SetActive(false);
            management.SetActive(false); arena.SetShowcase(true);
        }

        private void TogglePause()
        {
            paused = !paused;
            pause.SetActive(paused);
            // Clearing the UI selection after toggling means no button stays selected when the
            // pause panel opens or closes.
            EventSystem.current.SetSelectedGameObject(null);
        }

        private void UpdateHUD(float dt)
        {
            leftScore.text = simulation.Score[0].ToString("00");
            rightScore.text = simulation.Score[1].ToString("00");
            // The displayed factor is 1 + multiplier × 0.5, so a multiplier of 2 shows "×2.0".
            leftMultiplier.text = "PUNKTE ×" + (1 + simulation.Multipliers[0] * .5f).ToString("0.0");
            rightMultiplier.text = "PUNKTE ×" + (1 + simulation.Multipliers[1] * .5f).ToString("0.0");
            coinText.text = simulation.Practice ? "ÜBEN OHNE GEWINNE  ·  KONTO " + wallet.Balance :
                "MÜNZEN " + simulation.Coins[0] + "  ·  KONTO " + wallet.Balance;
            // Remaining time is rounded up and kept at 0 or more. For example, 75.2 s becomes 76,
            // shown as "1:16".
            int seconds = Mathf.Max(0, Mathf.CeilToInt(simulation.RemainingSeconds));
            timer.text = simulation.Practice ? "ÜBEN\n<size=15>OHNE GEGNER</size>" :
                (seconds / 60) + ":" + (seconds % 60).ToString("00") + "\n<size=15>HALBZEIT " + simulation.Half + "</size>";
            // The player panel is updated only when ActivePlayer is a valid index. Otherwise the
            // player fields keep their last values.
            if (simulation.ActivePlayer >= 0 && simulation.ActivePlayer < simulation.Players.Length)
            {
                PlayerState active = simulation.Players[simulation.ActivePlayer];
                // Energy sets both the fill amount and the anchor width. Health width is clamped
                // to 0..1.
                energyFill.fillAmount = active.Energy / 100f;
                energyFill.rectTransform.anchorMax = new Vector2(active.Energy / 100f, 1);
                healthFill.rectTransform.anchorMax=new Vector2(Mathf.Clamp01(active.Health/100f),1);
                // The colour thresholds are strict: health 51 shows green, 50 shows orange, and 25
                // or lower shows red.
                healthFill.color=active.Health>50?new Color(.25f,.84f,.57f):active.Health>25?new Color(1,.66f,.2f):new Color(1,.25f,.25f);
                CharacterProfile profile=CharacterRoster.Get(active.CharacterId);
                UpdateSelectedAthletePortrait(active.CharacterId);
                energyText.text=profile.Name.ToUpperInvariant()+"\n<size=17>"+profile.Trait+"</size>";
                healthText.text=active.Action==PlayerAction.Injured?"VERLETZT · "+Mathf.CeilToInt(active.Recovery)+" S":
                    "GESUNDHEIT "+Mathf.RoundToInt(active.Health)+"%";
                if(active.Armor>0)healthText.text+="  ·  RÜSTUNG "+Mathf.CeilToInt(active.Armor);
                staminaText.text="AUSDAUER "+Mathf.RoundToInt(active.Energy)+"%";
            }
            RefreshEffectHUD();

            // During half time the text is held at "HALBZEIT" with a 1 s toast on every call. The
            // "2. HALBZEIT" toast appears only if that text is still showing once the second half
            // starts, so an event toast in between skips it.
            if (simulation.Phase == MatchPhase.HalfTime)
            {
                eventText.text = "HALBZEIT";
                toastTime = 1f;
            }
            else if (simulation.Half == 2 && eventText.text == "HALBZEIT")
            {
                eventText.text = "2. HALBZEIT";
                toastTime = 1.5f;
            }

            toastTime -= dt;
            // Alpha is toastTime × 4 clamped to 0..1, so the toast stays fully visible until its
            // last 0.25 s. For example, 0.1 s left gives alpha 0.4. The backdrop follows at 0.92
            // of that alpha.
            eventText.color = new Color(.88f, .96f, 1f, Mathf.Clamp01(toastTime * 4f));
            eventBackdrop.color=new Color(.012f,.025f,.04f,.92f*eventText.color.a);
            // The backdrop is resized only when the text changes. Its width is the text width plus
            // 88, kept between 280 and 1200, and its height is at least 64.
            if(eventBackdropText!=eventText.text){
                eventBackdropText=eventText.text;
                float width=Mathf.Clamp(eventText.preferredWidth+88,280,1200);
                eventBackdrop.rectTransform.sizeDelta=new Vector2(width,64);
                eventBackdrop.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,Mathf.Max(64,eventText.preferredHeight+32));
            }
            if(qaHudMessages)RecordHudMessageQA();
        }

        private void ShowEvent(MatchEvent evt)
        {
            // Team 0 is always shown under a fixed name. Any other team uses the opponent club's
            // name in upper case.
            string actor = evt.Team == 0 ? "VOLT RAVENS" : CareerProgress.ClubNames[opponentClub].ToUpperInvariant();
            switch (evt.Kind)
            {
                case MatchEventKind.Goal:
                    eventText.text = actor + "  ·  TOR +" + evt.Points;
                    toastTime = 2.8f;
                    break;
                case MatchEventKind.Star:
                    // Star scores of 10 or more use the longer label. A plus sign is added only
                    // when points are non-negative: 12 shows "+12" and -5 shows "-5".
                    eventText.text = actor + "  ·  " + (evt.Points >= 10 ? "STERNREIHE " : "STERN ") +
                        (evt.Points >= 0 ? "+" : "") + evt.Points;
                    toastTime = 1.7f;
                    break;
                case MatchEventKind.Multiplier:
                    // The factor is read from the simulation after the tick, so it shows the
                    // team's current multiplier, not a value carried in the event.
                    eventText.text = actor + "  ·  MULTIPLIKATOR ×" + (1 + simulation.Multipliers[evt.Team] * .5f).ToString("0.0");
                    toastTime = 1.7f;
                    break;
                case MatchEventKind.Injury:
                    eventText.text = "SANITÄTSROBOTER  ·  ABTRANSPORT +" + evt.Points;
                    toastTime = 2f;
                    break;
                case MatchEventKind.Charge:
                    eventText.text = "ELEKTROBALL";
                    toastTime = 1.3f;
                    break;
                case MatchEventKind.Dome:
                    eventText.text = actor + "  ·  DOME +" + evt.Points;
                    toastTime = 1.3f;
                    break;
                case MatchEventKind.Coin:
                    eventText.text = actor + "  ·  MÜNZE +" + evt.Points;
                    toastTime = 1.4f;
                    break;
                case MatchEventKind.Armor:
                    // The armour toast always shows 40, whatever evt.Points holds.
                    eventText.text = actor + "  ·  RÜSTUNG 40";
                    toastTime = 1.4f;
                    break;
                case MatchEventKind.Effect:
                    // Only the sign of the points matters here: positive shows +15%, and zero or
                    // negative shows -15%. Event kinds with no case leave the text and toast time
                    // unchanged.
                    eventText.text = actor + " · TEMPO " + (evt.Points > 0 ? "+15%" : "-15%");
                    toastTime = 1.4f;
                    break;
                case MatchEventKind.Heal:
                    eventText.text = actor + "  ·  GESUNDHEIT +" + evt.Points;
                    toastTime = 1.4f;
                    break;
            }
        }

    }
}
