// Stand-in for the player's device side of UnityEngine: Screen, Input (keys set by the host or tests through the
// stand-in's own Input.SetKey/SetButton/SetMouseButton/Type), KeyCode, Cursor, SystemInfo, Display, QualitySettings, GUIUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        /// <summary>
        /// Three fixed resolutions here, all at 60 Hz; Unity lists the modes the display actually
        /// supports.
        /// </summary>
        static readonly Resolution[] s_Resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        /// <summary>Settable by the host and tests (default 1920x1080).</summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        /// <summary>
        /// Fixed at 96 in this stub; Unity reports the device's DPI, or 0 when it cannot be
        /// determined.
        /// </summary>
        public static float dpi => 96;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution[] resolutions => (Resolution[])s_Resolutions.Clone();
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static int sleepTimeout { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        /// <summary>
        /// The preferred refresh rate is ignored here, and currentResolution always reports 60;
        /// Unity passes the rate on to the display.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            // Applied at once in this stub; in Unity, Screen.width and Screen.height change only
            // after the current frame ends.
            Screen.width = width; Screen.height = height; fullScreenMode = mode;
        }
        internal static void Reset() { width = 1920; height = 1080; fullScreenMode = FullScreenMode.FullScreenWindow; }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        internal static void Reset() { visible = true; lockState = CursorLockMode.None; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma,
        Minus, Period, Slash, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon, Semicolon, Less, Equals, Greater, Question, At,
        LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket, Pipe, RightCurlyBracket, Tilde, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
        JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
        JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
    }

    /// <summary>Input whose state the host or a test sets (Input.SetKey and the like, the stand-in's own); "down" and
    /// "up" are seen for the one frame after the change (a press and release between two frames still counts as down).</summary>
    public static class Input
    {
        sealed class States<T>
        {
            readonly HashSet<T> held = new HashSet<T>(), before = new HashSet<T>(), pressed = new HashSet<T>();
            HashSet<T> down = new HashSet<T>(), up = new HashSet<T>();
            public void Set(T k, bool on) { if (on) { held.Add(k); pressed.Add(k); } else held.Remove(k); }
            public void NewFrame()
            {
                down = new HashSet<T>(pressed.Where(k => !before.Contains(k)));
                up = new HashSet<T>(before.Where(k => !held.Contains(k)));
                before.Clear(); before.UnionWith(held); pressed.Clear();
            }
            public bool Held(T k) => held.Contains(k) || down.Contains(k);
            public bool Down(T k) => down.Contains(k);
            public bool Up(T k) => up.Contains(k);
            public bool AnyHeld => held.Count > 0 || down.Count > 0;
            public bool AnyDown => down.Count > 0;
            public void Clear() { held.Clear(); before.Clear(); pressed.Clear(); down.Clear(); up.Clear(); }
        }
        static readonly States<KeyCode> s_Keys = new States<KeyCode>();
        static readonly States<string> s_Buttons = new States<string>();
        static readonly States<int> s_Mouse = new States<int>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static void SetKey(KeyCode key, bool pressed) => s_Keys.Set(key, pressed);
        /// <summary>Stand-in's own: a key struck (down in the next frame) with the character it types, if any
        /// ('\b' Backspace, '\n' Return), which that frame's inputString holds.</summary>
        public static void Type(KeyCode key, char character = '\0')
        {
            s_Keys.Set(key, true); s_Keys.Set(key, false);
            if (character != '\0') s_Typed += character;
        }
        /// <summary>Stand-in's own: the key of a character struck (ASCII keys are the lower-case character's code).</summary>
        public static void Type(char character) =>
            Type(character == '\n' ? KeyCode.Return : character < 128 ? (KeyCode)char.ToLowerInvariant(character) : KeyCode.None, character);
        public static void SetButton(string buttonName, bool pressed) => s_Buttons.Set(buttonName, pressed);
        public static void SetMouseButton(int button, bool pressed) => s_Mouse.Set(button, pressed);
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

        public static bool GetKey(KeyCode key) => s_Keys.Held(key);
        public static bool GetKeyDown(KeyCode key) => s_Keys.Down(key);
        public static bool GetKeyUp(KeyCode key) => s_Keys.Up(key);
        public static bool GetKey(string name) => GetKey(Parse(name));
        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
        public static bool GetKeyUp(string name) => GetKeyUp(Parse(name));
        /// <summary>
        /// A button name never set reads false here; Unity throws an ArgumentException for a button
        /// not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) => s_Buttons.Held(buttonName);
        public static bool GetButtonDown(string buttonName) => s_Buttons.Down(buttonName);
        public static bool GetButtonUp(string buttonName) => s_Buttons.Up(buttonName);
        public static bool GetMouseButton(int button) => s_Mouse.Held(button);
        public static bool GetMouseButtonDown(int button) => s_Mouse.Down(button);
        public static bool GetMouseButtonUp(int button) => s_Mouse.Up(button);
        /// <summary>
        /// An axis never set reads 0 here, where Unity throws an ArgumentException for an axis not
        /// set up. The value comes back exactly as set, with no smoothing, so GetAxis and
        /// GetAxisRaw agree; in Unity only GetAxisRaw skips the smoothing.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out var v) ? v : 0;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static bool anyKey => s_Keys.AnyHeld || s_Mouse.AnyHeld || s_Buttons.AnyHeld;
        public static bool anyKeyDown => s_Keys.AnyDown || s_Mouse.AnyDown || s_Buttons.AnyDown;
        /// <summary>Settable by the host and tests.</summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        static string s_Typed = "";
        public static string inputString { get; private set; } = "";
        /// <summary>
        /// Touches are never reported here, and mousePresent is always true, whatever the device.
        /// </summary>
        public static int touchCount => 0;
        public static bool mousePresent => true;
        /// <summary>
        /// No joysticks are ever listed in this stub.
        /// </summary>
        public static string[] GetJoystickNames() => new string[0];

        static KeyCode Parse(string name)
        {
            var n = name.Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
            if (n == "enter") return KeyCode.Return;
            if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
            return Enum.TryParse(n, true, out KeyCode k) ? k : throw new ArgumentException($"Input Key named: {name} is unknown");
        }
        internal static void NewFrame() { s_Keys.NewFrame(); s_Buttons.NewFrame(); s_Mouse.NewFrame(); inputString = s_Typed; s_Typed = ""; }
        internal static void Reset() { s_Typed = inputString = ""; s_Keys.Clear(); s_Buttons.Clear(); s_Mouse.Clear(); s_Axes.Clear(); mousePosition = Vector3.zero; }
    }

    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static OperatingSystemFamily operatingSystemFamily =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OperatingSystemFamily.Windows :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Linux;
        /// <summary>No graphics device here (as a Unity player run in batch mode reports).</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => RuntimeInformation.OSArchitecture.ToString();
        /// <summary>
        /// Always Desktop in this stub, whatever the machine.
        /// </summary>
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName))).ToLowerInvariant();
        /// <summary>
        /// Taken from the memory the .NET garbage collector may use, in megabytes, rather than the
        /// physical RAM that Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public static Display[] displays { get; } = { main };
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
        /// <summary>
        /// Does nothing in this stub; in Unity it activates an additional display.
        /// </summary>
        public void Activate() { }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        static int s_Level = 2;
        /// <summary>
        /// Always these three levels here; Unity reads them from the project's quality settings.
        /// SetQualityLevel also ignores applyExpensiveChanges, which Unity uses to decide whether
        /// costly changes such as anti-aliasing are applied.
        /// </summary>
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = Math.Clamp(index, 0, 2);
    }

    public static class GUIUtility
    {
        /// <summary>Kept in memory (no system clipboard here).</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
