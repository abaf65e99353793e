using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Entities
{
    /// <summary>
    /// Bit masks over enums whose values are bit positions, not flags.
    /// </summary>
    public static class EnumMaskUtil
    {
        public static IEnumerable<Int32> GetValues<T>()
        {
            // The Cast to Int32 requires an int-backed enum; other underlying types throw.
            return Enum.GetValues(typeof(T)).Cast<Int32>();
        }
        
        public static Int32 GetFullMask<T>()
        {
            /* Aggregate will call the Func for all additional values in the IEnumerable
               We set the initial value of the aggregate to 0 and combine it with the first value;
               thus we'll iterate through all values
             */
            return GetMask<T>(GetValues<T>());
        }

        public static Int32 GetEmptyMask<T>()
        {
            return 0;
        }
        
        /// <summary>
        /// Each value t sets bit 1 &lt;&lt; t; values 0 and 2 give mask 5. Shifts use t mod 32, so
        /// 32 aliases to bit 0.
        /// </summary>
        public static Int32 GetMask<T>(IEnumerable<Int32> traits)
        {
            return traits.Aggregate(0, (current, t) => 
                                           current | (1 << t));
        }
    }
}
