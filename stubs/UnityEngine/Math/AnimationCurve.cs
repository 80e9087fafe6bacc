// Stand-in for UnityEngine: AnimationCurve keys evaluated by cubic Hermite interpolation, clamped at both ends.
using System;

namespace UnityEngine {
    [Serializable]
    public struct Keyframe {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent) {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve {
        [SerializeField] Keyframe[] m_Curve;

        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys {
            get => (Keyframe[])m_Curve.Clone();
            set { m_Curve = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(m_Curve, (p, q) => p.time.CompareTo(q.time)); }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            float t = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, t, t), new Keyframe(timeEnd, valueEnd, t, t));
        }

        /// <summary>
        /// Times outside the keys always give the end values, and tangent weights play no part;
        /// Unity's curve follows its pre- and post-wrap modes and can weight keys.
        /// </summary>
        public float Evaluate(float time) {
            int n = m_Curve.Length;
            if (n == 0) return 0f;
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            if (time >= m_Curve[n - 1].time) return m_Curve[n - 1].value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
