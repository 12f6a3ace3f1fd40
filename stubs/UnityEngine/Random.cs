// Stand-in for the Unity engine: Random, the engine's shared random numbers.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random _random = new System.Random();

        // From 0 to 1.
        public static float value { get { return _random.NextSingle(); } }

        // From min to max.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // min included, max excluded; min when the range is empty.
        public static int Range(int min, int max) { return max > min ? _random.Next(min, max) : min; }
    }
}
