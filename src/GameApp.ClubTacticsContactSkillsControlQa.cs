/*
 * Runs three scripted QA fixtures inside GameApp: club tactics, contact skills and control
 * consistency. Each fixture stages game state, drives the simulation or menus directly, and
 * records pass/fail results in its own report object. Each report ends up as JSON in
 * captureDirectory, with screenshots alongside. The club tactics path stages a fixed scene,
 * compares the measured secondary velocities against closed-form expectations, then checks the
 * league summary layout. The contact skills fixture advances on a real-time schedule and uses a
 * pending-capture counter to hold back the next case and the final report. The control consistency
 * fixture is a stage counter that feeds synthetic pad input once every 0.65 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Freezes every player as Stunned with Recovery 100, no velocity and no ball, then wakes
        /// only players 2 and 11 as Idle with Recovery 0. Players 12 and 13 are set Idle at y = -7,
        /// flanking the carrier at (0, -8), but they keep Recovery 100. The velocities later
        /// measured on players 2 and 11 therefore come from the staged layout alone.
        /// </summary>
        void PrepareClubTacticScene()
        {
            foreach (PlayerState player in simulation.Players)
            {
                player.Action = PlayerAction.Stunned;
                player.Recovery = 100f;
                player.Velocity = Vector2.zero;
                player.HasBall = false;
            }

            // Player 14 is the fixed ball owner for this scene, and the ball is pinned to its
            // position further down.
            PlayerState blueCarrier = simulation.Players[14];
            blueCarrier.Position = new Vector2(0f, -8f);
            blueCarrier.HasBall = true;

            PlayerState blueSupport = simulation.Players[2];
            blueSupport.Position = new Vector2(6f, 0f);
            blueSupport.Action = PlayerAction.Idle;
            blueSupport.Recovery = 0f;

            PlayerState amberHunter = simulation.Players[11];
            amberHunter.Position = new Vector2(-6f, 0f);
            amberHunter.Action = PlayerAction.Idle;
            amberHunter.Recovery = 0f;

            // Index 12 goes to x = -1 and index 13 to x = 1, so the two backs sit one unit either
            // side of the carrier's x and one unit ahead in y.
            int[] backLine = { 12, 13 };
            foreach (int id in backLine)
            {
                PlayerState back = simulation.Players[id];
                back.Position = id == 12 ? new Vector2(-1f, -7f) : new Vector2(1f, -7f);
                back.Action = PlayerAction.Idle;
                back.Recovery = 100f;
            }

            // Hands the ball to the carrier with LastTeam 1, zero velocity and PickupLock 100,
            // keeping possession fixed while velocities are sampled.
            simulation.Ball.Owner = blueCarrier.Id;
            simulation.Ball.LastTeam = 1;
            simulation.Ball.Position = blueCarrier.Position;
            simulation.Ball.Velocity = Vector2.zero;
            simulation.Ball.PickupLock = 100f;
            // Passes only when team index 0 has tactic 0 and team index 1 has the club under test.
            ClubTacticsCheck(simulation.ClubTactic(0) == 0 &&
                simulation.ClubTactic(1) == clubTacticsClub,
                "Club " + clubTacticsClub + " applies only to the opponent team");
        }

        /// <summary>
        /// Reads the velocities that players 2 and 11 received from the simulation and compares
        /// both direction and speed against values rebuilt from the staged positions.
        /// Club-dependent lateral and forward factors are indexed by clubTacticsClub - 1, so the
        /// club must be 1 to 5. Any other value throws IndexOutOfRangeException.
        /// </summary>
        void RecordClubTacticVelocity()
        {
            Vector2 blueVelocity = simulation.Players[2].Velocity;
            Vector2 amberVelocity = simulation.Players[11].Velocity;
            PlayerState amber = simulation.Players[11];
            // Amber's velocity must have a negative y component; the product with this sign must
            // be positive.
            float homeGoalSign = -1f;
            float[] lateralByClub = { 0.85f, 0.72f, 1.2f, 1.1f, 0.8f };
            float[] forwardByClub = { 2f, -1.5f, 0f, 1.5f, -2f };
            // Amber is expected to head from its staged spot (-6, 0) toward a club-shaped target
            // point. For club 1 the target is (-2.559375 * 0.85, -2.15 - 2) = (-2.1755, -4.15),
            // giving the offset (3.8245, -4.15), which normalizes to about (0.678, -0.735).
            Vector2 expected = (new Vector2(
                -2.559375f * lateralByClub[clubTacticsClub - 1],
                -2.15f - forwardByClub[clubTacticsClub - 1]) - new Vector2(-6f, 0f)).normalized;
            // Offset from blue support at (6, 0) to the carrier at (0, -8) is (-6, -8), which
            // normalizes to (-0.6, -0.8).
            Vector2 blueToCarrier = new Vector2(-6f, -8f).normalized;
            // Expected amber speed is the base 5.8 scaled by character speed, training and
            // difficulty. At difficulty 2 the last factor is 0.72 + 0.28 = 1.0, and at difficulty
            // 1 it is 0.86.
            float expectedMagnitude = 5.8f *
                CharacterRoster.Get(amber.CharacterId).SpeedMultiplier *
                amber.SpeedTraining *
                (0.72f + 0.14f * difficulty);
            // Blue's expected speed has no difficulty factor, unlike amber's.
            float blueExpectedMagnitude = 5.8f *
                CharacterRoster.Get(simulation.Players[2].CharacterId).SpeedMultiplier *
                simulation.Players[2].SpeedTraining;
            // A dot product above 0.999 allows roughly 2.6 degrees of deviation, and each speed
            // must be within 0.02 of its expectation.
            bool bluePursuit = blueVelocity.x < 0f && blueVelocity.y < 0f &&
                Vector2.Dot(blueVelocity.normalized, blueToCarrier) > 0.999f &&
                Mathf.Abs(blueVelocity.magnitude - blueExpectedMagnitude) < 0.02f;
            bool amberPursuit = amberVelocity.magnitude > 1f &&
                Mathf.Abs(amberVelocity.magnitude - expectedMagnitude) < 0.02f &&
                amberVelocity.y * homeGoalSign > 0f &&
                Vector2.Dot(amberVelocity.normalized, expected) > 0.999f;
            // Only the first sampled club's direction is kept, so each later club must differ from
            // that first one. Later clubs are not compared with each other.
            bool amberDifferent = !clubTacticsHasFirstAmberDirection ||
                Vector2.Dot(clubTacticsFirstAmberDirection, amberVelocity.normalized) < 0.9999f;
            if (!clubTacticsHasFirstAmberDirection)
            {
                clubTacticsFirstAmberDirection = amberVelocity.normalized;
                clubTacticsHasFirstAmberDirection = true;
            }
            ClubTacticsCheck(bluePursuit && amberPursuit && amberDifferent &&
                    IsFinite(blueVelocity) && IsFinite(amberVelocity),
                "Actual 60 Hz secondary velocities show blue pursuit and club " +
                    clubTacticsClub + " amber support");
            // One sample is appended per call; FinishClubTacticsQA requires exactly five of them.
            clubTacticsReport.samples.Add(new ClubTacticsSample
            {
                club = clubTacticsClub,
                tacticName = MatchSimulation.ClubTacticName(clubTacticsClub),
                blueSecondaryVelocity = blueVelocity,
                amberSecondaryVelocity = amberVelocity,
                blueMagnitude = blueVelocity.magnitude,
                amberMagnitude = amberVelocity.magnitude,
                amberExpectedDirection = expected,
                amberExpectedMagnitude = expectedMagnitude,
                tick = simulationSteps,
                remaining = simulation.RemainingSeconds,
                blueTactic = simulation.ClubTactic(0),
                amberTactic = simulation.ClubTactic(1)
            });
        }

        /// <summary>
        /// Strips rich-text tags with the regex and requires exactly three lines, the third being
        /// "TAKTIK: " plus the tactic name. The text must also fit its rect with 0.5 units of slack
        /// and stay inside the canvas. Its right edge must end at least 9 units left of the league
        /// start button.
        /// </summary>
        void CheckClubTacticSummary(int club, string stage)
        {
            // Forces a layout pass so the text, rect sizes and preferred sizes read below reflect
            // the latest update.
            Canvas.ForceUpdateCanvases();
            string[] summaryLines = Regex.Replace(roundSummary.text, "<[^>]*>", "")
                .Split('\n');
            RectTransform summaryRect = roundSummary.rectTransform;
            RectTransform leagueRect = leagueStartButton.GetComponent<RectTransform>();
            RectTransform canvasRect = canvas.transform as RectTransform;
            // An unbounded width with Overflow wrapping means no line is wrapped. The measured
            // width is then the widest line, and dividing by pixelsPerUnit converts it to rect
            // units.
            var generationSettings = roundSummary.GetGenerationSettings(
                new Vector2(float.MaxValue, summaryRect.rect.height));
            generationSettings.horizontalOverflow = HorizontalWrapMode.Overflow;
            float preferredWidth = roundSummary.cachedTextGeneratorForLayout
                .GetPreferredWidth(roundSummary.text, generationSettings) /
                roundSummary.pixelsPerUnit;
            // GetWorldCorners returns bottom-left at index 0 and top-right at index 2. Both are
            // mapped into canvas-local space so they compare directly with canvasRect.rect.
            Vector3[] summaryCorners = new Vector3[4];
            summaryRect.GetWorldCorners(summaryCorners);
            Vector3 summaryMin = canvasRect.InverseTransformPoint(summaryCorners[0]);
            Vector3 summaryMax = canvasRect.InverseTransformPoint(summaryCorners[2]);
            Rect canvasBounds = canvasRect.rect;
            Vector3[] leagueCorners = new Vector3[4];
            leagueRect.GetWorldCorners(leagueCorners);
            Vector3 leagueMin = canvasRect.InverseTransformPoint(leagueCorners[0]);
            bool clippingBounds =
                summaryMin.x >= canvasBounds.xMin && summaryMax.x <= canvasBounds.xMax &&
                summaryMin.y >= canvasBounds.yMin && summaryMax.y <= canvasBounds.yMax;
            bool passed = summaryLines.Length == 3 &&
                summaryLines[2].Trim() == "TAKTIK: " +
                    MatchSimulation.ClubTacticName(club) &&
                preferredWidth <= summaryRect.rect.width + 0.5f &&
                roundSummary.preferredHeight <= summaryRect.rect.height + 0.5f &&
                (summaryMax.x + 9f <= leagueMin.x) && clippingBounds;
            ClubTacticsCheck(passed, "League summary shows " +
                MatchSimulation.ClubTacticName(club) + " and fits its " +
                "670x90 space " + stage);
            // Sizes are stored whether or not the check passed, so a failing report still shows
            // the measured numbers.
            clubTacticsReport.summaryWidth = summaryRect.rect.width;
            clubTacticsReport.summaryHeight = summaryRect.rect.height;
            clubTacticsReport.summaryPreferredWidth = preferredWidth;
            clubTacticsReport.summaryPreferredHeight = roundSummary.preferredHeight;
            clubTacticsReport.summaryCanvasWidth = canvasBounds.width;
            clubTacticsReport.summaryCanvasHeight = canvasBounds.height;
        }

        /// <summary>
        /// Selects the labelled button in the EventSystem first, because RouteMenuInput receives
        /// only an empty PadInput and flags, with no reference to the button.
        /// </summary>
        void SubmitClubTacticsButton(GameObject root, string label)
        {
            Button button = MenuButton(root, label);
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            RouteMenuInput(new PadInput(), true, false, false,
                SimulationStep);
        }

        /// <summary>
        /// Requests a screenshot named club-tactics-&lt;name&gt;.png and records a snapshot of the
        /// current state under the same name. The snapshot covers phase, tactics, pause state,
        /// secondary velocities, career round and coins.
        /// </summary>
        void ClubTacticsCapture(string name)
        {
            System.IO.Directory.CreateDirectory(captureDirectory);
            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(
                captureDirectory, "club-tactics-" + name + ".png"));
            clubTacticsReport.captures.Add(name);
            clubTacticsReport.states.Add(new ClubTacticsState
            {
                name = name,
                stage = clubTacticsStage,
                tick = simulationSteps,
                screenWidth = Screen.width,
                screenHeight = Screen.height,
                phase = simulation.Phase.ToString(),
                club = opponentClub,
                clubTactic0 = simulation.ClubTactic(0),
                clubTactic1 = simulation.ClubTactic(1),
                practice = simulation.Practice,
                paused = paused,
                blueSecondaryVelocity = simulation.Players[2].Velocity,
                amberSecondaryVelocity = simulation.Players[11].Velocity,
                careerRound = career.Data.Round,
                coins = career.Coins
            });
        }

        /// <summary>
        /// Appends every result to the report and keeps the passed and failed counters in step.
        /// Failures use Debug.LogError with a distinct prefix, so they can be found in logs.
        /// </summary>
        void ClubTacticsCheck(bool passed, string name)
        {
            clubTacticsReport.checks.Add(new ClubTacticsCheckResult
            {
                name = name,
                passed = passed
            });
            if (passed)
            {
                clubTacticsReport.passed++;
                Debug.Log("STEEL_CLUB_TACTICS_OK " + name);
            }
            else
            {
                clubTacticsReport.failed++;
                Debug.LogError("STEEL_CLUB_TACTICS_FAILED " + name);
            }
        }

        /// <summary>
        /// The written flag makes this run at most once. The two final checks are recorded before
        /// completed is computed, so their failures count against it.
        /// </summary>
        void FinishClubTacticsQA()
        {
            if (clubTacticsReport.written) { return; }
            ClubTacticsCheck(clubTacticsStage == 20 &&
                    clubTacticsReport.samples.Count == 5,
                "All five club profiles and free/practice neutrality stages completed");
            // The career must be unchanged: the serialized career data, the wallet balance and the
            // save file hash must all equal their initial values. A save file missing both before
            // and after hashes to the same empty result.
            ClubTacticsCheck(JsonUtility.ToJson(career.Data) ==
                    clubTacticsInitialCareer &&
                wallet.Balance == clubTacticsInitialWallet &&
                ClubTacticsFileHash(clubTacticsSavePath) ==
                    clubTacticsInitialHash,
                "Final career remains unchanged");
            clubTacticsReport.stage = clubTacticsStage;
            clubTacticsReport.ticks = simulationSteps;
            clubTacticsReport.finalSaveHash =
                ClubTacticsFileHash(clubTacticsSavePath);
            clubTacticsReport.finalWallet = wallet.Balance;
            // The fixture is complete only when it reached stage 20, collected five samples and
            // recorded no failed check.
            clubTacticsReport.completed = clubTacticsStage == 20 &&
                clubTacticsReport.samples.Count == 5 &&
                clubTacticsReport.failed == 0;
            clubTacticsReport.seconds = realTime;
            clubTacticsReport.width = Screen.width;
            clubTacticsReport.height = Screen.height;
            clubTacticsReport.written = true;
            System.IO.File.WriteAllText(System.IO.Path.Combine(
                captureDirectory, "club-tactics.json"),
                JsonUtility.ToJson(clubTacticsReport, true));
        }

        /// <summary>
        /// Rejects a vector if either component is NaN or positive or negative infinity.
        /// </summary>
        static bool IsFinite(Vector2 value)
        {
            return !float.IsNaN(value.x) && !float.IsInfinity(value.x) &&
                !float.IsNaN(value.y) && !float.IsInfinity(value.y);
        }

        /// <summary>
        /// Returns the SHA-256 of the file as uppercase hex with the dashes removed, which is 64
        /// characters. A missing file yields an empty string instead of throwing.
        /// </summary>
        static string ClubTacticsFileHash(string path)
        {
            if (!System.IO.File.Exists(path)) { return ""; }
            using (SHA256 hash = SHA256.Create())
            using (var stream = System.IO.File.OpenRead(path))
            {
                return BitConverter.ToString(hash.ComputeHash(stream))
                    .Replace("-", "");
            }
        }

        /// <summary>
        /// Schedules the first contact case 3 seconds of real time after preparation. The
        /// profiles-only argument sets the index to 3, so the first increment in
        /// StartContactSkillCase lands on 4 and skips the four contact cases.
        /// </summary>
        void PrepareContactSkillsQA()
        {
            qaContactSkills = true;
            contactSkillStart = realTime + 3f;
            if (HasArgument("-qaContactProfilesOnly")) { contactSkillIndex = 3; }
            hud.SetActive(true);
            arena.SetShowcase(false);
            System.IO.Directory.CreateDirectory(captureDirectory);
        }

        /// <summary>
        /// Indices 0 to 3 are contact cases, and indices 4 and 5 are squad profile passes. Each
        /// call moves to the next index and resets the tick count and done flag.
        /// </summary>
        void StartContactSkillCase()
        {
            contactSkillIndex++;
            contactSkillTicks = 0;
            contactSkillDone = false;
            if (contactSkillIndex >= 4)
            {
                OpenCareer(true);
                // Clicks each of the nine squad buttons and checks that the training footer
                // matches the character's theft, control and resistance. Values are scaled to
                // whole percentages, so 0.85 shows as "85".
                for (int index = 0; index < 9; index++)
                {
                    squadButtons[index].onClick.Invoke();
                    CharacterProfile profile =
                        CharacterRoster.Get(career.Data.Squad[index].CharacterId);
                    string expected = "RAUB " + (profile.BallTheft * 100f).ToString("0") +
                        "  ·  HALTEN " + (profile.BallControl * 100f).ToString("0") +
                        "  ·  WIDERSTAND " +
                        (profile.DamageResistance * 100f).ToString("0");
                    if (trainingContactTraits.text != expected) { ContactSkillFail("profile mapping " + index); }
                    // Aggression above 1 maps to the offensive label, below 1 to the calm label,
                    // and exactly 1 to the balanced label.
                    string expectedStyle = profile.Aggression > 1f ? "OFFENSIVE KI" :
                        (profile.Aggression < 1f ? "RUHIGE KI" : "AUSGEWOGENE KI");
                    if (!trainingRoleTrait.text.EndsWith(expectedStyle)) { ContactSkillFail("AI profile mapping " + index); }
                    Canvas.ForceUpdateCanvases();
                    if (trainingRoleTrait.preferredHeight >
                        trainingRoleTrait.rectTransform.rect.height + 0.01f) { ContactSkillFail("AI style capacity " + index); }
                    // Each pass adds nine profile checks, so the two passes give the 18 that
                    // WriteContactSkillsReport requires.
                    contactSkillsReport.profileChecks++;
                }
                // Pass 4 ends on squad slot 6 and pass 5 on slot 5, so the two profile captures
                // show different characters.
                squadButtons[contactSkillIndex == 4 ? 6 : 5].onClick.Invoke();
                contactSkillDone = true;
                StartCoroutine(CaptureContactProfile());
                return;
            }
            // Starts match 1 and ticks once before overriding positions. Every player is then
            // parked Injured at x = -10 or 10 by team, with y = (Role - 4) * 4. Role 0 sits at -16
            // and role 8 at 16.
            simulation.StartMatch(1);
            simulation.Tick(SimulationStep, new PlayerCommand());
            foreach (PlayerState player in simulation.Players)
            {
                player.Position = new Vector2(player.Team == 0 ? -10f : 10f, (player.Role - 4) * 4f);
                player.Action = PlayerAction.Injured;
                player.Recovery = 100f;
                player.HasBall = false;
                player.Velocity = Vector2.zero;
            }
            // Cases 0 and 1 have player 5 attacking player 14 from Idle. Cases 2 and 3 have player
            // 14 attack player 5 with a Slide moving at 11 units/s. Odd cases use character 30 as
            // the attacker and even cases use character 0.
            bool amberAttacks = contactSkillIndex >= 2;
            bool strongAttacker = contactSkillIndex % 2 == 1;
            PlayerState attacker = simulation.Players[amberAttacks ? 14 : 5];
            PlayerState target = simulation.Players[amberAttacks ? 5 : 14];
            attacker.CharacterId = strongAttacker ? 30 : 0;
            // Attacker and target face each other one unit apart. The ball sits 0.43 units in
            // front of the target, on the side toward the attacker.
            attacker.Position = new Vector2(0f, -2.7f);
            attacker.Facing = Vector2.up;
            attacker.Action = amberAttacks ? PlayerAction.Slide : PlayerAction.Idle;
            attacker.Recovery = amberAttacks ? 0.28f : 0f;
            attacker.Velocity = amberAttacks ? Vector2.up * 11f : Vector2.zero;
            target.CharacterId = 36;
            target.Position = new Vector2(0f, -1.7f);
            target.Facing = Vector2.down;
            target.Action = PlayerAction.Idle;
            target.Recovery = 5f;
            target.Health = 100f;
            target.Armor = 0f;
            target.HasBall = true;
            simulation.Ball.Owner = target.Id;
            simulation.Ball.LastTeam = target.Team;
            simulation.Ball.Height = 1.05f;
            simulation.Ball.Position = target.Position + target.Facing * 0.43f;
            simulation.Ball.Velocity = Vector2.zero;
            simulation.Ball.High = false;
            simulation.Ball.Charge = 0;
            simulation.Ball.DeviceLock = simulation.Ball.PickupLock = 0f;
            // Expected damage is 26 scaled by the attacker's impact and divided by the target's
            // resistance. For example, impact 1.2 against resistance 0.8 gives 39, so the target
            // should be left at 61 health.
            contactSkillsReport.cases.Add(new ContactSkillCase
            {
                team = attacker.Team,
                attacker = attacker.Id,
                target = target.Id,
                profile = attacker.CharacterId,
                expectedDrop = true,
                damage = 26f * CharacterRoster.Get(attacker.CharacterId).ImpactMultiplier /
                    CharacterRoster.Get(target.CharacterId).DamageResistance
            });
            // Resets interpolation so the teleported positions are not blended from their previous
            // frame.
            arena.ResetInterpolation(simulation);
        }
        /// <summary>
        /// After the 3 second delay, the expected case index is firstCase + floor(elapsed / 4). For
        /// example, 9.5 seconds in a full run gives case 2. A case starts only when the current one
        /// is done and no capture is pending.
        /// </summary>
        void UpdateContactSkillsQA(float dt)
        {
            if (realTime < contactSkillStart) { arena.Render(simulation, dt, 1f); return; }
            int firstCase = HasArgument("-qaContactProfilesOnly") ? 4 : 0;
            if (firstCase + Mathf.FloorToInt((realTime - contactSkillStart) / 4f) > contactSkillIndex &&
                contactSkillIndex < 5 && contactSkillPending == 0 &&
                (contactSkillIndex < firstCase || contactSkillDone)) { StartContactSkillCase(); }
            // Advances exactly one SimulationStep per frame while a contact case runs, independent
            // of the frame's dt.
            if (contactSkillIndex < 4 && !contactSkillDone)
            {
                ContactSkillCase item = contactSkillsReport.cases[contactSkillIndex];
                arena.CaptureSimulationStep(simulation);
                // Only team-0 attackers get a pressed command, and only on the first tick. Amber
                // attackers rely on their staged Slide instead.
                simulation.Tick(SimulationStep, new PlayerCommand
                {
                    Pressed = item.team == 0 && contactSkillTicks == 0,
                    Move = item.team == 0 && contactSkillTicks == 0 ? Vector2.up : Vector2.zero
                });
                contactSkillTicks++;
                simulationSteps++;
                PlayerState target = simulation.Players[item.target];
                foreach (MatchEvent matchEvent in simulation.Events)
                {
                    arena.HandleEvent(matchEvent);
                    sound.Play(matchEvent);
                    ShowEvent(matchEvent);
                    // Ignores every event except a Tackle by the attacking team.
                    if (matchEvent.Kind != MatchEventKind.Tackle || matchEvent.Team != item.team) { continue; }
                    item.hits++;
                    item.ownerAtContact = simulation.Ball.Owner;
                    item.healthAtContact = target.Health;
                    PlayerState attacker = simulation.Players[item.attacker];
                    // The attacker is stunned immediately after contact so it cannot land a second
                    // tackle during the 120-tick window.
                    attacker.Action = PlayerAction.Stunned;
                    attacker.Recovery = 10f;
                    attacker.Velocity = Vector2.zero;
                    // Relational < binds tighter than !=, so this compares "ball has no owner"
                    // with expectedDrop. The check also requires a single hit, the target no
                    // longer holding the ball, and health within 0.02 of 100 minus the expected
                    // damage.
                    if (item.hits != 1 || simulation.Ball.Owner < 0 != item.expectedDrop ||
                        target.HasBall == item.expectedDrop ||
                        Mathf.Abs(target.Health - (100f - item.damage)) > 0.02f) { ContactSkillFail("contact outcome " + contactSkillIndex); }
                    StartCoroutine(CaptureContactSkill(item));
                }
                // One sample per tick; the report requires exactly 120 per case.
                item.samples.Add(new ContactSkillSample
                {
                    tick = contactSkillTicks,
                    owner = simulation.Ball.Owner,
                    action = target.Action.ToString(),
                    health = target.Health,
                    ball = simulation.Ball.Position,
                    target = target.Position
                });
                // By tick 120 the target must have left both Stunned and Injured, confirming that
                // the hit recovered.
                if (contactSkillTicks >= 120)
                {
                    contactSkillDone = true;
                    if (item.hits != 1 || target.Action == PlayerAction.Stunned ||
                        target.Action == PlayerAction.Injured) { ContactSkillFail("hit/recovery chain " + contactSkillIndex); }
                }
                arena.Render(simulation, SimulationStep, 1f);
                UpdateHUD(SimulationStep);
            }
            else if (contactSkillIndex < 4)
            {
                arena.Render(simulation, dt, 1f);
                UpdateHUD(dt);
            }
            // The report is written only after the last profile pass finished and every screenshot
            // coroutine has returned.
            if (contactSkillIndex == 5 && contactSkillDone && contactSkillPending == 0 && !contactSkillWritten) { WriteContactSkillsReport(); }
        }
        /// <summary>
        /// The pending counter blocks the next case while the capture waits, so contactSkillIndex
        /// in the file name still belongs to this case. Waiting to end of frame lets the hit frame
        /// be drawn before capture.
        /// </summary>
        IEnumerator CaptureContactSkill(ContactSkillCase item)
        {
            contactSkillPending++;
            yield return new WaitForSeconds(0.08f);
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,
                "contact-" + contactSkillIndex + "-" + item.profile + ".png"));
            item.captured = true;
            contactSkillPending--;
        }
        /// <summary>
        /// Waits 0.65 seconds for the profile screen to settle, then rechecks that the AI style
        /// label and the contact footer fit their rects within 0.01. It then captures the screen
        /// and counts the capture; the report needs two.
        /// </summary>
        IEnumerator CaptureContactProfile()
        {
            contactSkillPending++;
            yield return new WaitForSeconds(0.65f);
            yield return new WaitForEndOfFrame();
            Canvas.ForceUpdateCanvases();
            if (trainingRoleTrait.preferredHeight >
                trainingRoleTrait.rectTransform.rect.height + 0.01f) { ContactSkillFail("AI style overflow"); }
            if (trainingContactTraits.preferredHeight >
                    trainingContactTraits.rectTransform.rect.height + 0.01f ||
                trainingContactTraits.preferredWidth >
                    trainingContactTraits.rectTransform.rect.width + 0.01f) { ContactSkillFail("profile footer overflow"); }
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,
                "contact-profile-" + selectedSquad + ".png"));
            contactSkillsReport.profileCaptures++;
            contactSkillPending--;
        }
        void ContactSkillFail(string message)
        {
            contactSkillsReport.failures++;
            Debug.LogError("STEEL_CONTACT_SKILLS_FAIL " + message);
        }
        /// <summary>
        /// Completion needs 18 profile checks and 2 profile captures. In a full run it also needs
        /// four cases, each captured, with one hit and 120 samples. Passing additionally requires
        /// zero recorded failures.
        /// </summary>
        void WriteContactSkillsReport()
        {
            contactSkillsReport.complete = contactSkillsReport.profileChecks == 18 &&
                contactSkillsReport.profileCaptures == 2;
            if (!HasArgument("-qaContactProfilesOnly"))
            {
                contactSkillsReport.complete &= contactSkillsReport.cases.Count == 4;
                foreach (ContactSkillCase item in contactSkillsReport.cases)
                {
                    contactSkillsReport.complete &= item.captured && item.hits == 1 && item.samples.Count == 120;
                }
            }
            contactSkillsReport.passed = contactSkillsReport.complete && contactSkillsReport.failures == 0;
            contactSkillWritten = true;
            System.IO.File.WriteAllText(Path.Combine(captureDirectory, "contact-skills-report.json"),
                JsonUtility.ToJson(contactSkillsReport, true));
        }

        /// <summary>
        /// Writes the report if the normal flow did not, then hands the combined
        /// complete-and-passed result to MeshyCheck.
        /// </summary>
        void FinishContactSkillsQA()
        {
            if (!contactSkillWritten) { WriteContactSkillsReport(); }
            MeshyCheck(contactSkillsReport.complete && contactSkillsReport.passed,
                "incomplete or failed contact skills fixture");
        }

        /// <summary>
        /// Stores the wallet balance for the stage 7 comparison and turns music off. The sound
        /// mapping check runs before arena audio is switched off.
        /// </summary>
        void PrepareControlConsistencyQA()
        {
            qaMenu = false;
            controlConsistencyNextAction = realTime + 0.65f;
            controlConsistencyWallet = wallet.Balance;
            sound.SetMusic(false);
            CheckControlSoundMappings();
            sound.SetArenaActive(false);
        }

        /// <summary>
        /// Runs one stage per call once real time passes the scheduled moment, and each stage
        /// schedules the next 0.65 seconds later. Stages drive menus with synthetic pad input, so
        /// their order matters: practice must be running before pausing, and paused before
        /// returning home.
        /// </summary>
        void UpdateControlConsistencyQA()
        {
            if (realTime < controlConsistencyNextAction) { return; }
            if (controlConsistencyStage == 0)
            {
                SelectMenuButton(MenuButton(menu, "STEUERUNG"));
                RouteMenuInput(new PadInput { Buttons = PadButtons.Primary,
                    PrimaryPressed = true }, false, false, false,
                    SimulationStep);
                ControlConsistencyCheck(help.activeSelf && menu.activeSelf,
                    "Pad opens selected home controls");
                ControlConsistencyAdvance("home-controls-open");
            }
            else if (controlConsistencyStage == 1)
            {
                SelectMenuButton(MenuButton(help, "VERSTANDEN"));
                RouteMenuInput(new PadInput { Buttons = PadButtons.Primary,
                    PrimaryPressed = true }, false, false, false,
                    SimulationStep);
                ControlConsistencyCheck(!help.activeSelf && menu.activeSelf,
                    "Pad closes controls popup");
                ControlConsistencyAdvance("home-controls-close");
            }
            else if (controlConsistencyStage == 2)
            {
                SelectMenuButton(practiceEntryButton);
                RouteMenuInput(new PadInput { Buttons = PadButtons.Primary,
                    PrimaryPressed = true }, false, false, false,
                    SimulationStep);
                ControlConsistencyCheck(simulation.Practice &&
                    hud.activeSelf && !menu.activeSelf,
                    "Pad starts practice from selected home button");
                ControlConsistencyAdvance("practice-start");
            }
            else if (controlConsistencyStage == 3)
            {
                CheckControlHint(practiceHelpText, new[] {
                    "SPACE / A", "R / Y", "ESC / START" }, "practice");
                MenuInputCapture("practice-hints");
                ControlConsistencyAdvance("practice-hints-captured");
            }
            else if (controlConsistencyStage == 4)
            {
                RouteMenuInput(new PadInput { Buttons = PadButtons.Start,
                    StartPressed = true }, false, false, false,
                    SimulationStep);
                // Step count and remaining time are stored here so stage 5 can prove nothing
                // advanced while paused.
                controlConsistencyPauseSteps = simulationSteps;
                controlConsistencyPauseTime = simulation.RemainingSeconds;
                ControlConsistencyCheck(paused && pause.activeSelf,
                    "Start pauses practice");
                ControlConsistencyAdvance("practice-paused");
            }
            else if (controlConsistencyStage == 5)
            {
                bool voiceStopped = ControlConsistencyVoicesStopped();
                // Exact float equality is intended: an untouched RemainingSeconds stays
                // bit-identical.
                ControlConsistencyCheck(paused &&
                        simulationSteps == controlConsistencyPauseSteps &&
                        simulation.RemainingSeconds == controlConsistencyPauseTime,
                    "Paused practice has no simulation advance");
                ControlConsistencyCheck(voiceStopped,
                    "Arena voices stop after pause");
                SelectMenuButton(MenuButton(pause, "WEITERSPIELEN"));
                RouteMenuInput(new PadInput { Buttons = PadButtons.Primary,
                    PrimaryPressed = true }, false, false, false,
                    SimulationStep);
                ControlConsistencyCheck(!paused && simulation.Practice &&
                        hud.activeSelf,
                    "Pad resumes practice from selected pause action");
                ControlConsistencyAdvance("practice-resumed");
            }
            else if (controlConsistencyStage == 6)
            {
                RouteMenuInput(new PadInput { Buttons = PadButtons.Start,
                        StartPressed = true }, false, false, false,
                    SimulationStep);
                ControlConsistencyCheck(paused && pause.activeSelf,
                    "Practice restart button is visible before submit");
                // The reset control is located as the Button that owns practiceResetText, rather
                // than by a label.
                SelectMenuButton(practiceResetText.GetComponentInParent<Button>());
                RouteMenuInput(new PadInput { Buttons = PadButtons.Primary,
                    PrimaryPressed = true }, false, false, false,
                    SimulationStep);
                // The reset is expected to hand the ball to player 1.
                ControlConsistencyCheck(!paused && simulation.Practice &&
                        simulation.Ball.Owner == 1 &&
                        simulation.Players[1].HasBall,
                    "Pad activates existing practice new-ball action");
                ControlConsistencyAdvance("practice-new-ball");
            }
            else if (controlConsistencyStage == 7)
            {
                // Both simulation coin counters must be zero, and the wallet must match the
                // balance stored at preparation.
                ControlConsistencyCheck(simulation.Practice && !paused &&
                        simulation.Coins[0] == 0 && simulation.Coins[1] == 0 &&
                        wallet.Balance == controlConsistencyWallet,
                    "Practice restart awards no coins and leaves wallet unchanged");
                RouteMenuInput(new PadInput { Buttons = PadButtons.Start,
                        StartPressed = true }, false, false, false,
                    SimulationStep);
                ControlConsistencyCheck(paused && pause.activeSelf,
                    "Start reopens practice pause");
                ControlConsistencyAdvance("practice-paused-for-home");
            }
            else if (controlConsistencyStage == 8)
            {
                SelectMenuButton(MenuButton(pause, "HAUPTMENÜ"));
                RouteMenuInput(new PadInput { Buttons = PadButtons.Primary,
                    PrimaryPressed = true }, false, false, false,
                    SimulationStep);
                ControlConsistencyCheck(menu.activeSelf && !pause.activeSelf,
                    "Pad returns home through pause menu");
                ControlConsistencyAdvance("home-return");
            }
            else if (controlConsistencyStage == 9)
            {
                SelectMenuButton(MenuButton(menu, "FREIES MATCH"));
                RouteMenuInput(new PadInput { Buttons = PadButtons.Primary,
                    PrimaryPressed = true }, false, false, false,
                    SimulationStep);
                ControlConsistencyCheck(!simulation.Practice && hud.activeSelf &&
                        !menu.activeSelf,
                    "Pad starts free match from selected home button");
                ControlConsistencyAdvance("free-match-start");
            }
            else if (controlConsistencyStage == 10)
            {
                // Reads the same practiceHelpText component as stage 3, now expecting the match
                // hint strings.
                CheckControlHint(practiceHelpText, new[] {
                    "WASD / PFEILE", "SPACE / A", "ESC / START" }, "match");
                MenuInputCapture("match-hints");
                ControlConsistencyAdvance("match-hints-captured");
            }
        }

        /// <summary>
        /// Runs at most once. It records whether all 11 stages finished, writes the pretty JSON
        /// report, and logs a compact copy.
        /// </summary>
        void FinishControlConsistencyQA()
        {
            if (controlConsistencyReport.written) { return; }
            ControlConsistencyCheck(controlConsistencyStage == 11,
                "All control consistency stages completed");
            controlConsistencyReport.completed = controlConsistencyStage == 11 &&
                controlConsistencyReport.failed == 0;
            controlConsistencyReport.written = true;
            Directory.CreateDirectory(captureDirectory);
            File.WriteAllText(Path.Combine(captureDirectory, "consistency-report.json"),
                JsonUtility.ToJson(controlConsistencyReport, true));
            Debug.Log("STEEL_CONTROL_CONSISTENCY_DONE " +
                JsonUtility.ToJson(controlConsistencyReport));
        }

        /// <summary>
        /// Records the stage name, moves the counter forward and schedules the next stage 0.65
        /// seconds ahead.
        /// </summary>
        void ControlConsistencyAdvance(string stage)
        {
            controlConsistencyReport.stages.Add(stage);
            controlConsistencyStage++;
            controlConsistencyNextAction = realTime + 0.65f;
        }

        /// <summary>
        /// A failure also increments the shared errors counter alongside this report's own count.
        /// </summary>
        void ControlConsistencyCheck(bool passed, string name)
        {
            if (passed) { controlConsistencyReport.passed++; return; }
            controlConsistencyReport.failed++;
            errors++;
            Debug.LogError("STEEL_CONTROL_CONSISTENCY_FAILED " + name);
        }

        /// <summary>
        /// Every expected substring must appear, using a case-sensitive Contains. The preferred
        /// size must fit the rect with no tolerance, unlike the 0.5 and 0.01 margins used
        /// elsewhere. Text and sizes are logged with one decimal.
        /// </summary>
        void CheckControlHint(Text hint, string[] expected, string mode)
        {
            string text = hint.text;
            bool hasExpected = true;
            foreach (string required in expected)
            {
                hasExpected &= text.Contains(required);
            }
            RectTransform rect = hint.rectTransform;
            Canvas.ForceUpdateCanvases();
            bool fitsDimensions = hint.preferredWidth <= rect.rect.width &&
                hint.preferredHeight <= rect.rect.height;
            ControlConsistencyCheck(hasExpected,
                mode + " HUD hint text includes required keyboard and controller controls");
            ControlConsistencyCheck(fitsDimensions,
                mode + " HUD hint preferred size fits its rectangle");
            controlConsistencyReport.hints.Add(mode + ": " + text);
            controlConsistencyReport.limits.Add(mode + " hint preferred=" +
                hint.preferredWidth.ToString("0.0") + "x" +
                hint.preferredHeight.ToString("0.0") + " rect=" +
                rect.rect.width.ToString("0.0") + "x" +
                rect.rect.height.ToString("0.0"));
        }

        /// <summary>
        /// Reads the private "voices" AudioSource array of CircuitAudio by reflection. If the field
        /// cannot be read, every mapping check fails. For each event kind it plays a synthetic
        /// event and passes when some voice is playing the expected Resources clip.
        /// </summary>
        void CheckControlSoundMappings()
        {
            FieldInfo voiceField = typeof(CircuitAudio).GetField("voices",
                BindingFlags.Instance | BindingFlags.NonPublic);
            var voiceArray = voiceField == null ? null : voiceField.GetValue(sound) as AudioSource[];
            MatchEventKind[] kinds =
            {
                MatchEventKind.Throw, MatchEventKind.Catch, MatchEventKind.Bounce,
                MatchEventKind.Tackle, MatchEventKind.Goal, MatchEventKind.Star,
                MatchEventKind.Multiplier, MatchEventKind.Warp, MatchEventKind.Charge,
                MatchEventKind.Injury, MatchEventKind.Kickoff, MatchEventKind.End,
                MatchEventKind.Coin, MatchEventKind.Armor, MatchEventKind.Heal,
                MatchEventKind.Dome, MatchEventKind.Effect
            };
            // Parallel to kinds, 17 entries each. Several kinds share clips; for example, Coin and
            // Dome expect "star", and Armor and Effect expect "multiplier".
            string[] expectedNames =
            {
                "throw_a", "catch", "bounce", "tackle_a", "goal", "star",
                "multiplier", "warp", "charge", "injury", "kickoff", "end",
                "star", "multiplier", "charge", "star", "multiplier"
            };
            sound.SetArenaActive(false);
            for (int index = 0; index < kinds.Length; index++)
            {
                AudioClip expected = Resources.Load<AudioClip>("Audio/" +
                    expectedNames[index]);
                // Arena audio is enabled only around each single Play. The voices are stopped
                // afterwards, so a clip left over from a previous kind cannot satisfy the next
                // check.
                sound.SetArenaActive(true);
                sound.Play(new MatchEvent(kinds[index], Vector2.zero, -1, 0));
                bool playing = expected != null && voiceArray != null &&
                    Array.Exists(voiceArray, voice => voice != null &&
                    voice.clip == expected && voice.isPlaying);
                ControlConsistencyCheck(playing,
                    "Synthetic " + kinds[index] + " maps to " +
                    expectedNames[index] + " audio voice");
                controlConsistencyReport.soundCases.Add(kinds[index] +
                    "=" + expectedNames[index]);
                StopControlConsistencyVoices(voiceArray);
                sound.SetArenaActive(false);
            }
        }

        /// <summary>
        /// Returns false when the voice array cannot be read, so an unreadable array never passes
        /// the paused-audio check. Null entries are skipped, and one playing voice makes the result
        /// false.
        /// </summary>
        bool ControlConsistencyVoicesStopped()
        {
            FieldInfo voiceField = typeof(CircuitAudio).GetField("voices",
                BindingFlags.Instance | BindingFlags.NonPublic);
            var voiceArray = voiceField == null ? null : voiceField.GetValue(sound) as AudioSource[];
            if (voiceArray == null) { return false; }
            foreach (AudioSource voice in voiceArray)
            {
                if (voice != null && voice.isPlaying) { return false; }
            }
            return true;
        }
    }
}
