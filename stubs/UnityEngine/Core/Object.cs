// Stand-in for UnityEngine (core): object identity, names, Unity's null rule, Instantiate, Destroy and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public partial class Object {
        static int s_nextId;
        [NonSerialized] internal int m_id = ++s_nextId;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] internal float m_destroyAt = -1f;
        [NonSerialized] string m_name = "";

        public virtual string name { get => m_name; set => m_name = value ?? ""; }
        public override string ToString() => $"{name} ({GetType().Name})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b) {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) {
                var copy = (Object)Cloner.CopyObject(original, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = Cloner.CloneHierarchy(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            root.m_sceneId = Engine.ActiveSceneId;
            Transform t = root.transform;
            if (parent != null) {
                if (pos.HasValue || worldStays) {
                    Vector3 p = pos ?? srcGo.transform.position; Quaternion r = rot ?? srcGo.transform.rotation;
                    t.SetParentRaw(parent);
                    t.position = p; t.rotation = r;
                } else t.SetParentRaw(parent);
            } else if (pos.HasValue) { t.localPosition = pos.Value; t.localRotation = rot.Value; }
            Engine.ActivateTree(root);
            return original is GameObject ? root : (Object)map[original];
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) {
            if (obj == null) return;
            obj.m_destroyAt = Time.time + t;
            Engine.s_pendingDestroy.Add(obj);
        }
        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_sceneId = Engine.DontDestroySceneId;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) {
            var list = new List<Object>();
            foreach (var go in Engine.LiveObjects()) {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { list.Add(go); continue; }
                foreach (var c in go.m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) list.Add(c);
            }
            return list.ToArray();
        }
    }

    // Copies objects the way Instantiate does: a whole hierarchy, with the references inside it pointed at the clones.
    static class Cloner {
        internal static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map) {
            var pairs = new List<(Component src, Component dst)>();
            GameObject root = CreateShell(src, null, map, pairs);
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            return root;
        }

        static GameObject CreateShell(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs) {
            var go = new GameObject(src.name, true);
            go.m_activeSelf = src.m_activeSelf; go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic;
            map[src] = go;
            Transform st = src.transform;
            if (st is RectTransform && !(go.transform is RectTransform)) go.ReplaceTransform(new RectTransform());
            map[st] = go.transform;
            pairs.Add((st, go.transform));
            if (parent != null) go.transform.SetParentRaw(parent);
            go.transform.localPosition = st.localPosition; go.transform.localRotation = st.localRotation; go.transform.localScale = st.localScale;
            foreach (var c in src.m_components) {
                if (c is Transform || c.m_destroyed) continue;
                var nc = (Component)CreateInstance(c.GetType());
                nc.m_gameObject = go;
                go.m_components.Add(nc);
                if (nc is MonoBehaviour mb) Engine.Register(mb);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (Transform child in st.m_children.ToArray()) CreateShell(child.gameObject, go.transform, map, pairs);
            return go;
        }

        internal static object CreateInstance(Type t) => Activator.CreateInstance(t, true);

        // Unity's serializer leaves no serialized string, array, list or [Serializable] class of a script null.
        internal static void FillSerialized(object o, int depth) {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType())) {
                if (IsStubType(f.DeclaringType) || !Copied(f) || f.GetValue(o) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, CreateInstance(t));
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
                    var v = CreateInstance(t); FillSerialized(v, depth + 1); f.SetValue(o, v);
                }
            }
        }

        static bool IsStubType(Type t) => t.Assembly == typeof(Object).Assembly;

        static IEnumerable<FieldInfo> Fields(Type t) {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // Unity copies serialized fields of scripts; a stand-in's own state is copied whole.
        static bool Copied(FieldInfo f) {
            if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (IsStubType(f.DeclaringType)) return f.DeclaringType != typeof(Object) && f.DeclaringType != typeof(Component) && !typeof(Transform).IsAssignableFrom(f.DeclaringType);
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map) {
            foreach (var f in Fields(src.GetType()))
                if (Copied(f)) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        internal static object CopyObject(object src, Dictionary<object, object> map) {
            var dst = CreateInstance(src.GetType());
            map[src] = dst;
            foreach (var f in Fields(src.GetType()))
                if (!f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType) && f.DeclaringType != typeof(Object))
                    f.SetValue(dst, Remap(f.GetValue(src), map));
            return dst;
        }

        static object Remap(object v, Dictionary<object, object> map) {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            Type t = v.GetType();
            if (v is Object || t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (v is Array a) {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>))) {
                var nl = CreateInstance(t);
                if (v is IList l) foreach (var e in l) ((IList)nl).Add(Remap(e, map));
                else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)nl)[e.Key] = Remap(e.Value, map);
                return nl;
            }
            if (t.IsValueType) {
                if (!t.IsDefined(typeof(SerializableAttribute), false) || IsStubType(t)) return v;
                object boxed = CreateInstance(t); CopyFields(v, boxed, map); return boxed;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false)) {
                var n = CreateInstance(t);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }
    }
}
