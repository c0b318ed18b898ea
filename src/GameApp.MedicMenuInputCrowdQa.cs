/*
 * Runs three scripted QA passes of the game: a medic scenario, a menu input scenario and a seated
 * crowd check. The medic pass ticks the simulation at half speed with empty commands, holds it
 * still for a short window to confirm that recovery and transport position do not change, takes
 * screenshots at set clock ages, then restarts contacts for a second round and resets the match
 * during transport before writing a JSON report. The menu pass steps a stage counter through
 * eleven timed steps, feeding synthetic pad, Return, Space and cancel input through RouteMenuInput
 * and logging each result. The crowd pass measures each seated fan's joints and baked skinned mesh
 * against seat and foot deck heights.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Per-frame driver of the medic scenario. Round 0 checks the pause, the concurrent rigs
        /// and recovery. Round 1 checks rig reuse and a match reset mid transport. State lives in
        /// the medic fields, so each call continues where the previous frame stopped.
        /// </summary>
        private void UpdateMedicScenario(float dt)
        {
            // For the first three seconds of real time the scene is only rendered, so contacts
            // start once it has settled.
            if (realTime < 3)
            {
                RenderMedicScenario(dt);
                return;
            }
            // The flag makes the first StartMedicContacts call happen only once; round 1 starts
            // its own contacts directly further down.
            if (!medicScenarioStarted)
            {
                medicScenarioStarted = true;
                StartMedicContacts();
            }
            if (!medicScenarioDone)
            {
                // Pause window: in round 0, once the medic clock reaches 1.5 s, no ticks run until
                // 1.5 s of unscaled time has built up. medicClock only grows inside the tick loop,
                // so it stays frozen for the whole window.
                if (medicRound == 0 && medicClock >= 1.5f && medicPauseTime < 1.5f)
                {
                    // On the first pause frame medicPauseTime is still exactly 0, so player 5's
                    // recovery is stored as the baseline. Every later pause frame compares against
                    // it.
                    if (medicPauseTime == 0)
                        medicPausedRecovery = simulation.Players[5].Recovery;
                    medicPauseTime += Time.unscaledDeltaTime;
                    if (simulation.Players[5].Recovery != medicPausedRecovery)
                        Debug.LogError("STEEL_MEDIC_FAIL recovery changed during pause");
                    // This flag later becomes pauseFrozen in the report, showing that the pause
                    // branch actually ran.
                    medicPauseChecked = true;
                }
                else
                {
                    // Half speed: only half the frame time is banked, then drained in fixed steps.
                    // For example, a 0.1 s frame adds 0.05 s. Any remainder smaller than one step
                    // carries over to the next frame.
                    accumulator += dt * 0.5f;
                    while (accumulator >= SimulationStep)
                    {
                        // The arena captures the state before each tick, so rendering can blend
                        // the previous and new simulation states.
                        arena.CaptureSimulationStep(simulation);
                        // The phase is read before the tick, so the step that leaves Playing still
                        // counts. Steps taken in other phases do not advance medicClock.
                        var wasPlaying = simulation.Phase == MatchPhase.Playing;
                        simulation.Tick(SimulationStep, new PlayerCommand(), false);
                        simulationSteps++;
                        if (wasPlaying)
                            medicClock += SimulationStep;
                        // Events from each tick are tallied by their kind's integer value.
                        foreach (var gameEvent in simulation.Events) eventCounts[(int)gameEvent.Kind]++;
                        accumulator -= SimulationStep;
                    }
                }
            }
            // Rendering and the HUD update run every frame, including during the pause and after
            // the scenario is done.
            RenderMedicScenario(dt);
            UpdateHUD(dt);
            if (medicRound == 0)
            {
                // Tracks the highest number of rigs seen at once; the recovery check requires
                // exactly 2.
                medicReport.maximumActiveRigs = Mathf.Max(medicReport.maximumActiveRigs, arena.ActiveMedicCount);
                // This runs after the pause branch has already added this frame's time. On the
                // first pause frame medicPauseTime equals unscaledDeltaTime, so the transport
                // position is recorded. Later frames fail if the squared distance exceeds 1e-6,
                // which is 0.001 units.
                if (medicClock >= 1.5f && medicPauseTime < 1.5f)
                {
                    var pausePosition = arena.MedicPatientPosition(5);
                    if (medicPauseTime <= Time.unscaledDeltaTime) medicReport.pausePosition = pausePosition;
                    else if ((pausePosition - medicReport.pausePosition).sqrMagnitude > 1e-6f)
                        Debug.LogError("STEEL_MEDIC_FAIL transport moved during pause");
                }
                // At most one capture happens per frame. If the clock passes two ages at once, the
                // second capture waits for the next frame.
                if (medicStage < medicCaptureAges.Length && medicClock >= medicCaptureAges[medicStage])
                {
                    CaptureMedic(medicCaptureNames[medicStage]);
                    medicStage++;
                }
                // After 12.1 s on the medic clock, recovery is checked once. A further 1.5 s of
                // unscaled time then passes before round 1 starts, and ticking continues
                // meanwhile.
                if (medicClock >= 12.1f)
                {
                    if (!medicRecoveryChecked)
                    {
                        medicRecoveryChecked = true;
                        medicReport.blueHealth = simulation.Players[5].Health;
                        medicReport.amberHealth = simulation.Players[14].Health;
                        medicReport.blueRecovery = simulation.Players[5].Recovery;
                        medicReport.amberRecovery = simulation.Players[14].Recovery;
                        medicReport.pauseFrozen = medicPauseChecked;
                        // Recovery counts as success only if both patients have health 60 and
                        // neither is still in the Injured action.
                        medicReport.recovered = simulation.Players[5].Health == 60
                            && simulation.Players[14].Health == 60
                            && simulation.Players[5].Action != PlayerAction.Injured
                            && simulation.Players[14].Action != PlayerAction.Injured;
                        medicReport.hiddenAfterRecovery = arena.ActiveMedicCount == 0;
                        // One failure log covers all three conditions and includes the whole
                        // report as JSON for diagnosis.
                        if (!medicReport.recovered || !medicReport.hiddenAfterRecovery || medicReport.maximumActiveRigs != 2)
                            Debug.LogError("STEEL_MEDIC_FAIL recovery or concurrent rigs " + JsonUtility.ToJson(medicReport));
                    }
                    // medicSecondClock counts unscaled time from the first frame the clock passes
                    // 12.1 s.
                    medicSecondClock += Time.unscaledDeltaTime;
                    if (medicSecondClock > 1.5f)
                    {
                        StartMedicContacts();
                        // The clock and accumulator are cleared so round 1 measures from its fresh
                        // contacts. Setting medicRound to 1 routes later frames to the branch
                        // below.
                        medicClock = accumulator = 0;
                        medicRound = 1;
                    }
                }
            }
            else if (!medicScenarioDone && medicClock >= 1.8f)
            {
                // Seeing two active rigs again shows the rigs came back for the second round.
                medicReport.reused = arena.ActiveMedicCount == 2;
                // The match restarts while patients are still in transport. Interpolation is reset
                // so the arena does not blend from the old state. Rendering with zero dt updates
                // the arena before the active rig count is read.
                simulation.StartMatch(1);
                arena.ResetInterpolation(simulation);
                RenderMedicScenario(0);
                medicReport.resetDuringTransport = arena.ActiveMedicCount == 0;
                CaptureMedic("reset");
                // Besides reuse and reset, this check requires contactInjuries to equal exactly 4.
                if (!medicReport.reused || !medicReport.resetDuringTransport || medicReport.contactInjuries != 4)
                    Debug.LogError("STEEL_MEDIC_FAIL reuse or match reset");
                // The report is written to disk pretty-printed and logged in compact form. Setting
                // medicScenarioDone stops all further ticking and checks.
                Directory.CreateDirectory(captureDirectory);
                File.WriteAllText(Path.Combine(captureDirectory, "medic-scenario.json"), JsonUtility.ToJson(medicReport, true));
                Debug.Log("STEEL_MEDIC_SCENARIO " + JsonUtility.ToJson(medicReport));
                medicScenarioDone = true;
            }
            // If the scenario is not done within one second of the QA duration ending, this error
            // is logged again on every later frame.
            if (realTime > qaDuration - 1 && !medicScenarioDone)
                Debug.LogError("STEEL_MEDIC_FAIL scenario did not finish");
        }

        /// <summary>
        /// Writes a screenshot named medic-&lt;stage&gt;.png, or does nothing when captures are
        /// turned off. The screenshot file is produced at the end of the frame, not during this
        /// call.
        /// </summary>
        private void CaptureMedic(string stage)
        {
            if (qaNoCaptures) return;
            Directory.CreateDirectory(captureDirectory);
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "medic-" + stage + ".png"));
        }

        /// <summary>
        /// Chooses between the normal gameplay camera render and the medic preview render,
        /// depending on the QA flag.
        /// </summary>
        private void RenderMedicScenario(float dt)
        {
            if (qaMedicGameplayCamera)
                arena.Render(simulation, dt, 1);
            else
                arena.RenderMedicPreview(simulation, dt);
        }

        /// <summary>
        /// Sets up the menu input run. The career navigation and help guide variants hand off
        /// early. The default path builds a wallet from the career and adds 24 coins before showing
        /// the menu, and later stages spend those coins on training.
        /// </summary>
        private void PrepareMenuInputQA()
        {
            qaMenu = false;
            if (HasArgument("-qaCareerNavigation"))
            {
                qaCareer = false;
                PrepareCareerNavigationQA();
                return;
            }
            if (HasArgument("-qaHelpGuide"))
            {
                ShowMenu();
                return;
            }
            wallet = new(career);
            career.AddCoins(24);
            ShowMenu();
        }

        /// <summary>
        /// Every check adds to the report's pass or fail count and logs a tagged line. A failure is
        /// logged as an error but does not stop the run.
        /// </summary>
        private void MenuInputCheck(bool passed, string name)
        {
            if (passed) { menuInputReport.passed++; Debug.Log("STEEL_MENU_INPUT_OK " + name); }
            else { menuInputReport.failed++; Debug.LogError("STEEL_MENU_INPUT_FAILED " + name); }
        }

        /// <summary>
        /// Searches every Button under root, inactive ones included, and returns the first one
        /// whose child Text exactly matches label. It throws when there is no match, so a renamed
        /// label fails loudly.
        /// </summary>
        private Button MenuButton(GameObject root, string label)
        {
            foreach (var button in root.GetComponentsInChildren<Button>(true))
                if (button.GetComponentInChildren<Text>(true).text == label) return button;
            throw new InvalidOperationException("Missing QA menu button: " + label);
        }

        private void SelectMenuButton(Button button)
        {
            // Selection goes through the EventSystem, which is what RouteMenuInput and the submit
            // handlers read.
            EventSystem.current.SetSelectedGameObject(button.gameObject);
        }

        /// <summary>
        /// The keyboard path sends an empty pad with the Return flag set. The pad path sends a
        /// single Purchase press edge. If the EventSystem still sends navigation events, the
        /// selected object also gets a direct submit event, so the pad path works either way.
        /// </summary>
        private void SendMenuSubmit(bool pad)
        {
            RouteMenuInput(pad ? new PadInput { Buttons = PadButtons.Purchase, PrimaryPressed = true } : new PadInput(), !pad, false, false, 1 / 60f);
            if (pad && EventSystem.current.sendNavigationEvents)
                ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }

        /// <summary>
        /// Unlike CaptureMedic, this always writes its screenshot and ignores the no-captures
        /// setting.
        /// </summary>
        private void MenuInputCapture(string name)
        {
            Directory.CreateDirectory(captureDirectory);
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, name + ".png"));
        }

        /// <summary>
        /// Stage machine for menu input. Each stage unlocks 2 s of real time after the previous
        /// one, starting at 3 s. It runs once, then increments menuInputStage, so a stage that is
        /// late to unlock delays every later stage.
        /// </summary>
        private void UpdateMenuInputQA()
        {
            if (HasArgument("-qaCareerNavigation"))
            {
                UpdateCareerNavigationQA();
                return;
            }
            if (HasArgument("-qaHelpGuide"))
            {
                UpdateHelpGuideQA();
                return;
            }
            // Routing an empty input first lets the router pick the default focus, which must be
            // the career entry button.
            if (menuInputStage == 0 && realTime >= 3)
            {
                RouteMenuInput(new PadInput(), false, false, false, 1 / 60f);
                MenuInputCheck(EventSystem.current.currentSelectedGameObject == careerEntryButton.gameObject, "Home defaults to Liga and Training focus");
                SelectMenuButton(careerEntryButton);
                SendMenuSubmit(false);
                // The league page must open without the HUD appearing, which means no free match
                // was started.
                MenuInputCheck(management.activeSelf && leaguePage.activeSelf && !hud.activeSelf, "Return confirms selected league entry without starting free match");
                MenuInputCapture("selected-league");
                menuInputStage++;
            }
            else if (menuInputStage == 1 && realTime >= 5)
            {
                ShowMenu();
                SelectMenuButton(careerEntryButton);
                // A downward move with a 0.3 s frame time should move focus one button, to the
                // free match button.
                RouteMenuInput(new PadInput { Move = Vector2.down }, false, false, false, 0.3f);
                var button = EventSystem.current.currentSelectedGameObject;
                MenuInputCheck(button != null && button.GetComponentInChildren<Text>().text == "FREIES MATCH", "Direction moves home focus to free match");
                SendMenuSubmit(false);
                MenuInputCheck(!menu.activeSelf && hud.activeSelf && !leagueMatch, "Return starts selected free match");
                menuInputStage++;
            }
            else if (menuInputStage == 2 && realTime >= 7)
            {
                // Opens the career, selects squad member 1 and focuses training button 0, which
                // this stage checks as the Speed training. Coins, speed and cost are saved first
                // so the exact change can be checked.
                OpenCareer(true);
                squadButtons[1].onClick.Invoke();
                SelectMenuButton(trainingButtons[0]);
                var coins = career.Coins; var speed = career.Data.Squad[1].Speed; var cost = career.TrainingCost(1, TrainingKind.Speed);
                SendMenuSubmit(true);
                // Exactly one purchase means coins drop by one cost and speed rises by one. The
                // report also stores the actual debit and level gain.
                MenuInputCheck(career.Coins == coins - cost && career.Data.Squad[1].Speed == speed + 1, "One pad edge buys exactly one training level");
                menuInputReport.trainingDebit = coins - career.Coins; menuInputReport.trainingLevels = career.Data.Squad[1].Speed - speed;
                MenuInputCapture("single-training-purchase");
                menuInputStage++;
            }
            else if (menuInputStage == 3 && realTime >= 9)
            {
                var coins = career.Coins;
                // Purchase is held without PrimaryPressed, so there is no new press edge and
                // nothing may be bought.
                RouteMenuInput(new PadInput { Buttons = PadButtons.Purchase }, false, false, false, 0.3f);
                MenuInputCheck(career.Coins == coins, "Held pad button does not repeat purchase");
                // The button is disabled before submitting to prove a disabled button cannot spend
                // coins. RefreshTraining runs before the Space check on button 1.
                trainingButtons[0].interactable = false;
                SelectMenuButton(trainingButtons[0]);
                SendMenuSubmit(true);
                MenuInputCheck(career.Coins == coins, "Disabled training cannot spend coins");
                RefreshTraining();
                menuInputStage++;
                SelectMenuButton(trainingButtons[1]);
                var beforeThrow = career.Data.Squad[1].Throw; var throwCost = career.TrainingCost(1, TrainingKind.Throw);
                // The third flag is the Space confirm. The check compares against the coins saved
                // at the start of this stage, so the only expected charge is the throw cost.
                RouteMenuInput(new PadInput(), false, true, false, 0.3f);
                MenuInputCheck(career.Coins == coins - throwCost && career.Data.Squad[1].Throw == beforeThrow + 1, "SPACE confirms selected training once");
            }
            else if (menuInputStage == 4 && realTime >= 11)
            {
                ShowMenu();
                SelectMenuButton(MenuButton(menu, "STEUERUNG"));
                SendMenuSubmit(false);
                MenuInputCheck(help.activeSelf && menu.activeSelf && !hud.activeSelf, "Return opens selected controls popup");
                // The menu is reset, then the help popup is opened directly, so confirming
                // VERSTANDEN is tested on its own.
                ShowMenu(); help.SetActive(true);
                SelectMenuButton(MenuButton(help, "VERSTANDEN"));
                SendMenuSubmit(false);
                MenuInputCheck(!help.activeSelf && menu.activeSelf && !hud.activeSelf, "Popup confirm returns to home without starting a match");
                menuInputStage++;
            }
            else if (menuInputStage == 5 && realTime >= 13)
            {
                ShowMenu(); options.SetActive(true);
                SelectMenuButton(MenuButton(options, "ZURÜCK"));
                // Submit and cancel arrive in the same frame; popup cancel wins.
                RouteMenuInput(new PadInput(), true, false, true, 0.3f);
                MenuInputCheck(!options.activeSelf && menu.activeSelf && !hud.activeSelf, "Cancel consumes simultaneous submit after closing settings");
                menuInputStage++;
            }
            else if (menuInputStage == 6 && realTime >= 15)
            {
                // Focus is placed on a training button that is hidden on the home screen. Routing
                // must then move focus back to the career entry button.
                ShowMenu(); SelectMenuButton(trainingButtons[0]);
                RouteMenuInput(new PadInput(), false, false, false, 0.3f);
                MenuInputCheck(EventSystem.current.currentSelectedGameObject == careerEntryButton.gameObject, "Hidden training focus repaired for home");
                SelectMenuButton(careerEntryButton);
                SendMenuSubmit(true);
                MenuInputCheck(management.activeSelf && leaguePage.activeSelf && !hud.activeSelf, "Pad opens league from selected home button");
                menuInputStage++;
            }
            else if (menuInputStage == 7 && realTime >= 17)
            {
                // Opens the career on its league view and starts the current fixture with one pad
                // submit. The second check makes sure the press that opened the match did not
                // carry over as a gameplay action.
                OpenCareer(false);
                SelectMenuButton(leagueStartButton);
                SendMenuSubmit(true);
                MenuInputCheck(leagueMatch && activeLeagueFixture == career.NextPlayerFixture().Index && hud.activeSelf && !management.activeSelf, "Single pad submit starts current league fixture");
                MenuInputCheck(suppressMatchAction && !pressQueued && !releaseQueued && !held, "Menu action cleared and blocked until release at match entry");
                MenuInputCapture("league-match-entry");
                menuInputStage++;
            }
            else if (menuInputStage == 8 && realTime >= 19)
            {
                // The cancel flag alone must pause the running match.
                RouteMenuInput(new PadInput(), false, false, true, 0.3f);
                MenuInputCheck(paused && pause.activeSelf, "Cancel pauses active match");
                // All three queued action flags are forced on, so the check below proves that
                // confirming the pause clears them.
                pressQueued = releaseQueued = held = true;
                SelectMenuButton(MenuButton(pause, "WEITERSPIELEN"));
                SendMenuSubmit(true);
                MenuInputCheck(!paused && !pause.activeSelf && hud.activeSelf && leagueMatch, "Pad resumes selected pause action exactly once");
                menuInputStage++;
                MenuInputCheck(suppressMatchAction && !pressQueued && !releaseQueued && !held, "Pause confirmation consumes queued gameplay action until release");
            }
            else if (menuInputStage == 9 && realTime >= 21)
            {
                // The match is fast-forwarded in 0.25 s ticks until it finishes. The guard caps
                // this at 2000 ticks, about 500 s of simulation time. Clearing activeLeagueFixture
                // before the result screen goes with the check that career round stays 0.
                for (var guard = 0; guard < 2000 && simulation.Phase != MatchPhase.Finished; guard++)
                    simulation.Tick(0.25f, new PlayerCommand(), true);
                activeLeagueFixture = -1;
                MenuInputCheck(simulation.Phase == MatchPhase.Finished, "Controlled result fixture reaches Finished phase");
                paused = true;
                result.SetActive(true);
                resultActionText.text = "ZUR LIGA";
                SelectMenuButton(resultActionText.GetComponentInParent<Button>());
                SendMenuSubmit(false);
                MenuInputCheck(management.activeSelf && leaguePage.activeSelf && !result.activeSelf && career.Data.Round == 0, "Result navigation returns to league without recording synthetic score");
                MenuInputCapture("league-return");
                menuInputStage++;
            }
            else if (menuInputStage == 10 && realTime >= 23)
            {
                // Runs 2 s after the return to make sure the result screen did not reopen and
                // management is the visible root.
                MenuInputCheck(management.activeSelf && !result.activeSelf && VisibleMenuRoot() == management, "Result stays closed across frames after return to league");
                SelectMenuButton(leagueStartButton);
                SendMenuSubmit(true);
                MenuInputCheck(hud.activeSelf && !management.activeSelf && !result.activeSelf && activeLeagueFixture >= 0 && simulation.Phase != MatchPhase.Finished, "Next league match starts after finished-result return");
                menuInputStage++;
            }
            // The report is written once, within the last 0.2 s of the QA duration. It records
            // that native input was not tested, that input ownership is exclusive when the
            // EventSystem sends no navigation events, and the final coin count.
            if (realTime < qaDuration - 0.2f || menuInputReport.written) return;
            MenuInputCheck(menuInputStage == 11, "All requested menu scenarios completed");
            menuInputReport.written = true;
            menuInputReport.nativeInputTested = false;
            menuInputReport.ownerIsExclusive = !EventSystem.current.sendNavigationEvents;
            menuInputReport.coins = career.Coins;
            Directory.CreateDirectory(captureDirectory);
            File.WriteAllText(Path.Combine(captureDirectory, "menu-input-report.json"), JsonUtility.ToJson(menuInputReport, true));
        }

        /// <summary>
        /// Starts a match and ticks once into Playing, then hides the HUD. It checks for 192 seated
        /// fans from 24 distinct sources while athletes stay procedural. Each fan's joints are
        /// recorded, and the first 24 fans are examined in detail using their baked skinned meshes.
        /// </summary>
        private void PrepareMeshyCrowdQA()
        {
            BeginMatch();
            simulation.Tick(SimulationStep, new PlayerCommand(), false);
            CrowdCheck(simulation.Phase == MatchPhase.Playing, "crowd QA did not enter Playing");
            Directory.CreateDirectory(captureDirectory);
            hud.SetActive(false);
            crowdReport.enabled = HasArgument("-meshyCrowd");
            var fans = arena.MeshyCrowdFanCount;
            crowdReport.seats = fans;
            CrowdCheck(crowdReport.enabled, "crowd flag missing");
            CrowdCheck(fans == 192, "expected 192 seated fans, found " + fans);
            CrowdCheck(!arena.TryGetMeshyActor(0, out _), "crowd QA should keep procedural athletes");
            // These arrays store each fan's joint positions by index as a baseline.
            crowdPelvis = new Vector3[fans]; crowdLeftFoot = new Vector3[fans];
            crowdRightFoot = new Vector3[fans]; crowdLeftHand = new Vector3[fans];
            var sources = new System.Collections.Generic.HashSet<string>();
            for (var i = 0; i < fans; i++)
            {
                var fan = arena.GetMeshyCrowdFan(i); sources.Add(fan.SourceName);
                crowdPelvis[i] = fan.PelvisPosition; crowdLeftFoot[i] = fan.LeftFootPosition;
                crowdRightFoot[i] = fan.RightFootPosition; crowdLeftHand[i] = fan.LeftHandPosition;
                crowdReport.skinnedRenderers += fan.GetComponentsInChildren<SkinnedMeshRenderer>().Length;
                // Foot heights are measured from the seat centre, and the first fan sets the
                // starting min and max. For example, a gap of -0.4 means the foot sits 0.4 units
                // below the seat.
                var leftFootGap = fan.LeftFootPosition.y - fan.SeatCenter.y; var rightFootGap = fan.RightFootPosition.y - fan.SeatCenter.y;
                crowdReport.minFootBelowSeat = i == 0 ? Mathf.Min(leftFootGap, rightFootGap)
                    : Mathf.Min(crowdReport.minFootBelowSeat, leftFootGap, rightFootGap);
                crowdReport.maxFootAboveSeat = i == 0 ? Mathf.Max(leftFootGap, rightFootGap)
                    : Mathf.Max(crowdReport.maxFootAboveSeat, leftFootGap, rightFootGap);
                // Both knees must lie more than 0.12 units ahead of the pelvis along the fan's
                // forward axis.
                CrowdCheck(Vector3.Dot(fan.LeftKneePosition - fan.PelvisPosition, fan.transform.forward) > 0.12f
                    && Vector3.Dot(fan.RightKneePosition - fan.PelvisPosition, fan.transform.forward) > 0.12f,
                    "knees do not bend toward field " + i);
            }
            crowdReport.uniqueSources = sources.Count;
            CrowdCheck(sources.Count == 24, "expected 24 distinct source bindings, found " + sources.Count);
            CrowdCheck(crowdReport.skinnedRenderers >= fans, "missing skinned crowd renderers");
            // Only the first 24 fans, or fewer if there are fewer fans, get the mesh checks. A fan
            // without a skinned renderer is skipped.
            for (var i = 0; i < Mathf.Min(24, fans); i++)
            {
                var fan = arena.GetMeshyCrowdFan(i); crowdSkin[i] = fan.GetComponentInChildren<SkinnedMeshRenderer>();
                if (crowdSkin[i] == null) continue;
                SampleCrowdSoles(fan, out var left, out var right, out var body, out var soleMin, out var soleMax);
                // The front-back extent of the sole must stay between -0.05 and 1.05 along forward
                // from the seat centre.
                CrowdCheck(soleMin >= -0.05f && soleMax <= 1.05f, "skinned sole contact lies outside foot deck " + i);
                CrowdCheck(!float.IsInfinity(left) && !float.IsInfinity(right), "no skinned shoe surface near both feet " + i);
                // 999 marks a hip gap that could not be measured in the pose report.
                var hip = 999f;
                if (!float.IsInfinity(body))
                {
                    // The seat pad top is 0.0525 above the seat centre, and the lowest body vertex
                    // over the seat must be within 0.02 of it. For example, body at 0.56 with the
                    // seat centre at 0.5 gives a gap of 0.0075, which passes.
                    var seatGap = body - (fan.SeatCenter.y + 0.0525f);
                    hip = seatGap;
                    // The first hip sample sets the starting min and max, and later samples widen
                    // them.
                    crowdReport.minHipSeatGap = crowdReport.hipSeatSamples == 0 ? seatGap : Mathf.Min(crowdReport.minHipSeatGap, seatGap);
                    crowdReport.maxHipSeatGap = crowdReport.hipSeatSamples == 0 ? seatGap : Mathf.Max(crowdReport.maxHipSeatGap, seatGap);
                    crowdReport.hipSeatSamples++;
                    CrowdCheck(Mathf.Abs(seatGap) < 0.02f, "skinned hips miss seat pad " + i + " gap " + seatGap);
                }
                else CrowdCheck(false, "no skinned seat contact " + i);
                if (!float.IsInfinity(left) && !float.IsInfinity(right))
                {
                    // Sole heights are stored relative to the seat centre and must also sit within
                    // 0.025 of the foot support height.
                    crowdReport.minSoleBelowSeat = i == 0 ? Mathf.Min(left, right) - fan.SeatCenter.y
                        : Mathf.Min(crowdReport.minSoleBelowSeat, left - fan.SeatCenter.y, right - fan.SeatCenter.y);
                    crowdReport.maxSoleAboveSeat = i == 0 ? Mathf.Max(left, right) - fan.SeatCenter.y
                        : Mathf.Max(crowdReport.maxSoleAboveSeat, left - fan.SeatCenter.y, right - fan.SeatCenter.y);
                    CrowdCheck(Mathf.Abs(left - fan.FootSupportY) < 0.025f && Mathf.Abs(right - fan.FootSupportY) < 0.025f,
                        "skinned shoes miss terrace foot deck " + i);
                }
                // The current skinned pose is baked into a temporary mesh, and its vertices are
                // stored as this fan's baseline. The mesh is destroyed right away.
                var baked = new Mesh();
                crowdSkin[i].BakeMesh(baked, true);
                crowdSkinBaseline[i] = baked.vertices;
                Destroy(baked);
                // In LegPose, x and z hold thigh slopes, which become degrees through atan, and y
                // and w hold shin angles in degrees. The check below therefore allows thighs up to
                // 45° and shins up to 30°.
                var seated = fan.LegPose;
                // Thigh tilt is the angle between the hip-to-knee vector and its horizontal
                // projection. For example, a drop of 0.1 over 0.4 horizontal is about 14°.
                var leftThighTilt = Vector3.Angle(Vector3.ProjectOnPlane(fan.LeftKneePosition - fan.LeftThighPosition, Vector3.up), fan.LeftKneePosition - fan.LeftThighPosition);
                var rightThighTilt = Vector3.Angle(Vector3.ProjectOnPlane(fan.RightKneePosition - fan.RightThighPosition, Vector3.up), fan.RightKneePosition - fan.RightThighPosition);
                // Knee bend is the angle at the knee between the thigh and the foot. A 90° bend is
                // a right-angle sit, and 80 to 140 is accepted.
                var leftBend = Vector3.Angle(fan.LeftThighPosition - fan.LeftKneePosition, fan.LeftFootPosition - fan.LeftKneePosition);
                var rightBend = Vector3.Angle(fan.RightThighPosition - fan.RightKneePosition, fan.RightFootPosition - fan.RightKneePosition);
                // Shin angle is measured from straight down, so 0 is a vertical shin.
                var leftShin = Vector3.Angle(Vector3.down, fan.LeftFootPosition - fan.LeftKneePosition);
                var rightShin = Vector3.Angle(Vector3.down, fan.RightFootPosition - fan.RightKneePosition);
                crowdReport.legPoses[i] = new LegPoseReport {
                    source = fan.SourceName, scaleMultiplier = fan.SeatedScaleMultiplier,
                    leftThighDegrees = Mathf.Atan(seated.x) * Mathf.Rad2Deg, rightThighDegrees = Mathf.Atan(seated.z) * Mathf.Rad2Deg,
                    leftShinForwardDegrees = seated.y, rightShinForwardDegrees = seated.w,
                    leftActualThighDegrees = leftThighTilt, rightActualThighDegrees = rightThighTilt,
                    leftKneeBendDegrees = leftBend, rightKneeBendDegrees = rightBend,
                    leftActualShinDegrees = leftShin, rightActualShinDegrees = rightShin,
                    hipSeatGap = hip, leftSoleDeckGap = float.IsInfinity(left) ? 999 : left - fan.FootSupportY,
                    rightSoleDeckGap = float.IsInfinity(right) ? 999 : right - fan.FootSupportY,
                    soleFrontMin = soleMin, soleFrontMax = soleMax
                };
                CrowdCheck(seated.y <= 30 && seated.w <= 30 && seated.x <= 1 && seated.z <= 1, "crowd legs exceed seated angle range " + i);
                CrowdCheck(leftThighTilt <= 40 && rightThighTilt <= 40 && leftShin <= 30 && rightShin <= 30
                    && leftBend >= 80 && leftBend <= 140 && rightBend >= 80 && rightBend <= 140,
                    "actual hip-knee-ankle pose is not seated " + i);
            }
            // Every detailed fan must have given a seat contact sample, so fewer than 24 samples
            // means a fan was skipped or had no contact.
            CrowdCheck(crowdReport.hipSeatSamples == 24, "missing skinned seat contact samples");
        }

        /// <summary>
        /// Bakes each skinned renderer of the fan and scans its vertices in world space, skipping
        /// any at or above the pelvis. The lowest vertex within 0.2 horizontal of each foot becomes
        /// that sole's height, and ties go to the left foot. Low vertices near either foot set the
        /// forward range of the sole. The lowest vertex in the box over the seat becomes the seat
        /// body height. Any output with no matching vertex stays infinite.
        /// </summary>
        private static void SampleCrowdSoles(MeshyCrowdFan fan, out float left, out float right, out float seatBody,
            out float soleFrontMin, out float soleFrontMax)
        {
            left = right = seatBody = float.PositiveInfinity;
            soleFrontMin = float.PositiveInfinity; soleFrontMax = float.NegativeInfinity;
            foreach (var objectRenderer in fan.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                var baked = new Mesh();
                objectRenderer.BakeMesh(baked, true);
                var vertices = baked.vertices;
                for (var v = 0; v < vertices.Length; v++)
                {
                    var world = objectRenderer.transform.TransformPoint(vertices[v]);
                    if (world.y >= fan.PelvisPosition.y) continue;
                    var horizontalLeft = new Vector2(world.x - fan.LeftFootPosition.x, world.z - fan.LeftFootPosition.z);
                    var horizontalRight = new Vector2(world.x - fan.RightFootPosition.x, world.z - fan.RightFootPosition.z);
                    var leftDistance = horizontalLeft.sqrMagnitude; var rightDistance = horizontalRight.sqrMagnitude;
                    if (leftDistance < 0.04f && leftDistance <= rightDistance) left = Mathf.Min(left, world.y);
                    if (rightDistance < 0.04f && rightDistance < leftDistance) right = Mathf.Min(right, world.y);
                    var local = world - fan.SeatCenter;
                    var forward = Vector3.Dot(local, fan.transform.forward); var lateral = Vector3.Dot(local, fan.transform.right);
                    // Only vertices near a foot and no more than 0.025 above the foot deck count
                    // toward the forward range of the sole.
                    if ((leftDistance < 0.04f || rightDistance < 0.04f) && world.y <= fan.FootSupportY + 0.025f)
                    {
                        soleFrontMin = Mathf.Min(soleFrontMin, forward);
                        soleFrontMax = Mathf.Max(soleFrontMax, forward);
                    }
                    // The seat box spans ±0.295 forward and ±0.335 sideways around the seat
                    // centre. Its floor is 0.36 below the pelvis, scaled by the fan's seated
                    // scale, so foot and shin vertices are left out.
                    if (Mathf.Abs(forward) < 0.295f && Mathf.Abs(lateral) < 0.335f
                        && world.y > fan.PelvisPosition.y - 0.36f * fan.SeatedScaleMultiplier) seatBody = Mathf.Min(seatBody, world.y);
                }
                Destroy(baked);
            }
        }
    }
}
