// Stand-in for the engine (not the engine): profiler recorders. Only what the game calls.
// The stand-in offers the counters it can measure: "Main Thread" (wall time of each frame) and
// "GC.Collect" (the runtime's GC pause time in each frame). Every other name records nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Unity.Profiling.LowLevel.Unsafe;

namespace Unity.Profiling
{
    public enum ProfilerMarkerDataUnit { TimeNanoseconds }

    public enum ProfilerRecorderOptions { Default }

    public readonly struct ProfilerCategory
    {
        readonly string name;
        internal ProfilerCategory(string name) { this.name = name; }
        public override string ToString() => name;
    }

    public struct ProfilerRecorder : IDisposable
    {
        internal sealed class Recording { public int stat, capacity, count; public long last; }
        static readonly List<Recording> running = new List<Recording>();
        static long lastFrameTicks;
        static TimeSpan lastPause;
        Recording recording;

        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default)
        {
            var r = new Recording { stat = Array.IndexOf(ProfilerRecorderHandle.Names, statName), capacity = Math.Max(1, capacity) };
            running.Add(r);
            return new ProfilerRecorder { recording = r };
        }
        public bool IsRunning => recording != null && running.Contains(recording);
        public int Count => recording?.count ?? 0;
        public long LastValue => recording?.last ?? 0;
        public void Dispose() { if (recording != null) running.Remove(recording); }

        // Called by the frame loop at the end of each frame.
        internal static void EndFrame()
        {
            long now = Stopwatch.GetTimestamp();
            TimeSpan pause = GC.GetTotalPauseDuration();
            long[] values = { lastFrameTicks == 0 ? -1 : (long)((now - lastFrameTicks) * (1e9 / Stopwatch.Frequency)), (pause - lastPause).Ticks * 100 };
            lastFrameTicks = now;
            lastPause = pause;
            foreach (Recording r in running)
            {
                if (r.stat < 0 || values[r.stat] < 0) continue;
                r.last = values[r.stat];
                r.count = Math.Min(r.count + 1, r.capacity);
            }
        }
        internal static void Clear() { running.Clear(); lastFrameTicks = 0; lastPause = GC.GetTotalPauseDuration(); }
    }
}

namespace Unity.Profiling.LowLevel.Unsafe
{
    public readonly struct ProfilerRecorderHandle
    {
        internal static readonly string[] Names = { "Main Thread", "GC.Collect" };
        static readonly string[] Categories = { "Internal", "GC" };
        readonly int index;
        ProfilerRecorderHandle(int index) { this.index = index; }
        public static void GetAvailable(List<ProfilerRecorderHandle> outRecorderHandleList)
        {
            outRecorderHandleList.Clear();
            for (int i = 0; i < Names.Length; i++) outRecorderHandleList.Add(new ProfilerRecorderHandle(i));
        }
        public static ProfilerRecorderDescription GetDescription(ProfilerRecorderHandle handle) =>
            new ProfilerRecorderDescription(new ProfilerCategory(Categories[handle.index]), Names[handle.index], ProfilerMarkerDataUnit.TimeNanoseconds);
    }

    public readonly struct ProfilerRecorderDescription
    {
        internal ProfilerRecorderDescription(ProfilerCategory category, string name, ProfilerMarkerDataUnit unit) { Category = category; Name = name; UnitType = unit; }
        public ProfilerCategory Category { get; }
        public string Name { get; }
        public ProfilerMarkerDataUnit UnitType { get; }
    }
}
