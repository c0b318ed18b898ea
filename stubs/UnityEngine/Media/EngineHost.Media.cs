// Stand-in for the engine (not the engine): the frame loop's media step. Only what the game calls.
using Unity.Profiling;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // After LateUpdate, as the engine's audio update: sources move on by the frame's real time,
        // the listener's mix reaches the filters, and the profiler closes the frame.
        static partial void AfterLateUpdateMedia()
        {
            AudioSource.Advance(Time.unscaledDeltaTime);
            AudioListener.Mix(Time.unscaledDeltaTime);
            ProfilerRecorder.EndFrame();
        }
        static partial void ResetMedia() { AudioSource.Clear(); AudioListener.Clear(); ProfilerRecorder.Clear(); }
    }
}
