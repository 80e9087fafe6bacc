// Stand-in for UnityEngine (core): Time, Application, Screen, QualitySettings, Cursor, Debug and attributes.
using System;
using System.IO;

namespace UnityEngine {
    public static class Time {
        static float s_frameDelta;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => Engine.s_inFixed ? fixedDeltaTime : s_frameDelta * timeScale;
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance(float step) {
            s_frameDelta = step; frameCount++;
            // realtimeSinceStartup only grows by the step passed in here, not by wall-clock time
            // as in Unity.
            time += step * timeScale; realtimeSinceStartup += step;
        }
        internal static void ResetTime() { s_frameDelta = 0; timeScale = 1; fixedDeltaTime = 0.02f; time = realtimeSinceStartup = 0; frameCount = 0; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32, PS5 = 44 }

    public static class Application {
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WarehouseGame");
        public static string version { get; set; } = "1.0";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// Only sets a flag and logs; Unity's Quit ends the player.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; Debug.Log("Application.Quit"); }
        /// <summary>
        /// Only logs the address; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public struct Resolution {
        public int width, height;
    }
    public static class Screen {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution[] resolutions { get; set; } = {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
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
        public static void LogWarning(object message) => Write("warning: ", message);
        public static void LogError(object message) => Write("error: ", message);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These attributes discard their constructor arguments, while Unity's keep them as public
    /// fields (header, height, min and max, tooltip).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// Only the one-type constructor exists here; Unity's RequireComponent also has constructors
    /// taking two or three types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { internal readonly Type[] m_types; public RequireComponent(Type t) { m_types = new[] { t }; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}
