// Stand-in for Unity's UnityEngine.Random: static random numbers backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Seeded by System.Random's default; unlike Unity's Random, this sequence cannot be
        /// reseeded or its state saved.
        /// </summary>
        static System.Random s_Rng = new System.Random();
        static readonly object s_Lock = new object();

        // [0..1], both ends included.
        public static float value
        {
            get { lock (s_Lock) return s_Rng.Next(0x1000001) / (float)0x1000000; }
        }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        // [min..max) ; min when both are equal; (max..min] when max < min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            lock (s_Lock) return min < max ? s_Rng.Next(min, max) : s_Rng.Next(max + 1, min + 1);
        }
    }
}
