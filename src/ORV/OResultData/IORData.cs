// One optimisation result set as the views read it, and how completely its runs cover the inputs' grid.
using System;
using System.Windows;

namespace ORV.OResultData
{
    public enum ResultCompleteType { Unknown, Full, Partial, GA, Corrupted }

    public interface IORData : IDisposable
    {
        bool IsMCReport { get; }
        bool IsNormalizeData { get; }
        bool IsNormalizeDataToDetectHollow { get; }
        void SaveAsORS(string filename);
        void SaveAsMCReport(string filename);
        void SaveAsCSV(string filename);
        void ApplyRow(int row_index, Window owner);
        string[] FuncNames { get; }
        string[] InputNames { get; }
        string[] SignalNames { get; }
        string[] SignalInputNames { get; }
        int RowCount { get; }
        /// <summary>
        /// Both arrays are indexed [row, column] for RowCount rows. Value's columns follow
        /// FuncNames, and Input's columns follow the headers that come after the functions.
        /// </summary>
        double[,] Input { get; }
        double[,] Value { get; }
        string FileName { get; }
        ResultCompleteType DataTypeComplete { get; }
        string StrategyInfo { get; }
        bool IsFileMode { get; }
        string FuncOptimizeName { get; }
    }
}
