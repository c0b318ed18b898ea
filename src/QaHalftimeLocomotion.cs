/*
 * Runs a scripted QA pass that is attached to the GameApp object only when the game is launched
 * with -qaHalftimeLocomotion. It sets a score and a nearly finished half, then checks the halftime
 * card, pause freezing, the second-half kickoff, returning to the menu and starting a new match.
 * Each check is gated by time elapsed since an observed event. Afterwards it disables GameApp and
 * drives all 18 players through six fixed speeds, sampling foot positions. It then restarts a
 * normal match, writes polish-report.json and quits. GameApp's private fields and methods are
 * reached through reflection by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed class QaHalftimeLocomotion : MonoBehaviour
    {
        /// <summary>
        /// Binding flags for reaching GameApp's non-public instance members through reflection.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// One speed per four-second gait stage, with the last stage idle; the length matches
        /// gaitCaptured.
        /// </summary>
        static readonly float[] Speeds = { .8f, 2f, 4.988f, 5.8f, 6.67f, 0f };
        /// <summary>
        /// Character ids indexed by player index modulo 9, so both teams use the same nine.
        /// </summary>
        static readonly int[] Squad = { 18, 0, 6, 12, 24, 30, 36, 42, 2 };
        GameApp app;
        MatchSimulation sim;
        ArenaView arena;
        /// <summary>
        /// A value of -1 means the corresponding event has not been seen yet.
        /// </summary>
        float time, halfStart = -1f, restartStart = -1f, pauseStart = -1f;
        float frozenAnimation;
        bool halfImage, pauseChecked, restartImage, homeChecked, normalCaptured;
        float gaitStart = -1f, normalStart = -1f;
        int stage = -1;
        readonly bool[] gaitCaptured = new bool[6];
        readonly Report report = new Report();
        [Serializable] sealed class Report { public bool completed; public int errors, frames, focusedFrames; public List<string> checks = new List<string>(); public List<Sample> samples = new List<Sample>(); }
        [Serializable] sealed class Sample { public int stage, actor, source; public float time, speed, leftY, leftZ, rightY, rightZ; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Attach()
        {
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-qaHalftimeLocomotion") < 0) return;
            var app = UnityEngine.Object.FindFirstObjectByType<GameApp>();
            if (app != null) app.gameObject.AddComponent<QaHalftimeLocomotion>();
        }

        /// <summary>
        /// Waits one frame before reading GameApp's fields. A score of 42 : 36 and 0.6 s remaining
        /// make halftime arrive almost immediately with a known score to verify.
        /// </summary>
        IEnumerator Start()
        {
            yield return null;
            app = GetComponent<GameApp>();
            sim = Read<MatchSimulation>("simulation");
            arena = Read<ArenaView>("arena");
            Check(sim != null && arena != null, "Runtime initialized");
            sim.Score[0] = 42; sim.Score[1] = 36;
            typeof(MatchSimulation).GetProperty("RemainingSeconds").SetValue(sim, .6f);
        }
        T Read<T>(string name) { return (T)typeof(GameApp).GetField(name, Private).GetValue(app); }
        void Call(string name) { typeof(GameApp).GetMethod(name, Private).Invoke(app, null); }
        /// <summary>
        /// Every check is recorded as PASS or FAIL. Failures also increment errors, which decides
        /// the exit code in Finish.
        /// </summary>
        void Check(bool good, string name)
        {
            report.checks.Add((good ? "PASS " : "FAIL ") + name);
            if (!good) { report.errors++; Debug.LogError("USER_POLISH_QA " + name); }
        }
        void Capture(string name)
        {
            ScreenCapture.CaptureScreenshot(Path.Combine(Read<string>("captureDirectory"), name + ".png"));
        }
        /// <summary>
        /// Motion uses the frame delta clamped to 0.1 s, while time accumulates the unclamped
        /// delta. Once the gait stage starts, the halftime checklist is skipped.
        /// </summary>
        void LateUpdate()
        {
            if (sim == null) return;
            var delta = Mathf.Min(Time.unscaledDeltaTime, .1f);
            time += Time.unscaledDeltaTime;
            report.frames++;
            if (Application.isFocused) report.focusedFrames++;
            if (gaitStart >= 0f) { Gait(delta); return; }
            var card = Read<CanvasGroup>("halftimeGroup");
            if (halfStart < 0f && sim.Phase == MatchPhase.HalfTime) halfStart = time;
            // The card checks run once, 0.45 s after halftime is first seen.
            if (halfStart >= 0f && !halfImage && time - halfStart >= .45f)
            {
                Check(card.gameObject.activeSelf && card.alpha >= .99f, "Large halftime card fully visible");
                Check(Read<Text>("halftimeScore").text == sim.Score[0].ToString("00") + " : " + sim.Score[1].ToString("00"), "Card shows actual staged score");
                Check(!card.blocksRaycasts && !card.interactable, "Announcement does not capture input");
                var title = Read<Text>("halftimeTitle");
                Check(title.fontSize >= 80 && title.preferredHeight <= title.rectTransform.rect.height, "Large title fits");
                Capture("halftime"); halfImage = true;
            }
            // Pauses at 0.8 s after halftime and stores the animation time, so the check 0.45 s
            // later can confirm nothing advanced.
            if (halfImage && pauseStart < 0f && time - halfStart >= .8f)
            {
                Call("TogglePause"); pauseStart = time; frozenAnimation = Read<float>("halftimeAnimationTime");
            }
            if (pauseStart >= 0f && !pauseChecked && time - pauseStart >= .45f)
            {
                Check(Mathf.Abs(Read<float>("halftimeAnimationTime") - frozenAnimation) < .0001f && sim.Phase == MatchPhase.HalfTime, "Pause freezes halftime animation and phase");
                Call("TogglePause"); pauseChecked = true;
            }
            // The second half starting provides the time base for the remaining checks.
            if (restartStart < 0f && sim.Half == 2) restartStart = time;
            if (restartStart >= 0f && !restartImage && time - restartStart >= .3f)
            {
                Check(Read<Text>("halftimeTitle").text == "2. HALBZEIT" && card.gameObject.activeSelf, "Animated second-half announcement");
                Check(sim.Phase == MatchPhase.Playing && sim.RemainingSeconds == 90f && sim.Ball.Owner == -1 && sim.Ball.Position == Vector2.zero, "Second-half kickoff setup keeps the clock and center ball stationary");
                Capture("restart"); restartImage = true;
            }
            if (restartImage && !homeChecked && time - restartStart >= 1.7f)
            {
                Check(!card.gameObject.activeSelf, "Announcement clears during resumed play");
                Call("ShowMenu"); homeChecked = true;
            }
            else if (homeChecked && time - restartStart >= 1.9f)
            {
                Check(!card.gameObject.activeSelf, "Home hides announcement");
                Call("BeginMatch");
                Check(sim.Half == 1 && sim.Score[0] == 0 && sim.Score[1] == 0, "New match resets score and half");
                if (Array.IndexOf(Environment.GetCommandLineArgs(), "-qaGaitSkip") >= 0) { Finish(); return; }
                // GameApp is disabled so that only this script moves and renders the simulation
                // during the gait stages.
                app.enabled = false;
                gaitStart = time;
                arena.GameCamera.cullingMask = Read<int>("arenaCullingMask");
                Check(arena.GameCamera.cullingMask != 0, "Controlled gait keeps the arena visible");
                typeof(MatchSimulation).GetProperty("Phase").SetValue(sim, MatchPhase.Playing);
                sim.Ball.Owner = -1; sim.Ball.Position = new Vector2(0f, 0f);
            }
        }
        /// <summary>
        /// Stage is the floor of elapsed gait time divided by 4. For example, 9.3 s gives stage 2,
        /// speed 4.988 and age 1.3. After six stages (24 s) a normal match begins, with a
        /// screenshot at 2 s and the finish at 8 s.
        /// </summary>
        void Gait(float dt)
        {
            var next = Mathf.FloorToInt((time - gaitStart) / 4f);
            if (next >= Speeds.Length)
            {
                if (normalStart < 0f)
                {
                    Check(report.samples.Count >= 1800, "At least 1800 real rendered locomotion samples");
                    app.enabled = true; Call("BeginMatch"); normalStart = time;
                }
                if (time - normalStart >= 2f && !normalCaptured) { Capture("normal-after-gait"); normalCaptured = true; }
                if (time - normalStart >= 8f) Finish();
                return;
            }
            var stageChanged = next != stage;
            stage = next;
            var speed = Speeds[stage];
            var age = time - gaitStart - stage * 4f;
            if (stageChanged)
            {
                for (var i = 0; i < 18; ++i)
                    sim.Players[i].Position = new Vector2((i % 9 % 3 - 1) * 4f, (i % 9 / 3 - 1) * 4f + (i < 9 ? -6f : 5f));
                // Interpolation is reset after teleporting the players at each stage change.
                arena.ResetInterpolation(sim);
            }
            // Called before the players are advanced by this frame's delta.
            arena.CaptureSimulationStep(sim);
            for (var i = 0; i < 18; ++i)
            {
                var player = sim.Players[i];
                player.CharacterId = Squad[i % 9]; player.Action = speed > 0f ? PlayerAction.Run : PlayerAction.Idle;
                player.Facing = i < 9 ? Vector2.up : Vector2.down; player.Velocity = player.Facing * speed;
                player.Position += player.Velocity * dt; player.Health = 100f;
                player.HasBall = false; player.Recovery = 0f;
            }
            arena.Render(sim, dt, 1f);
            // The first 0.6 s of each stage are not sampled.
            if (age < .6f) return;
            for (var actor = 0; actor < 18; ++actor)
            {
                MeshyMatchAthlete athlete;
                if (!arena.TryGetMeshyActor(actor, out athlete) || !athlete.Ready) continue;
                // Feet are converted into the athlete's visual-root space, so samples do not
                // depend on where the player is on the pitch.
                var left = athlete.VisualRoot.InverseTransformPoint(athlete.LeftFootPosition);
                var right = athlete.VisualRoot.InverseTransformPoint(athlete.RightFootPosition);
                report.samples.Add(new Sample { stage = stage, actor = actor, source = actor % 9, time = time, speed = speed,
                    leftY = left.y, leftZ = left.z, rightY = right.y, rightZ = right.z });
            }
            // One screenshot per stage, taken once the stage is at least 1 s old.
            if (!gaitCaptured[stage] && age >= 1f) { Capture("gait-" + stage); gaitCaptured[stage] = true; }
        }
        void Finish()
        {
            // Completion requires all four checkpoints and zero failed checks; otherwise the
            // process exits with code 2.
            report.completed = halfImage && restartImage && pauseChecked && homeChecked && report.errors == 0;
            var file = Path.Combine(Read<string>("captureDirectory"), "polish-report.json");
            File.WriteAllText(file, JsonUtility.ToJson(report, true));
            Debug.Log("USER_POLISH_QA_COMPLETE " + file);
            Application.Quit(report.completed ? 0 : 2);
            enabled = false;
        }
    }
}
