// Stand-in for UnityEngine: Random on System.Random (Unity's inclusive/exclusive range rules).
namespace UnityEngine {
    public static class Random {
        static System.Random rng = new System.Random();

        // 0..1, both ends included.
        public static float value => rng.Next(0, 0x1000001) / (float)0x1000000;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Uniform within the unit ball.
        public static Vector3 insideUnitSphere {
            get {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
                return p;
            }
        }

        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;
    }
}
