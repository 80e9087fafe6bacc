// Stand-in for FMOD for Unity: RuntimeManager (instances, one-shots, buses, the studio system) and event references; starts on first use, like the real one.
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity {
    [Serializable]
    public struct EventReference {
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path);

        public override string ToString() => Path;
    }

    public class EventNotFoundException : Exception {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParamRefAttribute : Attribute { }

    public static class RuntimeManager {
        public static bool IsInitialized => FMODTest.Initialized;

        public static FMOD.Studio.System StudioSystem { get { Init(); return new FMOD.Studio.System(); } }

        static void Init() => FMODTest.Initialized = true;

        public static void WaitForAllSampleLoading() => Init();

        public static EventReference PathToEventReference(string path) => new EventReference { Path = path };

        public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(eventReference.Path);

        /// <summary>
        /// Any non-empty path makes an instance here, whereas FMOD for Unity throws
        /// EventNotFoundException for a path that no loaded bank holds.
        /// </summary>
        public static EventInstance CreateInstance(string path) {
            Init();
            if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
            var e = new FMODTest.Event { Path = path };
            FMODTest.Instances.Add(e);
            return new EventInstance(e);
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default) => PlayOneShot(eventReference.Path, position);

        public static void PlayOneShot(string path, Vector3 position = default) {
            Init();
            if (string.IsNullOrEmpty(path)) {
                Debug.LogWarning("[FMOD] Event not found: " + path);
                return;
            }
            FMODTest.OneShots.Add(new FMODTest.OneShot { Path = path, Position = position });
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, bool nonRigidbodyVelocity = false) {
            if (instance.isValid()) instance.handle.AttachedTo = transform;
        }

        public static Bus GetBus(string path) {
            Init();
            return new Bus(path);
        }
    }
}
