// Stand-in for UnityEngine (core): Time, Application, Screen, QualitySettings, Cursor, Debug, PlayerPrefs and attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public static class Time {
        static float s_frameDelta;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => Engine.s_inFixed ? fixedDeltaTime : s_frameDelta * timeScale;
        public static float unscaledDeltaTime => s_frameDelta;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad => time - s_levelLoadTime;
        public static int frameCount { get; private set; }
        static float s_levelLoadTime;
        internal static void Advance(float step) {
            s_frameDelta = step; frameCount++;
            time += step * timeScale; unscaledTime += step; realtimeSinceStartup += step;
        }
        internal static void LevelLoaded() => s_levelLoadTime = time;
        internal static void ResetTime() { s_frameDelta = 0; timeScale = 1; fixedDeltaTime = 0.02f; time = unscaledTime = realtimeSinceStartup = 0; frameCount = 0; s_levelLoadTime = 0; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32, PS5 = 44 }

    public static class Application {
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WarehouseGame");
        public static string version { get; set; } = "1.0";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { Engine.QuitRequested = true; Debug.Log("Application.Quit"); }
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public struct Resolution {
        public int width, height;
        public int refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }
    public static class Screen {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions { get; set; } = {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
    }

    public static class QualitySettings {
        public static string[] names { get; set; } = { "Low", "Medium", "High" };
        static int s_level = 2;
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_level = Math.Max(0, Math.Min(index, names.Length - 1));
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Debug {
        static void Write(string kind, object m) {
            string line = kind + m;
            Engine.Log.Add(line);
            if (Engine.Echo) Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("warning: ", message);
        public static void LogWarning(object message, Object context) => Write("warning: ", message);
        public static void LogError(object message) => Write("error: ", message);
        public static void LogError(object message, Object context) => Write("error: ", message);
        public static void LogException(Exception e) => Write("exception: ", e);
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration = 0) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c, float duration = 0) { }
    }

    public static class PlayerPrefs {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        public static int GetInt(string key, int def = 0) => s_values.TryGetValue(key, out var v) ? (int)v : def;
        public static void SetInt(string key, int v) => s_values[key] = v;
        public static float GetFloat(string key, float def = 0) => s_values.TryGetValue(key, out var v) ? (float)v : def;
        public static void SetFloat(string key, float v) => s_values[key] = v;
        public static string GetString(string key, string def = "") => s_values.TryGetValue(key, out var v) ? (string)v : def;
        public static void SetString(string key, string v) => s_values[key] = v;
        public static bool HasKey(string key) => s_values.ContainsKey(key);
        public static void DeleteKey(string key) => s_values.Remove(key);
        public static void Save() { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { internal readonly Type[] m_types; public RequireComponent(Type t) { m_types = new[] { t }; } public RequireComponent(Type t, Type t2) { m_types = new[] { t, t2 }; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}
