// Stand-in for UnityEngine.Random (engine stand-in): seedable generator; int Range excludes max, float Range includes it.
namespace UnityEngine
{
    public static class Random
    {
        // Fixed start seed so that runs repeat; InitState/seed reseed it.
        static System.Random rng = new System.Random(0);

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // Uniform in [0, 1], both ends included.
        public static float value => (float)(rng.Next(0x1000001) / 16777216.0);

        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return (int)rng.NextInt64(min, max);
            return (int)rng.NextInt64((long)max + 1, (long)min + 1);
        }
    }
}
