// Stand-in for the host application's framework: Syrofen.Support.Library's floating-point comparisons.
using System;

namespace Syrofen.Support.Library
{
    public static class MathLibrary
    {
        public static bool EqualsWithinAbsoluteTolerance(double value1, double value2, double tolerance)
        {
            return Math.Abs(value1 - value2) <= tolerance;
        }

        public static bool EqualsWithinPrecision(double value1, double value2, int digits)
        {
            return Math.Abs(value1 - value2) < Math.Pow(10, -digits);
        }
    }
}
