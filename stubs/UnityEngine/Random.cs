// Stand-in for the Unity engine: UnityEngine.Random, one seedable generator shared by the game.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _generator = new System.Random();

        public static void InitState(int seed)
        {
            _generator = new System.Random(seed);
        }

        /// <summary>A float in [0, 1], both ends included, as in the engine.</summary>
        public static float value => (float)(_generator.Next(0, 16777217) / 16777216.0);

        /// <summary>Inclusive of both ends for floats.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>The upper end is excluded for ints; an empty range returns its lower end.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return _generator.Next(minInclusive, maxExclusive);
        }

        /// <summary>A uniformly distributed point inside the unit circle.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = value * Mathf.PI * 2f;
                var radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }
    }
}
