// Stand-in for the Unity engine (not the engine itself): Object (null-equality of destroyed objects, Destroy, Instantiate, Find), ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal readonly int instanceId = ++nextId;
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.m_Name : m_Name;
            set { if (this is Component c) c.gameObject.m_Name = value; else m_Name = value; }
        }

        static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && m_Destroyed);
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Destroyed at the end of the current frame (EngineHost.Step).
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || EngineHost.pendingDestroy.Contains(obj)) return;
            EngineHost.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) c.DestroyComponent();
            else obj.m_Destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        // Components of active objects in loaded scenes, in hierarchy order.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var scene in SceneManager.loaded.ToArray())
                if (scene.isLoaded)
                    foreach (var root in scene.roots.ToArray())
                        Collect(root.gameObject, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found) where T : Object
        {
            if (!go.activeInHierarchy) return;
            // Only components are collected, so FindObjectsOfType<GameObject>() finds nothing in
            // this stub, while Unity returns the active GameObjects.
            foreach (var c in go.components) if (c is T t) found.Add(t);
            foreach (var child in go.transform.children) Collect(child.gameObject, found);
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, true);

        static T Clone<T>(T original, Transform parent, bool underParent) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new NotSupportedException("Instantiate of " + original.GetType().Name + " is not supported by the stand-in.");

            var map = new Dictionary<Object, Object>();
            GameObject copy;
            EngineHost.deferDepth++;
            try
            {
                copy = CloneTree(source, map);
                copy.m_Name = source.m_Name + " (Clone)";
                if (underParent && parent != null)
                {
                    copy.transform.SetParentRaw(parent);
                    copy.transform.CopyLocalPose(source.transform);
                }
                else
                {
                    SceneManager.PlaceNew(copy);
                    copy.transform.localPosition = source.transform.position;
                    copy.transform.localRotation = source.transform.rotation;
                    copy.transform.localScale = source.transform.localScale;
                }
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            finally { EngineHost.deferDepth--; }
            GameObject.Refresh(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.m_Name, source.transform is RectTransform);
            copy.tag = source.tag;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (source.transform is RectTransform r) ((RectTransform)copy.transform).CopyRect(r);
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(n);
                map[c] = n;
            }
            foreach (var child in source.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.SetParentRaw(copy.transform);
                cc.transform.CopyLocalPose(child.transform);
            }
            return copy;
        }

        static readonly object Skip = new object();

        // Game types: public serializable fields. Engine types: every field but the bookkeeping ones.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).m_Enabled = b.m_Enabled;
            var type = from.GetType();
            if (type.Assembly != typeof(Object).Assembly)
            {
                // Only public fields are copied for game types, so private fields marked
                // [SerializeField] keep their constructor values in the copy, unlike Unity, whose
                // Instantiate copies them too.
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    var v = CopyValue(f.GetValue(from), map, true);
                    if (v != Skip) f.SetValue(to, v);
                }
                return;
            }
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(from);
                    if (IsUnityEvent(f.FieldType)) f.SetValue(to, value == null ? null : FreshEvent(value, map));
                    else f.SetValue(to, CopyValue(value, map, false));
                }
        }

        // Listeners added at run time are not copied; those wired as in the editor (fields named "persistent...") are.
        static object FreshEvent(object e, Dictionary<Object, Object> map)
        {
            var fresh = Activator.CreateInstance(e.GetType());
            for (var t = e.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.Name.StartsWith("persistent", StringComparison.OrdinalIgnoreCase)) f.SetValue(fresh, CopyValue(f.GetValue(e), map, false));
            return fresh;
        }

        static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.Namespace == "UnityEngine.Events" && t.Name.StartsWith("UnityEvent")) return true;
            return false;
        }

        // deep: game rules ([Serializable] classes copied, other classes skipped); else shallow for other classes.
        static object CopyValue(object v, Dictionary<Object, Object> map, bool deep)
        {
            // A null field of a [Serializable] class, array or list type stays null in the copy
            // here, while Unity's serializer gives such a field a fresh default instance or an
            // empty collection.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (t.IsArray)
            {
                var a = (Array)v;
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    var e = CopyValue(a.GetValue(i), map, deep);
                    n.SetValue(e == Skip ? null : e, i);
                }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                {
                    var e = CopyValue(item, map, deep);
                    n.Add(e == Skip ? null : e);
                }
                return n;
            }
            if (!deep) return v;
            if (!t.IsDefined(typeof(SerializableAttribute), false) || v is Delegate || v is IDictionary) return Skip;
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var copy = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                var fv = CopyValue(f.GetValue(v), map, true);
                if (fv != Skip) f.SetValue(copy, fv);
            }
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            // No Awake or OnEnable is sent to the new asset in this stub, unlike Unity's
            // CreateInstance, which calls both.
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            Resources.assets.Add(asset);
            return asset;
        }
    }
}
