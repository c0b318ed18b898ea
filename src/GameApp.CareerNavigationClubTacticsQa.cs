/*
 * Drives two scripted QA runs inside the game object, one frame at a time. The career navigation
 * run walks a numbered stage switch that reaches every button only through synthetic pad input
 * sent to RouteMenuInput. It picks each move with a breadth-first search over Unity's explicit
 * navigation links, and records every step, check and screenshot in careerNavigationReport before
 * writing it out as JSON. The club tactics run first verifies a fresh isolated save. It then steps
 * a timed state machine through a league match, per-club trials, pause, a free match and practice,
 * checking tactics, training, and that the save, wallet and file hash end unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Called each frame and does at most one thing per call: take a pending screenshot, or run
        /// one stage step. A failed check sets careerNavigationHalted, which stops further stages
        /// but still lets the report be written near the end of the run.
        /// </summary>
        private void UpdateCareerNavigationQA()
        {
            // The screenshot is taken only on a frame after the one that requested it, so the UI
            // changes from the requesting stage have been rendered. Returning here keeps new input
            // out of the capture frame.
            if (careerNavigationScreenshot != null && Time.frameCount > careerNavigationScreenshotFrame)
            {
                Directory.CreateDirectory(captureDirectory);
                ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, careerNavigationScreenshot + ".png"));
                careerNavigationReport.captures.Add(careerNavigationScreenshot);
                careerNavigationScreenshot = null;
                return;
            }
            // Stages begin only after one second of real time. When CareerNavigationSubmit returns
            // false the stage breaks without advancing, so the same stage reruns next frame until
            // focus reaches its target and the press is sent.
            if (!careerNavigationHalted && realTime >= 1f)
            {
                switch (careerNavigationStage)
                {
                    case 0:
                        // An idle input first lets the router repair focus, so the following check
                        // sees the default home selection rather than none.
                        RouteMenuInput(new PadInput(), false, false, false, 1f / 60f);
                        careerNavigationCheck(EventSystem.current.currentSelectedGameObject == careerEntryButton.gameObject, "Home defaults to league entry");
                        if (!CareerNavigationSubmit(careerEntryButton, "Open league")) break;
                        careerNavigationCheck(leaguePage.activeSelf && management.activeSelf && EventSystem.current.currentSelectedGameObject == leagueStartButton.gameObject, "League opens with start focus");
                        careerNavigationStage++;
                        break;
                    case 1:
                        if (!CareerNavigationSubmit(trainingTabButton, "Open training")) break;
                        careerNavigationCheck(trainingPage.activeSelf && EventSystem.current.currentSelectedGameObject == squadButtons[0].gameObject, "Training opens with first athlete focus");
                        careerNavigationStage++;
                        break;
                    case 2:
                        if (!CareerNavigationSubmit(squadButtons[1], "Select field athlete")) break;
                        careerNavigationCheck(selectedSquad == 1 && career.Member(1).CharacterId == 0, "Field athlete selected through navigation");
                        // The cost is read before buying, because case 3 compares the debit
                        // against it and expects 3 coins for the first speed level of slot 1.
                        careerNavigationTrainingCost = career.TrainingCost(1, TrainingKind.Speed);
                        careerNavigationStage++;
                        break;
                    case 3:
                        if (!CareerNavigationSubmit(trainingButtons[0], "Buy one speed level")) break;
                        // The debit is checked against both the career and the wallet, and
                        // CareerNavigationSaveMatches requires the file on disk to equal the live
                        // career data.
                        careerNavigationCheck(
                            careerNavigationTrainingCost == 3 &&
                            career.Member(1).Speed == 1 &&
                            career.Coins == careerNavigationStartCoins - careerNavigationTrainingCost &&
                            wallet.Balance == career.Coins &&
                            CareerNavigationSaveMatches(),
                            "One training purchase debits exact coins and persists");
                        CareerNavigationCapture("career-navigation-training");
                        careerNavigationStage++;
                        break;
                    case 4:
                        // Primary held with no PrimaryPressed edge, over a 0.3 s step, must not
                        // buy a second level: coins and Speed must stay as case 3 left them.
                        int coinsBeforeHold = career.Coins;
                        string holdBefore = CareerNavigationFocus();
                        RouteMenuInput(new PadInput { Buttons = PadButtons.Primary }, false, false, false, 0.3f);
                        careerNavigationReport.steps.Add(new CareerNavigationStep
                        {
                            stage = "Held purchase button",
                            input = "held primary without pressed edge",
                            before = holdBefore,
                            after = CareerNavigationFocus()
                        });
                        careerNavigationCheck(career.Coins == coinsBeforeHold && career.Member(1).Speed == 1, "Held primary button does not repeat training");
                        careerNavigationStage++;
                        break;
                    case 5:
                        if (!CareerNavigationSubmit(rosterTabButton, "Open bank")) break;
                        careerNavigationCheck(rosterPage.activeSelf && rosterSlot == 1 && EventSystem.current.currentSelectedGameObject == rosterButtons[1].gameObject, "Bank opens on field athlete focus");
                        careerNavigationStage++;
                        break;
                    case 6:
                        if (!CareerNavigationSubmit(rosterButtons[2], "Move across athlete grid")) break;
                        careerNavigationCheck(rosterSlot == 2, "Grid direction selects adjacent field athlete");
                        careerNavigationStage++;
                        break;
                    case 7:
                        if (!CareerNavigationSubmit(rosterButtons[1], "Return to field athlete")) break;
                        careerNavigationCheck(rosterSlot == 1, "Grid direction returns to field athlete");
                        // The identities in slot 1 and slot 10 are stored before swapping so case
                        // 8 can verify they traded places.
                        careerNavigationActiveId = career.Member(1).CharacterId;
                        careerNavigationReserveId = career.Member(10).CharacterId;
                        careerNavigationStage++;
                        break;
                    case 8:
                        if (!CareerNavigationSubmit(rosterSwapButtons[1], "Swap same-role reserve")) break;
                        // After the swap, slot 10 holds the former field athlete with Speed 1
                        // intact. The balance is compared with the literal 197 rather than a
                        // captured value, so the check passes only when the swap left the balance
                        // at exactly that amount.
                        careerNavigationCheck(
                            career.Member(1).CharacterId == careerNavigationReserveId &&
                            career.Member(10).CharacterId == careerNavigationActiveId &&
                            career.Member(10).Speed == 1 &&
                            career.Coins == 197 &&
                            CareerNavigationSaveMatches(),
                            "Same-role swap retains athlete training and persists without debit");
                        CareerNavigationCapture("career-navigation-swap");
                        careerNavigationStage++;
                        break;
                    case 9:
                        if (!CareerNavigationSubmit(rosterButtons[0], "Select keeper in grid")) break;
                        // With slot 0 selected, swap buttons 1 and 2 must be non-interactable; the
                        // check name treats this as a role mismatch.
                        careerNavigationCheck(rosterSlot == 0 && !rosterSwapButtons[1].interactable && !rosterSwapButtons[2].interactable, "Wrong-role swap buttons are disabled");
                        careerNavigationStage++;
                        break;
                    case 10:
                        if (!CareerNavigationSubmit(rosterButtons[1], "Return to exchange field athlete")) break;
                        // Remember the current offer so case 11 can confirm that paging moved to a
                        // different one.
                        careerNavigationOfferBefore = rosterOfferId;
                        careerNavigationStage++;
                        break;
                    case 11:
                        if (!CareerNavigationSubmit(rosterOfferNextButton, "Next transfer offer")) break;
                        careerNavigationCheck(rosterOfferId >= 0 && rosterOfferId != careerNavigationOfferBefore, "Next offer changes available athlete");
                        careerNavigationOfferId = rosterOfferId;
                        // The exchange cost is computed for slot 1 and the new offer before
                        // exchanging. Case 12 expects it to be positive and subtracted from 197.
                        careerNavigationExchangeCost = career.ExchangeCost(1, rosterOfferId);
                        careerNavigationStage++;
                        break;
                    case 12:
                        if (!CareerNavigationSubmit(rosterExchangeButton, "Exchange athlete")) break;
                        careerNavigationCheck(
                            careerNavigationExchangeCost > 0 &&
                            career.Member(1).CharacterId == careerNavigationOfferId &&
                            career.Coins == 197 - careerNavigationExchangeCost &&
                            wallet.Balance == career.Coins &&
                            CareerNavigationSaveMatches(),
                            "Exchange charges exact coins and persists offered athlete");
                        CareerNavigationCapture("career-navigation-exchange");
                        careerNavigationStage++;
                        break;
                    case 13:
                        // Cancel is a start-button edge rather than a Submit, so no focus route is
                        // needed.
                        CareerNavigationCancel("Back to home");
                        careerNavigationCheck(menu.activeSelf && !management.activeSelf, "Cancel returns to home");
                        CareerNavigationCapture("career-navigation-home");
                        careerNavigationStage++;
                        break;
                    case 14:
                        RouteMenuInput(new PadInput(), false, false, false, 1f / 60f);
                        // Cases 14 to 17 reopen the management screens to check that focus is
                        // restored after each close rather than left on a stale or hidden button.
                        careerNavigationCheck(EventSystem.current.currentSelectedGameObject == careerEntryButton.gameObject, "Home repairs focus after bank close");
                        if (!CareerNavigationSubmit(careerEntryButton, "Reopen league")) break;
                        careerNavigationCheck(leaguePage.activeSelf && EventSystem.current.currentSelectedGameObject == leagueStartButton.gameObject, "League focus resets on reopen");
                        careerNavigationStage++;
                        break;
                    case 15:
                        if (!CareerNavigationSubmit(trainingTabButton, "Reopen training")) break;
                        // selectedSquad is still 1 from case 2, so training focus must land on
                        // squadButtons[1] instead of the first athlete.
                        careerNavigationCheck(trainingPage.activeSelf && EventSystem.current.currentSelectedGameObject == squadButtons[1].gameObject, "Training focus follows saved selected athlete on reopen");
                        careerNavigationStage++;
                        break;
                    case 16:
                        CareerNavigationCancel("Back from training");
                        careerNavigationCheck(menu.activeSelf && !management.activeSelf, "Cancel closes reopened training");
                        careerNavigationStage++;
                        break;
                    case 17:
                        RouteMenuInput(new PadInput(), false, false, false, 1f / 60f);
                        careerNavigationCheck(EventSystem.current.currentSelectedGameObject == careerEntryButton.gameObject, "Home focus resets after second close");
                        if (!CareerNavigationSubmit(careerEntryButton, "Reopen league again")) break;
                        careerNavigationCheck(leaguePage.activeSelf && EventSystem.current.currentSelectedGameObject == leagueStartButton.gameObject, "Repeated league reopen restores start focus");
                        careerNavigationStage++;
                        break;
                }
            }
            // Finishing is tied to run time rather than stage, so a halted or stuck run still
            // writes its report; the written flag prevents a second write.
            if (realTime >= qaDuration - 0.2f && !careerNavigationReport.written)
                FinishCareerNavigationQA();
        }

        /// <summary>
        /// Moves focus toward target by one pad move per call, or presses primary once focus is on
        /// target. It returns true only on the press call; every move call returns false, even a
        /// successful one, so callers run their post-press checks only after focus has arrived.
        /// Example: with focus one navigation step from target, the first call sends that move and
        /// returns false, and the next call presses and returns true.
        /// </summary>
        private bool CareerNavigationSubmit(Button target, string stage)
        {
            // Idle input first, so any focus repair by the router happens before start is read.
            RouteMenuInput(new PadInput(), false, false, false, 1f / 60f);
            EventSystem current = EventSystem.current;
            Button start = current.currentSelectedGameObject == null ? null : current.currentSelectedGameObject.GetComponent<Button>();
            if (start != target)
            {
                Vector2 move = CareerNavigationFirstMove(start, target);
                // A zero vector means no chain of visible buttons links start to target, which
                // fails the stage.
                if (move == Vector2.zero)
                {
                    CareerNavigationFail(stage + ": target has no selectable route from " + CareerNavigationFocus());
                    return false;
                }
                string before = CareerNavigationFocus();
                RouteMenuInput(new PadInput { Move = move }, false, false, false, 1f / 60f);
                string after = CareerNavigationFocus();
                careerNavigationReport.steps.Add(new CareerNavigationStep { stage = stage, input = CareerNavigationDirection(move), before = before, after = after });
                Button moved = current.currentSelectedGameObject == null ? null : current.currentSelectedGameObject.GetComponent<Button>();
                GameObject activeMenu = VisibleMenuRoot();
                // The move must leave start and land on a button inside the visible menu root;
                // otherwise the stage fails and the run halts.
                if (moved == start || activeMenu == null || !VisibleMenuButton(moved, activeMenu))
                    CareerNavigationFail(stage + ": router did not move to an enabled visible button from " + before + " to " + after);
                return false;
            }
            string pressBefore = CareerNavigationFocus();
            // PrimaryPressed marks the press edge. Buttons alone models a held button, which case
            // 4 shows must not activate anything.
            RouteMenuInput(new PadInput { Buttons = PadButtons.Primary, PrimaryPressed = true }, false, false, false, 1f / 60f);
            careerNavigationReport.steps.Add(new CareerNavigationStep
            {
                stage = stage,
                input = "pad primary pressed",
                before = pressBefore,
                after = CareerNavigationFocus()
            });
            return true;
        }

        /// <summary>
        /// Breadth-first search from start over each button's up, right, down and left navigation
        /// neighbours, limited to buttons that VisibleMenuButton accepts within the visible menu
        /// root. Each reached button stores the direction of the first step on its path, so only
        /// the move to send now is returned. Example: start reaches A by right and A reaches target
        /// by down, so A stores right and the search returns right. Returns zero if the menu, start
        /// or target is not visible, or if target is unreachable.
        /// </summary>
        private Vector2 CareerNavigationFirstMove(Button start, Button target)
        {
            GameObject activeMenu = VisibleMenuRoot();
            if (activeMenu == null || !VisibleMenuButton(start, activeMenu) || !VisibleMenuButton(target, activeMenu)) return Vector2.zero;
            Queue<Button> frontier = new Queue<Button>();
            Dictionary<Button, Vector2> firstMoves = new Dictionary<Button, Vector2>();
            frontier.Enqueue(start);
            firstMoves[start] = Vector2.zero;
            while (frontier.Count > 0)
            {
                Button current = frontier.Dequeue();
                // The two arrays share index order, so directions[index] is the move that reaches
                // selectables[index]. Among equally short paths, the earlier direction in that
                // order wins.
                Vector2[] directions = { Vector2.up, Vector2.right, Vector2.down, Vector2.left };
                Selectable[] selectables = { current.FindSelectableOnUp(), current.FindSelectableOnRight(), current.FindSelectableOnDown(), current.FindSelectableOnLeft() };
                for (int index = 0; index < selectables.Length; index++)
                {
                    // Neighbours that are not Buttons become null through the as cast.
                    Button next = selectables[index] as Button;
                    if (!VisibleMenuButton(next, activeMenu) || firstMoves.ContainsKey(next)) continue;
                    // Neighbours of start take their own direction; deeper buttons inherit the
                    // first move of the button they were reached from.
                    Vector2 firstMove = current == start ? directions[index] : firstMoves[current];
                    if (next == target) return firstMove;
                    firstMoves[next] = firstMove;
                    frontier.Enqueue(next);
                }
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Sends a start-button press edge as a cancel and logs focus before and after. The outcome
        /// is left for the caller to check.
        /// </summary>
        private void CareerNavigationCancel(string stage)
        {
            string before = CareerNavigationFocus();
            RouteMenuInput(new PadInput { StartPressed = true }, false, false, false, 1f / 60f);
            careerNavigationReport.steps.Add(new CareerNavigationStep { stage = stage, input = "pad start pressed", before = before, after = CareerNavigationFocus() });
        }

        /// <summary>
        /// Builds a readable label for the report. Known buttons get a fixed role name, and buttons
        /// in the squad, training, roster and swap arrays get an indexed name, with later loops
        /// overriding earlier matches. Anything else gets parent/name, followed by its text with
        /// newlines flattened. Returns none when nothing is selected.
        /// </summary>
        private string CareerNavigationFocus()
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected == null) return "none";
            Button button = selected.GetComponent<Button>();
            Text text = selected.GetComponentInChildren<Text>(true);
            string role =
                button == careerEntryButton ? "home.league" :
                button == leagueStartButton ? "league.start" :
                button == leagueTabButton ? "tab.league" :
                button == trainingTabButton ? "tab.training" :
                button == rosterTabButton ? "tab.bank" :
                button == rosterOfferNextButton ? "bank.nextOffer" :
                button == rosterExchangeButton ? "bank.exchange" : "";
            for (int index = 0; index < squadButtons.Length; index++) if (button == squadButtons[index]) role = "training.athlete[" + index + "]";
            for (int index = 0; index < trainingButtons.Length; index++) if (button == trainingButtons[index]) role = "training.buy[" + index + "]";
            for (int index = 0; index < rosterButtons.Length; index++) if (button == rosterButtons[index]) role = "bank.athlete[" + index + "]";
            for (int index = 0; index < rosterSwapButtons.Length; index++) if (button == rosterSwapButtons[index]) role = "bank.swap[" + index + "]";
            if (role.Length == 0) role = selected.transform.parent.name + "/" + selected.name;
            return role + " | " + (text == null ? "" : text.text.Replace('\n', ' '));
        }

        /// <summary>
        /// Any vector that is not exactly up, right or down is reported as left; the only caller
        /// passes non-zero directions from CareerNavigationFirstMove.
        /// </summary>
        private static string CareerNavigationDirection(Vector2 direction)
        {
            if (direction == Vector2.up) return "up";
            if (direction == Vector2.right) return "right";
            if (direction == Vector2.down) return "down";
            return "left";
        }

        /// <summary>
        /// Compares the file on disk with the live career by serializing both through JsonUtility,
        /// so only field values matter and not the file's formatting. A missing file, a null
        /// result, or an IO, access or argument exception yields false instead of propagating.
        /// </summary>
        private bool CareerNavigationSaveMatches()
        {
            try
            {
                if (!File.Exists(careerNavigationSavePath)) return false;
                CareerData loaded = JsonUtility.FromJson<CareerData>(File.ReadAllText(careerNavigationSavePath));
                return loaded != null && JsonUtility.ToJson(loaded) == JsonUtility.ToJson(career.Data);
            }
            catch (Exception caught) when (caught is IOException || caught is UnauthorizedAccessException || caught is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Only queues the screenshot; UpdateCareerNavigationQA takes it on a later frame.
        /// </summary>
        private void CareerNavigationCapture(string name)
        {
            careerNavigationScreenshot = name;
            careerNavigationScreenshotFrame = Time.frameCount;
        }

        /// <summary>
        /// Every check is recorded with its result. A failure also goes through
        /// CareerNavigationFail, which halts the remaining stages.
        /// </summary>
        private void careerNavigationCheck(bool passed, string name)
        {
            careerNavigationReport.checks.Add(new CareerNavigationCheck { name = name, passed = passed });
            if (passed)
            {
                careerNavigationReport.passed++;
                Debug.Log("STEEL_CAREER_NAV_OK " + name);
            }
            else
            {
                CareerNavigationFail(name);
            }
        }

        /// <summary>
        /// Counts every failure but keeps only the latest message in failure.
        /// </summary>
        private void CareerNavigationFail(string message)
        {
            careerNavigationReport.failed++;
            careerNavigationReport.failure = message;
            careerNavigationHalted = true;
            Debug.LogError("STEEL_CAREER_NAV_FAILED " + message);
        }

        /// <summary>
        /// Writes the final report. The stage-count check runs only when not halted, so a halted
        /// run is not counted as failing twice. completed requires all 18 stages, no failures, a
        /// matching save and EventSystem navigation events switched off, which ownerIsExclusive
        /// records.
        /// </summary>
        private void FinishCareerNavigationQA()
        {
            careerNavigationReport.stage = careerNavigationStage;
            if (!careerNavigationHalted) careerNavigationCheck(careerNavigationStage == 18, "All career navigation stages completed");
            careerNavigationReport.ownerIsExclusive = !EventSystem.current.sendNavigationEvents;
            careerNavigationReport.nativeInputTested = false;
            careerNavigationReport.saveMatches = CareerNavigationSaveMatches();
            careerNavigationReport.finalCoins = career.Coins;
            careerNavigationReport.completed = careerNavigationStage == 18 && careerNavigationReport.failed == 0 &&
                careerNavigationReport.ownerIsExclusive && careerNavigationReport.saveMatches;
            careerNavigationReport.written = true;
            Directory.CreateDirectory(captureDirectory);
            File.WriteAllText(Path.Combine(captureDirectory, "career-navigation.json"), JsonUtility.ToJson(careerNavigationReport, true));
            Debug.Log("STEEL_CAREER_NAV_DONE " + JsonUtility.ToJson(careerNavigationReport));
        }

        /// <summary>
        /// Must run before UpdateClubTacticsQA. It takes the save path from -careerPath, defaulting
        /// to club-career.json, and throws unless the file's folder is captureDirectory itself
        /// (full paths, case ignored). It then requires an untouched career: season 1, round 0,
        /// zero coins, no save error and no played fixture. Finally it snapshots the career JSON,
        /// wallet and save file hash so stage 18 can prove nothing changed.
        /// </summary>
        private void PrepareClubTacticsQA()
        {
            clubTacticsSavePath = Argument("-careerPath", Path.Combine(captureDirectory, "club-career.json"));
            if (!Path.GetFullPath(Path.GetDirectoryName(clubTacticsSavePath)).Equals(Path.GetFullPath(captureDirectory), StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Club tactics career save must be directly inside captureDirectory.");
            bool fresh = career.Data.Season == 1 && career.Data.Round == 0 && career.Coins == 0 && string.IsNullOrEmpty(career.SaveError);
            foreach (LeagueFixture fixture in career.Data.Fixtures) fresh &= !fixture.Played;
            ClubTacticsCheck(fresh, "Club tactics use a fresh isolated career save");
            if (!fresh) throw new InvalidOperationException("Fresh isolated club tactics career required.");
            clubTacticsInitialCareer = JsonUtility.ToJson(career.Data);
            clubTacticsInitialWallet = wallet.Balance;
            clubTacticsInitialHash = ClubTacticsFileHash(clubTacticsSavePath);
            clubTacticsReport.careerPath = Path.GetFullPath(clubTacticsSavePath);
            clubTacticsReport.initialSaveHash = clubTacticsInitialHash;
            clubTacticsReport.initialWallet = clubTacticsInitialWallet;
            ShowMenu();
            // The first action fires 0.65 s after the menu is shown.
            clubTacticsNextAction = realTime + 0.65f;
        }

        /// <summary>
        /// Timed state machine. Each branch needs its stage number and usually an elapsed
        /// clubTacticsNextAction; it acts, sets the next stage and delay, and returns, so at most
        /// one stage runs per frame. No branch handles stage 20, so the run stops there.
        /// </summary>
        private void UpdateClubTacticsQA()
        {
            if (clubTacticsStage == 0 && realTime >= clubTacticsNextAction)
            {
                careerEntryButton.onClick.Invoke();
                clubTacticsStage = 1;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 1 && realTime >= clubTacticsNextAction)
            {
                LeagueFixture fixture = career.NextPlayerFixture();
                // The side of the fixture that is not club 0 is taken as the opponent; for
                // example, Home 0 and Away 4 give opponent 4.
                int opponent = fixture.Home == 0 ? fixture.Away : fixture.Home;
                CheckClubTacticSummary(opponent, "upcoming-fixture");
                ClubTacticsCapture("league-summary");
                clubTacticsStage = 2;
                clubTacticsNextAction = realTime + 0.1f;
                return;
            }
            if (clubTacticsStage == 2 && realTime >= clubTacticsNextAction)
            {
                // The fixture is read before clicking start so its index and opponent describe the
                // match being started.
                LeagueFixture fixture = career.NextPlayerFixture();
                leagueStartButton.onClick.Invoke();
                int opponent = fixture.Home == 0 ? fixture.Away : fixture.Home;
                ClubTacticsCheck(leagueMatch && activeLeagueFixture == fixture.Index &&
                    simulation.ClubTactic(0) == 0 && simulation.ClubTactic(1) == opponent,
                    "Actual league-start button applies the upcoming club tactic");
                clubTacticsStage = 3;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 3 && realTime >= clubTacticsNextAction)
            {
                // After 0.65 s the clock must sit between 89 and 90 seconds remaining, so the
                // match is running and has not jumped ahead.
                ClubTacticsCheck(leagueMatch && simulation.ClubTactic(0) == 0 &&
                    simulation.ClubTactic(1) == (career.NextPlayerFixture().Home == 0 ? career.NextPlayerFixture().Away : career.NextPlayerFixture().Home) &&
                    simulation.RemainingSeconds <= 90f && simulation.RemainingSeconds > 89f,
                    "Actual league match advances with neutral home tactic and selected opponent tactic");
                clubTacticsClub = 1;
                BeginClubTacticTrial(clubTacticsClub);
                clubTacticsStage = 4;
                return;
            }
            // Stages 4 to 7 repeat for clubs 1 to 5: wait for the trial match to reach Playing,
            // set up the scene, wait one simulation step, record velocities, then capture.
            if (clubTacticsStage == 4 && simulation.Phase == MatchPhase.Playing)
            {
                PrepareClubTacticScene();
                // Storing the step counter lets stage 5 wait until at least one simulation step
                // has run after the scene was set up.
                clubTacticsSampleAfter = simulationSteps;
                clubTacticsStage = 5;
                return;
            }
            if (clubTacticsStage == 5 && simulationSteps > clubTacticsSampleAfter)
            {
                RecordClubTacticVelocity();
                clubTacticsStage = 6;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 6 && realTime >= clubTacticsNextAction)
            {
                ClubTacticsCapture("club-" + clubTacticsClub);
                clubTacticsStage = 7;
                clubTacticsNextAction = realTime + 0.1f;
                return;
            }
            if (clubTacticsStage == 7 && realTime >= clubTacticsNextAction)
            {
                if (clubTacticsClub < 5)
                {
                    clubTacticsClub++;
                    BeginClubTacticTrial(clubTacticsClub);
                    clubTacticsStage = 4;
                    return;
                }
                // Idle pad input with the fourth flag set; the following check expects this to
                // pause the match.
                RouteMenuInput(new PadInput(), false, false, true, 1f / 60f);
                ClubTacticsCheck(paused && pause.activeSelf, "Actual cancel input pauses the league scenario");
                clubTacticsStage = 8;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 8 && realTime >= clubTacticsNextAction)
            {
                ClubTacticsCapture("league-pause");
                clubTacticsStage = 9;
                clubTacticsNextAction = realTime + 0.1f;
                return;
            }
            if (clubTacticsStage == 9 && realTime >= clubTacticsNextAction)
            {
                SubmitClubTacticsButton(pause, "HAUPTMENÜ");
                clubTacticsStage = 10;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 10 && realTime >= clubTacticsNextAction)
            {
                SubmitClubTacticsButton(menu, "FREIES MATCH");
                // Both teams must read tactic 0 right after the free match starts, showing that
                // the league opponent's tactic did not carry over.
                ClubTacticsCheck(!leagueMatch && simulation.ClubTactic(0) == 0 && simulation.ClubTactic(1) == 0,
                    "Actual free-match menu action resets both teams to neutral tactics");
                clubTacticsStage = 11;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 11 && realTime >= clubTacticsNextAction)
            {
                ClubTacticsCheck(simulation.Phase == MatchPhase.Playing && simulation.RemainingSeconds < 90f &&
                    simulation.RemainingSeconds > 89f && simulation.ClubTactic(0) == 0 &&
                    simulation.ClubTactic(1) == 0,
                    "Free match runs normally with no league tactic carryover");
                ClubTacticsCapture("free-match");
                clubTacticsStage = 12;
                clubTacticsNextAction = realTime + 0.1f;
                return;
            }
            if (clubTacticsStage == 12 && realTime >= clubTacticsNextAction)
            {
                RouteMenuInput(new PadInput(), false, false, true, 1f / 60f);
                clubTacticsStage = 13;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 13 && realTime >= clubTacticsNextAction)
            {
                SubmitClubTacticsButton(pause, "HAUPTMENÜ");
                clubTacticsStage = 14;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 14 && realTime >= clubTacticsNextAction)
            {
                SubmitClubTacticsButton(menu, "ÜBEN");
                // The practice field player in slot 1 must be the currently selected squad member
                // and pass TrainingMatches against it.
                SquadMember selected = career.Data.Squad[selectedSquad];
                PlayerState field = simulation.Players[1];
                ClubTacticsCheck(simulation.Practice && simulation.ClubTactic(0) == 0 &&
                    simulation.ClubTactic(1) == 0 && field.CharacterId == selected.CharacterId &&
                    TrainingMatches(field, selected),
                    "Actual practice menu action starts with the selected athlete, training and neutral tactics");
                clubTacticsStage = 15;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 15 && realTime >= clubTacticsNextAction)
            {
                ClubTacticsCapture("practice");
                clubTacticsStage = 16;
                clubTacticsNextAction = realTime + 0.1f;
                return;
            }
            if (clubTacticsStage == 16 && realTime >= clubTacticsNextAction)
            {
                RouteMenuInput(new PadInput(), false, false, true, 1f / 60f);
                clubTacticsStage = 17;
                clubTacticsNextAction = realTime + 0.35f;
                return;
            }
            if (clubTacticsStage == 17 && realTime >= clubTacticsNextAction)
            {
                // The reset button is found as the Button above practiceResetText and clicked
                // directly. Afterwards the match must be unpaused and keep the same athlete,
                // training and tactics.
                practiceResetText.GetComponentInParent<Button>().onClick.Invoke();
                PlayerState field = simulation.Players[1];
                SquadMember selected = career.Data.Squad[selectedSquad];
                ClubTacticsCheck(simulation.Practice && !paused && simulation.ClubTactic(0) == 0 &&
                    simulation.ClubTactic(1) == 0 && field.CharacterId == selected.CharacterId &&
                    TrainingMatches(field, selected),
                    "Actual practice reset button keeps the selected athlete, training and neutral tactics");
                clubTacticsStage = 18;
                clubTacticsNextAction = realTime + 0.65f;
                return;
            }
            if (clubTacticsStage == 18 && realTime >= clubTacticsNextAction)
            {
                ClubTacticsCapture("practice-reset");
                // Compares against the snapshots from PrepareClubTacticsQA: the serialized career,
                // wallet and save file hash must all be unchanged after the league, free match and
                // practice runs.
                ClubTacticsCheck(JsonUtility.ToJson(career.Data) == clubTacticsInitialCareer &&
                    wallet.Balance == clubTacticsInitialWallet &&
                    ClubTacticsFileHash(clubTacticsSavePath) == clubTacticsInitialHash,
                    "League scenario, free match and practice leave isolated career and wallet unchanged");
                // The goal count is recorded before the final start so stage 19 can tell whether a
                // goal happened during its window.
                clubTacticsFinalGoalStart = eventCounts[(int)MatchEventKind.Goal];
                StartPlayableMatch(true);
                ClubTacticsCheck(leagueMatch && simulation.ClubTactic(0) == 0 &&
                    simulation.ClubTactic(1) == (career.NextPlayerFixture().Home == 0 ? career.NextPlayerFixture().Away : career.NextPlayerFixture().Home),
                    "Final actual league start restores its scheduled opponent tactic");
                clubTacticsStage = 19;
                clubTacticsNextAction = realTime + 5f;
                return;
            }
            if (clubTacticsStage == 19 && realTime >= clubTacticsNextAction)
            {
                // A goal pause counts as progress only if a new goal event was counted since stage
                // 18 and the combined score is above zero.
                bool goalObserved = simulation.Phase == MatchPhase.GoalPause &&
                    eventCounts[(int)MatchEventKind.Goal] > clubTacticsFinalGoalStart &&
                    simulation.Score[0] + simulation.Score[1] > 0;
                // Remaining time between 84 and 90 seconds allows up to six seconds of clock
                // progress across the five-second wait.
                ClubTacticsCheck((simulation.Phase == MatchPhase.Playing || goalObserved) && simulation.ElapsedSeconds > 0f &&
                    simulation.RemainingSeconds < 90f && simulation.RemainingSeconds > 84f,
                    "Normal autoplay league match advances during the final observation window");
                ClubTacticsCapture("league-running");
                clubTacticsStage = 20;
            }
        }

        /// <summary>
        /// Starts a fresh match, applies the career with club as the opponent override, and checks
        /// that training survived it. Slots 0 to 8 must pass TrainingMatches against their career
        /// members. Player 11's SpeedTraining must equal 1 plus 0.02 per opponent speed level
        /// within 0.0001; for example, level 3 gives 1.06.
        /// </summary>
        private void BeginClubTacticTrial(int club)
        {
            simulation.StartMatch(difficulty);
            career.ApplyTo(simulation, club, true);
            opponentClub = club;
            opponentName.text = CareerProgress.ClubNames[club].ToUpperInvariant();
            arena.ResetInterpolation(simulation);
            bool trained = true;
            for (int slot = 0; slot < 9; slot++)
                trained &= TrainingMatches(simulation.Players[slot], career.Member(slot));
            float expectedSpeed = 1f + career.OpponentTrainingLevel(club, TrainingKind.Speed) * 0.02f;
            bool opponentSpeed = Mathf.Abs(simulation.Players[11].SpeedTraining - expectedSpeed) < 0.0001f;
            ClubTacticsCheck(trained && opponentSpeed, "Career training remains applied for club " + club);
            clubTacticsReport.apiClubOverrides.Add(club);
        }
    }
}
