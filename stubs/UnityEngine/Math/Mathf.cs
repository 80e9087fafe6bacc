// Stand-in for UnityEngine: Mathf float helpers with real maths (PerlinNoise is a gradient noise of its own).
using System;

namespace UnityEngine {
    public static class Mathf {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

        static readonly int[] perm = MakePermutation();

        static int[] MakePermutation() {
            var rng = new System.Random(1);
            int[] p = new int[512];
            for (int i = 0; i < 256; i++) p[i] = i;
            for (int i = 255; i > 0; i--) { int j = rng.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
            for (int i = 0; i < 256; i++) p[i + 256] = p[i];
            return p;
        }

        static float Grad(int h, float x, float y) {
            switch (h & 7) {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        // Gradient noise, 0.5 on whole coordinates, roughly within 0..1.
        public static float PerlinNoise(float x, float y) {
            int xf = (int)Math.Floor(x), yf = (int)Math.Floor(y);
            int xi = xf & 255, yi = yf & 255;
            x -= xf; y -= yf;
            float u = Fade(x), v = Fade(y);
            int a = perm[xi] + yi, b = perm[xi + 1] + yi;
            float n0 = Lerp(Grad(perm[a], x, y), Grad(perm[b], x - 1f, y), u);
            float n1 = Lerp(Grad(perm[a + 1], x, y - 1f), Grad(perm[b + 1], x - 1f, y - 1f), u);
            // The result is clamped into 0..1, while Unity's noise can stray slightly outside that
            // range.
            return Clamp01(0.5f + 0.5f * Lerp(n0, n1, v));
        }
    }
}
