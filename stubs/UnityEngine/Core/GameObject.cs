// Stand-in for UnityEngine (core): GameObject and Component lists, activation, tags, layers and look-ups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public partial class GameObject : Object {
        [NonSerialized] internal List<Component> m_components = new List<Component>();
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal int m_sceneId;
        [NonSerialized] Transform m_transform;
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool shell) {
            this.name = name;
            m_sceneId = Engine.ActiveSceneId;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.s_objects.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);
        internal bool IsAsset => m_transform.root.gameObject.m_sceneId == Engine.AssetSceneId;
        internal bool Live => !m_destroyed && !IsAsset;

        internal void ReplaceTransform(Transform t) {
            Transform old = m_transform;
            t.m_gameObject = this;
            t.m_localPosition = old.m_localPosition; t.m_localRotation = old.m_localRotation; t.m_localScale = old.m_localScale;
            t.m_parent = old.m_parent; t.m_children = old.m_children;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            foreach (var c in t.m_children) c.m_parent = t;
            m_components[m_components.IndexOf(old)] = t;
            m_transform = t;
            old.m_destroyed = true;
        }

        public void SetActive(bool value) {
            if (m_activeSelf == value) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            if (before != activeInHierarchy) Engine.ActiveChanged(this, !before);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            if (type == typeof(Transform)) return m_transform;
            if (type == typeof(RectTransform)) {
                if (!(m_transform is RectTransform)) ReplaceTransform(new RectTransform());
                return m_transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in r.m_types) if (GetComponent(t) == null) AddComponent(t);
            var c = (Component)Cloner.CreateInstance(type);
            Cloner.FillSerialized(c, 0);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) Engine.Register(mb);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) {
            var list = new List<T>();
            for (Transform t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        internal IEnumerable<GameObject> Descendants(bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in m_transform.m_children.ToArray())
                foreach (var g in c.gameObject.Descendants(includeInactive)) yield return g;
        }

        public static GameObject Find(string name) {
            foreach (var go in Engine.LiveObjects()) {
                if (!go.activeInHierarchy) continue;
                if (name.Contains('/')) { var t = go.transform.root.Find(name.TrimStart('/')); if (t != null && go.transform.parent == null) return t.gameObject; }
                else if (go.name == name) return go;
            }
            return null;
        }
    }

    public partial class Component : Object {
        [NonSerialized] internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public override string name { get => m_gameObject?.name ?? ""; set { if (m_gameObject != null) m_gameObject.name = value; } }
        public bool CompareTag(string t) => m_gameObject.tag == t;
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    }

    public partial class Behaviour : Component {
        bool m_enabled = true;
        public bool enabled {
            get => m_enabled;
            set {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb) Engine.EnabledChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }
}
