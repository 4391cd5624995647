// Stand-in for the host's optimiser interop (COM): the results of an optimisation, kept in an .MCReport storage file,
// with the criterion and the strategy's signals and their inputs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NetStgInterfaces;
using NetStgManaged;

namespace OptimizeManager.interop
{
    public enum ECriterionFunctorType { eCFT_Greater }
    public enum IEInputState { eUserInullableNoNA = 0 }
    public enum InputsOptionalType { Optimizable = 1 }

    public interface IOptimizationResultsHelper
    {
        void GetColumnCount(out uint count);
        void GetInputsColumnCount(out uint count);
        void GetColumnCaption(uint column, out string caption);
        void GetRowCount(out uint count);
        void GetValue(uint row, uint column, out double value);
        void SaveResults(string path);
        void ApplyRowInputs(uint row);
    }

    public interface IReportContainer
    {
        void LoadMCReport(string path);
        void SaveMCReport(string path);
        void GetCurrentOptCriterion(out string name, out ECriterionFunctorType type);
    }

    public interface IOptimizableSignalContainer
    {
        uint SignalCount { get; }
        string this[uint signal] { get; }
        IOptimazableInputContainer get_SignalInputs(uint signal);
    }

    public interface IOptimazableInputContainer
    {
        uint InputCount { get; }
        int this[uint input] { get; }
        int get_IsInputOptimizable(uint input);
        int get_InputValueType(uint input);
        string get_InputName(uint input);
        void GetInputValues(uint input, out string start, out string stop, out string step);
        string get_LocalCurrentValue(uint input);
    }

    /// <summary>
    /// Reads an .MCReport storage: context MCReport/Criterion (Name, Type), MCReport/Results (Caption_k, InputColumns, Row_r),
    /// MCReport/Signal_s (Name) and MCReport/Signal_s/Input_i (Name, State, Optimizable, ValueType, Start, Stop, Step, Current).
    /// get_SignalInputs selects a signal and returns this container as that signal's input container.
    /// </summary>
    public class CClassicReportContainer : IOptimizationResultsHelper, IReportContainer, IOptimizableSignalContainer, IOptimazableInputContainer
    {
        class Input { public IContext Ctx; public string Signal, Name, Start, Stop, Step, Current; public int State, Optimizable, ValueType; }
        class Signal { public string Name; public List<Input> Inputs = new List<Input>(); }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        IFileStorage _storage;
        string _criterion;
        ECriterionFunctorType _criterionType;
        readonly List<string> _captions = new List<string>();
        uint _inputColumns;
        readonly List<double[]> _rows = new List<double[]>();
        readonly List<Signal> _signals = new List<Signal>();
        Signal _selected;

        IContext At(params string[] path)
        {
            var ctx = _storage.CreateContext();
            foreach (var name in path) ctx.EnterContext(name);
            return ctx;
        }

        string Read(IContext ctx, string name)
        {
            object value;
            ((IStorage)_storage).LoadProperty(ctx, name, out value);
            return (string)value;
        }

        int ReadInt(IContext ctx, string name) { return int.Parse(Read(ctx, name) ?? "0", Inv); }

        public void LoadMCReport(string path)
        {
            _storage = new StrorageFactory().CreateFileStorage();
            _storage.OpenFile(path);
            var ctx = At("MCReport", "Criterion");
            _criterion = Read(ctx, "Name");
            _criterionType = (ECriterionFunctorType)Enum.Parse(typeof(ECriterionFunctorType), Read(ctx, "Type"));
            ctx = At("MCReport", "Results");
            string text;
            for (int c = 0; (text = Read(ctx, "Caption_" + c)) != null; c++) _captions.Add(text);
            _inputColumns = uint.Parse(Read(ctx, "InputColumns"), Inv);
            for (int r = 0; (text = Read(ctx, "Row_" + r)) != null; r++)
            {
                var row = text.Split('\t').Select(v => double.Parse(v, Inv)).ToArray();
                if (row.Length != _captions.Count || _inputColumns > _captions.Count) throw new InvalidDataException("Broken results in " + path);
                _rows.Add(row);
            }
            for (int s = 0; (text = Read(At("MCReport", "Signal_" + s), "Name")) != null; s++)
            {
                var signal = new Signal { Name = text };
                for (int i = 0; (text = Read(ctx = At("MCReport", "Signal_" + s, "Input_" + i), "Name")) != null; i++)
                    signal.Inputs.Add(new Input { Ctx = ctx, Signal = signal.Name, Name = text, State = ReadInt(ctx, "State"), Optimizable = ReadInt(ctx, "Optimizable"),
                        ValueType = ReadInt(ctx, "ValueType"), Start = Read(ctx, "Start"), Stop = Read(ctx, "Stop"), Step = Read(ctx, "Step"), Current = Read(ctx, "Current") });
                _signals.Add(signal);
            }
        }

        public void SaveMCReport(string path) { _storage.SaveFile(path); }

        public void GetCurrentOptCriterion(out string name, out ECriterionFunctorType type)
        {
            name = _criterion;
            type = _criterionType;
        }

