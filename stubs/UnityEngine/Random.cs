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

        /// <summary>A uniformly distributed point inside the unit sphere.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                var direction = onUnitSphere;
                return direction * (float)System.Math.Pow(value, 1.0 / 3.0);
            }
        }

        /// <summary>A uniformly distributed point on the unit sphere.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                var z = Range(-1f, 1f);
                var angle = value * Mathf.PI * 2f;
                var radius = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, z);
            }
        }

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) =>
            ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) =>
            ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);

        /// <summary>A colour from a random hue, saturation, value and alpha, each within its range.</summary>
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            var hue = Mathf.Lerp(hueMin, hueMax, value);
            var saturation = Mathf.Lerp(saturationMin, saturationMax, value);
            var brightness = Mathf.Lerp(valueMin, valueMax, value);
            var color = Color.HSVToRGB(hue, saturation, brightness, true);
            color.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return color;
        }
    }
}
