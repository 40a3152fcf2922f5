/*
 * Compares doubles with a fixed tolerance of 0.000001. For example, 1.0 equals 1.0000005, and 1.0
 * is not smaller than it, because a must fall below b by more than the tolerance. Truncate drops
 * the fraction toward zero, so -2.7 gives -2.
 */
using System;

namespace EVVONEX.Pub
{
    /// <summary>
    /// 浮点数比较（金额等按 0.000001 的误差比较）。
    /// </summary>
    public static class MathUtils
    {
        private const double Epsilon = 0.000001;

        public static bool DoubleAEuqalToDoubleB(double a, double b)
        {
            return Math.Abs(a - b) < Epsilon;
        }

        public static bool DoubleASmallerThanDoubleB(double a, double b)
        {
            return a < b - Epsilon;
        }

        public static int Truncate(double d)
        {
            return (int)Math.Truncate(d);
        }
    }
}
