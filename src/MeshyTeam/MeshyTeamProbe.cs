/*
 * Stages eighteen scaled humanoid instances in the arena scene, plays walk and then run on them,
 * takes a fixed series of screenshots and writes a pose and frame-time report. Start hides the
 * simulation's own athletes and balls, stores the game camera state, builds the instances and
 * starts the Captures coroutine. Update samples bone poses into the poses dictionary, which is
 * keyed by character name, and Captures calls Finish after its last wait. OnLog feeds the errors
 * counter, so every error logged anywhere, including the probe's own TEAM_ messages, ends up in
 * the report, and Finish quits the application.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RalbeLor.MeshyTeam
{
    /// <summary>Embodied eighteen-athlete evidence; screenshots do not use the simulation hot path.</summary>
    public sealed class MeshyTeamProbe : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry for one model. Instances cycle over the array, so an entry is reused for
        /// every instance index with the same remainder modulo the array length.
        /// </summary>
        [System.Serializable]
        public sealed class Character
        {
            public string Name;
            public GameObject Model;
            public RuntimeAnimatorController Controller;
            public Material Surface;
            /// <summary>
            /// Target world height in metres; each instance's combined renderer bounds are scaled
            /// to this height.
            /// </summary>
            public float Height = 1.85f;
        }

        public Character[] Characters;
        /// <summary>
        /// Bones whose transforms must exist and be finite on every sample; LeftLowerLeg also
        /// supplies the knee angle.
        /// </summary>
        static readonly HumanBodyBones[] SampledBones =
        {
            HumanBodyBones.Head, HumanBodyBones.Spine, HumanBodyBones.LeftHand,
            HumanBodyBones.RightHand, HumanBodyBones.LeftFoot,
            HumanBodyBones.RightFoot, HumanBodyBones.LeftLowerLeg
        };
        int frames;
        int errors;
        float clock;
        /// <summary>
        /// Unscaled clock time of the next pose sample. It advances 0.1 s per sample, so after a
        /// long frame sampling catches up at one sample per frame.
        /// </summary>
        float nextSample = 0.25f;
        readonly List<float> frameTimes = new List<float>();
        /// <summary>
        /// One result per character name, shared by all instances of that character.
        /// </summary>
        readonly Dictionary<string, PoseResult> poses = new Dictionary<string, PoseResult>();
        string evidence;
        readonly List<Animator> animators = new List<Animator>();
        Camera cameraView;
        /// <summary>
        /// Game camera state saved before Start moves the camera, restored for the game-camera.png
        /// shot.
        /// </summary>
        Vector3 gameCameraPosition;
        Quaternion gameCameraRotation;
        bool gameCameraOrthographic;
        float gameCameraFieldOfView;

        void Start()
        {
            // With vSyncCount at 0 the target frame rate takes effect, so the measured frame times
            // are not tied to display refresh.
            Application.targetFrameRate = 120;
            QualitySettings.vSyncCount = 0;
            Application.logMessageReceived += OnLog;
            // The folder given after -teamQaPath on the command line wins; otherwise the path is
            // resolved from the Assets folder up to the parent of the project folder.
            evidence = ArgumentPath("-teamQaPath",
                Path.GetFullPath(Path.Combine(Application.dataPath, "../../qa/meshy-team-review/runtime")));
            Directory.CreateDirectory(evidence);
            ArenaView view = gameObject.AddComponent<ArenaView>();
            MatchSimulation simulation = new MatchSimulation(42);
            view.Initialize(simulation);
            view.Render(simulation, 0f, 1f);
            // The search includes inactive children and hides the simulation's athletes and balls,
            // so only the probe's bodies stand in the arena.
            foreach (Transform child in view.GetComponentsInChildren<Transform>(true))
                if (child.name.StartsWith("Athlete ") ||
                    child.name.StartsWith("Flux ball") || child.name.StartsWith("Ball "))
                    child.gameObject.SetActive(false);
            cameraView = view.GameCamera;
            gameCameraPosition = cameraView.transform.position;
            gameCameraRotation = cameraView.transform.rotation;
            gameCameraOrthographic = cameraView.orthographic;
            gameCameraFieldOfView = cameraView.fieldOfView;
            // Perspective close view aimed 0.93 above the origin, where instance 0 stands.
            cameraView.orthographic = false; cameraView.fieldOfView = 34f;
            cameraView.transform.position = new Vector3(3f, 2.1f, 4f);
            cameraView.transform.LookAt(new Vector3(0f, 0.93f, 0f));

            // Register every identity before the first captured frame so a late
            // or overwritten result can remain incomplete but can never pass.
            foreach (Character character in Characters)
            {
                // The humanoid flag comes from the prefab's Animator, so a non-humanoid prefab
                // keeps human false and fails in Finish. A repeated name overwrites the earlier
                // entry.
                Animator modelAnimator = character.Model.GetComponent<Animator>();
                poses[character.Name] = new PoseResult
                {
                    name = character.Name, human = modelAnimator && modelAnimator.isHuman
                };
            }
            var instances = 0;
            for (var index = 0; index < 18; index++) {
                // With four characters, indices 0, 4, 8, 12 and 16 all use the first one.
                var character = Characters[index % Characters.Length];
                var instance = Instantiate(character.Model);
                // The suffix after the last space is the 1-based index. CharacterName strips it to
                // find the pose entry, which works even when the character name itself contains
                // spaces.
                instance.name = character.Name + " " + (index + 1);
                Renderer[] renderers = instance.GetComponentsInChildren<Renderer>(true);
                // A model without renderers is skipped and not counted, so the count check below
                // reports it.
                if (renderers.Length == 0) {
                    Debug.LogError("TEAM_NO_RENDERER " + character.Name);
                    continue;
                }
                Bounds bounds = renderers[0].bounds;
                foreach (Renderer renderer in renderers)
                    bounds.Encapsulate(renderer.bounds);
                // Maps the bounds height to the target height. Bounds 0.5 tall with Height 1.85
                // give a scale of 3.7; the 0.01 floor keeps a flat model from dividing by zero.
                var scale = character.Height / Mathf.Max(0.01f, bounds.size.y);
                instance.transform.localScale *= scale;
                // Instance 0 stands alone at the origin. The rest alternate sides by parity, sit
                // 1.4 + 0.43 × (index mod 6) from the centre line and are paired into rows 2.2
                // apart by integer division. Index 1 lands at (1.83, -6.6), index 2 at (-2.26,
                // -6.6) and index 17 at (3.55, 11).
                Vector3 position = index == 0 ? Vector3.zero :
                    new Vector3((index % 2 == 0 ? -1f : 1f) * (1.4f + (index % 6) * 0.43f),
                        0f, ((index + 1) / 2 - 4) * 2.2f);
                // Lifts by the scaled lowest bound so the model's lowest point sits near ground
                // level.
                instance.transform.position = position + Vector3.up * (-bounds.min.y * scale);
                foreach (Renderer renderer in renderers)
                    renderer.sharedMaterial = character.Surface;
                var animator = instance.GetComponent<Animator>();
                // A non-humanoid instance stays visible and counts toward 18, but it is left out
                // of animators. It is therefore never animated, sampled or given a close-up, and
                // humanCount is lower.
                if (!animator || !animator.isHuman)
                {
                    Debug.LogError("TEAM_INVALID_HUMANOID " + character.Name);
                    instances++;
                    continue;
                }
                animator.runtimeAnimatorController = character.Controller;
                // Without root motion, the clips cannot move the bodies away from their placed
                // positions.
                animator.applyRootMotion = false;
                // AlwaysAnimate keeps off-screen bodies updating, so their poses are still
                // sampled.
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                // The Walk start phase is staggered per character: with three characters the
                // phases are 0, 1/3 and 2/3. All instances of one character share a phase.
                animator.Play("Walk", 0, (index % Characters.Length) / (float)Characters.Length);
                animators.Add(animator);
                instances++;
            }
            // OnLog counts this error, so it also shows up in the report's errors.
            if (instances != 18) Debug.LogError("TEAM_INSTANCE_COUNT " + instances);
            StartCoroutine(Captures());
        }

        /// <summary>
        /// These waits use scaled time while Update measures unscaled time. The fixed waits add up
        /// to 30 s, plus one second per close-up, which leaves Update room to gather well over the
        /// 100 samples Finish requires.
        /// </summary>
        IEnumerator Captures()
        {
            yield return new WaitForSeconds(2f);
            yield return Frame("close-walk.png");
            yield return new WaitForSeconds(3f);
            // The CrossFade duration is a fraction of the state length, and the 2 s wait lets the
            // blend settle before the run shot.
            foreach (Animator animator in animators) animator.CrossFade("Run", 0.15f);
            yield return new WaitForSeconds(2f);
            yield return Frame("close-run.png");
            cameraView.transform.position = new Vector3(0, 1.0f, 4.8f);
            cameraView.transform.LookAt(new Vector3(0, 0.93f, 0f));
            yield return new WaitForSeconds(2f);
            yield return Frame("frontal-body.png");
            // Puts the camera back to its saved game view for this one shot before the overview
            // move.
            cameraView.orthographic = gameCameraOrthographic;
            cameraView.fieldOfView = gameCameraFieldOfView;
            cameraView.transform.SetPositionAndRotation(gameCameraPosition, gameCameraRotation);
            yield return new WaitForSeconds(2f);
            yield return Frame("game-camera.png");
            cameraView.orthographic = false; cameraView.fieldOfView = 42f;
            cameraView.transform.position = new Vector3(0f, 16f, -25f);
            cameraView.transform.LookAt(new Vector3(0f, 0.5f, 0f));
            yield return new WaitForSeconds(2f);
            yield return Frame("eighteen-overview.png");
            // One exact close-up per distinct model, after the congregated proof.
            foreach (Animator animator in animators) animator.gameObject.SetActive(false);
            // Each character is paired with its first animated instance by name; a character
            // without one gets no close-up.
            for (var index = 0; index < Characters.Length; index++) {
                string characterName = Characters[index].Name;
                Animator close = animators.Find(candidate => CharacterName(candidate) == characterName);
                if (close == null) continue;
                // Only this instance is active, so the shot shows it alone at its own position.
                close.gameObject.SetActive(true);
                Vector3 target = close.transform.position;
                cameraView.fieldOfView = 32f;
                cameraView.transform.position = target + new Vector3(1.8f, 1.7f, 4f);
                cameraView.transform.LookAt(target + Vector3.up * 0.95f);
                yield return new WaitForSeconds(1f);
                yield return Frame(Characters[index].Name + ".png");
                close.gameObject.SetActive(false);
            }
            foreach (Animator animator in animators) animator.gameObject.SetActive(true);
            // The bodies are active again, and Update keeps sampling during this final wait before
            // the report.
            yield return new WaitForSeconds(17f);
            Finish();
        }

        /// <summary>
        /// Capturing after WaitForEndOfFrame takes the fully rendered frame. The trailing yield
        /// holds the caller for one more frame after the capture is requested.
        /// </summary>
        IEnumerator Frame(string file)
        {
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(evidence, file));
            yield return null;
        }

        void Update()
        {
            // Unscaled time keeps the clock and frame times independent of Time.timeScale.
            clock += Time.unscaledDeltaTime;
            frames++;
            // The first one and a half seconds are import/redraw warm-up, excluded
            // from the frame times. Later spikes remain visible percentile data.
            if (clock > 1.5f) frameTimes.Add(Time.unscaledDeltaTime * 1000f);
            if (clock < nextSample) return;
            nextSample += 0.1f;
            foreach (Animator animator in animators)
            {
                string characterName = CharacterName(animator);
                // Every instance of one character updates the same entry, so samples add up across
                // that character's instances.
                PoseResult pose = poses[characterName];
                Transform knee = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
                bool finite = true;
                foreach (HumanBodyBones bone in SampledBones) {
                    Transform boneTransform = animator.GetBoneTransform(bone);
                    // A single missing or non-finite bone marks the whole sample non-finite.
                    if (boneTransform == null || !Finite(boneTransform.position) || !Finite(boneTransform.rotation)) finite = false;
                }
                pose.samples++;
                // finite only ever goes from true to false, and a non-finite sample adds nothing
                // to the knee range.
                if (!finite) pose.finite = false;
                else {
                    // DeltaAngle folds the 0–360 Euler x into -180..180. For example, 350 becomes
                    // -10, so a knee swinging across zero yields a small range instead of a jump
                    // near 360.
                    float angle = Mathf.DeltaAngle(0f, knee.localEulerAngles.x);
                    pose.kneeMin = Mathf.Min(pose.kneeMin, angle);
                    pose.kneeMax = Mathf.Max(pose.kneeMax, angle);
                }
            }
        }

        void Finish()
        {
            foreach (PoseResult pose in poses.Values) {
                // The range must exceed 10 degrees. An entry that was never sampled keeps 999 and
                // -999, giving -1998, so it fails.
                pose.movementRangeValid = pose.kneeMax - pose.kneeMin > 10f;
                // These errors are logged before the report is built, so OnLog adds them to the
                // reported error count.
                if (!pose.human || !pose.finite || pose.samples < 100 || !pose.movementRangeValid)
                    Debug.LogError("TEAM_POSE_INVALID " + pose.name);
            }
            frameTimes.Sort();
            // Over the ascending sorted list, p99 takes index floor((n - 1) × 0.99) capped at n -
            // 1. For example, 1000 frame times pick index 989, and an empty list reports 0. The
            // four flags are fixed values written with every report.
            var report = new RuntimeReport {
                seconds = clock, frames = frames, errors = errors, humanCount = animators.Count,
                p99Ms = frameTimes.Count == 0 ? 0f :
                    frameTimes[Mathf.Min(frameTimes.Count - 1, Mathf.FloorToInt((frameTimes.Count - 1) * 0.99f))],
                screenshotsAreVisualEvidenceOnly = true, p99IncludesScreenshotCapture = true,
                matchSimulationIntegrated = false, nativeInputTested = false,
                characters = new List<PoseResult>(poses.Values).ToArray()
            };
            // report.json is indented, and the TEAM_DONE log line carries the same data in compact
            // form.
            File.WriteAllText(Path.Combine(evidence, "report.json"), JsonUtility.ToJson(report, true));
            Debug.Log("TEAM_DONE " + JsonUtility.ToJson(report));
            Application.Quit();
        }

        /// <summary>
        /// Returns everything before the last space in the object name, which drops the index
        /// suffix added in Start.
        /// </summary>
        static string CharacterName(Animator animator)
        {
            return animator.transform.name.Substring(0, animator.transform.name.LastIndexOf(' '));
        }

        /// <summary>
        /// A key only matches when a value follows it. That value is made absolute against the
        /// current directory.
        /// </summary>
        static string ArgumentPath(string key, string fallback)
        {
            string[] arguments = System.Environment.GetCommandLineArgs();
            for (var index = 0; index < arguments.Length - 1; index++)
                if (arguments[index] == key) return Path.GetFullPath(arguments[index + 1]);
            return fallback;
        }

        /// <summary>
        /// True only when no component is NaN or infinite.
        /// </summary>
        static bool Finite(Vector3 value)
        {
            return !float.IsNaN(value.x) && !float.IsInfinity(value.x) &&
                !float.IsNaN(value.y) && !float.IsInfinity(value.y) &&
                !float.IsNaN(value.z) && !float.IsInfinity(value.z);
        }

        static bool Finite(Quaternion value)
        {
            return !float.IsNaN(value.x) && !float.IsInfinity(value.x) &&
                !float.IsNaN(value.y) && !float.IsInfinity(value.y) &&
                !float.IsNaN(value.z) && !float.IsInfinity(value.z) &&
                !float.IsNaN(value.w) && !float.IsInfinity(value.w);
        }

        void OnLog(string text, string stack, LogType type)
        {
            // Counts errors and exceptions from any source while the probe runs.
            if (type == LogType.Error || type == LogType.Exception) errors++;
        }

        /// <summary>
        /// JsonUtility serializes this, so the public field names become the JSON keys.
        /// </summary>
        [System.Serializable]
        sealed class RuntimeReport
        {
            public float seconds;
            public float p99Ms;
            public int frames;
            public int errors;
            public int humanCount;
            public bool screenshotsAreVisualEvidenceOnly;
            public bool p99IncludesScreenshotCapture;
            public bool matchSimulationIntegrated;
            public bool nativeInputTested;
            public PoseResult[] characters;
        }

        /// <summary>
        /// kneeMin and kneeMax start at sentinels, so the first finite sample sets both.
        /// </summary>
        [System.Serializable]
        sealed class PoseResult
        {
            public string name;
            public int samples;
            public bool human;
            public bool movementRangeValid;
            public bool finite = true;
            public float kneeMin = 999f;
            public float kneeMax = -999f;
        }
    }
}
