// Stand-in for Unity's engine services (engine not available here): Time, Debug, Input, Screen, Application, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// All three clocks read the same runner time with no time scale, unlike Unity, where they
        /// can differ.
        /// </summary>
        public static float time { get { return (float)Runner.Now; } }
        public static float unscaledTime { get { return (float)Runner.Now; } }
        public static float realtimeSinceStartup { get { return (float)Runner.Now; } }
        public static float deltaTime { get { return Runner.CurrentPhase == Runner.Phase.Fixed ? fixedDeltaTime : Runner.FrameTime; } }
        /// <summary>
        /// This is fixed at 0.02 with no setter, while Unity lets the fixed step be changed.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static int frameCount { get { return (int)Runner.FrameCount; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Out.WriteLine("ERROR: " + message);
        }

        public static void LogException(Exception exception)
        {
            LogError(exception);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32
    }

    /// <summary>Mouse and keys as fed by the host through Runner.SetMouse / Runner.PressKey.</summary>
    public static class Input
    {
        internal static Vector3 pendingPosition;
        internal static bool pendingPressed;
        internal static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static Vector3 position;
        static bool pressed;
        static bool down;
        static bool up;

        public static bool multiTouchEnabled = true;
        public static Vector3 mousePosition { get { return position; } }

        /// <summary>
        /// Only button 0 is ever tracked, so every other button gives false.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && pressed; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }

        internal static void NextFrame()
        {
            position = pendingPosition;
            down = pendingPressed && !pressed;
            up = !pendingPressed && pressed;
            pressed = pendingPressed;
            keysUp.Clear();
            keysUp.UnionWith(pendingKeys);
            pendingKeys.Clear();
        }

        internal static void Clear()
        {
            pendingPosition = position = Vector3.zero;
            pendingPressed = pressed = down = up = false;
            pendingKeys.Clear();
            keysUp.Clear();
            multiTouchEnabled = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The width, height and dpi are fixed, whatever the device.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 420f; } }
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "lineandwater");

        public static string identifier = "com.norvovex.lineandwater";
        public static string productName = "Line and Water";
        public static string version = "1.0";
        public static int targetFrameRate = -1;

        /// <summary>Folder of the saves; the host and tests set it.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
        }
    }

    /// <summary>In-memory preferences (cleared by Runner.Reset).</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();

        public static void SetString(string key, string value) { values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out string value) ? value : defaultValue; }
        public static void DeleteAll() { values.Clear(); }
        /// <summary>
        /// Save does nothing because values live only in memory, unlike Unity, which writes them to
        /// disk.
        /// </summary>
        public static void Save() { }
    }
}
