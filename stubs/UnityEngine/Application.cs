// Stand-in for the Unity engine: Application (a Linux player build, or the editor when Host.RunAsEditor; Quit ends Host's frame loop) and RuntimePlatform.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        public static bool isEditor => Host.RunAsEditor;
        public static bool isPlaying => true;
        public static bool isFocused { get; private set; } = true;
        internal static void SetFocus(bool focused) { isFocused = focused; focusChanged?.Invoke(focused); }
        public static RuntimePlatform platform => Host.RunAsEditor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// These four are fixed strings here; Unity reads them from the build's settings.
        /// </summary>
        public static string version => "1.0";
        public static string productName => "LORREDOR Display 3D";
        public static string companyName => "LORREDOR";
        public static string unityVersion => "2022.3.0f1";
        public static string absoluteURL => "";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        static string Root => Path.Combine(Path.GetTempPath(), "lorredor-player");
        static string Dir(string path) { Directory.CreateDirectory(path); return path; }
        /// <summary>
        /// Taken from LORREDOR_PERSISTENT_PATH, or else a folder under the system temp path, and
        /// created on each read; Unity derives it from the company and product names.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("LORREDOR_PERSISTENT_PATH");
                return Dir(string.IsNullOrEmpty(env) ? Path.Combine(Root, "persistent") : env);
            }
        }
        public static string dataPath => Dir(Path.Combine(AppContext.BaseDirectory, "Data"));   // the player's data folder, beside the program
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => Dir(Path.Combine(Root, "cache"));

        /// <summary>
        /// Only records the URL; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Host.OpenedURLs.Add(url);
        public static void ExternalCall(string functionName, params object[] args) { }

        static bool s_inQuit, s_cancelQuit;
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (s_inQuit || Host.QuitRequested) return;
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            s_inQuit = true; s_cancelQuit = false;
            try { Host.SendToAll("OnApplicationQuit"); }
            finally { s_inQuit = false; }
            if (s_cancelQuit) return;
            Host.ExitCode = exitCode;
            Host.QuitRequested = true;
            PlayerPrefs.Save();
            quitting?.Invoke();
        }
        public static void CancelQuit() => s_cancelQuit = true;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            Raise(logMessageReceivedThreaded, condition, stackTrace, type);
            Raise(logMessageReceived, condition, stackTrace, type);
        }
        static void Raise(LogCallback handler, string condition, string stackTrace, LogType type)
        {
            if (handler == null) return;
            try { handler(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
        }

        internal static void ResetState()
        {
            logMessageReceived = null; logMessageReceivedThreaded = null;
            quitting = null; wantsToQuit = null; focusChanged = null; isFocused = true;
            s_inQuit = false; s_cancelQuit = false;
        }
    }
}
