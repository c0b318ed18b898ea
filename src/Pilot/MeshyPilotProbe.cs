/*
 * Stages eighteen copies of one humanoid model in the arena scene, plays walk and then run on
 * them, takes three screenshots and writes a report of frame times and left-knee motion. Start
 * hides the simulation's athletes and balls, builds the instances and starts Captures. Update
 * samples only the first instance's knee, and Captures writes the report after its final wait and
 * quits. OnLog counts every logged error or exception into the report.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RalbeLor.Pilot
{
    public sealed class MeshyPilotProbe : MonoBehaviour
    {
        public GameObject Model;
        public RuntimeAnimatorController Controller;
        public Material Surface;
        int frames;
        int errors;
        int poseSamples;
        float clock;
        float nextSample = 0.5f;
        float leftKneeMin = 999f;
        float leftKneeMax = -999f;
        readonly List<float> frameTimes = new List<float>();
        string evidence;
        Animator[] animators;
        Camera cameraView;

        void Start()
        {
            Application.targetFrameRate = 120;
            QualitySettings.vSyncCount = 0;
            Application.logMessageReceived += OnLog;
            // The output folder is resolved from the Assets folder up three levels, with no
            // command-line override.
            evidence = Path.GetFullPath(Path.Combine(Application.dataPath, "../../../qa/meshy-pilot/runtime-refined"));
            Directory.CreateDirectory(evidence);
            ArenaView view = gameObject.AddComponent<ArenaView>();
            view.Initialize(new MatchSimulation(42));
            // Enumerating the view's transform visits only its direct children.
            foreach (Transform child in view.transform)
                if (child.name.StartsWith("Athlete ") || child.name.StartsWith("Ball")) child.gameObject.SetActive(false);
            cameraView = view.GameCamera;
            cameraView.orthographic = false;
            cameraView.fieldOfView = 42f;
            cameraView.transform.position = new Vector3(3f, 2.1f, 4f);
            // The framed 1.85 m model center rises to 0.95 m; aim at that actual body.
            cameraView.transform.LookAt(Vector3.up * 0.95f);
            // Slots keep non-humanoid or missing Animators, so later loops check each entry before
            // using it.
            animators = new Animator[18];
            for (var index = 0; index < 18; index++)
            {
                GameObject instance = Instantiate(Model);
                instance.name = "Pilot " + index;
                Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
                Bounds bounds = renderers[0].bounds;
                foreach (Renderer renderer in renderers) bounds.Encapsulate(renderer.bounds);
                // Maps the combined bounds height to 1.85 m; bounds 0.5 tall give a scale of 3.7.
                float scale = 1.85f / bounds.size.y;
                instance.transform.localScale *= scale;
                // Instance 0 sits at the origin in front of the close camera. The rest fill a
                // six-wide grid with columns 2.4 apart centred on x = 0 and rows starting at z = 4
                // in 2.4 steps. Index 7 lands at (-3.6, 6.4). The lift places the scaled lowest
                // bound near ground level.
                instance.transform.position = new Vector3(index == 0 ? 0f : (index % 6 - 2.5f) * 2.4f, -bounds.min.y * scale, index == 0 ? 0f : 4f + (index / 6) * 2.4f);
                foreach (Renderer renderer in renderers) renderer.sharedMaterial = Surface;
                animators[index] = instance.GetComponent<Animator>();
                if (animators[index] == null || !animators[index].isHuman) {
                    Debug.LogError("PILOT_INVALID_HUMANOID " + index);
                    continue;
                }
                animators[index].runtimeAnimatorController = Controller;
                animators[index].applyRootMotion = false;
                // Keep every body animating even when it is outside the camera view.
                animators[index].cullingMode = AnimatorCullingMode.AlwaysAnimate;
                // Each instance starts Walk at phase index/18, so instance 9 starts halfway
                // through the clip.
                animators[index].Play("Walk", 0, index / 18f);
            }
            StartCoroutine(Captures());
        }

        IEnumerator Captures()
        {
            // Scaled-time waits total 20 s before the report: walk shot at 3 s, run shot 6 s
            // later, overview 3 s after that, then 8 s more of sampling.
            yield return new WaitForSeconds(3f);
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(evidence, "walk.png"));
            yield return new WaitForSeconds(4f);
            // Null and non-humanoid slots are skipped.
            foreach (Animator animator in animators)
                if (animator && animator.isHuman) animator.CrossFade("Run", 0.15f);
            yield return new WaitForSeconds(2f);
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(evidence, "run.png"));
            cameraView.transform.position = new Vector3(12, 14, -13);
            cameraView.transform.LookAt(new Vector3(0, 0.5f, 6));
            yield return new WaitForSeconds(3f);
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(evidence, "eighteen.png"));
            yield return new WaitForSeconds(8f);
            frameTimes.Sort();
            // p99 takes index (int)(n × 0.99) of the sorted list, so 500 frame times pick index
            // 495. kneeRange stays -1998 if no sample was ever taken.
            Report report = new Report { frames = frames, errors = errors, seconds = clock, poseSamples = poseSamples, kneeRange = leftKneeMax - leftKneeMin, p99Ms = frameTimes[(int)(frameTimes.Count * 0.99f)], humanCount = 0 };
            foreach (Animator animator in animators) if (animator && animator.isHuman) report.humanCount++;
            File.WriteAllText(Path.Combine(evidence, "report.json"), JsonUtility.ToJson(report, true));
            Debug.Log("PILOT_DONE " + JsonUtility.ToJson(report));
            Application.Quit();
        }

        void Update()
        {
            clock += Time.unscaledDeltaTime; frames++;
            // The first two seconds are left out of the frame times.
            if (clock > 2f) frameTimes.Add(Time.unscaledDeltaTime * 1000f);
            // Only instance 0 is sampled, from 0.5 s on in 0.1 s steps, and only while it is a
            // humanoid.
            if (clock < nextSample || animators == null || !animators[0] || !animators[0].isHuman) return;
            nextSample += 0.1f;
            Transform knee = animators[0].GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            // Folds the Euler x into -180..180, so 350 becomes -10.
            float angle = Mathf.DeltaAngle(0f, knee.localEulerAngles.x);
            // A non-finite angle is logged as an error, which OnLog counts, but it is still folded
            // into the min and max.
            if (float.IsNaN(angle) || float.IsInfinity(angle)) Debug.LogError("PILOT_NONFINITE_KNEE");
            leftKneeMin = Mathf.Min(leftKneeMin, angle); leftKneeMax = Mathf.Max(leftKneeMax, angle);
            poseSamples++;
        }

        void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) errors++;
        }

        /// <summary>
        /// JsonUtility serializes this, so the field names become the JSON keys.
        /// </summary>
        [System.Serializable] sealed class Report
        {
            public int frames, errors, poseSamples, humanCount;
            public float seconds, kneeRange, p99Ms;
        }
    }
}
