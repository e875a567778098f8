// Stand-in for the engine's platform services: Debug, Application, Input (set by the start program for one frame),
// Screen, Cursor, Camera and PlayerPrefs (kept in a plain file; KINECTRIS_PLAYERPREFS points it at another file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogError(object message) => EngineLoop.Log("Error: " + message);
        public static void LogException(Exception exception) => EngineLoop.Log("Exception: " + exception);
    }

    public static class Application
    {
        public static void Quit() => EngineLoop.QuitRequested = true;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly bool[] buttonsDown = new bool[3], buttonsUp = new bool[3];

        /// <summary>
        /// This is settable here so the start program can place the pointer; in Unity,
        /// Input.mousePosition is read-only and reports the real pointer.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => buttonsUp[button];

        /// <summary>Start program: the key is pressed in the next frame only.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        /// <summary>Start program: the mouse button goes down (or up) in the next frame only.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (down) buttonsDown[button] = true; else buttonsUp[button] = true;
        }
        /// <summary>Clears the one-frame input after a frame has run.</summary>
        internal static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(buttonsDown);
            Array.Clear(buttonsUp);
            mouseScrollDelta = Vector2.zero;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and Screen.height are read-only and give the real window size; this
        /// stub lets them be set and starts them at 1920 by 1080.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        /// <summary>The pointer is not drawn here; the cursor's look has nothing to change.</summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    /// <summary>An orthographic camera: the screen's height spans twice orthographicSize world units.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            // Unity reads the input z as a distance in front of the camera and applies the
            // camera's rotation; this stub ignores rotation and passes z through unchanged, in
            // both directions.
            return new Vector3(transform.position.x + (p.x - Screen.width / 2f) * unitsPerPixel, transform.position.y + (p.y - Screen.height / 2f) * unitsPerPixel, p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            return new Vector3(Screen.width / 2f + (p.x - transform.position.x) * pixelsPerUnit, Screen.height / 2f + (p.y - transform.position.y) * pixelsPerUnit, p.z);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string FilePath => Environment.GetEnvironmentVariable("KINECTRIS_PLAYERPREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Kinectris", "playerprefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        /// <summary>
        /// Unity keeps set values in memory until Save or a normal quit; this stub rewrites the
        /// whole file on every SetInt and SetFloat.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); Save(); }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "=" + kv.Value));
        }
    }
}
