// Stand-in for the Unity engine (not the engine itself): Application, PlayerPrefs (kept in a file), Resources, Time, Debug, Screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public enum SystemLanguage { Chinese, English, French, German, Italian, Japanese, Korean, Portuguese, Russian, Spanish, Unknown }

    public static class Application
    {
        internal static string dataPath = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA")
            ?? Path.Combine(Path.GetTempPath(), "UnityStandInData");
        internal static SystemLanguage language = SystemLanguage.English;

        internal static bool editor;

        public static bool isEditor => editor;
        /// <summary>
        /// isPlaying is always true in this stub, while Unity gives false when code runs in the
        /// editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static SystemLanguage systemLanguage => language;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }
    }

    // Lines of "kind<TAB>key<TAB>value" (key and value escaped) in PlayerPrefs.txt under persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                        if (p[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
                        else if (p[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
                        else values[key] = v;
                    }
                return values;
            }
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values)
            {
                string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string v = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                lines.Add(kind + "\t" + Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(v));
            }
            File.WriteAllLines(FilePath, lines);
        }

        // Forgets the values in memory; the next use reads the file again.
        internal static void Forget() => values = null;
    }

    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> placeholders = new Dictionary<(Type, string), Object>();

        // TextAsset: the file under the resources folder (exact path, else a file of that name with any extension).
        // Any other type: a blank placeholder named after the last path segment.
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                var file = FindFile(path);
                return file == null ? null : (T)(Object)new TextAsset { bytes = File.ReadAllBytes(file), name = Path.GetFileNameWithoutExtension(file) };
            }
            // Any type other than TextAsset never gives null here: a blank placeholder is built
            // and cached for each type and path, whereas Unity's Resources.Load returns null when
            // no asset exists at the path.
            if (!placeholders.TryGetValue((typeof(T), path), out var asset))
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var ctor = typeof(T).GetConstructor(flags, null, Type.EmptyTypes, null) ?? typeof(T).GetConstructors(flags)[0];
                asset = (Object)ctor.Invoke(new object[ctor.GetParameters().Length]);
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
                placeholders[(typeof(T), path)] = asset;
            }
            return (T)asset;
        }

        static string FindFile(string path)
        {
            var root = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES") ?? EngineHost.ResourcesPath;
            if (root == null) return null;
            var exact = Path.Combine(root, path);
            if (File.Exists(exact)) return exact;
            var dir = Path.GetDirectoryName(exact);
            if (!Directory.Exists(dir)) return null;
            var wanted = Path.GetFileName(exact);
            foreach (var f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == wanted) return f;
            return null;
        }

        // The assets made by ScriptableObject.CreateInstance, loaded until the engine is reset.
        internal static readonly List<Object> assets = new List<Object>();

        internal static void Clear()
        {
            placeholders.Clear();
            assets.Clear();
        }

        // The loaded assets, and the components of every object in loaded scenes and of the prefabs, inactive ones included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var asset in assets) if (asset is T t) found.Add(t);
            var scenes = new List<SceneManagement.SceneData>(SceneManagement.SceneManager.loaded) { SceneManagement.SceneManager.prefabs };
            foreach (var scene in scenes)
                foreach (var root in scene.roots.ToArray()) root.gameObject.CollectInChildren(found, true);
            return found.ToArray();
        }
    }

    public static class Time
    {
        internal static double timeD;
        public static float deltaTime { get; internal set; }
        public static float time => (float)timeD;
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.AddLog(message?.ToString() ?? "Null");
        /// <summary>
        /// Warnings and errors go to the host log as text with a "Warning: " or "Error: " prefix,
        /// where Unity records a log type instead of changing the message.
        /// </summary>
        public static void LogWarning(object message) => EngineHost.AddLog("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => EngineHost.AddLog("Error: " + (message?.ToString() ?? "Null"));
        internal static void LogException(Exception e) =>
            EngineHost.AddLog("Exception: " + e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
    }

    public static class Screen
    {
        /// <summary>
        /// The stub reports a fixed 1920 by 1080 size unless the host sets it, where Unity reports
        /// the real screen or window size.
        /// </summary>
        internal static int w = 1920, h = 1080;
        public static int width => w;
        public static int height => h;
        public static int sleepTimeout { get; set; } = -2;
    }
}
