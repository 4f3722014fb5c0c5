/*
 * Small numeric helpers for widening to double, rounding and tolerant equality.
 */
using System;

namespace ToolBox
{
    public static class DoubleExtensions
    {
        public static double ToDouble(this int i)
        {
            return Convert.ToDouble(i);
        }

        public static double ToDouble(this long l)
        {
            return Convert.ToDouble(l);
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 gives 2. Results outside the Int32 range throw
        /// OverflowException.
        /// </summary>
        public static double RoundToInt(this double value)
        {
            return Convert.ToInt32(Math.Round(value));
        }

        public static bool CompareWithEpsilon(this double value, double otherValue, double epsilon = 1.0E-09)
        {
            // This equality check catches matching infinities, where subtracting would give NaN
            // and fail the epsilon test.
            if (object.Equals(value, otherValue))
            {
                return true;
            }

            return Math.Abs(value - otherValue) < epsilon;
        }
    }
}
