// Stand-in for the host's optimisation results data provider (COM): reads and writes .ors results files.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace OptimizationResultsDataProvider.interop
{
    public enum DataTypeComplete { FULL_DATA, PARTIAL_DATA, GA_DATA }

    public interface IOptimizationResultsDataSource
    {
        DataTypeComplete GetDataType();
        uint GetFunctionCount();
        string GetFunctionName(uint index);
        uint GetInputCount();
        string GetInputName(uint index);
        string GetSignalName(uint index);
        uint GetDataLength();
        double GetFunctionValue(uint row, uint index);
        double GetInputValue(uint row, uint index);
    }

    public interface IOptimizationResultsDataSaver { void SaveAs(string path); }

    public class COptimizationResultsManager
    {
        public IOptimizationResultsDataSource Load(string path) { return new OrsDataSource(path); }
    }

    /// <summary>.ors: data type line, tab-separated function names, input names, signal names, then one line per run (function values, input values).</summary>
    class OrsDataSource : IOptimizationResultsDataSource, IOptimizationResultsDataSaver
    {
        readonly DataTypeComplete _type;
        readonly string[] _funcs, _inputs, _signals;
        readonly double[][] _rows;

        public OrsDataSource(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.Length < 4 || !Enum.IsDefined(typeof(DataTypeComplete), lines[0])) throw new InvalidDataException("Not an .ors file: " + path);
            _type = (DataTypeComplete)Enum.Parse(typeof(DataTypeComplete), lines[0]);
            _funcs = Split(lines[1]);
            _inputs = Split(lines[2]);
            _signals = Split(lines[3]);
            _rows = lines.Skip(4).Where(l => l.Length > 0).Select(l => l.Split('\t').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            if (_signals.Length != _inputs.Length || _rows.Any(r => r.Length != _funcs.Length + _inputs.Length)) throw new InvalidDataException("Broken .ors file: " + path);
        }

        static string[] Split(string line) { return line.Length == 0 ? new string[0] : line.Split('\t'); }

        public DataTypeComplete GetDataType() { return _type; }
        public uint GetFunctionCount() { return (uint)_funcs.Length; }
        public string GetFunctionName(uint index) { return _funcs[index]; }
        public uint GetInputCount() { return (uint)_inputs.Length; }
        public string GetInputName(uint index) { return _inputs[index]; }
        public string GetSignalName(uint index) { return _signals[index]; }
        public uint GetDataLength() { return (uint)_rows.Length; }
        public double GetFunctionValue(uint row, uint index) { return _rows[row][index]; }
        public double GetInputValue(uint row, uint index) { return _rows[row][_funcs.Length + index]; }

        public void SaveAs(string path)
        {
            File.WriteAllLines(path, new[] { _type.ToString(), string.Join("\t", _funcs), string.Join("\t", _inputs), string.Join("\t", _signals) }
                .Concat(_rows.Select(r => string.Join("\t", r.Select(v => v.ToString("R", CultureInfo.InvariantCulture))))));
        }
    }
}
