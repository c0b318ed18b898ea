/*
 * Drives a scripted roster test through the real menu buttons and records each result and
 * screenshot in a shared report. UpdateRosterToolsQA is a stage machine: each call runs at most
 * one stage once realTime passes rosterToolsNextAction, then schedules the next stage 0.65 seconds
 * later. The stages train, swap, trade and save squad members, reload the save, then visit
 * training, a free match, pause and practice to confirm those modes reuse the saved squad without
 * changing it. Layout, bounds and portrait helpers measure the live canvas, and every outcome goes
 * through RosterToolsCheck and RosterToolsCapture into rosterToolsReport.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Advances the scripted roster test by at most one stage per call, using rosterToolsStage
        /// as the cursor and rosterToolsNextAction as the earliest time for the next step. Each
        /// branch returns after scheduling the next stage, so button effects and canvas updates
        /// from one step can settle for 0.65 seconds before the following step reads them. The last
        /// branch sets stage 31 and matches no branch, so later calls do nothing. Stages compare
        /// against values stored by earlier stages, so the order of stages must be kept.
        /// </summary>
        private void UpdateRosterToolsQA()
        {
            if (rosterToolsStage == 0 && realTime >= rosterToolsNextAction)
            {
                RosterToolsCapture("menu"); rosterToolsStage = 1; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 1 && realTime >= rosterToolsNextAction)
            {
                careerEntryButton.onClick.Invoke(); rosterToolsStage = 2; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 2 && realTime >= rosterToolsNextAction)
            {
                rosterTabButton.onClick.Invoke(); rosterToolsStage = 3; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 3 && realTime >= rosterToolsNextAction)
            {
                // The roster must open on slot 1 with exactly 200 coins, and later stages compute
                // expected balances by subtracting from this 200.
                RosterToolsCheck(rosterPage.activeSelf && rosterSlot == 1 && career.Coins == 200, "Roster page opens on active field player 2 with isolated test coins");
                CheckRosterLayout("roster-initial"); RosterToolsCapture("roster-initial"); rosterToolsStage = 4; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 4 && realTime >= rosterToolsNextAction)
            {
                // The cost is read before the click because the click spends coins and raises
                // Speed; the check expects 9 for three athletes, leaving 200 - 9 = 191 coins.
                rosterToolsGroupSpeedCost = career.GroupTrainingCost(0, 3, TrainingKind.Speed);
                // Speeds are copied before the click so each athlete's gain can be checked as
                // exactly one.
                int[] before = { career.Member(0).Speed, career.Member(1).Speed, career.Member(2).Speed };
                rosterGroupButtons[0].onClick.Invoke();
                RosterToolsCheck(rosterToolsGroupSpeedCost == 9 && career.Coins == 200 - rosterToolsGroupSpeedCost && career.Member(0).Speed == before[0] + 1 && career.Member(1).Speed == before[1] + 1 && career.Member(2).Speed == before[2] + 1, "Actual group speed button upgrades three selected-group athletes once at exact cost");
                rosterToolsStage = 5; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 5 && realTime >= rosterToolsNextAction)
            {
                CheckRosterLayout("roster-group-speed"); RosterToolsCapture("roster-group-speed"); rosterToolsStage = 6; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 6 && realTime >= rosterToolsNextAction)
            {
                // Slot 1 is taken as an active field player and slot 10 as a reserve; both the IDs
                // and whole member values are kept so the check can confirm the training moved
                // with each athlete and not with the slot.
                rosterToolsInitialActiveId = career.Member(1).CharacterId; SquadMember initialActive = career.Member(1);
                rosterToolsInitialBenchId = career.Member(10).CharacterId; SquadMember initialReserve = career.Member(10);
                rosterSwapButtons[1].onClick.Invoke();
                SquadMember movedActive = career.Member(1), movedReserve = career.Member(10);
                RosterToolsCheck(movedActive.CharacterId == rosterToolsInitialBenchId && movedReserve.CharacterId == rosterToolsInitialActiveId && SameTraining(initialActive, movedReserve) && SameTraining(initialReserve, movedActive), "Actual field-player swap moves identity and all training values with each athlete");
                // Selecting slot 0, which the check treats as the keeper, must disable swap button
                // 1; slot 1 is then reselected so later stages act on it again.
                rosterButtons[0].onClick.Invoke();
                RosterToolsCheck(!rosterSwapButtons[1].interactable, "Keeper cannot be swapped with a field-player reserve"); rosterButtons[1].onClick.Invoke();
                // Switches the group training scope from the selected group to the whole squad,
                // which stage 7 needs for its twelve-athlete throw upgrade.
                rosterGroupScopeToggle.onClick.Invoke();
                RosterToolsCheck(rosterTrainTeam, "Actual training scope toggle selects the twelve-player squad");
                rosterToolsStage = 7; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 7 && realTime >= rosterToolsNextAction)
            {
                // The team throw cost is expected to be 36 for twelve athletes, so the balance
                // must become 200 - 9 - 36 = 155.
                rosterToolsTeamThrowCost = career.GroupTrainingCost(0, 12, TrainingKind.Throw);
                rosterGroupButtons[1].onClick.Invoke();
                // The check requires Throw to equal exactly 1 afterwards, so it only passes if
                // every one of the twelve athletes started with Throw 0.
                bool throwsRose = true; for (int member = 0; member < 12; member++) throwsRose &= career.Member(member).Throw == 1;
                RosterToolsCheck(rosterToolsTeamThrowCost == 36 && throwsRose && career.Coins == 200 - rosterToolsGroupSpeedCost - rosterToolsTeamThrowCost, "Actual team throw button upgrades all twelve athletes once at exact cost");
                rosterToolsStage = 8; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 8 && realTime >= rosterToolsNextAction)
            {
                CheckRosterLayout("roster-team-training"); RosterToolsCapture("roster-team-training"); rosterToolsStage = 9; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 9 && realTime >= rosterToolsNextAction)
            {
                // Selects slot 2, asks for the next transfer offer and keeps the offered character
                // ID for the exchange in stage 11.
                rosterButtons[2].onClick.Invoke(); rosterOfferNextButton.onClick.Invoke(); rosterToolsOfferId = rosterOfferId;
                rosterToolsExchangeCost = career.ExchangeCost(2, rosterToolsOfferId);
                SquadMember outgoing = career.Member(2);
                // The offer must have a positive cost, a valid ID different from the outgoing
                // athlete and a Silhouette other than 3.
                bool returnedEligible = rosterToolsExchangeCost > 0 && rosterToolsOfferId >= 0 && rosterToolsOfferId != outgoing.CharacterId && CharacterRoster.Get(rosterToolsOfferId).Silhouette != 3;
                // The offered character must not already be on any of the twelve squad slots.
                for (int member = 0; member < 12; member++) returnedEligible &= career.Member(member).CharacterId != rosterToolsOfferId;
                RosterToolsCheck(returnedEligible && rosterExchangeButton.interactable, "Next-offer button returns eligible unowned field player with affordable positive price");
                // The offer text must name both athletes and show "TRAINING 0/5".
                RosterToolsCheck(rosterOfferText.text.Contains(CharacterRoster.Get(rosterToolsOfferId).Name) && rosterOfferText.text.Contains("TRAINING 0/5") && rosterOfferText.text.Contains(CharacterRoster.Get(outgoing.CharacterId).Name), "Transfer offer names incoming athlete, zero training and outgoing athlete");
                CheckRosterLayout("roster-offer");
                rosterToolsStage = 10; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 10 && realTime >= rosterToolsNextAction)
            {
                RosterToolsCapture("roster-offer"); rosterToolsStage = 11; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 11 && realTime >= rosterToolsNextAction)
            {
                // Slot 2 is read before the exchange because its training values feed the expected
                // price.
                SquadMember before = career.Member(2); int coinsBefore = career.Coins;
                rosterExchangeButton.onClick.Invoke();
                SquadMember after = career.Member(2);
                // The price is recomputed as Max(1, 12 + Silhouette * 2 - (6 + trainingSum * 2)).
                // For example, with Silhouette 1 and an outgoing athlete with Speed 1, Throw 1 and
                // Impact 0, the price is 12 + 2 - (6 + 4) = 4; the floor of 1 stops a well-trained
                // athlete from producing a zero or negative price. The incoming athlete must start
                // with all training at 0.
                RosterToolsCheck(after.CharacterId == rosterToolsOfferId && after.Speed == 0 && after.Throw == 0 && after.Impact == 0 && before.Speed > 0 && before.Throw > 0 && rosterToolsExchangeCost == Mathf.Max(1, 12 + CharacterRoster.Get(rosterToolsOfferId).Silhouette * 2 - (6 + (before.Speed + before.Throw + before.Impact) * 2)) && career.Coins == coinsBefore - rosterToolsExchangeCost, "Actual exchange callback charges exact price from outgoing training and gives incoming athlete zero training");
                // The career JSON and save file hash taken here are the baseline that stage 30
                // compares against after the free match and practice.
                rosterToolsExpectedCareer = JsonUtility.ToJson(career.Data); rosterToolsReport.committedSaveHash = RosterToolsFileHash(rosterToolsSavePath);
                // A new CareerProgress read from the same save path must reproduce the same data
                // and balance with no save error, which shows the exchange was written to disk.
                CareerProgress reloaded = new CareerProgress(rosterToolsSavePath, 0);
                RosterToolsCheck(JsonUtility.ToJson(reloaded.Data) == rosterToolsExpectedCareer && reloaded.Coins == career.Coins && string.IsNullOrEmpty(reloaded.SaveError), "Saved roster, training and balance reload exactly in a new career instance");
                rosterToolsStage = 12; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 12 && realTime >= rosterToolsNextAction)
            {
                CheckRosterLayout("roster-exchange"); RosterToolsCapture("roster-exchange"); rosterToolsStage = 13; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 13 && realTime >= rosterToolsNextAction)
            {
                // Opens the training tab and selects squad slot 1, the athlete edited by the swap,
                // so the portrait check in stage 14 covers the changed identity.
                trainingTabButton.onClick.Invoke(); squadButtons[1].onClick.Invoke();
                RosterToolsCheck(selectedSquad == 1, "Actual training roster selection chooses the edited active athlete");
                rosterToolsStage = 14; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 14 && realTime >= rosterToolsNextAction)
            {
                CheckRosterPortraits("training-before-match"); RosterToolsCapture("training-before-match"); rosterToolsStage = 15; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 15 && realTime >= rosterToolsNextAction)
            {
                ShowMenu(); rosterToolsStage = 16; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 16 && realTime >= rosterToolsNextAction)
            {
                // Only slots 0 to 8 are compared, as the starters placed in the simulation; the
                // match must be playing with its full 90 seconds left.
                BeginMatch(); bool saved = true;
                for (int slot = 0; slot < 9; slot++)
                {
                    SquadMember member = career.Member(slot); PlayerState player = simulation.Players[slot];
                    saved &= player.CharacterId == member.CharacterId && TrainingMatches(player, member);
                }
                RosterToolsCheck(saved && simulation.Phase == MatchPhase.Playing && simulation.RemainingSeconds == 90f, "Free match begins with saved starter identities and training values");
                rosterToolsStage = 17; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 17 && realTime >= rosterToolsNextAction)
            {
                // By the next stage the clock must have run but by less than one second, and 18
                // participants must be present. A goal pause is also accepted because a goal may
                // have been scored in that time.
                RosterToolsCheck(arena.ParticipationCount == 18 && simulation.ElapsedSeconds > 0f && (simulation.Phase == MatchPhase.Playing || simulation.Phase == MatchPhase.GoalPause) && simulation.RemainingSeconds < 90f && simulation.RemainingSeconds > 89f, "Free match renders eighteen players and advances regular timing");
                RosterToolsCapture("free-match"); rosterToolsStage = 18; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 18 && realTime >= rosterToolsNextAction)
            {
                // Sends an empty pad input through the menu router with a one-frame step of 1/60
                // second; the check expects this call to leave the game paused with the pause
                // panel shown.
                RouteMenuInput(new PadInput(), false, false, true, 1f / 60f);
                RosterToolsCheck(paused && pause.activeSelf, "Free match enters pause through menu input routing");
                rosterToolsStage = 19; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 19 && realTime >= rosterToolsNextAction)
            {
                RosterToolsCapture("free-match-pause"); rosterToolsStage = 20; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 20 && realTime >= rosterToolsNextAction)
            {
                ShowMenu(); rosterToolsStage = 21; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 21 && realTime >= rosterToolsNextAction)
            {
                // Stages 21 to 25 return to the career roster and training pages after the match
                // to confirm the portraits still match the saved IDs.
                careerEntryButton.onClick.Invoke(); rosterToolsStage = 22; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 22 && realTime >= rosterToolsNextAction)
            {
                rosterTabButton.onClick.Invoke(); rosterToolsStage = 23; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 23 && realTime >= rosterToolsNextAction)
            {
                CheckRosterPortraits("roster-return"); RosterToolsCapture("roster-return"); rosterToolsStage = 24; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 24 && realTime >= rosterToolsNextAction)
            {
                trainingTabButton.onClick.Invoke(); squadButtons[1].onClick.Invoke();
                rosterToolsStage = 25; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 25 && realTime >= rosterToolsNextAction)
            {
                CheckRosterPortraits("training-return"); RosterToolsCapture("training-return"); rosterToolsStage = 26; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 26 && realTime >= rosterToolsNextAction)
            {
                ShowMenu(); rosterToolsStage = 27; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 27 && realTime >= rosterToolsNextAction)
            {
                // Practice must use the athlete in squad slot 1 with that athlete's saved identity
                // and training values.
                practiceEntryButton.onClick.Invoke(); PlayerState practicePlayer = simulation.Players[1]; SquadMember practiceMember = career.Member(1);
                RosterToolsCheck(simulation.Practice && practicePlayer.CharacterId == practiceMember.CharacterId && TrainingMatches(practicePlayer, practiceMember), "Practice uses selected squad member and saved training values");
                rosterToolsStage = 28; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 28 && realTime >= rosterToolsNextAction)
            {
                RosterToolsCapture("practice-roster-athlete"); rosterToolsStage = 29; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 29 && realTime >= rosterToolsNextAction)
            {
                ShowMenu(); rosterToolsStage = 30; rosterToolsNextAction = realTime + 0.65f; return;
            }
            if (rosterToolsStage == 30 && realTime >= rosterToolsNextAction)
            {
                // Compares the career data, the wallet balance and the save file hash with the
                // stage 11 baseline, so any write made by the free match or practice fails this
                // check.
                RosterToolsCheck(JsonUtility.ToJson(career.Data) == rosterToolsExpectedCareer && wallet.Balance == career.Coins && RosterToolsFileHash(rosterToolsSavePath) == rosterToolsReport.committedSaveHash, "Free match and practice do not change saved career or wallet"); rosterToolsStage = 31;
            }
        }

        /// <summary>
        /// Measures the roster page at the current screen size, checking three things: text fits
        /// its rect, selected pairs of elements do not overlap, and elements lie inside the canvas.
        /// It records one pass/fail check plus a numeric sample in the report.
        /// </summary>
        private void CheckRosterLayout(string name)
        {
            // Forces a layout rebuild so rects and text sizes reflect the last button click rather
            // than the previous frame.
            Canvas.ForceUpdateCanvases();
            // Array.Find returns null when no text starts with "Startspieler", and RosterTextFits
            // returns false for null, so a missing label fails the fit test.
            bool fits = RosterTextFits(careerHeading) && RosterTextFits(rosterName) && RosterTextFits(rosterGroupText) && RosterTextFits(rosterOfferText) && RosterTextFits(careerMessage) && RosterTextFits(Array.Find(rosterPage.GetComponentsInChildren<Text>(), item => item.text.StartsWith("Startspieler")));
            // These track the largest preferred text size across roster cards and group buttons
            // for the layout sample.
            float cardWidth = 0f, cardHeight = 0f, groupWidth = 0f, groupHeight = 0f;
            for (int button = 0; button < rosterButtons.Length; button++)
            {
                Text label = rosterButtons[button].GetComponentInChildren<Text>(); fits &= RosterTextFits(label);
                GetRosterTextSize(label, out float width, out float height); cardWidth = Mathf.Max(cardWidth, width); cardHeight = Mathf.Max(cardHeight, height);
            }
            for (int button = 0; button < rosterGroupButtons.Length; button++)
            {
                Text label = rosterGroupButtons[button].GetComponentInChildren<Text>(); fits &= RosterTextFits(label);
                GetRosterTextSize(label, out float width, out float height); groupWidth = Mathf.Max(groupWidth, width); groupHeight = Mathf.Max(groupHeight, height);
            }
            // Each pair is an element that sits next to another on the page; touching edges are
            // not counted as overlap by RectsOverlap.
            bool separated = !RectsOverlap(rosterSelectedPortrait.rectTransform, rosterName.rectTransform)
                && !RectsOverlap(rosterOfferPortrait.rectTransform, rosterOfferText.rectTransform)
                && !RectsOverlap(rosterOfferPortrait.rectTransform, rosterOfferNextButton.GetComponent<RectTransform>())
                && !RectsOverlap(rosterOfferPortrait.rectTransform, rosterExchangeButton.GetComponent<RectTransform>())
                && !RectsOverlap(rosterOfferText.rectTransform, rosterOfferNextButton.GetComponent<RectTransform>())
                && !RectsOverlap(rosterOfferText.rectTransform, rosterExchangeButton.GetComponent<RectTransform>())
                && !RectsOverlap(careerHeading.rectTransform, rosterButtons[0].GetComponent<RectTransform>())
                && !RectsOverlap(rosterGroupScopeToggle.GetComponent<RectTransform>(), rosterGroupText.rectTransform)
                && !RectsOverlap(rosterGroupText.rectTransform, rosterGroupButtons[0].GetComponent<RectTransform>());
            for (int button = 0; button < rosterGroupButtons.Length; button++)
                separated &= !RectsOverlap(rosterGroupButtons[button].GetComponent<RectTransform>(), rosterSelectedPortrait.rectTransform)
                    && !RectsOverlap(rosterGroupButtons[button].GetComponent<RectTransform>(), rosterName.rectTransform);
            for (int slot = 0; slot < rosterButtons.Length; slot++)
                separated &= !RectsOverlap(rosterPortraits[slot].rectTransform, rosterButtons[slot].GetComponentInChildren<Text>().rectTransform);
            for (int button = 0; button < rosterSwapButtons.Length; button++)
                separated &= !RectsOverlap(rosterSwapButtons[button].GetComponent<RectTransform>(), rosterOfferPortrait.rectTransform)
                    && !RectsOverlap(rosterSwapButtons[button].GetComponent<RectTransform>(), rosterOfferText.rectTransform);
            bool inside = IsInsideCanvas(careerHeading.rectTransform) && IsInsideCanvas(rosterName.rectTransform)
                && IsInsideCanvas(rosterOfferText.rectTransform) && IsInsideCanvas(rosterGroupText.rectTransform)
                && IsInsideCanvas(rosterOfferPortrait.rectTransform) && IsInsideCanvas(rosterSelectedPortrait.rectTransform)
                && IsInsideCanvas(rosterGroupScopeToggle.GetComponent<RectTransform>())
                && IsInsideCanvas(rosterOfferNextButton.GetComponent<RectTransform>())
                && IsInsideCanvas(rosterExchangeButton.GetComponent<RectTransform>());
            for (int button = 0; button < rosterButtons.Length; button++)
                inside &= IsInsideCanvas(rosterButtons[button].GetComponent<RectTransform>()) && IsInsideCanvas(rosterPortraits[button].rectTransform) && IsInsideCanvas(rosterButtons[button].GetComponentInChildren<Text>().rectTransform);
            for (int button = 0; button < rosterGroupButtons.Length; button++)
                inside &= IsInsideCanvas(rosterGroupButtons[button].GetComponent<RectTransform>());
            for (int button = 0; button < rosterSwapButtons.Length; button++)
                inside &= IsInsideCanvas(rosterSwapButtons[button].GetComponent<RectTransform>());
            // All three conditions are reported together as one check whose name includes the
            // screen resolution, so results from different sizes stay apart.
            RosterToolsCheck(fits && separated && inside, "Roster preferred text dimensions, canvas bounds and action spacing pass at " + Screen.width + "x" + Screen.height);
            GetRosterTextSize(careerHeading, out float headingWidth, out float headingHeight);
            GetRosterTextSize(rosterOfferText, out float offerWidth, out float offerHeight);
            RectTransform canvasRect = canvas.transform as RectTransform;
            // The sample keeps preferred sizes next to actual rect sizes and canvas bounds, so a
            // failed fit can be traced to the element and the amount it overflows.
            rosterToolsReport.layoutSamples.Add(new RosterToolsLayoutSample {
                name = name, width = Screen.width, height = Screen.height,
                textFits = fits, actionsSeparated = separated, textsInsideCanvas = inside,
                headingPreferredWidth = headingWidth, headingPreferredHeight = headingHeight,
                cardMaxPreferredWidth = cardWidth, cardMaxPreferredHeight = cardHeight,
                groupMaxPreferredWidth = groupWidth, groupMaxPreferredHeight = groupHeight,
                offerPreferredWidth = offerWidth, offerPreferredHeight = offerHeight,
                headingRectWidth = careerHeading.rectTransform.rect.width,
                headingRectHeight = careerHeading.rectTransform.rect.height,
                cardRectWidth = rosterButtons[0].GetComponentInChildren<Text>().rectTransform.rect.width,
                cardRectHeight = rosterButtons[0].GetComponentInChildren<Text>().rectTransform.rect.height,
                groupRectWidth = rosterGroupButtons[0].GetComponentInChildren<Text>().rectTransform.rect.width,
                groupRectHeight = rosterGroupButtons[0].GetComponentInChildren<Text>().rectTransform.rect.height,
                offerRectWidth = rosterOfferText.rectTransform.rect.width,
                offerRectHeight = rosterOfferText.rectTransform.rect.height,
                canvasMinX = canvasRect.rect.xMin, canvasMinY = canvasRect.rect.yMin,
                canvasMaxX = canvasRect.rect.xMax, canvasMaxY = canvasRect.rect.yMax });
        }

        /// <summary>
        /// A null label fails. An inactive label or one with empty text passes because it draws
        /// nothing. Otherwise the preferred size must fit the rect within 0.5 units.
        /// </summary>
        private bool RosterTextFits(Text label)
        {
            if (label == null || !label.gameObject.activeInHierarchy || string.IsNullOrEmpty(label.text)) return label != null;
            GetRosterTextSize(label, out float width, out float height);
            Vector2 rect = label.rectTransform.rect.size;
            // Width is only tested when horizontal overflow is on, because with wrapping the
            // generator breaks lines at the rect width and any excess shows up as extra height
            // instead.
            return (label.horizontalOverflow != HorizontalWrapMode.Overflow || width <= rect.x + 0.5f) && height <= rect.y + 0.5f;
        }

        /// <summary>
        /// Asks the label's layout text generator for preferred size using settings built from the
        /// current rect, so wrapping uses the real width. Dividing by pixelsPerUnit converts the
        /// result into rect units.
        /// </summary>
        private void GetRosterTextSize(Text label, out float width, out float height)
        {
            Vector2 rect = label.rectTransform.rect.size;
            TextGenerationSettings settings = label.GetGenerationSettings(rect);
            width = label.cachedTextGeneratorForLayout.GetPreferredWidth(label.text, settings) / label.pixelsPerUnit;
            height = label.cachedTextGeneratorForLayout.GetPreferredHeight(label.text, settings) / label.pixelsPerUnit;
        }

        /// <summary>
        /// Takes the bottom-left and top-right world corners of the rect into canvas-local space
        /// and requires them inside the canvas rect with a 0.5-unit tolerance. Because only two
        /// corners are used, this assumes the element is not rotated within the canvas.
        /// </summary>
        private bool IsInsideCanvas(RectTransform rect)
        {
            RectTransform root = canvas.transform as RectTransform; Vector3[] corners = new Vector3[4]; rect.GetWorldCorners(corners);
            Vector3 min = root.InverseTransformPoint(corners[0]), max = root.InverseTransformPoint(corners[2]); Rect area = root.rect;
            return min.x >= area.xMin - 0.5f && max.x <= area.xMax + 0.5f && min.y >= area.yMin - 0.5f && max.y <= area.yMax + 0.5f;
        }

        /// <summary>
        /// Builds axis-aligned bounds from all four world corners of each rect and tests them for
        /// intersection. The comparisons are strict, so rects that only share an edge do not
        /// overlap: left x 0 to 100 and right x 100 to 200 give leftMaxX &gt; rightMinX as false.
        /// </summary>
        private bool RectsOverlap(RectTransform left, RectTransform right)
        {
            Vector3[] leftCorners = new Vector3[4], rightCorners = new Vector3[4]; left.GetWorldCorners(leftCorners); right.GetWorldCorners(rightCorners);
            float leftMinX = Mathf.Min(leftCorners[0].x, leftCorners[1].x, leftCorners[2].x, leftCorners[3].x), leftMaxX = Mathf.Max(leftCorners[0].x, leftCorners[1].x, leftCorners[2].x, leftCorners[3].x);
            float leftMinY = Mathf.Min(leftCorners[0].y, leftCorners[1].y, leftCorners[2].y, leftCorners[3].y), leftMaxY = Mathf.Max(leftCorners[0].y, leftCorners[1].y, leftCorners[2].y, leftCorners[3].y);
            float rightMinX = Mathf.Min(rightCorners[0].x, rightCorners[1].x, rightCorners[2].x, rightCorners[3].x), rightMaxX = Mathf.Max(rightCorners[0].x, rightCorners[1].x, rightCorners[2].x, rightCorners[3].x);
            float rightMinY = Mathf.Min(rightCorners[0].y, rightCorners[1].y, rightCorners[2].y, rightCorners[3].y), rightMaxY = Mathf.Max(rightCorners[0].y, rightCorners[1].y, rightCorners[2].y, rightCorners[3].y);
            return leftMinX < rightMaxX && leftMaxX > rightMinX && leftMinY < rightMaxY && leftMaxY > rightMinY;
        }

        /// <summary>
        /// Passes only when the roster or training page is active and every visible portrait shows
        /// the atlas cell for the saved character ID. The roster page covers the selected portrait
        /// plus twelve slots, and the training page covers the selected portrait plus the nine
        /// starter slots.
        /// </summary>
        private void CheckRosterPortraits(string name)
        {
            Canvas.ForceUpdateCanvases(); bool passed = rosterPage.activeSelf || trainingPage.activeSelf;
            if (rosterPage.activeSelf) { passed &= SamePortrait(rosterSelectedPortrait, career.Member(rosterSlot).CharacterId); for (int slot = 0; slot < 12; slot++) passed &= SamePortrait(rosterPortraits[slot], career.Member(slot).CharacterId); }
            if (trainingPage.activeSelf) { SquadMember selected = career.Member(selectedSquad); passed &= SamePortrait(selectedPortrait, selected.CharacterId) && SamePortrait(squadPortraits[selectedSquad], selected.CharacterId); for (int slot = 0; slot < 9; slot++) passed &= SamePortrait(squadPortraits[slot], career.Member(slot).CharacterId); }
            RosterToolsCheck(passed, "Roster and selected-athlete portraits match saved character IDs at " + Screen.width + "x" + Screen.height + " " + name);
        }

        /// <summary>
        /// Fails unless the image uses the training portrait atlas, then builds the expected UV
        /// rect and compares it with Rect equality, so the image's UVs must come from the same
        /// arithmetic.
        /// </summary>
        private bool SamePortrait(RawImage image, int characterId)
        {
            if (image == null || image.texture != trainingPortraitAtlas) return false;
            Rect expected;
            // The meshy atlas is a 3 by 3 grid indexed from the top row; because UV y starts at
            // the bottom, index 4 gives column 1 and row 1, or Rect(1/3, 1 - 2/3, 1/3, 1/3).
            if (meshyTrainingPortraits) { int index = MeshyMatchAthlete.ResolveSourceIndex(characterId); expected = new Rect(index % 3 / 3f, 1f - (index / 3 + 1) / 3f, 1f / 3f, 1f / 3f); }
            else { int column = characterId % 8, row = characterId / 8; expected = new Rect(column / 8f, 1f - (row + 1) / 6f, 0.125f, 1f / 6f); }
            return image.uvRect == expected;
        }

        /// <summary>
        /// Takes at most one screenshot per frame; a second call in the same frame returns before
        /// adding a capture or state, so its name is missing from the report.
        /// </summary>
        private void RosterToolsCapture(string name)
        {
            if (rosterToolsReport.lastCaptureFrame == Time.frameCount) return;
            // The directory is created before each capture so the first screenshot can be written;
            // the file is named "roster-" plus the stage name.
            rosterToolsReport.lastCaptureFrame = Time.frameCount; Directory.CreateDirectory(captureDirectory); ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "roster-" + name + ".png"));
            // Alongside the screenshot it records the stage, time, balance, selection, offer, all
            // twelve character IDs and which panels are visible, so each image can be matched to
            // the game state at that moment.
            rosterToolsReport.captures.Add(name); rosterToolsReport.states.Add(new RosterToolsState { name = name, frame = Time.frameCount, seconds = realTime, stage = rosterToolsStage,
                screenWidth = Screen.width, screenHeight = Screen.height, season = career.Data.Season, round = career.Data.Round, coins = career.Coins,
                selectedSlot = rosterSlot, offerId = rosterOfferId, characterIds = RosterCharacterIds(), participantCount = arena.ParticipationCount, practice = simulation.Practice,
                paused = paused, menu = menu.activeSelf, hud = hud.activeSelf, roster = rosterPage.activeSelf, training = trainingPage.activeSelf });
        }
        /// <summary>
        /// Copies the character IDs of all twelve squad slots in slot order for the capture state.
        /// </summary>
        private int[] RosterCharacterIds() { int[] identities = new int[12]; for (int slot = 0; slot < identities.Length; slot++) identities[slot] = career.Member(slot).CharacterId; return identities; }
        /// <summary>
        /// Appends the result to the report, updates the pass or fail count, and logs the name with
        /// an OK or FAILED prefix so both appear in the Unity log as well as the report.
        /// </summary>
        private void RosterToolsCheck(bool passed, string name) { rosterToolsReport.checks.Add(new RosterToolsCheckResult { name = name, passed = passed }); if (passed) { rosterToolsReport.passed++; Debug.Log("STEEL_ROSTER_TOOLS_OK " + name); } else { rosterToolsReport.failed++; Debug.LogError("STEEL_ROSTER_TOOLS_FAILED " + name); } }
    }
}
