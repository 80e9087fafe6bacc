// Stand-in for UnityEngine (core): MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public partial class MonoBehaviour : Behaviour {
        [NonSerialized] internal bool m_awoken, m_started, m_enableCalled;
        [NonSerialized] internal List<Coroutine> m_coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy) {
                Debug.LogError($"StartCoroutine on '{name}' ignored: its object is inactive.");
                return null;
            }
            var c = new Coroutine(this, routine);
            m_coroutines.Add(c);
            c.Advance();
            return c;
        }
        public void StopAllCoroutines() { foreach (var c in m_coroutines.ToArray()) c.Stop(); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        int m_waitFrame;
        float m_waitUntil;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }

        internal void Stop() { m_done = true; m_owner.m_coroutines.Remove(this); }

        internal void Advance() {
            while (!m_done) {
                var top = m_stack.Peek();
                if (!top.MoveNext()) {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator e) { m_stack.Push(e); continue; }
                m_wait = y;
                m_waitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) m_waitUntil = Time.time + ws.m_seconds;
                return;
            }
        }

        // True when the yield it waits on lets it go on in the normal (after Update) pass.
        internal bool Ready() {
            switch (m_wait) {
                case null: return Time.frameCount > m_waitFrame;
                case WaitForSeconds _: return Time.time >= m_waitUntil;
                case WaitForEndOfFrame _: return false;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case Coroutine c: return c.m_done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > m_waitFrame;
            }
        }
        internal bool AtEndOfFrame => m_wait is WaitForEndOfFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
    }

    public class AsyncOperation : YieldInstruction {
        internal bool m_done;
        public bool isDone => m_done;
        internal void Complete() { m_done = true; }
    }
}
