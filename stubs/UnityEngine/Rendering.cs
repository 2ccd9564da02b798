// Stand-in for the Unity engine (not the engine itself): cameras, renderers, meshes, materials, textures, lights,
// render/quality settings, gizmos and particle systems. Nothing is drawn; state is kept and projections are computed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// The near plane is fixed at 0.3 and can't be changed; in Unity, nearClipPlane is a public
        /// property that can be set, and it only starts at 0.3.
        /// </summary>
        const float nearClipPlane = 0.3f;

        public float fieldOfView = 60;
        public RenderTexture targetTexture;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0);

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public static Camera[] allCameras => Array.FindAll(Object.FindObjectsOfType<Camera>(), c => c.enabled);
        public static int allCamerasCount => allCameras.Length;

        float pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // Perspective projection: screen (0,0) is bottom left; the camera looks along its forward axis.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((pos.x / pixelWidth * 2 - 1) * tan * pixelWidth / pixelHeight, (pos.y / pixelHeight * 2 - 1) * tan, 1);
            Quaternion rot = transform.rotation;
            return new Ray(transform.position + rot * local * nearClipPlane, rot * local);
        }

        // x, y in pixels; z is the distance in front of the camera along its forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = local.x / (local.z * tan * pixelWidth / pixelHeight), y = local.y / (local.z * tan);
            return new Vector3((x + 1) * 0.5f * pixelWidth, (y + 1) * 0.5f * pixelHeight, local.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingLayerID;
        Material[] mats = new Material[0];

        /// <summary>
        /// Each read copies the array but not the materials in it, so edits to an element change
        /// the renderer's own material. In Unity, reading materials gives the renderer its own
        /// instances of them.
        /// </summary>
        public Material[] materials { get => (Material[])mats.Clone(); set => mats = value == null ? new Material[0] : (Material[])value.Clone(); }

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }

        /// <summary>
        /// This is the same object as sharedMaterial, so edits reach every renderer that shares it.
        /// In Unity, the first read of material gives this renderer its own copy.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public bool useWorldSpace = true;
        public float widthMultiplier = 1;

        // Growing keeps the existing points; new ones start at zero.
        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }

        // No normals are kept: nothing is drawn.
        public void RecalculateNormals() { }
    }

    /// <summary>
    /// Find here always gives a new Shader with the name asked for, and never null; Unity gives
    /// null for a name that matches no shader.
    /// </summary>
    public class Shader : Object
    {
        // Every shader name is known here.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public int renderQueue = -1;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
        }

        public Color color { get => colors.TryGetValue("_Color", out Color c) ? c : Color.white; set => colors["_Color"] = value; }
        public Texture mainTexture { get => textures.TryGetValue("_MainTex", out Texture t) ? t : null; set => textures["_MainTex"] = value; }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetInt(string name, int value) { floats[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class RenderTexture : Texture
    {
        public int antiAliasing = 1;

        /// <summary>
        /// The depth argument is dropped here; Unity keeps it as the texture's depth buffer bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public byte[] bytes = new byte[0];
    }

    public class Light : Behaviour { }

    public class ReflectionProbe : Behaviour
    {
        public int resolution = 128;
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

    public static class RenderSettings
    {
        public static float ambientIntensity = 1;
        public static bool fog;
        public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1);
        public static float fogDensity = 0.01f;
        public static FogMode fogMode = FogMode.ExponentialSquared;

        internal static void Reset()
        {
            ambientIntensity = 1;
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1);
            fogDensity = 0.01f;
            fogMode = FogMode.ExponentialSquared;
        }
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows = ShadowQuality.All;
        public static ShadowResolution shadowResolution = ShadowResolution.Medium;
        public static float shadowDistance = 150;
        public static bool realtimeReflectionProbes = true;
        public static int masterTextureLimit;
        internal static int qualityLevel;

        /// <summary>
        /// Only the index is stored; shadows and the other settings stay as they are. In Unity,
        /// this call applies that quality level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { qualityLevel = index; }

        internal static void Reset()
        {
            shadows = ShadowQuality.All;
            shadowResolution = ShadowResolution.Medium;
            shadowDistance = 150;
            realtimeReflectionProbes = true;
            masterTextureLimit = 0;
            qualityLevel = 0;
        }
    }

    // Nothing is drawn.
    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class ParticleSystem : Component
    {
        // time runs on with game time while playing; Stop sets it back to 0, Pause holds it. A system that does not
        // loop stops at the end of its duration (a looping one's time is not wrapped).
        bool playing;
        float timeAtMark, markGameTime;
        MinMaxCurve emissionRate = 10;
        float duration = 5;
        bool loop = true;

        public bool isPlaying { get { Ended(); return playing; } }

        public float time
        {
            get { Ended(); return playing ? timeAtMark + (Time.time - markGameTime) : timeAtMark; }
            set { timeAtMark = value; markGameTime = Time.time; }
        }

        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        void Ended() { if (playing && !loop && timeAtMark + (Time.time - markGameTime) >= duration) Stop(); }

        public void Play() { if (!playing) { markGameTime = Time.time; playing = true; } }
        public void Pause() { if (playing) { timeAtMark = time; playing = false; } }
        public void Stop() { playing = false; timeAtMark = 0; }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rate { get => system.emissionRate; set => system.emissionRate = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get => system.duration; set => system.duration = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
