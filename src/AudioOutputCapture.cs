/*
 * Records a fixed-length stereo copy of whatever passes through this component's audio filter
 * callback, then can write it out as a 16-bit PCM WAV file. Begin sizes the buffer, optionally
 * sets a delay, and arms capture. OnAudioFilterRead runs on Unity's audio thread and fills the
 * buffer frame by frame while tracking peak and sum of squares. When the buffer is full it disarms
 * itself and sets the completion flag. Save refuses to write until that flag is set.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace RalbeLor
{
    /// <summary>Captures one already-mixed stereo block before it is sent to the final audio device.</summary>
    public sealed class AudioOutputCapture : MonoBehaviour
    {
        /// <summary>
        /// Interleaved left/right pairs, so frame n sits at indices 2n and 2n+1; length is always
        /// twice the frame capacity.
        /// </summary>
        private float[] samples;
        private int sampleRate;
        /// <summary>
        /// Frames still to be discarded before recording starts; the audio callback counts this
        /// down.
        /// </summary>
        private int skipFrames;
        private int writtenFrames;
        /// <summary>
        /// Kept as ints rather than bools so Volatile can publish them between the main thread and
        /// the audio thread.
        /// </summary>
        private int active;
        private int complete;
        private double sumSquares;
        private float peak;

        public bool IsComplete => Volatile.Read(ref complete) != 0;
        public double RecordedSeconds => (double)Volatile.Read(ref writtenFrames) / sampleRate;
        public float Peak => peak;
        /// <summary>
        /// Averages over both channels, hence writtenFrames * 2 samples; returns 0 before any frame
        /// is written instead of dividing by zero.
        /// </summary>
        public float Rms => writtenFrames != 0 ? (float)Math.Sqrt(sumSquares / (writtenFrames * 2)) : 0f;

        public void Begin(float seconds, float delaySeconds = 0f)
        {
            // Example: seconds 2 at 48000 Hz gives 96000 frames and 192000 floats; a delay of 0.5
            // s skips 24000 frames first.
            sampleRate = AudioSettings.outputSampleRate;
            samples = new float[Mathf.CeilToInt(seconds * sampleRate) * 2];
            skipFrames = Mathf.CeilToInt(delaySeconds * sampleRate);
            writtenFrames = 0;
            sumSquares = 0;
            peak = 0;
            // Completion is cleared before capture is armed, so the audio thread never sees a
            // stale finished state for a new take.
            Volatile.Write(ref complete, 0);
            Volatile.Write(ref active, 1);
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            // Ignores calls before Begin, after completion, and with a non-positive channel count.
            if (Volatile.Read(ref active) == 0 || samples == null || channels < 1) return;
            int available = data.Length / channels;
            int start = 0;
            if (skipFrames > 0)
            {
                // Example: a 1024-frame block with 500 frames left to skip records from frame 500
                // onward (sample offset 500 * channels), so 524 frames remain.
                int skipped = Math.Min(available, skipFrames);
                skipFrames -= skipped;
                available -= skipped;
                if (available == 0) return;
                start = skipped * channels;
            }
            // Clamps the copy so the last block only fills what is left; any surplus frames are
            // dropped.
            int remaining = samples.Length / 2 - writtenFrames;
            int count = Math.Min(available, remaining);
            for (int frame = 0; frame < count; frame++)
            {
                float left = data[start + frame * channels];
                // A mono source is duplicated into both stereo channels; channels beyond the
                // second are ignored.
                float right = channels > 1 ? data[start + frame * channels + 1] : left;
                samples[(writtenFrames + frame) * 2] = left;
                samples[(writtenFrames + frame) * 2 + 1] = right;
                sumSquares += left * left + right * right;
                float framePeak = Mathf.Max(Mathf.Abs(left), Mathf.Abs(right));
                if (framePeak > peak) peak = framePeak;
            }
            writtenFrames += count;
            // A zero-length buffer also completes here on the first callback after the delay,
            // since remaining is 0.
            if (writtenFrames >= samples.Length / 2)
            {
                Volatile.Write(ref active, 0);
                Volatile.Write(ref complete, 1);
            }
        }

        public bool Save(string path)
        {
            // An unfinished or never-started capture yields false and creates no file.
            if (!IsComplete) return false;
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // Each frame is two 16-bit samples, so 4 bytes per frame; 36 is the header size
                // after the RIFF size field up to the data bytes.
                int dataSize = writtenFrames * 4;
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + dataSize);
                writer.Write("WAVE".ToCharArray());
                writer.Write("fmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)2);
                writer.Write(sampleRate);
                writer.Write(sampleRate * 4);
                writer.Write((short)4);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(dataSize);
                // Samples are clamped to [-1, 1], scaled by 32767 and truncated toward zero, so
                // 0.5 becomes 16383.
                for (int index = 0; index < writtenFrames * 2; index++)
                    writer.Write((short)(Mathf.Clamp(samples[index], -1f, 1f) * short.MaxValue));
            }
            return true;
        }
    }
}