        public void GetColumnCount(out uint count) { count = (uint)_captions.Count; }
        public void GetInputsColumnCount(out uint count) { count = _inputColumns; }
        public void GetColumnCaption(uint column, out string caption) { caption = _captions[(int)column]; }
        public void GetRowCount(out uint count) { count = (uint)_rows.Count; }
        public void GetValue(uint row, uint column, out double value) { value = _rows[(int)row][column]; }

        /// <summary>The optimised inputs, in signal and input order; the k-th input column holds the k-th of them.</summary>
        List<Input> Optimised()
        {
            return _signals.SelectMany(s => s.Inputs).Where(i => i.State == (int)IEInputState.eUserInullableNoNA && i.Optimizable == (int)InputsOptionalType.Optimizable).ToList();
        }

        public void ApplyRowInputs(uint row)
        {
            var inputs = Optimised();
            int funcCount = _captions.Count - (int)_inputColumns;
            for (int k = 0; k < inputs.Count && k < _inputColumns; k++)
            {
                inputs[k].Current = _rows[(int)row][funcCount + k].ToString("R", Inv);
                ((IStorage)_storage).SaveProperty(inputs[k].Ctx, "Current", inputs[k].Current);
            }
        }

        /// <summary>Writes the results as an .ors file; its data type: FULL_DATA when the runs cover the inputs' start/stop/step grid, PARTIAL_DATA for a part of it, else GA_DATA.</summary>
        public void SaveResults(string path)
        {
            var inputs = Optimised();
            int funcCount = _captions.Count - (int)_inputColumns;
            var names = Enumerable.Range(0, (int)_inputColumns).Select(k => k < inputs.Count ? inputs[k] : new Input { Name = _captions[funcCount + k], Signal = "" }).ToList();
            File.WriteAllLines(path, new[] { DataType(inputs), string.Join("\t", _captions.Take(funcCount)), string.Join("\t", names.Select(i => i.Name)), string.Join("\t", names.Select(i => i.Signal)) }
                .Concat(_rows.Select(r => string.Join("\t", r.Select(v => v.ToString("R", Inv))))));
        }

        string DataType(List<Input> inputs)
        {
            if (inputs.Count == 0 || inputs.Count != _inputColumns) return "GA_DATA";
            int funcCount = _captions.Count - (int)_inputColumns;
            long count;
            double gridSize = 1;
            foreach (var input in inputs) { GridIndex(input, double.Parse(input.Start, Inv), out count); gridSize *= count; }
            var runs = new HashSet<string>();
            foreach (var row in _rows)
            {
                var key = "";
                for (int k = 0; k < inputs.Count; k++)
                {
                    long index = GridIndex(inputs[k], row[funcCount + k], out count);
                    if (index < 0) return "GA_DATA";
                    key += index + ",";
                }
                runs.Add(key);
            }
            return runs.Count == gridSize ? "FULL_DATA" : "PARTIAL_DATA";
        }

        /// <summary>The index of value among Start, Start + Step, ... up to Stop, Stop itself being the last point; -1 when off them.</summary>
        static long GridIndex(Input input, double value, out long count)
        {
            double start = double.Parse(input.Start, Inv), stop = double.Parse(input.Stop, Inv);
            double step = Math.Abs(double.Parse(input.Step, Inv)) * Math.Sign(stop - start), tolerance = Math.Abs(step) * 1e-6 + 1e-12;
            long n = step == 0 ? 0 : (long)Math.Floor((stop - start) / step + 1e-9);
            bool isStopOff = Math.Abs(start + n * step - stop) > tolerance;
            count = n + (isStopOff ? 2 : 1);
            if (isStopOff && Math.Abs(value - stop) <= tolerance) return n + 1;
            long index = step == 0 ? 0 : (long)Math.Round((value - start) / step);
            return index >= 0 && index <= n && Math.Abs(start + index * step - value) <= tolerance ? index : -1;
        }

        public uint SignalCount { get { return (uint)_signals.Count; } }
        public string this[uint signal] { get { return _signals[(int)signal].Name; } }
        public IOptimazableInputContainer get_SignalInputs(uint signal)
        {
            _selected = _signals[(int)signal];
            return this;
        }

        uint IOptimazableInputContainer.InputCount { get { return (uint)_selected.Inputs.Count; } }
        int IOptimazableInputContainer.this[uint input] { get { return _selected.Inputs[(int)input].State; } }
        int IOptimazableInputContainer.get_IsInputOptimizable(uint input) { return _selected.Inputs[(int)input].Optimizable; }
        int IOptimazableInputContainer.get_InputValueType(uint input) { return _selected.Inputs[(int)input].ValueType; }
        string IOptimazableInputContainer.get_InputName(uint input) { return _selected.Inputs[(int)input].Name; }
        void IOptimazableInputContainer.GetInputValues(uint input, out string start, out string stop, out string step)
        {
            var i = _selected.Inputs[(int)input];
            start = i.Start;
            stop = i.Stop;
            step = i.Step;
        }
        string IOptimazableInputContainer.get_LocalCurrentValue(uint input) { return _selected.Inputs[(int)input].Current; }
    }
}
