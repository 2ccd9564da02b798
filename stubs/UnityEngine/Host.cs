// Stand-in for the Unity engine (not the engine itself): this file is the stand-in's own host API (scenes, frames,
// quit, reset, log), not part of the engine's API, plus the bookkeeping the frame loop runs on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static partial class EngineHost
    {
        // Every Debug/print line; errors start with "Error: ", warnings with "Warning: ", caught exceptions with "Exception: ".
        public static List<string> Log { get; } = new List<string>();
        // Exceptions caught in messages, coroutines and scene builders.
        public static List<Exception> Errors { get; } = new List<Exception>();
        // Also write log lines to the console as they come.
        public static bool EchoLog { get; set; }
        // Folder Resources.Load reads text assets from (the env var UNITY_STANDIN_RESOURCES wins).
        public static string ResourcesPath { get; set; }

        public static SystemLanguage SystemLanguage
        {
            get => Application.language;
            set => Application.language = value;
        }

        // What Application.isEditor answers (false, as on a phone, until set; Reset clears it).
        public static bool IsEditor
        {
            get => Application.editor;
            set => Application.editor = value;
        }

        public static void SetScreenSize(int width, int height)
        {
            Screen.w = width;
            Screen.h = height;
        }

        // The builder creates the scene's objects; it runs when the scene loads (their Awake/OnEnable follow it).
        public static void RegisterScene(int buildIndex, Action builder) => SceneManager.builders[buildIndex] = builder;

        // An object kept outside every scene, as a prefab asset (or, with a parent, a child in one): never active,
        // never found, never sent messages; Instantiate copies it into the active scene or under a parent.
        public static GameObject NewPrefab(string name, Transform parent = null)
        {
            var go = new GameObject(name, false);
            if (parent != null) go.transform.SetParentRaw(parent);
            else
            {
                go.ownScene = SceneManager.prefabs;
                SceneManager.prefabs.roots.Add(go.transform);
            }
            return go;
        }

        // One frame: time advances, scene loads progress, Start, FixedUpdate, Update, coroutines, then pending destroys.
        public static void Step(float deltaTime = 1f / 30f)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.timeD += deltaTime;
            SceneManager.Progress();
            foreach (var mb in behaviours.ToArray())
                if (mb.m_EnabledSent && !mb.m_Started && !mb.m_Destroyed)
                {
                    mb.m_Started = true;
                    mb.Send("Start");
                }
            foreach (var mb in behaviours.ToArray())
                if (mb.m_EnabledSent && mb.m_Started && !mb.m_Destroyed) mb.Send("FixedUpdate");
            Physics.Simulate(deltaTime);
            foreach (var mb in behaviours.ToArray())
                if (mb.m_EnabledSent && mb.m_Started && !mb.m_Destroyed) mb.Send("Update");
            Coroutine.ResumeAll();
            while (pendingDestroy.Count > 0)
            {
                var due = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in due) UnityEngine.Object.DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.m_Destroyed);
        }

        public static void Run(float gameSeconds, float deltaTime = 1f / 30f)
        {
            int frames = (int)Math.Ceiling(gameSeconds / deltaTime - 1e-6);
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        // OnApplicationQuit to every live behaviour, then PlayerPrefs are written.
        public static void Quit()
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.m_Awoken && !mb.m_Destroyed) mb.Send("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // Drops every object (no messages), scene, registered builder, prefab, coroutine, the log and errors; time
        // restarts at 0; PlayerPrefs are re-read from persistentDataPath, which becomes dataPath as it is, or else this
        // process's own temp folder, emptied (the game keeps its save path for the whole process).
        public static void Reset(string dataPath = null)
        {
            var all = new List<GameObject>();
            foreach (var scene in SceneManager.loaded) foreach (var root in scene.roots) root.gameObject.CollectTree(all);
            foreach (var root in SceneManager.prefabs.roots) root.gameObject.CollectTree(all);
            foreach (var go in all)
            {
                go.m_Destroyed = true;
                foreach (var c in go.components) c.m_Destroyed = true;
            }
            SceneManager.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            frame = 0;
            deferDepth = 0;
            Time.timeD = 0;
            Time.deltaTime = 0;
            if (dataPath == null)
            {
                dataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn-" + Environment.ProcessId);
                if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
            }
            Application.dataPath = dataPath;
            Application.language = SystemLanguage.English;
            Application.editor = false;
            Application.backgroundLoadingPriority = ThreadPriority.Normal;
            SetScreenSize(1920, 1080);
            Screen.sleepTimeout = -2;
            PlayerPrefs.Forget();
            Resources.Clear();
            Log.Clear();
            Errors.Clear();
            LeafState.Reset();
        }

        internal static int frame;
        internal static int deferDepth; // > 0 while a scene builder or Instantiate runs: Awake/OnEnable wait
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<UnityEngine.Object> pendingDestroy = new List<UnityEngine.Object>();

        // The static methods marked [RuntimeInitializeOnLoadMethod] in the assemblies that use the engine, called as
        // the first scene loads.
        internal static void RunInitializers()
        {
            string engine = typeof(UnityEngine.Object).Assembly.GetName().Name;
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                Assembly assembly = queue.Dequeue();
                AssemblyName[] references = assembly.GetReferencedAssemblies();
                if (!seen.Add(assembly.FullName) || !references.Any(r => r.Name == engine)) continue;
                foreach (var r in references) queue.Enqueue(Assembly.Load(r));
                foreach (var type in assembly.GetTypes())
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                        {
                            try { method.Invoke(null, null); }
                            catch (TargetInvocationException e) { Report(e.InnerException); }
                        }
            }
        }

        internal static void AddLog(string line)
        {
            Log.Add(line);
            if (EchoLog) Console.WriteLine(line);
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }
    }
}
