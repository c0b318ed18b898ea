// Stand-in for the engine (not the engine): Core. Only what the game calls.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        // $XDG_CONFIG_HOME (else ~/.config)/<company>/<product>, read on each call so a run can be isolated.
        public static string persistentDataPath
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                var p = Path.Combine(root, "RalbeLor", "RalbeLor");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath => Path.Combine(Resources.GameDirectory, "RalbeLor_Data");
        public static bool isEditor => false;
        /// <summary>
        /// Always true in this stub, where Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode) => EngineHost.RequestQuit(exitCode);

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            var h = logMessageReceived;
            if (h == null) return;
            foreach (LogCallback d in h.GetInvocationList())
                try { d(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("Exception in logMessageReceived handler: " + e); }
        }
        internal static void Reset() { logMessageReceived = null; runInBackground = false; targetFrameRate = -1; QualitySettings.vSyncCount = 1; }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        // Exceptions from the game's callbacks (the game itself does not call this).
        internal static void LogException(Exception exception)
        {
            var text = exception.GetType().Name + ": " + exception.Message;
            // The host's reflection frames are left out, as the engine's own frames are.
            var lines = (exception.StackTrace ?? "").Split('\n');
            var trace = string.Join("\n", Array.FindAll(lines, l => !l.Contains(" System.Reflection.") && !l.Contains(" InvokeStub_")));
            Console.Error.WriteLine(text + Environment.NewLine + trace);
            Application.Raise(text, trace, LogType.Exception);
        }
        static void Write(object message, LogType type)
        {
            var text = message == null || (message is Object o && !o) ? "null" : message.ToString();
            if (type == LogType.Log) Console.Out.WriteLine(text); else Console.Error.WriteLine(text);
            Application.Raise(text, "", type);
        }
    }

    // The game sets and reports only the windowed mode.
    public enum FullScreenMode { FullScreenWindow }
    public struct RefreshRate { internal uint numerator, denominator; public double value => denominator == 0 ? 0 : (double)numerator / denominator; }
    public struct Resolution { public RefreshRate refreshRateRatio; }

    public static class Screen
    {
        /// <summary>
        /// Always 1920 by 1080 in this stub, where Unity reports the current size of the player
        /// window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        internal static void Reset() => fullScreenMode = FullScreenMode.FullScreenWindow;
    }

    // No GPU on these machines: no device to name.
    public static class SystemInfo
    {
        /// <summary>
        /// A fixed text in this stub, where Unity gives the name of the graphics card in use.
        /// </summary>
        public static string graphicsDeviceName => "none (no GPU here)";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null }
}
