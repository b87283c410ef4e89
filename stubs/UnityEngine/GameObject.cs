// Stand-in for Unity's UnityEngine.GameObject (the engine is not rebuilt here).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_IsAsset;
        internal Scene m_Scene;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.Register(this);
        }
        internal void SwapToRectTransform()
        {
            if (m_Transform is RectTransform) return;
            var rt = new RectTransform { m_GameObject = this };
            m_Transform.CopyTo(rt);
            m_Components[m_Components.IndexOf(m_Transform)] = rt;
            m_Transform = rt;
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public Scene scene => m_Scene;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) EngineLoop.OnActiveChanged(this, !was);
        }

        /// <summary>
        /// Matches only an active object whose name equals the argument exactly; Unity's Find also
        /// reads a name containing '/' as a path down the hierarchy, which this stub does not.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var g in EngineLoop.LiveObjects())
                if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => EngineLoop.AddComponent(this, componentType);

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public T GetComponent<T>() { var c = GetComponent(typeof(T)); return c == null ? default : (T)(object)c; }
        public T[] GetComponents<T>() { var r = new List<T>(); Collect(r, false, true); return r.ToArray(); }
        public Component[] GetComponents(Type type) { var r = new List<Component>(); foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) r.Add(c); return r.ToArray(); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var r = GetComponentsInChildren<T>(includeInactive); return r.Length > 0 ? r[0] : default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var r = new List<T>(); Collect(r, true, includeInactive); return r.ToArray(); }
        public T GetComponentInParent<T>() { var r = GetComponentsInParent<T>(); return r.Length > 0 ? r[0] : default; }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            for (var t = m_Transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) t.gameObject.Collect(r, false, true);
            return r.ToArray();
        }
        void Collect<T>(List<T> r, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) r.Add(t);
            if (children) foreach (var ch in m_Transform.m_Children) ch.gameObject.Collect(r, true, includeInactive);
        }
    }
}
