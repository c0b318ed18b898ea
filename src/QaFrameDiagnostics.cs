/*
 * Measures frame timing and writes it as a JSON report. BeginFrame closes the interval that
 * started at the previous BeginFrame, updates running maxima and stores a snapshot when the
 * interval exceeds the slow threshold. EndInput, EndSimulation, EndPresentation, EndFrame and
 * EndLateUpdate stamp checkpoints inside the current frame, each measured from the frame's begin
 * tick or the previous stage. The snapshot reads these checkpoints before BeginFrame resets them,
 * so each stored stage belongs to the frame that just ended. When enabled, optional
 * ProfilerRecorders are attached by marker name and sampled once per BeginFrame. Save serializes
 * everything and then releases the recorders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Unity.Profiling;
using Unity.Profiling.LowLevel.Unsafe;
using UnityEngine;

namespace RalbeLor
{
    public sealed class QaFrameDiagnostics
    {
        /// <summary>
        /// Applied to both the Stopwatch interval and the interval passed in by the caller; either
        /// one above 25 ms records an anomaly.
        /// </summary>
        const float SlowMs = 25f;
        /// <summary>
        /// Anomalies past this count are not stored and only increment droppedAnomalies.
        /// </summary>
        const int Capacity = 128;
        /// <summary>
        /// Caps recorders across all requests, including every handle matched by the Input. and
        /// Gfx. prefixes.
        /// </summary>
        const int MaxProfilerMarkers = 40;
        /// <summary>
        /// Converts Stopwatch ticks to milliseconds; with a 10,000,000 Hz frequency one tick is
        /// 0.0001 ms.
        /// </summary>
        static readonly double MillisecondsPerTick = 1000.0 / Stopwatch.Frequency;
        /// <summary>
        /// Matched by exact name only; the Input. and Gfx. prefix families are requested separately
        /// in InitializeProfilers.
        /// </summary>
        static readonly string[] RequestedMarkers =
        {
            "Main Thread", "Render Thread", "PlayerLoop", "UpdateInputManager", "WaitForTargetFPS", "GC.Collect",
            "Gfx.WaitForPresentOnGfxThread", "Gfx.PresentFrame", "EarlyUpdate.UpdateInputManager", "EarlyUpdate.ProcessMouseInWindow",
            "EarlyUpdate.PollPlayerConnection", "PostLateUpdate.FinishFrameRendering", "PostLateUpdate.InputEndFrame",
            "PostLateUpdate.PresentAfterDraw", "TimeUpdate.WaitForLastPresentationAndUpdateTime"
        };
        /// <summary>
        /// Snapshot of one slow interval; the stage timings and GC deltas come from the frame that
        /// ended at this BeginFrame.
        /// </summary>
        [Serializable] sealed class Anomaly
        {
            public float elapsedSeconds, wallIntervalMs, unityIntervalMs, inputMs, simulationMs, presentationMs, updateMs;
            public float beginToLateUpdateMs, afterLateUpdateMs;
            public bool focused, menuVisible;
            public MatchPhase phase;
            public int gc0, gc1, gc2;
            public long managedHeapBytes;
            /// <summary>
            /// Parallel to the markers array; -1 marks a marker that has not produced a sample yet.
            /// </summary>
            public float[] profilerSampleMs;
        }
        [Serializable] sealed class ProfilerMetric
        {
            public string name, category, unit;
            public float maximumMs;
            public int sampledFrames;
        }
        /// <summary>
        /// Live recorder plus running statistics; copied into a ProfilerMetric when saving.
        /// </summary>
        sealed class Marker
        {
            public string name, category, unit;
            public ProfilerRecorder recorder;
            public float latestMs, maximumMs;
            public int sampledFrames;
        }
        [Serializable] sealed class Report
        {
            public int intervalCount, anomalyCount, droppedAnomalies;
            public float maxWallIntervalMs, maxUnityIntervalMs, maxInputMs, maxSimulationMs, maxPresentationMs, maxUpdateMs;
            public float maxBeginToLateUpdateMs, maxAfterLateUpdateMs;
            public string attribution = "Intervals and GC deltas belong to the preceding frame. CPU stages end inside GameApp.Update; beginToLateUpdateMs ends at GameApp.LateUpdate, and afterLateUpdateMs is the remaining interval. Profiler LastValue may lag the interval and does not identify a synchronous GPU stall.";
            public bool profilerEnabled;
            public string profilerAvailability;
            public string[] unavailableProfilerMarkers;
            public ProfilerMetric[] profilerMetrics;
            public Anomaly[] anomalies;
        }
        readonly bool profilerEnabled;
        Marker[] markers;
        string[] unavailableProfilerMarkers;
        /// <summary>
        /// retryProfilerOnFirstFrame is set when no recorder handles existed at construction.
        /// </summary>
        bool retryProfilerOnFirstFrame, disposed;
        readonly Anomaly[] anomalies = new Anomaly[Capacity];
        int anomalyCount, droppedAnomalies, intervalCount;
        int gc0, gc1, gc2;
        /// <summary>
        /// A zero inputTicks or simulationTicks means that stage has not ended since the last
        /// BeginFrame.
        /// </summary>
        long beginTicks, inputTicks, simulationTicks;
        bool hasPreviousFrame, focused, menuVisible;
        MatchPhase phase;
        /// <summary>
        /// beginToLateUpdateMs is -1 until EndLateUpdate runs, so the next interval can tell that
        /// no split exists.
        /// </summary>
        float inputMs, simulationMs, presentationMs, updateMs, beginToLateUpdateMs = -1f;
        float maxBeginToLateUpdateMs, maxAfterLateUpdateMs;
        float maxWallIntervalMs, maxUnityIntervalMs, maxInputMs, maxSimulationMs, maxPresentationMs, maxUpdateMs;

        /// <summary>
        /// For example, 250,000 ticks at 10,000,000 Hz gives 25 ms.
        /// </summary>
        static float Duration(long start, long end) { return (float)((end - start) * MillisecondsPerTick); }

        public QaFrameDiagnostics(bool collectProfiler = false)
        {
            profilerEnabled = collectProfiler;
            if (!collectProfiler) return;
            // If no handles are available yet, initialization is tried once more on the first
            // BeginFrame.
            retryProfilerOnFirstFrame = !InitializeProfilers();
        }

        /// <summary>
        /// Returns false, with markers left null and every request listed as unavailable, when no
        /// handles exist. Otherwise markers is non-null but may be empty, and each request that
        /// matched nothing is listed as unavailable.
        /// </summary>
        bool InitializeProfilers()
        {
            var handles = new List<ProfilerRecorderHandle>();
            ProfilerRecorderHandle.GetAvailable(handles);
            if (handles.Count == 0)
            {
                unavailableProfilerMarkers = new string[RequestedMarkers.Length + 2];
                Array.Copy(RequestedMarkers, unavailableProfilerMarkers, RequestedMarkers.Length);
                unavailableProfilerMarkers[RequestedMarkers.Length] = "Input.*";
                unavailableProfilerMarkers[RequestedMarkers.Length + 1] = "Gfx.*";
                return false;
            }
            var selected = new List<Marker>(MaxProfilerMarkers);
            var unavailable = new List<string>();
            for (var request = 0; request < RequestedMarkers.Length; ++request)
                if (!AddAvailable(handles, selected, RequestedMarkers[request], false)) unavailable.Add(RequestedMarkers[request]);
            if (!AddAvailable(handles, selected, "Input.", true)) unavailable.Add("Input.*");
            if (!AddAvailable(handles, selected, "Gfx.", true)) unavailable.Add("Gfx.*");
            markers = selected.ToArray();
            unavailableProfilerMarkers = unavailable.ToArray();
            return true;
        }

        /// <summary>
        /// Scans every handle and accepts names that match exactly, or by ordinal prefix, with
        /// nanosecond time units. A match counts as found when a recorder starts or the same name
        /// and category is already selected. A match skipped because the cap is reached, or whose
        /// recorder is not running, does not count.
        /// </summary>
        static bool AddAvailable(List<ProfilerRecorderHandle> available, List<Marker> selected, string name, bool prefix)
        {
            var found = false;
            for (var i = 0; i < available.Count; ++i)
            {
                var description = ProfilerRecorderHandle.GetDescription(available[i]);
                if (!(prefix ? description.Name.StartsWith(name, StringComparison.Ordinal) : description.Name == name) ||
                    description.UnitType != ProfilerMarkerDataUnit.TimeNanoseconds) continue;
                var duplicate = false;
                for (var j = 0; j < selected.Count; ++j)
                {
                    if (selected[j].name != description.Name || selected[j].category != description.Category.ToString()) continue;
                    duplicate = true; break;
                }
                if (duplicate) { found = true; continue; }
                if (selected.Count >= MaxProfilerMarkers) continue;
                // Capacity 1 keeps only the latest sample.
                var recorder = ProfilerRecorder.StartNew(description.Category, description.Name, 1, ProfilerRecorderOptions.Default);
                if (!recorder.IsRunning) { recorder.Dispose(); continue; }
                found = true;
                selected.Add(new Marker { name = description.Name, category = description.Category.ToString(), unit = description.UnitType.ToString(), recorder = recorder });
            }
            return found;
        }

        /// <summary>
        /// Converts each recorder's LastValue from nanoseconds to milliseconds, so 2,500,000 ns
        /// becomes 2.5 ms. Recorders with no samples are skipped, so sampledFrames counts only
        /// frames that had data.
        /// </summary>
        void SampleProfilers()
        {
            if (markers == null) return;
            for (var i = 0; i < markers.Length; ++i)
            {
                var marker = markers[i];
                if (marker.recorder.Count == 0) continue;
                marker.latestMs = (float)(marker.recorder.LastValue * 0.000001);
                ++marker.sampledFrames;
                if (marker.latestMs > marker.maximumMs) marker.maximumMs = marker.latestMs;
            }
        }

        /// <summary>
        /// Expects the caller's own interval and state for the new frame. The first call only sets
        /// a baseline; later calls first score the interval since the previous call, then reset
        /// per-frame state.
        /// </summary>
        public void BeginFrame(float elapsedSeconds, float unityIntervalMs, bool currentFocused, MatchPhase currentPhase, bool currentMenuVisible)
        {
            if (retryProfilerOnFirstFrame) { retryProfilerOnFirstFrame = false; InitializeProfilers(); }
            var begin = Stopwatch.GetTimestamp();
            var c0 = GC.CollectionCount(0);
            var c1 = GC.CollectionCount(1);
            var c2 = GC.CollectionCount(2);
            SampleProfilers();
            if (hasPreviousFrame)
            {
                var interval = Duration(beginTicks, begin);
                // For example, an interval of 30 ms and a beginToLateUpdateMs of 22 gives 8 ms,
                // clamped at 0. A value of -1 is kept when EndLateUpdate did not run last frame.
                var afterLateUpdate = beginToLateUpdateMs < 0f ? -1f : Mathf.Max(0f, interval - beginToLateUpdateMs);
                ++intervalCount;
                if (interval > maxWallIntervalMs) maxWallIntervalMs = interval;
                if (unityIntervalMs > maxUnityIntervalMs) maxUnityIntervalMs = unityIntervalMs;
                if (afterLateUpdate > maxAfterLateUpdateMs) maxAfterLateUpdateMs = afterLateUpdate;
                if (interval > SlowMs || unityIntervalMs > SlowMs)
                {
                    if (anomalyCount < Capacity)
                    {
                        // Copies each marker's latest reading, or -1 if it has never sampled.
                        var samples = markers == null ? null : new float[markers.Length];
                        if (samples != null)
                            for (var i = 0; i < markers.Length; ++i) samples[i] = markers[i].sampledFrames == 0 ? -1f : markers[i].latestMs;
                        anomalies[anomalyCount++] = new Anomaly
                        {
                            elapsedSeconds = elapsedSeconds, wallIntervalMs = interval, unityIntervalMs = unityIntervalMs,
                            inputMs = inputMs, simulationMs = simulationMs, presentationMs = presentationMs, updateMs = updateMs,
                            beginToLateUpdateMs = beginToLateUpdateMs, afterLateUpdateMs = afterLateUpdate,
                            focused = focused, phase = phase, menuVisible = menuVisible,
                            gc0 = c0 - gc0, gc1 = c1 - gc1, gc2 = c2 - gc2,
                            managedHeapBytes = GC.GetTotalMemory(false),
                            profilerSampleMs = samples
                        };
                    }
                    else ++droppedAnomalies;
                }
            }
            // Reset only after the snapshot above, because the snapshot reads the previous frame's
            // values.
            beginTicks = begin;
            beginToLateUpdateMs = -1f;
            inputTicks = simulationTicks = 0L;
            inputMs = simulationMs = presentationMs = updateMs = 0f;
            focused = currentFocused;
            phase = currentPhase;
            menuVisible = currentMenuVisible;
            gc0 = c0; gc1 = c1; gc2 = c2;
            hasPreviousFrame = true;
        }
        /// <summary>
        /// Measured from this frame's begin tick; inputTicks becomes the start of the simulation
        /// stage.
        /// </summary>
        public void EndInput()
        {
            inputTicks = Stopwatch.GetTimestamp();
            inputMs = Duration(beginTicks, inputTicks);
            if (inputMs > maxInputMs) maxInputMs = inputMs;
        }
        /// <summary>
        /// The timestamp is stored even without EndInput so that presentation can still chain from
        /// it. The duration is only computed once input has ended.
        /// </summary>
        public void EndSimulation()
        {
            simulationTicks = Stopwatch.GetTimestamp();
            if (inputTicks == 0L) return;
            simulationMs = Duration(inputTicks, simulationTicks);
            if (simulationMs > maxSimulationMs) maxSimulationMs = simulationMs;
        }
        /// <summary>
        /// Skipped unless EndSimulation ran since the last BeginFrame.
        /// </summary>
        public void EndPresentation()
        {
            if (simulationTicks == 0L) return;
            presentationMs = Duration(simulationTicks, Stopwatch.GetTimestamp());
            if (presentationMs > maxPresentationMs) maxPresentationMs = presentationMs;
        }
        /// <summary>
        /// Whole-update duration from the begin tick, independent of the intermediate stages.
        /// </summary>
        public void EndFrame()
        {
            updateMs = Duration(beginTicks, Stopwatch.GetTimestamp());
            if (updateMs > maxUpdateMs) maxUpdateMs = updateMs;
        }
        /// <summary>
        /// Ignored before the first BeginFrame. The next BeginFrame uses this value to split its
        /// interval.
        /// </summary>
        public void EndLateUpdate()
        {
            if (!hasPreviousFrame) return;
            beginToLateUpdateMs = Duration(beginTicks, Stopwatch.GetTimestamp());
            if (beginToLateUpdateMs > maxBeginToLateUpdateMs) maxBeginToLateUpdateMs = beginToLateUpdateMs;
        }
        /// <summary>
        /// Stores only the filled anomaly slots. profilerAvailability is derived as follows:
        /// disabled if not enabled; "no handles available" if markers is null; "no attachable
        /// markers" if the array is empty; otherwise recording.
        /// </summary>
        public void Save(string directory)
        {
            var saved = new Anomaly[anomalyCount];
            Array.Copy(anomalies, saved, anomalyCount);
            ProfilerMetric[] metrics = markers == null ? null : new ProfilerMetric[markers.Length];
            if (metrics != null)
                for (var i = 0; i < markers.Length; ++i)
                    metrics[i] = new ProfilerMetric { name = markers[i].name, category = markers[i].category, unit = markers[i].unit,
                        maximumMs = markers[i].maximumMs, sampledFrames = markers[i].sampledFrames };
            var report = new Report
            {
                intervalCount = intervalCount, anomalyCount = anomalyCount, droppedAnomalies = droppedAnomalies,
                maxWallIntervalMs = maxWallIntervalMs, maxUnityIntervalMs = maxUnityIntervalMs,
                maxInputMs = maxInputMs, maxSimulationMs = maxSimulationMs, maxPresentationMs = maxPresentationMs,
                maxUpdateMs = maxUpdateMs, maxBeginToLateUpdateMs = maxBeginToLateUpdateMs,
                maxAfterLateUpdateMs = maxAfterLateUpdateMs, profilerEnabled = profilerEnabled,
                profilerAvailability = !profilerEnabled ? "disabled" : markers == null ? "no handles available" :
                    markers.Length == 0 ? "no requested time markers attachable" : "recording",
                unavailableProfilerMarkers = unavailableProfilerMarkers, profilerMetrics = metrics,
                anomalies = saved
            };
            // Recorders are disposed in the finally block even if creating the directory or
            // writing the file throws.
            try
            {
                Directory.CreateDirectory(directory);
                File.WriteAllText(Path.Combine(directory, "qa-frame-diagnostics.json"), JsonUtility.ToJson(report, true));
            }
            finally { Dispose(); }
        }
        /// <summary>
        /// The disposed flag prevents a second release; nothing happens when no markers were
        /// created.
        /// </summary>
        public void Dispose()
        {
            if (disposed || markers == null) return;
            disposed = true;
            for (var i = 0; i < markers.Length; ++i) markers[i].recorder.Dispose();
        }
    }
}
