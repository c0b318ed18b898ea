// Stand-in for the engine (not the engine): audio. Only what the game calls.
// There is no sound device: sources keep their play state and time, and the mix is silence.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int lengthSamples, frequency;
        AudioClip() { }
        // Made by Resources from a WAV file's header.
        internal static AudioClip Create(string name, int lengthSamples, int channels, int frequency)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create '" + name + "': samples, channels and rate must all be above 0");
            return new AudioClip { name = name, lengthSamples = lengthSamples, frequency = frequency };
        }
        public float length => (float)lengthSamples / frequency;
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> playing = new List<AudioSource>();
        float volumeValue = 1f, pitchValue = 1f, panValue, blendValue, position;
        bool isOn;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get => volumeValue; set => volumeValue = Math.Clamp(value, 0f, 1f); }
        public float pitch { get => pitchValue; set => pitchValue = Math.Clamp(value, -3f, 3f); }
        public float panStereo { get => panValue; set => panValue = Math.Clamp(value, -1f, 1f); }
        public float spatialBlend { get => blendValue; set => blendValue = Math.Clamp(value, 0f, 1f); }
        public bool isPlaying => isOn && clip != null;
        public float time => isOn ? position : 0f;

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("AudioSource.Play on '" + name + "': the source is switched off or its object inactive, so it stays silent"); return; }
            if (clip == null) return;
            position = 0f;
            if (!isOn) { isOn = true; playing.Add(this); }
        }
        public void Stop() { isOn = false; position = 0f; }

        // Audio runs on its own clock, so game time scale does not touch it.
        internal static void Advance(float seconds)
        {
            for (int i = playing.Count - 1; i >= 0; i--)
            {
                AudioSource s = playing[i];
                if (s == null || !s.isOn || s.clip == null || !s.isActiveAndEnabled) { if (s != null) s.Stop(); playing.RemoveAt(i); continue; }
                float length = s.clip.length;
                // Playback here always moves forward, by the absolute pitch. In Unity a negative
                // pitch plays the clip backwards.
                s.position += seconds * Math.Abs(s.pitchValue);
                if (s.position < length) continue;
                if (s.loop) s.position %= length;
                else { s.Stop(); playing.RemoveAt(i); }
            }
        }
        internal static void Clear() => playing.Clear();
    }

    public sealed class AudioListener : Behaviour
    {
        const int BlockFrames = 1024, Channels = 2;
        static readonly Dictionary<Type, MethodInfo> filterMethods = new Dictionary<Type, MethodInfo>();
        static AudioListener current;
        static double pendingFrames;
        static float[] block;

        // The mix (silence: no clip here holds sound) reaches OnAudioFilterRead of the scripts beside
        // the active listener, in blocks of BlockFrames stereo frames as the output clock passes them.
        internal static void Mix(float seconds)
        {
            // Filters run here on the main thread after LateUpdate, always with two channels and
            // 1024-frame blocks. Unity calls OnAudioFilterRead on its audio thread with the
            // output's own channel count and buffer size.
            pendingFrames += seconds * AudioSettings.outputSampleRate;
            if (pendingFrames < BlockFrames) return;
            if (current == null || !current.isActiveAndEnabled) current = Object.FindFirstObjectByType<AudioListener>();
            // Only scripts on the listener's object get the call here. Unity also calls
            // OnAudioFilterRead on scripts beside each playing AudioSource.
            MonoBehaviour[] scripts = current != null && current.isActiveAndEnabled ? current.GetComponents<MonoBehaviour>() : Array.Empty<MonoBehaviour>();
            for (; pendingFrames >= BlockFrames; pendingFrames -= BlockFrames)
                foreach (MonoBehaviour m in scripts)
                {
                    MethodInfo filter = Filter(m.GetType());
                    if (filter == null || m == null || !m.isActiveAndEnabled) continue;
                    block ??= new float[BlockFrames * Channels];
                    Array.Clear(block);
                    try { filter.Invoke(m, new object[] { block, Channels }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
        }
        static MethodInfo Filter(Type type)
        {
            if (!filterMethods.TryGetValue(type, out MethodInfo method))
                filterMethods[type] = method = type.GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(float[]), typeof(int) }, null);
            return method;
        }
        internal static void Clear() { pendingFrames = 0; current = null; }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// This is fixed at 48000 here, whereas Unity reports the rate of the actual output device.
        /// </summary>
        public static int outputSampleRate => 48000;
    }
}
