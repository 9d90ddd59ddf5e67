// Stand-in for UnityEngine.Random (int Range excludes max, float Range and value include both ends); a fixed seed, so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(Seed);
        const int Seed = 1;

        static Random() { FrameLoop.Resetting += () => rng = new System.Random(Seed); }

        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
