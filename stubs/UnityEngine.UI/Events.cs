// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): real listener lists, invoked in order (persistent calls first).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase {
        internal readonly List<UnityAction> m_PersistentCalls = new List<UnityAction>();
        protected readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        public void RemoveAllListeners() => m_Calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) => m_Calls.Add(call);

        public void Invoke() {
            var calls = new List<UnityAction>(m_PersistentCalls);
            calls.AddRange(m_Calls);
            foreach (var call in calls) call();
        }
    }
}

namespace UnityEditor.Events {
    using UnityEngine.Events;

    // What the inspector does when a call is wired to an event; tests use it to compose scenes.
    public static class UnityEventTools {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.m_PersistentCalls.Add(call);
    }
}
