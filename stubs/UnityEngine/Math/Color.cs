// Stand-in for UnityEngine: Color, Color32 and Gradient with real blending.
using System;
using System.Globalization;

namespace UnityEngine {
    [Serializable]
    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color Lerp(Color x, Color y, float t) {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static bool operator ==(Color x, Color y) {
            float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
            return dr * dr + dg * dg + db * db + da * da < 1e-10f;
        }
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    [Serializable]
    public struct Color32 {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color32 Lerp(Color32 x, Color32 y, float t) {
            t = Mathf.Clamp01(t);
            return new Color32((byte)(x.r + (y.r - x.r) * t), (byte)(x.g + (y.g - x.g) * t), (byte)(x.b + (y.b - x.b) * t), (byte)(x.a + (y.a - x.a) * t));
        }
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    [Serializable]
    public struct GradientColorKey {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Colour and alpha blend linearly between their keys, which are in time order.
    [Serializable]
    public class Gradient {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// Keys come only from serialization here, and blending is always used; Unity's Gradient
        /// can also be set through colorKeys, alphaKeys or SetKeys, and in its Fixed mode it steps
        /// between key colours instead of blending.
        /// </summary>
        public Color Evaluate(float time) {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0) {
                int i = 0;
                while (i < n && m_ColorKeys[i].time < time) i++;
                if (i == 0) c = m_ColorKeys[0].color;
                else if (i == n) c = m_ColorKeys[n - 1].color;
                else {
                    GradientColorKey p = m_ColorKeys[i - 1], q = m_ColorKeys[i];
                    c = Color.Lerp(p.color, q.color, q.time > p.time ? (time - p.time) / (q.time - p.time) : 1f);
                }
            }
            n = m_AlphaKeys.Length;
            if (n > 0) {
                int i = 0;
                while (i < n && m_AlphaKeys[i].time < time) i++;
                if (i == 0) c.a = m_AlphaKeys[0].alpha;
                else if (i == n) c.a = m_AlphaKeys[n - 1].alpha;
                else {
                    GradientAlphaKey p = m_AlphaKeys[i - 1], q = m_AlphaKeys[i];
                    c.a = Mathf.Lerp(p.alpha, q.alpha, q.time > p.time ? (time - p.time) / (q.time - p.time) : 1f);
                }
            }
            return c;
        }
    }
}
