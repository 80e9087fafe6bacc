// Stand-in for UnityEngine (Animator): parameters, triggers and speed kept; nothing animates and no animation events fire by themselves.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public partial class AnimationClip : Object {
        public float length { get; set; }
    }

    public partial class RuntimeAnimatorController : Object {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorClipInfo {
        internal AnimatorClipInfo(AnimationClip clip) { this.clip = clip; }
        public AnimationClip clip { get; }
    }

    public partial class Animator : Behaviour {
        [NonSerialized] Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
        [NonSerialized] Dictionary<string, float> m_floats = new Dictionary<string, float>();
        [NonSerialized] List<string> m_layers = new List<string> { "Base Layer" };
        [NonSerialized] AnimationClip m_nextClip;
        [NonSerialized] string m_nextTrigger;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // A trigger stays set until reset (no state machine consumes it); GetBool reads it, as Unity does for trigger parameters.
        public void SetTrigger(string name) {
            m_bools[name] = true;
            // The transition a trigger starts is taken to lead to the controller's clip of the same name, if it has one.
            m_nextClip = null; m_nextTrigger = name;
            foreach (var c in runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0])
                if (c != null && c.name == name) m_nextClip = c;
        }
        public void ResetTrigger(string name) {
            m_bools[name] = false;
            if (m_nextTrigger == name) { m_nextClip = null; m_nextTrigger = null; }
        }
        public void SetBool(string name, bool value) => m_bools[name] = value;
        public bool GetBool(string name) => m_bools.TryGetValue(name, out var v) && v;
        public void SetFloat(string name, float value) => m_floats[name] = value;
        public float GetFloat(string name) => m_floats.TryGetValue(name, out var v) ? v : 0f;

        // Layers are known by name from their first look-up, after the base layer.
        public int GetLayerIndex(string layerName) {
            if (!m_layers.Contains(layerName)) m_layers.Add(layerName);
            return m_layers.IndexOf(layerName);
        }
        public void SetLayerWeight(int layerIndex, float weight) { }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) =>
            layerIndex == 0 && m_nextClip != null ? new[] { new AnimatorClipInfo(m_nextClip) } : new AnimatorClipInfo[0];
    }
}
