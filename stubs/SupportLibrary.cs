// Stand-in for the host modeling framework: its support library helpers.
using System;
using System.Linq;

namespace Syrofen.Support.Library
{
    public static class ArrayLibrary
    {
        /// <summary>
        /// The items of both arrays, in order, each once.
        /// </summary>
        public static string[] Combine(string[] first, string[] second)
        {
            return first.Concat(second).Distinct().ToArray();
        }
    }

    public static class MathLibrary
    {
        public static bool EqualsWithinAbsoluteTolerance(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }
    }
}
