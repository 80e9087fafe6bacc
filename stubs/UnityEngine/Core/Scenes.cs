// Stand-in for UnityEngine.SceneManagement: scenes are built by builders that the host or a test registers (no scene files).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
    public struct Scene {
        internal readonly int m_handle;
        internal Scene(int handle) { m_handle = handle; }
        public int buildIndex => SceneManager.s_loaded.TryGetValue(m_handle, out var s) ? s.index : -1;
        public string name => SceneManager.s_loaded.TryGetValue(m_handle, out var s) ? s.name : (m_handle == Engine.DontDestroySceneId ? "DontDestroyOnLoad" : null);
        public override bool Equals(object o) => o is Scene s && s.m_handle == m_handle;
        public override int GetHashCode() => m_handle;
    }

    public static class SceneManager {
        internal static readonly Dictionary<int, (int index, string name)> s_loaded = new Dictionary<int, (int, string)>();
        static readonly Dictionary<int, (string name, Action build)> s_registered = new Dictionary<int, (string, Action)>();
        static int s_nextHandle = 2;
        static SceneManager() { s_loaded[1] = (-1, "Untitled"); }
        static (int index, string name, AsyncOperation op)? s_pending;

        /// <summary>Stand-in only: the builder that composes the scene's objects when the scene is loaded.</summary>
        public static void Register(int buildIndex, string name, Action build) => s_registered[buildIndex] = (name, build);
        internal static void ResetScenes() { s_loaded.Clear(); s_registered.Clear(); s_pending = null; s_nextHandle = 2; s_loaded[1] = (-1, "Untitled"); }

        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneId);

        public static void LoadScene(int sceneBuildIndex) => s_pending = (sceneBuildIndex, null, null);
        public static void LoadScene(string sceneName) => s_pending = (-1, sceneName, null);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { var op = new AsyncOperation(); s_pending = (sceneBuildIndex, null, op); return op; }

        internal static void EndOfFrame() {
            if (s_pending is var (index, name, op)) {
                s_pending = null;
                LoadNow(index, name);
                op?.Complete();
            }
        }

        internal static void LoadNow(int index, string name) {
            // A name or index with no registered builder still unloads the old scene and starts an
            // empty new one (index -1 or name "Scene" plus the index), whereas Unity logs an error
            // and loads nothing.
            if (name != null) index = s_registered.Where(kv => kv.Value.name == name).Select(kv => kv.Key).DefaultIfEmpty(-1).First();
            else name = s_registered.TryGetValue(index, out var r) ? r.name : "Scene" + index;
            var old = GetActiveScene();
            foreach (var go in Engine.s_objects.ToArray())
                if (go.transform.parent == null && go.m_sceneId == old.m_handle) Engine.DestroyNow(go);
            s_loaded.Remove(old.m_handle);
            int handle = s_nextHandle++;
            s_loaded[handle] = (index, name);
            Engine.ActiveSceneId = handle;
            if (s_registered.TryGetValue(index, out var reg) && reg.build != null) Engine.Build(reg.build);
        }
    }
}
