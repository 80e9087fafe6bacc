// Stand-in for Unity Services (stand-in only): the recorded initialisation and analytics events for tests to read, cleared on Engine reset.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Services.Core {
    public static class ServicesTest {
        public class Event {
            public string Name;
            public Dictionary<string, object> Parameters;
            public bool Legacy;
        }

        public static ServicesInitializationState State;
        public static string EnvironmentName;
        public static readonly List<Event> Events = new List<Event>();

        static ServicesTest() { Engine.OnReset += Reset; }

        internal static void Record(string name, IDictionary<string, object> parameters, bool legacy) {
            var e = new Event { Name = name, Parameters = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>()), Legacy = legacy };
            Events.Add(e);
            Debug.Log("Analytics event " + name + ": " + string.Join(", ", e.Parameters.Select(p => p.Key + "=" + p.Value)));
        }

        public static void Reset() {
            State = ServicesInitializationState.Uninitialized;
            EnvironmentName = null;
            Events.Clear();
        }
    }
}
