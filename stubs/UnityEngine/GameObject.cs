// Stand-in for the Unity engine (not the engine itself): GameObject, its components and the activation messages (Awake, OnEnable, OnDisable, OnDestroy).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData ownScene; // meaningful for root objects only

        public GameObject(string name) : this(name, false) { SceneManager.PlaceNew(this); }

        // Not placed in any scene; the caller parents it or places it.
        internal GameObject(string name, bool rectTransform)
        {
            m_Name = name;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            Attach(m_Transform);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf) return false;
                var parent = m_Transform.parent;
                return parent != null ? parent.gameObject.activeInHierarchy : ownScene != null && ownScene.isLoaded;
            }
        }

        internal SceneData SceneOf => m_Transform.root.gameObject.ownScene;

        public Scene scene => new Scene(SceneOf);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return m_Transform.MakeRect();
            for (var t = type; t != null; t = t.BaseType)
                foreach (var a in CustomAttributeData.GetCustomAttributes(t))
                    if (a.AttributeType.Name == "RequireComponent")
                        foreach (var arg in a.ConstructorArguments)
                            if (arg.Value is Type required && GetComponentOfType(required) == null) AddComponent(required);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) RefreshBehaviour(mb);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in m_Transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        internal void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T t) found.Add(t);
            foreach (var child in m_Transform.children) child.gameObject.CollectInChildren(found, includeInactive);
        }

        // Brings every behaviour in the hierarchy in line with its active/enabled state.
        internal static void Refresh(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) RefreshBehaviour(mb);
            foreach (var child in go.m_Transform.children.ToArray()) Refresh(child.gameObject);
        }

        // Awake once when first active; OnEnable/OnDisable on changes; coroutines stop when inactive.
        // While a scene builder or Instantiate runs (deferDepth > 0), Awake/OnEnable wait.
        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            var go = mb.gameObject;
            bool now = EngineHost.deferDepth == 0;
            if (now && !mb.m_Awoken && !mb.m_Dying && go.activeInHierarchy)
            {
                mb.m_Awoken = true;
                mb.Send("Awake");
            }
            bool live = go.activeInHierarchy && !mb.m_Dying && !mb.m_Destroyed;
            if (now && live && mb.m_Enabled && mb.m_Awoken && !mb.m_EnabledSent)
            {
                mb.m_EnabledSent = true;
                mb.Send("OnEnable");
            }
            else if (mb.m_EnabledSent && !(live && mb.m_Enabled))
            {
                mb.m_EnabledSent = false;
                mb.Send("OnDisable");
            }
            if (!live) Coroutine.StopAll(mb);
        }

        internal void CollectTree(List<GameObject> all)
        {
            all.Add(this);
            foreach (var child in m_Transform.children) child.gameObject.CollectTree(all);
        }

        // OnDisable then OnDestroy for the whole hierarchy, then it is gone (== null).
        internal void DestroyTree()
        {
            var all = new List<GameObject>();
            CollectTree(all);
            foreach (var go in all)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb) { mb.m_Dying = true; RefreshBehaviour(mb); }
            foreach (var go in all)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) mb.Send("OnDestroy");
            if (m_Destroyed) return;
            m_Transform.Detach();
            foreach (var go in all)
            {
                go.m_Destroyed = true;
                foreach (var c in go.components) c.m_Destroyed = true;
            }
        }
    }
}
