// Stand-in for the Unity engine's math: UnityEngine.Random (one System.Random inside).

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// This is unseeded on every run, and nothing here can fix the seed as Unity's InitState
        /// does.
        /// </summary>
        static System.Random s_Rng = new System.Random();

        public static float value => s_Rng.Next(0, 0x1000001) / (float)0x1000000;

        public static float Range(float min, float max) => min + (max - min) * value;

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return s_Rng.Next(min, max);
            return (int)(max + 1L + s_Rng.NextInt64((long)min - max));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
