// Stand-in for UnityEngine (core): MonoBehaviour with coroutines, yield instructions and Invoke.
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
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            m_coroutines.Add(c);
            c.Advance();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Engine.Call(this, methodName));
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in m_coroutines.ToArray()) if (c.m_root == routine) c.Stop(); }
        public void StopCoroutine(string methodName) { foreach (var c in m_coroutines.ToArray()) if (c.m_method == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in m_coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => Engine.s_invokes.Add(new Engine.PendingInvoke { owner = this, method = methodName, due = Time.time + time, repeat = -1 });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.s_invokes.Add(new Engine.PendingInvoke { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });
        public void CancelInvoke() => Engine.s_invokes.RemoveAll(i => i.owner == (object)this);
        public void CancelInvoke(string methodName) => Engine.s_invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        public bool IsInvoking(string methodName) => Engine.s_invokes.Exists(i => i.owner == (object)this && i.method == methodName);
        public bool IsInvoking() => Engine.s_invokes.Exists(i => i.owner == (object)this);
        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal string m_method;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        int m_waitFrame;
        float m_waitUntil;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_root = routine; m_stack.Push(routine); }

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
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly float m_until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
    }
    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    public class AsyncOperation : YieldInstruction {
        internal bool m_done;
        public bool isDone => m_done;
        public float progress => m_done ? 1f : (allowSceneActivation ? 0f : 0.9f);
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { m_done = true; completed?.Invoke(this); }
    }
}
