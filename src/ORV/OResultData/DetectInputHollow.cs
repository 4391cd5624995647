/*
 * Collects distinct numeric values, such as the settings of one optimized parameter, and reports
 * whether their sorted sequence has uneven gaps. Values are added one at a time through AddVal,
 * which may round them first and skips duplicates. CheckIsDataContainsHollow then sorts a copy and
 * compares every gap with the first one. Reset empties the list so the same detector can check
 * another series.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ORV.OResultData
{
    /// <summary>
    /// Check on data (optimizations list) contain hollow
    /// </summary>
    public class DetectInputHollow
    {
        /// <summary>
        /// Together with the next flag, this decides whether AddVal rounds a value or stores it
        /// unchanged.
        /// </summary>
        bool _isNormalizeData;
        bool _isNormalizeDataToDetectHollow;
     
        /// <summary>
        /// Kept free of duplicates by AddVal, so CountVals counts distinct values, not calls.
        /// </summary>
        List<decimal> values = new List<decimal>();

        /// <summary>
        /// Get count values
        /// </summary>
        public int CountVals { get { return values.Count; } }

        /// <summary>
        /// Initialize new detector
        /// </summary>
        /// <param name="isNormalizeData">Is use normalize values</param>
        /// <param name="isNormalizeDataToDetectHollow">Is use validation values and you want to detect the hollow</param>
        public DetectInputHollow(bool isNormalizeData, bool isNormalizeDataToDetectHollow)
        {
            _isNormalizeData = isNormalizeData;
            _isNormalizeDataToDetectHollow = isNormalizeDataToDetectHollow;
        }

        /// <summary>
        /// Add new value for check
        /// </summary>
        /// <param name="val">value</param>
        public void AddVal(double val)
        {
            decimal cvalVal = 0;
            // Rounding happens only when the hollow-detection flag is set and the normalize flag
            // is not. In that case NaN is stored as 0. In the other branch the plain decimal
            // conversion is applied, which throws OverflowException for NaN or out-of-range
            // doubles.
            if (_isNormalizeDataToDetectHollow && !_isNormalizeData)
                cvalVal = double.IsNaN(val) ? 0 : (decimal)Math.Round(val, BrineLia.StringHelpers.GetStringFormatDoubleCountForValue(val, 0, 10, 0, null, true));
            else
                cvalVal = (decimal)val;

            // The Contains check is a linear search, so building a list of n values costs about n
            // squared comparisons.
            if (!values.Contains(cvalVal))
                values.Add(cvalVal);
        }

        /// <summary>
        /// Check whether there is a hollow or not
        /// </summary>
        /// <returns></returns>
        public bool CheckIsDataContainsHollow()
        {
            decimal[] _orderedValues = (from o in values orderby o select o).ToArray();
            bool result = false;            
            // With two or fewer distinct values there is only one gap or none, so the result stays
            // false.
            if (_orderedValues.Length > 2)
            {
                decimal d = _orderedValues[1] - _orderedValues[0];
                for (int i = 2; i < _orderedValues.Length; ++i)
                {
                    // Every gap except the last must equal the first gap exactly.
                    if (i < _orderedValues.Length - 1)
                    {
                        if (d.CompareTo(_orderedValues[i] - _orderedValues[i - 1]) != 0)
                        {
                            result = true;
                            break;
                        }
                    }
                    else
                    {
                        // The last gap may be smaller than the first one but not larger. For 1, 2,
                        // 3, 3.5 the first gap is 1 and the last is 0.5, so the result is false.
                        // For 1, 2, 3, 4.5 the last gap is 1.5, so the result is true.
                        if (d.CompareTo(_orderedValues[i] - _orderedValues[i - 1]) < 0)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reset detector values
        /// </summary>
        public void Reset()
        {
            values.Clear();
        }
    }
}
