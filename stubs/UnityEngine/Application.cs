// Stand-in for the Unity engine: Time, Application, Debug, Screen, Input, Camera, PlayerPrefs, Resources, assets, settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, fixedNow, unscaled;
        internal static float frameDelta;
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 with no setter, whereas Unity lets scripts set Time.fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float time { get { return (float)now; } }
        public static float timeScale { get; set; } = 1;
        internal static void Reset() { now = fixedNow = unscaled = 0; frameDelta = deltaTime = 0; timeScale = 1; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback logCallbacks;
        public static void RegisterLogCallback(LogCallback handler) { logCallbacks += handler; }

        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; } = -1;
        public static void LoadLevel(string name) { EngineHost.RequestLoad(name); }
        public static AsyncOperation LoadLevelAsync(string name) { return EngineHost.RequestLoad(name); }
        /// <summary>
        /// Only logs the URL, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        /// <summary>
        /// Only raises a flag, whereas the Unity player quits; EngineHost.Step then sends
        /// OnApplicationQuit and saves PlayerPrefs at the end of the next step.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }

        public static string persistentDataPath
        {
            get
            {
                // Unity chooses this folder by platform; here it comes from the
                // UNITY_PERSISTENT_DATA_PATH variable or a folder under the user's home, created
                // on every read.
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".devil-tower");
                Directory.CreateDirectory(p);
                return p;
            }
        }
    }

    public static class Debug
    {
        static bool inCallback;
        // A release player, as the game ships; the server can still switch the game to debug (GameManager).
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Write(LogType.Log, message + "", ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, message + "", ""); }
        public static void LogError(object message) { Write(LogType.Error, message + "", ""); }

        internal static void Write(LogType type, string condition, string stackTrace)
        {
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Exception ? condition + "\n" + stackTrace : condition);
            if (inCallback || Application.logCallbacks == null) return;
            inCallback = true;
            try
            {
                foreach (Application.LogCallback h in Application.logCallbacks.GetInvocationList())
                    try { h(condition, stackTrace, type); }
                    catch (Exception e) { Console.Error.WriteLine(e); }
            }
            finally { inCallback = false; }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 720 by 1280, unlike Unity, which reports the real screen or window size.
        /// </summary>
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }
    public static class QualitySettings { public static int vSyncCount { get; set; } = 1; }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Unlike Unity's device identifier, this is a hash of the machine and user names.
                byte[] hash = System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string deviceModel { get { return "Mono " + Environment.OSVersion.Platform; } }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    // Nothing is pressed unless a test says so; presses last one frame.
    public static class Input
    {
        public static readonly HashSet<int> mouseButtonsDown = new HashSet<int>(), mouseButtonsUp = new HashSet<int>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButtonDown(int button) { return mouseButtonsDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return mouseButtonsUp.Contains(button); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        internal static void EndFrame() { mouseButtonsDown.Clear(); mouseButtonsUp.Clear(); keysDown.Clear(); }
        internal static void Reset() { EndFrame(); mousePosition = Vector3.zero; }
    }

    // An orthographic camera; screen and world points convert through its position and orthographicSize.
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        /// <summary>
        /// Stored but ignored: the conversions below always project orthographically, where Unity
        /// would use a perspective projection when this is false.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public static Camera main
        {
            get
            {
                // Unity returns the first enabled camera tagged MainCamera; here tags are ignored
                // and root objects are tried first.
                return EngineHost.objects.Where(g => g.activeInHierarchy).OrderBy(g => g.transform.parent == null ? 0 : 1)
                    .Select(g => g.Find(typeof(Camera)) as Camera).FirstOrDefault(c => c != null && c.enabled);
            }
        }
        float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / HalfWidth * Screen.width / 2 + Screen.width / 2f,
                (p.y - c.y) / orthographicSize * Screen.height / 2 + Screen.height / 2f, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) / (Screen.width / 2f) * HalfWidth,
                c.y + (p.y - Screen.height / 2f) / (Screen.height / 2f) * orthographicSize, c.z + p.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0.3f)), Vector3.forward); }
    }

    // Kept in PlayerPrefs.json under Application.persistentDataPath; written by Save, DeleteAll and quitting.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, object> Values { get { if (values == null) Load(); return values; } }

        internal static void Load()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
            foreach (var kv in stored)
                values[kv.Key] = kv.Value is long ? (object)(int)(long)kv.Value : kv.Value is double ? (object)(float)(double)kv.Value : kv.Value;
        }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        static T Get<T>(string key, T defaultValue) { object v; return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
    }

    // TextAssets from Resources/<path>.json or .txt; Sprites and AudioClips only where a file exists; GameObjects are placeholders.
    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();
        static readonly string[] images = { ".png", ".jpg" }, sounds = { ".ogg", ".wav", ".mp3" };

        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(EngineHost.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            string name = Path.GetFileName(path);
            Func<string[], string> existing = exts => exts.Select(e => file + e).FirstOrDefault(File.Exists);
            Object o = null;
            if (typeof(T) == typeof(GameObject))
            {
                GameObject go;
                if (!cache.TryGetValue(path, out go) || !go)
                {
                    cache[path] = go = new GameObject(name) { depth = 0, asset = true, prefab = EngineHost.Prefab(path) };
                }
                o = go;
            }
            else if (typeof(T) == typeof(TextAsset))
            {
                string f = existing(new[] { ".json", ".txt" });
                if (f != null) o = new TextAsset { text = File.ReadAllText(f) };
            }
            else if (typeof(T) == typeof(Sprite) && existing(images) != null) o = new Sprite();
            else if (typeof(T) == typeof(AudioClip) && existing(sounds) != null) o = new AudioClip();
            if (o != null) o.name = name;
            return (T)o;
        }
    }

    public class TextAsset : Object { public string text { get; internal set; } }
    public sealed class Sprite : Object { }
    public sealed class AudioClip : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
}
