// Stand-in for UnityEngine (core): Resources from the output's Resources folder, the prefab registry and registered art, ScriptableObject, TextAsset, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
    public static class Resources {
        internal static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(string, Type), Object> s_assets = new Dictionary<(string, Type), Object>();
        internal static readonly Dictionary<string, Object> s_art = new Dictionary<string, Object>();
        /// <summary>
        /// Unity's Resources has no Root property; this stub adds one and reads loose .json, .txt
        /// and .bytes files from that folder instead of from packed asset data.
        /// </summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        internal static void ResetRegistry() { s_prefabs.Clear(); s_assets.Clear(); s_art.Clear(); }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) {
            path = path.Trim('/');
            if (s_prefabs.TryGetValue(path, out var prefab)) {
                if (type.IsInstanceOfType(prefab)) return prefab;
                return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
            }
            if (s_art.TryGetValue(path, out var art) && type.IsInstanceOfType(art)) return art;
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)) return null;
            if (s_assets.TryGetValue((path, type), out var cached)) return cached;
            Object asset = null;
            string file = new[] { ".json", ".txt", ".bytes" }.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null && !file.EndsWith(".json"))) {
                if (file != null) asset = new TextAsset(File.ReadAllBytes(file));
            } else if (typeof(ScriptableObject).IsAssignableFrom(type)) {
                // ScriptableObjects come only from a .json file of the same path, filled in
                // through JsonUtility; Unity loads them from its own serialized asset files.
                if (file != null && file.EndsWith(".json")) asset = ReadScriptable(file, type);
            } else if (type != typeof(Object)) {
                // Any other asset type gives a new blank instance whether or not a file exists, so
                // this load does not return null where Unity would for a missing asset.
                asset = (Object)Activator.CreateInstance(type, true); // art: a blank placeholder named after its path
            } else if (file == null && path.StartsWith("Fonts/")) {
                asset = ScriptableObject.CreateInstance<TMPro.TMP_FontAsset>(); // untyped load of art: Fonts/ holds font assets
            }
            if (asset == null) return null;
            asset.name = Path.GetFileName(path);
            return s_assets[(path, type)] = asset;
        }

        static ScriptableObject ReadScriptable(string file, Type type) {
            var so = ScriptableObject.CreateInstance(type);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
            return so;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type type) {
            path = path.Trim('/');
            var found = new List<Object>();
            foreach (var kv in s_prefabs.OrderBy(k => k.Key, StringComparer.Ordinal))
                if (kv.Key.StartsWith(path + "/") || kv.Key == path) {
                    Object o = type.IsInstanceOfType(kv.Value) ? kv.Value : (typeof(Component).IsAssignableFrom(type) ? kv.Value.GetComponent(type) : null);
                    if (o != null) found.Add(o);
                }
            foreach (var kv in s_art.OrderBy(k => k.Key, StringComparer.Ordinal))
                if ((kv.Key.StartsWith(path + "/") || kv.Key == path) && type.IsInstanceOfType(kv.Value)) found.Add(kv.Value);
            string dir = Path.Combine(Root, path);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
                    string rel = Path.GetRelativePath(Root, f); rel = rel.Substring(0, rel.Length - 5).Replace('\\', '/');
                    var o = Load(rel, type);
                    if (o != null) found.Add(o);
                }
            return found.ToArray();
        }
    }

    public partial class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// This method only runs the type's constructor and calls neither Awake nor OnEnable, while
        /// Unity's CreateInstance calls both.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public partial class TextAsset : Object {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
        public byte[] bytes => m_bytes;
        public override string ToString() => text;
    }

    // Unity's rules: public and [SerializeField] fields, no properties, no object references, enums as numbers.
    public static class JsonUtility {
        class Resolver : DefaultContractResolver {
            protected override List<MemberInfo> GetSerializableMembers(Type t) {
                var list = new List<MemberInfo>();
                for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)) list.Add(f);
                return list;
            }
            static bool Serializable(Type t) {
                if (t.IsArray) t = t.GetElementType();
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
                else if (t.IsGenericType) return false;
                return !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms) {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings {
            ContractResolver = new Resolver(), ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore,
        };
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) {
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            var o = Activator.CreateInstance(type, true);
            JsonConvert.PopulateObject(json, o, s_settings);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            if (!string.IsNullOrEmpty(json)) JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }
    }
}
