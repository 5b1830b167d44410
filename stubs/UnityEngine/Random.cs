// Stand-in for Unity's Random: a seeded generator (setting GAME_RANDOM_SEED, default 0), so runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Generator;

        private static System.Random Generator
        {
            get
            {
                if (s_Generator == null)
                {
                    int seed = 0;
                    int.TryParse(Environment.GetEnvironmentVariable("GAME_RANDOM_SEED"), out seed);
                    s_Generator = new System.Random(seed);
                }
                return s_Generator;
            }
        }

        /// <summary>
        /// NextDouble stays below 1, so value and the float Range never reach their upper bound
        /// here, while Unity documents both bounds as inclusive.
        /// </summary>
        public static float value => (float)Generator.NextDouble();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? Generator.Next(minInclusive, maxExclusive) : minInclusive;
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)Generator.NextDouble() * (maxInclusive - minInclusive);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sqr = v.sqrMagnitude;
                    if (sqr > 1e-4f && sqr <= 1f)
                    {
                        return v / (float)Math.Sqrt(sqr);
                    }
                }
            }
        }

        internal static void Reseed()
        {
            s_Generator = null;
        }
    }
}
