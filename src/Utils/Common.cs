using System;
using System.Linq;

namespace Utils
{
    public static class Common
    {
        private const double epsilon = 1e-6;

        /// <summary>
        /// The element after index i, wrapping around to the first.
        /// </summary>
        public static T Next<T>(T[] array, int i)
        {
            return array[(i + 1) % array.Length];
        }

        public static bool AlmostEqualsZero(this double value)
        {
            return Math.Abs(value) < epsilon;
        }

        public static bool EqualDoubles(this double a, double b)
        {
            return (a - b).AlmostEqualsZero();
        }

        public static int ToRoundedInt(this double value)
        {
            return (int)Math.Round(value);
        }

        /// <summary>
        /// Returns a copy of the array without its last element.
        /// </summary>
        public static T[] RemoveLast<T>(this T[] array)
        {
            return array.Take(array.Length - 1).ToArray();
        }

        public static string WrapInQuotes(this string value)
        {
            return "\"" + value + "\"";
        }
    }
}
