// Stand-in for FMOD (stand-in only): the audio engine's state for tests to read (instances, one-shots, global parameters, bus volumes), cleared on Engine reset.
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity {
    public static class FMODTest {
        public class Event {
            public string Path;
            public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
            public bool Paused, Released, Destroyed;
            public float Volume = 1f, Pitch = 1f;
            public int Starts;
            public STOP_MODE? LastStop;
            public Transform AttachedTo;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        }

        public struct OneShot {
            public string Path;
            public Vector3 Position;
        }

        public static bool Initialized;
        public static readonly List<Event> Instances = new List<Event>();
        public static readonly List<OneShot> OneShots = new List<OneShot>();
        public static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();
        public static readonly Dictionary<string, float> BusVolumes = new Dictionary<string, float>();

        static FMODTest() { Engine.OnReset += Reset; }

        public static Event Of(EventInstance instance) => instance.handle;

        public static void Reset() {
            Initialized = false;
            Instances.Clear();
            OneShots.Clear();
            GlobalParameters.Clear();
            BusVolumes.Clear();
        }
    }
}
