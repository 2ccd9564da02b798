// Stand-in for the Unity engine (not the engine itself): scenes, built by host-registered builders, loaded and unloaded over frames.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal readonly int buildIndex;
        internal readonly string name;
        internal bool isLoaded;
        internal readonly List<Transform> roots = new List<Transform>();

        internal SceneData(int buildIndex, string name, bool isLoaded)
        {
            this.buildIndex = buildIndex;
            this.name = name;
            this.isLoaded = isLoaded;
        }
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.isLoaded;
    }

    public static class SceneManager
    {
        sealed class Op
        {
            internal readonly AsyncOperation operation = new AsyncOperation();
            internal int buildIndex, frames, step;
            internal LoadSceneMode mode;
            internal SceneData unload;
        }

        internal static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static SceneData active, building;
        internal static SceneData prefabs = new SceneData(-1, "Prefabs", false); // never loaded: its objects stay inactive assets
        static readonly List<Op> ops = new List<Op>();
        static bool started; // the first scene has loaded since the program's start or Reset

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene.data;
            return true;
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var s in loaded) if (s.buildIndex == buildIndex) return new Scene(s);
            return default;
        }

        // Completes at the start of the next frame.
        public static void LoadScene(int sceneBuildIndex) => Queue(sceneBuildIndex, LoadSceneMode.Single, 1);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(sceneBuildIndex, mode, 3);

        static AsyncOperation Queue(int buildIndex, LoadSceneMode mode, int frames)
        {
            if (!builders.ContainsKey(buildIndex))
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been registered.");
                return null;
            }
            var op = new Op { buildIndex = buildIndex, mode = mode, frames = frames };
            ops.Add(op);
            return op.operation;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) throw new ArgumentException("Scene to unload is invalid");
            var op = new Op { unload = scene.data, frames = 2 };
            ops.Add(op);
            return op.operation;
        }

        // Once a frame: progress rises 0 -> 0.9, then the operation completes.
        internal static void Progress()
        {
            foreach (var op in ops.ToArray())
            {
                op.step++;
                if (op.step < op.frames)
                {
                    op.operation.progress = 0.9f * op.step / (op.frames - 1);
                    continue;
                }
                ops.Remove(op);
                if (op.unload != null)
                {
                    if (op.unload.isLoaded) Unload(op.unload);
                }
                else Load(op.buildIndex, op.mode);
                op.operation.progress = 1;
                op.operation.isDone = true;
            }
        }

        static void Load(int buildIndex, LoadSceneMode mode)
        {
            if (!started)
            {
                started = true;
                EngineHost.RunInitializers();
            }
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToArray()) Unload(s);
            // The scene's name is made from its build index, for example "Scene2"; in Unity, a
            // scene's name is taken from its scene asset.
            var scene = new SceneData(buildIndex, "Scene" + buildIndex, true);
            loaded.Add(scene);
            if (active == null || mode == LoadSceneMode.Single) active = scene;
            var outer = building;
            building = scene;
            EngineHost.deferDepth++;
            try { builders[buildIndex](); }
            catch (Exception e) { EngineHost.Report(e); }
            finally
            {
                building = outer;
                EngineHost.deferDepth--;
            }
            foreach (var s in loaded.ToArray())
                foreach (var root in s.roots.ToArray()) GameObject.Refresh(root.gameObject);
        }

        internal static void Unload(SceneData scene)
        {
            foreach (var root in scene.roots.ToArray())
                if (!root.gameObject.m_Destroyed) root.gameObject.DestroyTree();
            scene.isLoaded = false;
            loaded.Remove(scene);
            if (active == scene) active = loaded.Count > 0 ? loaded[0] : null;
        }

        // New root objects go into the scene being built, else the active one, else a default scene.
        internal static void PlaceNew(GameObject go)
        {
            var scene = building ?? active;
            if (scene == null)
            {
                scene = new SceneData(-1, "Untitled", true);
                loaded.Add(scene);
                active = scene;
            }
            go.ownScene = scene;
            scene.roots.Add(go.transform);
        }

        internal static void Clear()
        {
            builders.Clear();
            loaded.Clear();
            ops.Clear();
            active = building = null;
            started = false;
            prefabs = new SceneData(-1, "Prefabs", false);
        }
    }
}
