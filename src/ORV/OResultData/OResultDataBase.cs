/*
 * Holds one optimization result set as arrays indexed by run: input values in _inputs and function
 * outputs in _values, plus name arrays that label their columns. Concrete subclasses fill these
 * fields and supply disposal, saving and row application. This base turns the arrays into text for
 * CSV files and the clipboard, and detects whether any input column steps unevenly. Two registry
 * flags, each read lazily once per instance, control whether inputs are rounded before that step
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using OptimizeManager;
using BrineLia;
using Microsoft.Win32;
using ORV.Controls;

namespace ORV.OResultData
{
    /// <summary>
    /// Класс хранит результаты работы движка и дополнительную информацию - стратегию, зависимости 
    /// параметров от входов, более удобные структуры - сигналы и т.п.
    /// </summary>
    abstract class OResultDataBase: IORData, IDisposable
    {
        #region basefields
        /// <summary>
        /// _funcNames labels the leading columns of _values and _inputNames the columns of _inputs;
        /// export reads _values up to _funcNames.Length columns and _inputs up to
        /// _inputNames.Length columns.
        /// </summary>
        protected string[] _funcNames;
        protected string[] _inputNames;
        protected string[] _signalNames;
        protected string[] _sigInpNames;
        
        /// <summary>
        /// Массив значений входных переменных для прогонов
        /// [прогон, входная переменная]
        /// </summary>
        protected double[,] _inputs;
        

        /// <summary>
        /// Массив значений выходных значений для прогонов
        /// [прогон, целевая_функция][прогон, сигнал][прогон, зависимый_вход]
        /// </summary>
        protected double[,] _values;
        protected string _strategyInfo;
        protected string _funcOptimizeName;
        protected ResultCompleteType _complete_type;
        protected bool _isFileMode = true;
        protected OptimizeManager.interop.ECriterionFunctorType _funcOptimizeType = 
            OptimizeManager.interop.ECriterionFunctorType.eCFT_Greater;

        public abstract bool IsMCReport { get; }
        #endregion

        #region writing files, clipboarding
        public abstract void Dispose();

        /// <summary>
        /// Null until first read, after which the registry is not consulted again for this
        /// instance.
        /// </summary>
        private bool? _isNormalizeData = null;
        public bool IsNormalizeData
        {
            get
            {
                if (_isNormalizeData == null)
                {
                    string val = "False";
                    RegHelpers.ReadRegistryString(Properties.Settings.Default.RegMain, "IsNormalizeData", ref val, val);
                    bool val_bool = false;
                    // A missing, blank or unparseable registry value yields false.
                    if (!String.IsNullOrWhiteSpace(val) && Boolean.TryParse(val, out val_bool))
                    {
                        _isNormalizeData = val_bool;
                    }
                    else
                    {
                        _isNormalizeData = false;
                    }
                }
                return _isNormalizeData.Value;
            }
        }

        private bool? _isNormalizeDataToDetectHollow = null;
        public bool IsNormalizeDataToDetectHollow
        {
            get
            {
                if (_isNormalizeDataToDetectHollow == null)
                {
                    string val = "True";
                    RegHelpers.ReadRegistryString(Properties.Settings.Default.RegMain, "IsNormalizeDataToDetectHollow", ref val, val);
                    bool val_bool = true;
                    // The default passed in is True, while a blank or unparseable stored value
                    // yields false.
                    if (!String.IsNullOrWhiteSpace(val) && Boolean.TryParse(val, out val_bool))
                    {
                        _isNormalizeDataToDetectHollow = val_bool;
                    }
                    else
                    {
                        _isNormalizeDataToDetectHollow = false;
                    }
                }
                return _isNormalizeDataToDetectHollow.Value;
            }
        }

        public virtual void SaveAsORS(string filename) { }
        public virtual void SaveAsMCReport(string filename) { }

        /// <summary>
        /// Semicolon-separated, with a header line first and then one line per run; numbers use a
        /// dot decimal separator whatever the current culture.
        /// </summary>
        public virtual void SaveAsCSV(string filename)
        {
            var lines = this.ToLines(";");
            System.IO.File.WriteAllLines(filename, lines);
        }

        /// <summary>
        /// indexCols selects columns by combined index: function columns first (0 to
        /// FuncNames.Length-1), then the inputs.
        /// </summary>
        public virtual void SaveAsCSV(string filename, int[] indexCols)
        {
            var lines = this.ToLines(";", indexCols);
            System.IO.File.WriteAllLines(filename, lines);
        }


        /// <summary>
        /// Joins values with the separator using each element's default ToString; nothing is quoted
        /// or escaped.
        /// </summary>
        private string makeLine<T>(T[] col, string Separator)
        {
            string line = "";
            for (int i = 0; i < col.Length; i++)
            {
                line += col[i];
                if (i < col.Length - 1)
                    line += Separator;
            }
            return line;
        }

        /// <summary>
        /// Builds one run's fields in combined column order. Example with two functions and three
        /// inputs: index 1 reads _values[row,1] and index 3 reads _inputs[row,1]; with indexCols
        /// {3,1} only these two are kept, in ascending index order whatever the order of indexCols.
        /// Signal and dependent-input columns stored after the functions in _values are never
        /// exported.
        /// </summary>
        private string[] extractRow(uint row_index, int[] indexCols = null)
        {
            var fLen = (uint)_funcNames.Length;
            var tLen = (uint)(fLen + _inputNames.Length);
            var vals = new List<string>();
            // A fresh NumberFormatInfo with only the decimal separator set keeps the output
            // independent of the user's culture.
            System.Globalization.NumberFormatInfo en = new System.Globalization.NumberFormatInfo();
            en.NumberDecimalSeparator = ".";
            for (uint i = 0; i < tLen; ++i)
            {
                if (indexCols != null)
                {
                    if (indexCols.Contains((int)i))
                    {
                        if (i < fLen)
                        {
                            vals.Add(_values[row_index, i].ToString(en));
                        }
                        else
                        {
                            vals.Add(_inputs[row_index, i - fLen].ToString(en));
                        }
                    }
                }
                else
                {
                    if (i < fLen)
                    {
                        vals.Add(_values[row_index, i].ToString(en));
                    }
                    else
                    {
                        vals.Add(_inputs[row_index, i - fLen].ToString(en));
                    }
                }
            }
            return vals.ToArray();
        }

        /// <summary>
        /// The header line comes from Utils.ExtractHeaders with the same column filter, so headers
        /// and data line up; the capacity is RowCount plus one for that header.
        /// </summary>
        private List<string> ToLines(string Separator,int[] indexCols=null)
        {
            int count = this.RowCount;
            var lines = new List<string>(this.RowCount + 1);
            string[] headers;
            Utils.ExtractHeaders(this, out headers,indexCols);
            lines.Add(this.makeLine(headers,Separator));
            for (uint i = 0; i < count; ++i)
            {
                lines.Add(this.makeLine(extractRow(i,indexCols),Separator));
            }
            return lines;
        }

        /// <summary>
        /// Tab separators let the text paste into spreadsheet cells; every line, the last included,
        /// ends with a newline from AppendLine.
        /// </summary>
        public virtual void Copy2ClipboardAsText()
        {
            var lines = this.ToLines("\t");
            var builder = new StringBuilder();
            foreach (string line in lines)
            {
                builder.AppendLine(line);
            }
            // Clipboard.SetText has to run on an STA thread, such as the WPF UI thread.
            Clipboard.SetText(builder.ToString());
        }

        public virtual void Copy2ClipboardAsText(int[] indexCols)
        {
            var lines = this.ToLines("\t",indexCols);
            var builder = new StringBuilder();
            foreach (string line in lines)
            {
                builder.AppendLine(line);
            }
            Clipboard.SetText(builder.ToString());
        }
        #endregion

        #region IORData impl
        public virtual void ApplyRow(int row_index, Window owner) { }
        public virtual string[] FuncNames { get { return _funcNames; } }
        public virtual string[] InputNames { get { return _inputNames; } }
        public virtual string[] SignalNames { get { return _signalNames; } }
        public virtual string[] SignalInputNames { get { return _sigInpNames; } }

        /// <summary>
        /// The run count comes from _inputs alone; _values is read with the same row indices.
        /// </summary>
        public virtual int RowCount { get { return _inputs.GetLength(0); } }
        public virtual double[,] Input { get { return _inputs; } }
        public virtual double[,] Value { get { return _values; } }
        public virtual string FileName { get { return ""; } }
        public ResultCompleteType DataTypeComplete { get { return _complete_type; } }

        public string StrategyInfo { get { return _strategyInfo; } }

        public virtual bool IsFileMode { get { return _isFileMode; } }
        #endregion

        public string FuncOptimizeName { get { return _funcOptimizeName; } }

        public OptimizeManager.interop.ECriterionFunctorType FuncOptimizeType { get { return _funcOptimizeType; } }

        /// <summary>
        /// Проверка значений входов на наличие приращений точки, которые меньше допустимых
        /// Для этого смотрим, что каждая компонента точки отличается от аналогичной компоненты следующей
        /// (при необходимости после округления)
        /// Потом вычисляем разницу между компонентами для каждой точки. Для компонент от 2-ой и далее проверяем, что
        /// разница не меньше разницы для первой компоненты
        /// </summary>
        /// <returns></returns>
        public bool CalcIsDataContainsHollow()
        {
            // With no inputs the result is true; with zero or one run it stays false, since there
            // are no steps to compare.
            var ret = this._inputs == null;
            if (this._inputs!=null)
            {
                var i_rows = this._inputs.GetLength(0);
                if (i_rows>1)
                {
                    var i_cols = this._inputs.GetLength(1);
                    decimal? diff_f=null;
                    decimal? orig_val1 = null;
                    
                    decimal? pred1;
                    decimal? orig1;
                    
                    decimal? curr_diff=null;
                    decimal? prev_val=null;
                    int comp=0;
                    // Each column is checked on its own, with diff_f and pred1 reset; the loop
                    // stops at the first column that shows an irregular step.
                    for (int i = 0; i < i_cols; i++)
                    {
                        if (ret)
                            break;
                        
                        diff_f = null;
                        pred1 = null;

                        // Values are rounded only when IsNormalizeDataToDetectHollow is set and
                        // IsNormalizeData is not; the digit count comes from
                        // StringHelpers.GetStringFormatDoubleCountForValue, and NaN becomes 0.
                        if (IsNormalizeDataToDetectHollow && !IsNormalizeData)
                        {
                            orig1 = double.IsNaN(this._inputs[0, i]) ? (decimal?)0 : (decimal)Math.Round(this._inputs[0, i],
                                StringHelpers.GetStringFormatDoubleCountForValue(this._inputs[0, i], 0, 10, 0, null, true));
                            orig_val1 = orig1;
                        }
                        else
                        {
                            orig1 = (decimal)this._inputs[0, i];
                            orig_val1 = orig1;
                        }
                        
                        
                        for (int j = 1; j < i_rows; j++)
                        {
                            prev_val=orig1;
                            if (IsNormalizeDataToDetectHollow && !IsNormalizeData)
                            {
                                orig1 = double.IsNaN(this._inputs[j, i]) ? (decimal?)0 : (decimal)Math.Round(this._inputs[j, i],
                                    StringHelpers.GetStringFormatDoubleCountForValue(this._inputs[j, i], 0, 10, 0, null, true));
                            }
                            else
                            {
                                orig1 = (decimal)this._inputs[j, i];
                            }
                            // Rows that repeat the last distinct value, after any rounding, while
                            // other columns vary are passed over.
                            if (orig1 != prev_val)
                            {
                                // diff_f is the column's first step and becomes the reference that
                                // all later steps are measured against.
                                if (diff_f==null)
                                {
                                    diff_f = orig1 - prev_val;
                                }

                                // Steps that land back on the column's first value are skipped, so
                                // a grid that wraps from its last value to its first does not
                                // count as an uneven step.
                                if (orig1.Value.CompareTo( orig_val1)!=0)
                                {

                                    // Example: 0, 1, 2, 0, 1, 2 gives diff_f 1 with every step
                                    // equal to 1 and the wrap to 0 skipped, so the result is
                                    // false; 0, 1, 3 gives a step of 2, larger than 1, so the
                                    // result is true.
                                    curr_diff = orig1 - prev_val;
                                    comp = curr_diff.Value.CompareTo(diff_f);
                                    if (comp!=0)
                                    {
                                        // A smaller step is accepted if it is the first smaller
                                        // one or equals that first one, as in 0, 2, 4, 5, where
                                        // the final step of 1 is kept in pred1; any other smaller
                                        // size, or any larger step, marks a hollow.
                                        if (comp<0)
                                        {
                                            if (pred1 == null)
                                            {
                                                pred1 = curr_diff;
                                                continue;
                                            }
                                            else
                                            {
                                                if (pred1.Value.CompareTo(curr_diff)==0)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        
                                        ret = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Example: input "inp1" and signal "sig" give "inp1 (sig)".
        /// </summary>
        protected static string makeSignalInputName(string input, string signal)
        {
            return input+" ("+signal+")";
        }
    }
}
