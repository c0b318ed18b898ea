/*
 * Drives menu navigation from gamepad and keyboard, builds the metal-styled menu visuals, starts
 * and resets practice sessions, and runs the scripted QA fixtures for AI aggression, arena
 * feedback and floor reflections. RouteMenuInput finds the topmost visible panel through
 * VisibleMenuRoot, keeps a valid button selected through FocusVisibleMenuRoot, then sends UI move
 * and submit events to that button. The aggression and arena-feedback fixtures are ticked once per
 * frame by their Update methods. Each sets up a staged simulation case, checks the outcome against
 * fixed expectations, counts failures and writes a JSON report into captureDirectory. Menu input,
 * practice start and each fixture clear the shared pressQueued, releaseQueued and held flags so
 * input does not leak into the match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace RalbeLor {
    public sealed partial class GameApp : MonoBehaviour {
        /// <summary>
        /// Uses a 0.22 s auto-repeat for held directions, and fires a new direction at once. At
        /// about 60 fps (dt ≈ 0.0167), holding right moves on the first frame and again about 14
        /// frames later.
        /// </summary>
        void RouteMenuInput(PadInput pad, bool submit, bool space, bool cancel, float dt) {
            // Cancel closes the topmost layer in order: help, options, then management or result
            // back to the main menu. Otherwise it toggles pause, which also opens pause during
            // play. With only the main menu showing, cancel does nothing.
            if (cancel || pad.StartPressed) {
                // Dropping queued presses and setting suppressMatchAction keeps the button that
                // closed a menu from also acting in the match.
                pressQueued = releaseQueued = held = false; suppressMatchAction = true;
                if (help.activeSelf) { CloseControls(); return; }
                if (options.activeSelf) { options.SetActive(false); return; }
                if (management.activeSelf || result.activeSelf) { ShowMenu(); return; }
                if (pause.activeSelf) TogglePause();
                else if (!menu.activeSelf) TogglePause();
                return;
            }
            GameObject root = VisibleMenuRoot();
            // With no panel visible, the repeat state is cleared so the next menu starts without a
            // stale held direction.
            if (root == null) { previousMenuRoot = null; menuNavigationTime = 0f; menuNavigationDirection = MoveDirection.None; return; }
            // A newly shown panel resets the repeat timer, so a direction still held from the
            // previous panel fires at once on the new one.
            if (root != previousMenuRoot) { previousMenuRoot = root; menuNavigationTime = 0f; menuNavigationDirection = MoveDirection.None; }
            Button focused = FocusVisibleMenuRoot(root);
            if (focused == null) return;
            // A stick reading counts only above a 0.5 magnitude (squared 0.25). Otherwise the raw
            // keyboard axes are used.
            Vector2 move = pad.Move.sqrMagnitude > 0.25f ? pad.Move : new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
            // The dominant axis wins, and an exact tie goes to vertical because the x test is
            // strict. For example, (0.7, 0.6) becomes Right and (0.6, 0.6) becomes Up.
            MoveDirection direction = Mathf.Abs(move.x) > 0.5f || Mathf.Abs(move.y) > 0.5f
                ? (Mathf.Abs(move.x) > Mathf.Abs(move.y) ? (move.x > 0 ? MoveDirection.Right : MoveDirection.Left) : (move.y > 0 ? MoveDirection.Up : MoveDirection.Down))
                : MoveDirection.None;
            if (direction == MoveDirection.None) { menuNavigationTime = 0f; menuNavigationDirection = MoveDirection.None; }
            else {
                menuNavigationTime -= dt;
                if (direction != menuNavigationDirection || menuNavigationTime <= 0.0f) {
                    ExecuteEvents.Execute(focused.gameObject, new AxisEventData(EventSystem.current) { moveVector = move, moveDir = direction }, ExecuteEvents.moveHandler);
                    menuNavigationTime = 0.22f;
                    menuNavigationDirection = direction;
                    // The move event may change the selection or leave it on an invalid button, so
                    // focus is checked again before submit uses it.
                    focused = FocusVisibleMenuRoot(root);
                }
            }
            // Submit uses the button selected after any navigation this frame.
            if (focused != null && (submit || space || pad.PrimaryPressed)) {
                pressQueued = releaseQueued = held = false; suppressMatchAction = true;
                ExecuteEvents.Execute(focused.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }
        }
        /// <summary>
        /// Picks the active panel by a fixed priority: help, options, result, pause, management,
        /// then the main menu. This is the same layering that cancel unwinds.
        /// </summary>
        GameObject VisibleMenuRoot() {
            if (help.activeSelf) return help;
            if (options.activeSelf) return options;
            if (result.activeSelf) return result;
            if (pause.activeSelf) return pause;
            if (management.activeSelf) return management;
            if (!menu.activeSelf) return null;
            return menu;
        }
        /// <summary>
        /// Keeps the current selection if it is still a usable button inside root. Otherwise it
        /// tries a preferred button for that panel, then the first usable child. The result is
        /// written back to the EventSystem, or null if nothing qualifies.
        /// </summary>
        Button FocusVisibleMenuRoot(GameObject root) {
            GameObject current = EventSystem.current.currentSelectedGameObject;
            Button button = current == null ? null : current.GetComponent<Button>();
            if (VisibleMenuButton(button, root)) return button;
            // Management prefers the selected roster slot or squad member depending on which page
            // is showing, and falls back to the league start button.
            if (root == menu) button = careerEntryButton;
            else if (root == management) button = rosterPage.activeSelf ? rosterButtons[rosterSlot] : trainingPage.activeSelf ? squadButtons[selectedSquad] : leagueStartButton;
            else if (root == result) button = resultActionText.GetComponentInParent<Button>();
            else button = root.GetComponentInChildren<Button>(true);
            if (!VisibleMenuButton(button, root)) {
                button = null;
                foreach (Button candidate in root.GetComponentsInChildren<Button>(true)) if (VisibleMenuButton(candidate, root)) { button = candidate; break; }
            }
            EventSystem.current.SetSelectedGameObject(button == null ? null : button.gameObject);
            return button;
        }
        /// <summary>
        /// A button qualifies only if it is enabled, active in the hierarchy, interactable and a
        /// descendant of root. This stops focus from staying on a button of a panel below the
        /// visible one.
        /// </summary>
        static bool VisibleMenuButton(Button button, GameObject root) { return button != null && button.IsActive() && button.IsInteractable() && button.gameObject.activeInHierarchy && button.transform.IsChildOf(root.transform); }

        /// <summary>
        /// Adding TexCoord1 to the canvas shader channels makes UI vertices carry that extra UV set
        /// to the materials assigned below. menuMetal must be initialized before any MetalSurface
        /// or ChromeLabel call reads its materials.
        /// </summary>
        void InitializeMenuMetal() { menuMetal = canvas.gameObject.AddComponent<MenuMetalResources>(); canvas.additionalShaderChannels |= AdditionalCanvasShaderChannels.TexCoord1; menuMetal.Initialize(); }
        void MetalSurface(Image image) {
            // Images with these two names keep their own material and get no panel coordinates.
            if (image.name == "Effective Stat" || image.name == "Stat Bar") return;
            image.material = menuMetal.PanelMaterial;
            image.gameObject.AddComponent<MetalPanelCoordinates>();
        }
        Text ChromeLabel(Transform parent, string value, Vector2 position, Vector2 size, int fontSize) {
            Text text = Label(parent, value, position, size, fontSize, Color.white, FontStyle.Bold);
            text.material = menuMetal.ChromeMaterial;
            // Effect offsets scale with font size relative to 64, clamped to 0.45 to 1. For
            // example, size 32 gives 0.5, so the shadow is (1.25, -1.75) and the outline is (0.4,
            // -0.4). Size 20 clamps up to 0.45.
            float scale = Mathf.Clamp(fontSize / 64.0f, 0.45f, 1.0f);
            Shadow shadow = text.gameObject.AddComponent<Shadow>();
            shadow.effectColor = new Color(0.015f, 0.04f, 0.06f, 0.8f);
            shadow.effectDistance = new Vector2(2.5f, -3.5f) * scale;
            Outline outline = text.gameObject.AddComponent<Outline>();
            outline.effectColor = new Color(0.06f, 0.19f, 0.23f, 0.65f);
            outline.effectDistance = new Vector2(0.8f, -0.8f) * scale;
            text.gameObject.AddComponent<ChromeGlyphCoordinates>();
            return text;
        }
        Image MetalPlate(string name, Transform parent, Vector2 min, Vector2 max, Color color) {
            Image image = Rect(name, parent, min, max, Vector2.zero, Vector2.zero).gameObject.AddComponent<Image>();
            image.color = color;
            // Plates are decorative and do not take raycasts, so they never block clicks on
            // buttons beneath or above them.
            image.raycastTarget = false;
            MetalSurface(image);
            return image;
        }
        void MetalRule(Transform parent, Vector2 position, Vector2 size, Color color) {
            // Anchor and pivot both sit at the parent's top-left corner, so position is an offset
            // from that corner and size extends right and down. Unlike MetalPlate, the inlay keeps
            // the default material.
            RectTransform rect = Rect("Neon Inlay", parent, new Vector2(0, 1), new Vector2(0, 1), Vector2.zero, Vector2.zero);
            rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            Image image = rect.gameObject.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
        }

        void BeginPractice() {
            // Clearing the league flag and setting the fixture index to -1 marks this session as
            // outside the league.
            leagueMatch = false; activeLeagueFixture = -1;
            var player = career.Data.Squad[selectedSquad];
            simulation.StartPractice(player.CharacterId);
            PlayerState practicePlayer = simulation.Players[simulation.ActivePlayer];
            // Each stat adds 2% to its training multiplier; for example, Speed 10 gives 1.2.
            practicePlayer.SpeedTraining = 1f + player.Speed * 0.02f;
            practicePlayer.ThrowTraining = 1f + player.Throw * 0.02f;
            practicePlayer.ImpactTraining = 1f + player.Impact * 0.02f;
            // Interpolation is reset after StartPractice has rebuilt the state, so rendering
            // starts from the new positions.
            arena.ResetInterpolation(simulation);
            paused = false; menu.SetActive(false); management.SetActive(false); pause.SetActive(false); result.SetActive(false); help.SetActive(false); options.SetActive(false);
            hud.SetActive(true); arena.SetShowcase(false); pressQueued = releaseQueued = held = false; accumulator = 0; suppressMatchAction = true;
            opponentName.text = "ZIELTRAINING";
            eventText.text = "ÜBEN  ·  " + BindingKeyName(keyboardBindings.Get(KeyboardAction.ResetPractice)) + " / GAMEPAD Y: NEUER BALL  ·  OHNE MÜNZGEWINNE";
            toastTime = 5;
            SetPracticeLabels(true);
            UpdateHUD(0);
            // Clearing the UI selection means a later submit press does not trigger a hidden menu
            // button.
            EventSystem.current.SetSelectedGameObject(null);
        }
        void SetPracticeLabels(bool practice) {
            practiceResetText.text = practice ? "NEUER BALL" : "MATCH NEU STARTEN";
            string action = BindingKeyName(keyboardBindings.Get(KeyboardAction.Action));
            string reset = BindingKeyName(keyboardBindings.Get(KeyboardAction.ResetPractice));
            string pause = BindingKeyName(keyboardBindings.Get(KeyboardAction.Pause));
            // Only when the movement bindings are exactly W, S, A and D does the compact label
            // appear, since arrows are listed alongside them. Any rebinding lists the four actual
            // keys instead.
            bool wasdDefaults = keyboardBindings.Get(KeyboardAction.Up) == KeyCode.W && keyboardBindings.Get(KeyboardAction.Down) == KeyCode.S && keyboardBindings.Get(KeyboardAction.Left) == KeyCode.A && keyboardBindings.Get(KeyboardAction.Right) == KeyCode.D;
            string movement = wasdDefaults ? "WASD / PFEILE / STICK" :
                BindingKeyName(keyboardBindings.Get(KeyboardAction.Up)) + " / " + BindingKeyName(keyboardBindings.Get(KeyboardAction.Down)) + " / " + BindingKeyName(keyboardBindings.Get(KeyboardAction.Left)) + " / " + BindingKeyName(keyboardBindings.Get(KeyboardAction.Right)) + " / STICK";
            // Practice mode shows the throw/catch and new-ball controls. Match mode shows movement
            // and tackle/throw instead.
            practiceHelpText.text = practice ? action + " / A  WURF / FANG   " + reset + " / Y  NEUER BALL   " + pause + " / START  PAUSE" : movement + "  BEWEGEN   " + action + " / A  TACKLE / WURF   " + pause + " / START  PAUSE";
        }
        void ResetPracticeAttempt() {
            // Resetting the ball also clears the throw charge state and the accumulator, so a
            // press held from the last attempt does not carry into the new one.
            simulation.ResetPracticeBall();
            arena.ResetInterpolation(simulation);
            pressQueued = releaseQueued = held = false;
            accumulator = 0; suppressMatchAction = true;
            eventText.text = "NEUER BALL  ·  WURFRICHTUNG WÄHLEN";
            toastTime = 2;
            UpdateHUD(0);
        }

        void PrepareAggressionQA() {
            qaAggression = true; hud.SetActive(true); arena.SetShowcase(false);
            Directory.CreateDirectory(captureDirectory);
        }
        void StartAggressionCase() {
            // Each case uses seed 810 plus its index, so every run of a given case starts from the
            // same simulation.
            aggressionCase++; aggressionTicks = 0;
            simulation = new MatchSimulation(810 + aggressionCase);
            // One tick runs after StartMatch, before the staging below, and every player is then
            // parked at the sidelines. They are marked Injured with full recovery so only the
            // staged players take part.
            simulation.StartMatch(1);
            simulation.Tick(SimulationStep, default, true);
            foreach (PlayerState each in simulation.Players) {
                each.Position = new Vector2(each.Team == 0 ? -10 : 10, (each.Role - 4) * 4);
                each.Action = PlayerAction.Injured; each.Recovery = 100; each.Velocity = Vector2.zero; each.HasBall = false;
            }
            // Cases 0 and 1 use team 0, and cases 2 and 3 use team 1. The actor is slot 5 of its
            // team and the target is slot 5 of the other team.
            int team = aggressionCase / 2;
            int actor = team * 9 + 5, target = (1 - team) * 9 + 5;
            PlayerState player = simulation.Players[actor], victim = simulation.Players[target];
            // Even cases use profile 0 and odd cases use profile 30, the offensive ones. Setting
            // SpeedTraining to the inverse of the profile's speed multiplier is meant to give both
            // profiles one movement speed, which the first-tick check compares.
            player.CharacterId = aggressionCase % 2 == 0 ? 0 : 30; player.Position = Vector2.zero; player.Action = PlayerAction.Idle; player.Recovery = 0; player.Energy = 100; player.SpeedTraining = 1f / CharacterRoster.Get(player.CharacterId).SpeedMultiplier;
            victim.CharacterId = 0; victim.Position = new Vector2(1.25f, 0); victim.Action = PlayerAction.Idle; victim.Recovery = 100; victim.Health = 100; victim.Armor = 0;
            for (int slot = 1; slot <= 2; slot++) { PlayerState support = simulation.Players[team * 9 + slot]; support.Position = new Vector2(slot == 1 ? -1 : 1, 4.5f); support.Action = PlayerAction.Idle; support.Recovery = 100; }
            // The ball is parked loose above the pair with a long pickup lock, so the actor's
            // choice is between the target and nothing else.
            simulation.Ball.Owner = -1; simulation.Ball.Position = new Vector2(0, 4.5f); simulation.Ball.Velocity = Vector2.zero; simulation.Ball.Height = .16f; simulation.Ball.High = false; simulation.Ball.PickupLock = 100f;
            aggressionReport.cases.Add(new AggressionCase{team=team,actor=actor,target=target,profile=player.CharacterId,offensive=aggressionCase%2==1});
            arena.ResetInterpolation(simulation);
        }
        void UpdateAggressionQA(float dt) {
            // The first three seconds only render, as a warm-up before any case starts.
            if (realTime < 3) { arena.Render(simulation, dt, 1); return; }
            // A new case begins while aggressionCase is below zero, or once the current case has
            // run 240 ticks and no screenshot is pending. The pending check stops a capture from
            // photographing the next case.
            if (aggressionCase < 0 || (aggressionTicks >= 240 && aggressionCase < 3 && aggressionPending == 0)) StartAggressionCase();
            if (aggressionTicks < 240) {
                var item = aggressionReport.cases[aggressionCase]; var actor = simulation.Players[item.actor]; var target = simulation.Players[item.target];
                PlayerAction before = actor.Action;
                arena.CaptureSimulationStep(simulation);
                simulation.Tick(SimulationStep, default, true);
                aggressionTicks++; simulationSteps++;
                if (aggressionTicks == 1) {
                    item.firstVelocity = actor.Velocity;
                    // The victim always stands at +x. Offensive cases must head straight at it,
                    // with a normalized dot with right of at least 0.99, and other cases must move
                    // toward negative x.
                    if (item.offensive ? Vector2.Dot(actor.Velocity.normalized, Vector2.right) < .99f : actor.Velocity.x >= 0) AggressionFail("target direction " + aggressionCase);
                    // An offensive case (1 or 3) is compared with the case just before it, which
                    // uses the same team. The first-tick speeds must agree within 0.02.
                    if (item.offensive && Mathf.Abs(actor.Velocity.magnitude - aggressionReport.cases[aggressionCase - 1].firstVelocity.magnitude) > .02f) AggressionFail("same-team movement speed " + aggressionCase);
                }
                // Counts transitions into Slide, not ticks spent sliding.
                if (before != PlayerAction.Slide && actor.Action == PlayerAction.Slide) item.initiations++;
                foreach (MatchEvent ev in simulation.Events) {
                    arena.HandleEvent(ev); sound.Play(ev); ShowEvent(ev);
                    // On the first tackle by the actor's team, the actor is frozen as Stunned with
                    // zero velocity. This freezing is meant to keep a single slide from scoring
                    // more contacts, and the first one triggers the contact screenshot.
                    if (ev.Kind==MatchEventKind.Tackle && ev.Team==item.team) { item.contacts++; item.contactTick = aggressionTicks; item.healthAtContact = target.Health; actor.Action=PlayerAction.Stunned; actor.Recovery=100; actor.Velocity=Vector2.zero; if (item.contacts==1) StartCoroutine(CaptureAggression("contact")); }
                }
                item.samples.Add(new AggressionSample{tick=aggressionTicks,actor=actor.Position,target=target.Position,action=actor.Action.ToString(),health=target.Health,ball=simulation.Ball.Position});
                arena.Render(simulation, SimulationStep, 1); UpdateHUD(SimulationStep);
                if (aggressionTicks == 30) StartCoroutine(CaptureAggression("choice"));
                if (aggressionTicks == 240) {
                    // Offensive cases need exactly one contact and at least one slide. Other cases
                    // need no contact, no slide, and the target at full health.
                    if (item.offensive ? item.contacts != 1 || item.initiations < 1 : item.contacts != 0 || item.initiations != 0 || target.Health != 100) AggressionFail("decision/contact outcome " + aggressionCase);
                }
            } else { arena.Render(simulation, dt, 1); UpdateHUD(dt); }
            // The report is written once, after the final case finishes and its screenshots have
            // been saved.
            if (aggressionCase == 3 && aggressionTicks == 240 && aggressionPending == 0 && !aggressionWritten) WriteAggressionReport();
        }
        IEnumerator CaptureAggression(string phase) {
            // The counter holds off new cases and the report until this capture is done. The case
            // index is taken now so the file name matches the case that asked for it.
            aggressionPending++; int index = aggressionCase;
            yield return new WaitForSeconds(.12f); yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "ai-" + index + "-" + phase + ".png"));
            aggressionReport.captures++; aggressionPending--;
        }
        void AggressionFail(string message) { aggressionReport.failures++; Debug.LogError("STEEL_AGGRESSION_FAIL " + message); }
        void WriteAggressionReport() {
            // Written early through FinishAggressionQA, the report is marked incomplete because
            // the counts or tick totals do not match.
            aggressionReport.complete = aggressionReport.cases.Count == 4 && aggressionCase == 3 && aggressionTicks == 240;
            aggressionReport.passed = aggressionReport.complete && aggressionReport.failures == 0;
            aggressionWritten = true; File.WriteAllText(Path.Combine(captureDirectory, "aggression-report.json"), JsonUtility.ToJson(aggressionReport,true));
        }
        void FinishAggressionQA() {
            if (!aggressionWritten) WriteAggressionReport();
            MeshyCheck(aggressionReport.complete && aggressionReport.passed, "incomplete or failed AI aggression fixture");
        }
        void PrepareArenaFeedbackQA() {
            qaArenaFeedback = true; arenaFeedbackStarted = realTime; hud.SetActive(true); sound.SetArenaActive(true); arena.SetShowcase(false);
            Directory.CreateDirectory(captureDirectory);
        }
        void UpdateArenaFeedbackQA(float dt) {
            float elapsed = realTime - arenaFeedbackStarted;
            if (elapsed < 3) { arena.Render(simulation, dt, 1); UpdateHUD(dt); return; }
            // After a 3 s warm-up each case lasts 2 s. For example, elapsed 10.4 gives index 3 and
            // local time 1.4.
            int index = Mathf.FloorToInt((elapsed - 3) / 2);
            if (index >= 18) {
                if (!arenaFeedbackReport.written) WriteArenaFeedbackReport();
                arena.Render(simulation, dt, 1); UpdateHUD(dt); return;
            }
            // Cases are appended in start order, so cases[index] depends on each index being
            // started once and in sequence.
            if (index != arenaFeedbackIndex) StartArenaFeedbackCase(index);
            var item = arenaFeedbackReport.cases[index];
            float local = elapsed - 3 - index * 2;
            arena.Render(simulation, dt, 1); UpdateHUD(dt);
            // At 0.65 s into a case the HUD text is sampled and checked once. Screenshots are
            // taken only for cases 0, 5, 14, 16 and 17.
            if (!item.captured && local >= .65f) {
                item.captured = true; item.hud = eventText.text;
                CheckArenaFeedback(item);
                if (index == 0 || index == 5 || index == 14 || index == 16 || index == 17) ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, "arena-feedback-" + item.id + ".png"));
            }
            if (elapsed >= 39 && !arenaFeedbackReport.written) WriteArenaFeedbackReport();
        }
        void StartArenaFeedbackCase(int index) {
            arenaFeedbackIndex = index;
            simulation.StartMatch(1);
            // One tick after StartMatch, the players are parked and the ball is made fully
            // neutral, with no owner, charge or locks, before each case is staged.
            simulation.Tick(SimulationStep, default, false);
            foreach (PlayerState player in simulation.Players) { player.Position = new Vector2(player.Team == 0 ? -10 : 10, (player.Role - 4) * 3); player.Action = PlayerAction.Injured; player.Recovery = 100; player.Velocity = Vector2.zero; player.HasBall = false; }
            BallState ball = simulation.Ball; ball.Owner = -1; ball.Position = Vector2.zero; ball.Velocity = Vector2.zero; ball.Height = .16f; ball.High = false; ball.Charge=0; ball.PickupLock=0; ball.DeviceLock=0;
            ArenaFeedbackCase item = NewArenaFeedbackCase(index); arenaFeedbackReport.cases.Add(item);
            if (index < 12) {
                // Cases 0 to 11 cover two domes, two teams and three multipliers. For example,
                // index 7 gives dome 1, team 0 and multiplier 1, so CheckArenaFeedback expects
                // team 0 to score 3.
                int dome = index / 6, domeTeam = (index / 3) % 2, multiplier = index % 3;
                // The ball starts 0.9 left of the dome moving right at 15, with the scoring team
                // as last toucher. Dome cases tick two steps to carry it in.
                simulation.Multipliers[domeTeam] = multiplier; ball.Position = ArenaRules.Domes[dome] + Vector2.left * .9f; ball.Velocity = Vector2.right * 15; ball.PickupLock=1; ball.LastTeam=domeTeam;
            } else if (index < 16) {
                int charger = index - 12, chargingTeam = charger % 2; ball.Position = ArenaRules.Chargers[charger]; ball.LastTeam=chargingTeam;
            } else {
                // Star cases give the team a score of 2 and a star, with the opponent as last
                // toucher. After the tick the score is expected to drop to 0.
                int starTeam = index - 16; simulation.Score[starTeam] = 2; simulation.Stars[starTeam,0]=true; ball.Position=ArenaRules.StarPosition(starTeam,0); ball.LastTeam=1-starTeam;
            }
            simulation.Tick(index < 12 ? 2 * SimulationStep : SimulationStep, default, false);
            arena.ResetInterpolation(simulation);
            foreach (MatchEvent ev in simulation.Events) {
                arena.HandleEvent(ev); sound.Play(ev); CaptureFeedbackAudio(item);
                // Event counts are indexed by the enum value, and out-of-range kinds are skipped.
                int ordinal = (int)ev.Kind; if (ordinal >= 0 && ordinal < eventCounts.Length) eventCounts[ordinal]++;
                ShowEvent(ev);
                item.events.Add(new ArenaFeedbackEvent { kind=ev.Kind.ToString(), team=ev.Team, points=ev.Points });
            }
            item.score0=simulation.Score[0]; item.score1=simulation.Score[1]; item.charge=ball.Charge; item.position=ball.Position; item.velocity=ball.Velocity;
        }
        ArenaFeedbackCase NewArenaFeedbackCase(int index) {
            string kind = index < 12 ? "dome" : index < 16 ? "charger" : "star-removal";
            return new ArenaFeedbackCase { id=kind + "-" + index.ToString("D2"), events=new List<ArenaFeedbackEvent>() };
        }
        /// <summary>
        /// Records names of clips that started within the last 0.15 s, so sounds from earlier
        /// events are ignored. The array is rebuilt to append without duplicates.
        /// </summary>
        void CaptureFeedbackAudio(ArenaFeedbackCase item) { foreach (var source in sound.GetComponents<AudioSource>()) if (source.isPlaying && source.clip != null && source.time < .15f && Array.IndexOf(item.audioClips, source.clip.name) < 0) { var clips = new List<string>(item.audioClips); clips.Add(source.clip.name); item.audioClips = clips.ToArray(); } }
        /// <summary>
        /// Reads the case type from arenaFeedbackIndex, which still names the case being checked
        /// because the check runs during that case's 2 s window.
        /// </summary>
        void CheckArenaFeedback(ArenaFeedbackCase item) {
            string kind, clip, expected; int team, points;
            if (arenaFeedbackIndex < 12) {
                int domeTeam = arenaFeedbackIndex / 3 % 2, expectedPoints = 2 + arenaFeedbackIndex % 3;
                kind = "Dome"; clip = "star"; team = domeTeam; points = expectedPoints;
                expected = ArenaFeedbackTeam(domeTeam) + "  ·  DOME +" + expectedPoints;
                if (item.score0 != (domeTeam == 0 ? expectedPoints : 0) || item.score1 != (domeTeam == 1 ? expectedPoints : 0) || item.charge != 0 || item.velocity.x >= 0) ArenaFeedbackFail("dome score/charge/bounce " + item.id);
            } else if (arenaFeedbackIndex < 16) {
                kind = "Charge"; clip = "charge"; expected = "ELEKTROBALL"; team = (arenaFeedbackIndex - 12) % 2; points = 0;
                if (item.charge != 1 || item.score0 != 0 || item.score1 != 0) ArenaFeedbackFail("charger state " + item.id);
            } else {
                kind = "Star"; clip = "star"; team = arenaFeedbackIndex - 16; points = -2;
                expected = ArenaFeedbackTeam(arenaFeedbackIndex - 16) + "  ·  STERN -2";
                if (item.score0 != 0 || item.score1 != 0) ArenaFeedbackFail("star removal score " + item.id);
            }
            int count = 0;
            // Exactly one event of the expected kind must appear, with matching team and points.
            // Dome points are 2 plus the multiplier, charges give 0 and star removal gives -2.
            foreach (var ev in item.events) if (ev.kind == kind) { count++; if (ev.team != team || ev.points != points) ArenaFeedbackFail("event team/points " + item.id); }
            if (count != 1) ArenaFeedbackFail("event kind " + item.id);
            if (item.hud != expected) ArenaFeedbackFail("HUD expected '" + expected + "', got '" + item.hud + "'");
            if (Array.IndexOf(item.audioClips, clip) < 0) ArenaFeedbackFail("audio clip " + clip + " " + item.id);
            // A dome must play its own clip without also triggering the charger sound.
            if (kind == "Dome" && Array.IndexOf(item.audioClips, "charge") >= 0) ArenaFeedbackFail("dome played charge clip " + item.id);
        }
        string ArenaFeedbackTeam(int team) { return team == 0 ? "VOLT RAVENS" : CareerProgress.ClubNames[opponentClub].ToUpperInvariant(); }
        void ArenaFeedbackFail(string message) { arenaFeedbackReport.failureCount++; arenaFeedbackReport.failed = true; Debug.LogError("STEEL_ARENA_FEEDBACK_FAIL " + message); }
        void WriteArenaFeedbackReport() {
            // The report counts as complete only with all 18 cases present and each one sampled.
            arenaFeedbackReport.complete = arenaFeedbackReport.cases.Count == 18;
            foreach (var item in arenaFeedbackReport.cases) arenaFeedbackReport.complete &= item.captured;
            arenaFeedbackReport.passed = arenaFeedbackReport.complete && !arenaFeedbackReport.failed;
            arenaFeedbackReport.written = true;
            arenaFeedbackReport.nativeInputTested = false;
            File.WriteAllText(Path.Combine(captureDirectory, "arena-feedback-report.json"), JsonUtility.ToJson(arenaFeedbackReport, true));
        }
        void PrepareArenaReflectionQA() {
            // The athletes option renders once first, so athlete renderers exist before they are
            // collected below.
            qaArenaReflection = true; reflectionAthletes = HasArgument("-qaReflectionAthletes");
            if (reflectionAthletes) arena.Render(simulation, 0, 1);
            foreach (Renderer item in arena.GetComponentsInChildren<Renderer>()) {
                if (item.name == "Field") reflectionFloor = item.sharedMaterial;
                if (item.name.StartsWith("Fine ") && item.name.EndsWith("panel seam")) reflectionSeams.Add(item);
                if (item.name == "Reflected overhead LED") reflectionLeds.Add(item);
                if (item.name.StartsWith("Roof truss ")) reflectionRoof.Add(item);
            }
            foreach (Light item in arena.GetComponentsInChildren<Light>()) if (item.name == "Overhead white area light") reflectionLights.Add(item);
            reflectionPlanar = arena.GetComponentInChildren<PlanarReflectionProbe>();
            // The scene must hold exactly the expected numbers of seams, LEDs, lights and roof
            // trusses, plus the floor material and the planar probe. The reads below then run
            // against these references.
            MeshyCheck(reflectionFloor != null && reflectionPlanar != null && reflectionSeams.Count == 20 && reflectionLeds.Count == 15 && reflectionLights.Count == 3 && reflectionRoof.Count == 40, "reflection fixture sources missing");
            // Stores the probe weight, floor SSR property and keyword, probe culling mask and
            // camera SSR setting as they are before the fixture runs.
            originalReflectionWeight = reflectionPlanar.weight;
            originalFloorSsr = reflectionFloor.GetFloat("_ReceivesSSR"); originalFloorSsrKeyword = reflectionFloor.IsKeywordEnabled("_DISABLE_SSR");
            originalPlanarMask = (int)reflectionPlanar.settingsRaw.cameraSettings.culling.cullingMask;
            originalCameraSsr = arena.GameCamera.GetComponent<HDAdditionalCameraData>().renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.SSR);
            // Maps each renderer under an athlete to its current layer, so the layer each one
            // started on stays known.
            if (reflectionAthletes) foreach (Renderer renderer in arena.GetComponentsInChildren<Renderer>()) if (renderer.GetComponentInParent<MeshyMatchAthlete>() != null) reflectionAthleteLayers[renderer] = renderer.gameObject.layer;
            if (reflectionAthletes) MeshyCheck(reflectionAthleteLayers.Count > 0, "athlete reflection sources missing");
        }
    }
}
