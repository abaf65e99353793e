using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assemblies.Common
{
    public static class PathExtension
    {
        /// <summary>
        /// Joins two segments with exactly one slash: "a/" and "/b" give "a/b". A leading slash on
        /// path1 is kept, so an absolute path stays absolute.
        /// </summary>
        public static string AddPath(this string path1, string path2)
        {
            return path1.TrimEnd('/') + '/' + path2.Trim('/');
        }
    }

    public static class IListExtension
    {
        private static System.Random rng = new System.Random();

        /// <summary>
        /// Fisher-Yates shuffle in place, using one shared System.Random. Lists with fewer than two
        /// items are left unchanged.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            var n = list.Count;
            while (n > 1)
            {
                n--;
                var k = rng.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }

    public static class RandomExtension
    {
        /// <summary>
        /// Maps the x coordinate of a random point in the unit circle to 0..maxValue. Values near
        /// the middle come up more often than the ends.
        /// </summary>
        public static int NormalizedRandom(int maxValue)
        {
            return Mathf.RoundToInt((UnityEngine.Random.insideUnitCircle / 2f + Vector2.one / 2f).x * maxValue);
        }
    }
}
