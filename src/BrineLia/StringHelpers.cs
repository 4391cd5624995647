// Decimal counts and numeric format strings that show values without float noise and tell them apart.
using System;
using System.Linq;

namespace BrineLia
{
    public static class StringHelpers
    {
        private const int MaxCount = 10;

        /// <summary>
        /// The fewest decimals (minCount..maxCount) at which value rounds to itself within tolerance
        /// (default 1e-10, relative to |value| when isRelative), plus addCount, at most maxCount.
        /// </summary>
        public static int GetStringFormatDoubleCountForValue(this double value, int minCount = 0, int maxCount = MaxCount, int addCount = 0, double? tolerance = null, bool isRelative = true)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return minCount;
            double limit = (tolerance ?? 1e-10) * (isRelative ? Math.Abs(value) : 1);
            int count = Math.Max(minCount, 0);
            while (count < maxCount && Math.Abs(Math.Round(value, Math.Min(count, 15)) - value) > limit)
                count++;
            return Math.Min(count + addCount, maxCount);
        }

        /// <summary>
        /// The most decimals any finite value needs; when isDistinguish, the fewest of those that still
        /// tell the distinct values apart.
        /// </summary>
        public static int GetOptimizeStringFormatDoubleCountForValues(double[] values, bool isDistinguish, double? tolerance, bool isRelative)
        {
            double[] finite = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToArray();
            int count = finite.Select(v => v.GetStringFormatDoubleCountForValue(0, MaxCount, 0, tolerance, isRelative)).DefaultIfEmpty(0).Max();
            if (isDistinguish)
            {
                int distinct = finite.Select(v => Math.Round(v, count)).Distinct().Count();
                while (count > 0 && finite.Select(v => Math.Round(v, count - 1)).Distinct().Count() == distinct)
                    count--;
            }
            return count;
        }

        /// <summary>
        /// A format for the values: "F<n>", or "0.##…" with isTrimZeros, where n is the optimized count
        /// plus addCount, between minCount and maxCount.
        /// </summary>
        public static string GetStringFormatForValues(this double[] values, int minCount = 0, int maxCount = MaxCount, int addCount = 0, bool isDistinguish = false, bool isTrimZeros = false)
        {
            int count = Math.Min(maxCount, Math.Max(minCount, GetOptimizeStringFormatDoubleCountForValues(values, isDistinguish, null, true) + addCount));
            if (!isTrimZeros)
                return "F" + count;
            return count > 0 ? "0." + new string('#', count) : "0";
        }

        public static string GetStringFormatForValues(this double value)
        {
            return new[] { value }.GetStringFormatForValues();
        }
    }
}
