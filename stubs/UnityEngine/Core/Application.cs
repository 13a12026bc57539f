// Stand-in for UnityEngine.Time, Application and Debug: the simulated clock that Engine advances, the player's
// paths/version/quit, and logging to the console and Application.logMessageReceived.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_UnscaledTime, s_Realtime;
        static float s_Delta, s_UnscaledDelta, s_TimeScale = 1;
        internal static bool s_InFixed;
        /// <summary>Waits end this close to their time (float steps add up a little short).</summary>
        internal const double Tolerance = 1e-5;
        public static bool inFixedTimeStep => s_InFixed;
        public static float time => (float)s_Time;
        public static double timeAsDouble => s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        /// <summary>
        /// Same as the scaled deltaTime, with no smoothing, unlike Unity, which smooths it over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime => s_Delta;
        /// <summary>The simulated clock's sum of frame times, or the wall clock while Engine.RunRealTime runs.</summary>
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;
        public static double realtimeSinceStartupAsDouble => s_Wall != null ? s_WallOffset + s_Wall.Elapsed.TotalSeconds : s_Realtime;
        internal static Stopwatch s_Wall;
        internal static double s_WallOffset;
        public static float timeSinceLevelLoad => (float)(s_Time - SceneManagement.SceneManager.s_LoadTime);
        /// <summary>
        /// Follows the frame clock here; in Unity it is the time of the last fixed step, which can
        /// lag behind Time.time.
        /// </summary>
        public static float fixedTime => (float)s_Time;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0, value); }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3;

        internal static void Advance(float dt)
        {
            frameCount++;
            s_UnscaledDelta = dt;
            s_Delta = dt * s_TimeScale;
            s_Time += s_Delta;
            s_UnscaledTime += dt;
            s_Realtime += dt;
        }
        internal static void SetRealtime(double t) => s_Realtime = t;
        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_Realtime = 0;
            s_Wall = null;
            s_Delta = s_UnscaledDelta = 0;
            s_TimeScale = 1;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, GameCoreXboxOne = 37, PS5 = 38
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static bool s_QuitRequested;
        internal static int s_ExitCode;

        /// <summary>Settable by the host and tests (tests use a temp folder).</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string temporaryCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "Game");
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "";
        public static string identifier { get; set; } = "";
        public static string unityVersion => "2021.3.0f1";
        public static RuntimePlatform platform { get; set; } =
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Fixed values here: isEditor is always false and isPlaying always true, whereas Unity
        /// reports true for isEditor inside the editor and false for isPlaying in edit mode.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isConsolePlatform => platform == RuntimePlatform.PS4 || platform == RuntimePlatform.PS5 || platform == RuntimePlatform.XboxOne || platform == RuntimePlatform.Switch;
        public static bool isFocused { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        /// <summary>Asks the loop to end the player at the end of this frame (Engine.RunRealTime then returns the code).</summary>
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode) { s_QuitRequested = true; s_ExitCode = exitCode; }
        /// <summary>
        /// Only logs the URL, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        internal static void RaiseQuitting() { try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
        internal static void Reset()
        {
            s_QuitRequested = false; s_ExitCode = 0;
            isFocused = true; targetFrameRate = -1; runInBackground = false;
            logMessageReceived = null; logMessageReceivedThreaded = null; quitting = null;
        }
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        [ThreadStatic] static bool t_InHandler;
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is dropped here, as in every overload that takes one; Unity uses it
        /// to point at the object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// DrawLine and Break do nothing here; in Unity they draw in the Scene view and pause the
        /// editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
        public static void Break() { }

        static void Write(LogType type, object message) =>
            Write(type, message?.ToString() ?? "Null", type == LogType.Log ? "" : new StackTrace(2, true).ToString(), null);

        static void Write(LogType type, string text, string stackTrace, string full)
        {
            lock (s_Lock)
            {
                if (type == LogType.Log) Console.Out.WriteLine(text);
                else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + (full ?? text));
            }
            if (t_InHandler) return;
            t_InHandler = true;
            try { Application.RaiseLog(text, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
            finally { t_InHandler = false; }
        }
    }
}
