/*
 * Adds index helpers for Unity's Range, read as count consecutive integers starting at from.
 */
using System;
using JetBrains.Annotations;
 using UnityEngine.SocialPlatforms;
using Range = UnityEngine.SocialPlatforms.Range;

namespace UI.GameMenu.Components
{
    internal static class RangeExtensions
    {
        [PublicAPI]
        public static int Last(this Range range)
        {
            if (range.count == 0) throw new InvalidOperationException("Empty range has no to()");
            // For example, from 3 and count 4 gives a last index of 6.
            return range.from + range.count - 1;
        }

        [PublicAPI]
        public static bool Contains(this Range range, int num)
        {
            // The range is half-open, so from 3 and count 4 contains 3 through 6. An empty range
            // contains nothing.
            return num >= range.@from && num < range.from + range.count;
        }
    }
}
