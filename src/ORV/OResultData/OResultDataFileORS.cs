/*
 * Loads an optimization results file through a COM data provider and copies it into the base-class
 * arrays. These are function names, input and signal names, unique signal:input labels, and the
 * input and value tables. The constructor reports failure through its out parameters instead of
 * throwing: a missing COM object, running out of memory, or any other load error sets isError and
 * a message, leaving later data unset. The steps run in a fixed order because LoadTable sizes its
 * arrays from the name arrays filled by LoadFuncs and LoadInputs. SaveAsORS and Dispose reuse the
 * data source and manager kept from loading.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using ORV.Properties;

using OptimizationResultsDataProvider.interop;

namespace ORV.OResultData
{
    sealed partial class OResultDataFileORS : OResultDataBase
    {
        private COptimizationResultsManager _optimize_manager;
        private IOptimizationResultsDataSource _data_source;
        private string _fileName;

        public override bool IsMCReport
        {
            get { return false; }
        }

        public OResultDataFileORS(string file_name , out bool isError, out string error)
        {
            isError = false;
            error = "";

            _fileName = file_name;

            try
            {
                // If the COM object cannot be created, the constructor returns right away, leaving
                // _data_source null.
                _optimize_manager = new COptimizationResultsManager();
                
            }
            catch (Exception e)
            {
                isError = true;
                // Joins the resource text, exception message and stack trace with carriage
                // returns.
                error = string.Format("{0}\r{1}\r{2}", Resources.ErrorFindComObject, e.Message, e.StackTrace);
                Trace.TraceError("OResultDataFileORS: {0} \r\n{1}", e.Message, e.StackTrace);
                return;
            }

            try
            {
                Trace.TraceInformation("OResultDataFileORS: Manager Load ORS");
                _data_source = (IOptimizationResultsDataSource)_optimize_manager.Load(file_name);
                Trace.TraceInformation("OResultDataFileORS: Manager Loaded");  
                Trace.TraceInformation("OResultDataFileORS: Manager GetDataType");
                var result = _data_source.GetDataType();
                switch (result)
                {
                    case OptimizationResultsDataProvider.interop.DataTypeComplete.FULL_DATA:
                        _complete_type = ResultCompleteType.Full;
                        break;
                    case OptimizationResultsDataProvider.interop.DataTypeComplete.PARTIAL_DATA:
                        _complete_type = ResultCompleteType.Partial;
                        break;
                    case OptimizationResultsDataProvider.interop.DataTypeComplete.GA_DATA:
                        _complete_type = ResultCompleteType.GA;
                        break;
                    default:
                        // An unrecognised data type ends up in the general catch below and is
                        // reported as a broken report.
                        throw new ArgumentOutOfRangeException();
                }
                Trace.TraceInformation("OResultDataFileORS: Manager got a data type");  
                Trace.TraceInformation("OResultDataFileORS: Load Funcs");
                LoadFuncs();
                Trace.TraceInformation("OResultDataFileORS: Funcs loaded");
                Trace.TraceInformation("OResultDataFileORS: Load Inputs");
                LoadInputs();
                Trace.TraceInformation("OResultDataFileORS: Inputs loaded");
                Trace.TraceInformation("OResultDataFileORS: Load Table");
                LoadTable();
                Trace.TraceInformation("OResultDataFileORS: Table loaded");
            }
            catch (OutOfMemoryException e)
            {
                isError = true;
                error = Resources.OutOfMemoty;
                Trace.TraceError("OResultDataFileORS: {0} \r\n{1}", e.Message, e.StackTrace); 
            }
            catch (Exception e)
            {
                isError = true;
                error = Resources.BrokenReport;
                Trace.TraceError("OResultDataFileORS: {0} \r\n{1}", e.Message, e.StackTrace); 
            }
           
        }


        private void LoadFuncs()
        {
            // The provider is indexed with uint from 0 to count−1, and each name lands at the same
            // array index.
            uint count = _data_source.GetFunctionCount();
            _funcNames = new string[count];
            for (uint i = 0; i < count; i++)
            {
                _funcNames[i] = _data_source.GetFunctionName(i);
            }
        }


        private void LoadInputs()
        {
            uint count = _data_source.GetInputCount();
            _inputNames = new string[count];
            _signalNames = new String[count];
            _sigInpNames = new string[count];
                      
            for (uint i = 0; i < count; i++)
            {
                // формат: название параметра [#]
                var input_name = _data_source.GetInputName(i);
                var signal_name = _data_source.GetSignalName(i);
                _inputNames[i] = input_name; // Занесение в глобальный массив названий входных параметров
                _signalNames[i] = signal_name;
                // в _sigInpNames формат должен быть "название_сигнала:название_параметра",
                // но для однозначности формируем название вида "название_сигнала:название:параметра#№_дубликата"
                var ns = makeSignalInputName(input_name, signal_name);
                var k = 0;
                while (_sigInpNames.FirstOrDefault(s => s == ns) != null)
                    ns = makeSignalInputName(input_name, signal_name) + "#" + (++k).ToString(CultureInfo.InvariantCulture);
                _sigInpNames[i] = ns;
               
            }

            // Distinct signal names, one per line and trimmed, become _strategyInfo. With zero
            // inputs, _strategyInfo keeps whatever value it had before.
            if (_signalNames != null && _signalNames.Length > 0)
            {
                var sb = new StringBuilder();
                foreach (var n in _signalNames.Distinct())
                    sb.AppendLine(n);
                _strategyInfo = sb.ToString().Trim();
            }
        }


        private void LoadTable()
        {
            // Relies on LoadFuncs and LoadInputs having run, because their arrays set the column
            // counts.
            uint input_count = (uint) _inputNames.Length;
            uint func_count = (uint) _funcNames.Length;
            uint data_count = _data_source.GetDataLength(); 
            // Both tables have one row per data point. For large files this allocation can throw
            // OutOfMemoryException, which the constructor catches.
            _inputs = new double[data_count, input_count];
            _values = new double[data_count, func_count];

            for (uint row = 0; row < data_count; row++)
            {
                fill_input_row(row, input_count);
                fill_value_row(row, func_count);
            }
        }


        #region IOResultData Impl

        public override string FileName
        {
            get { return _fileName; }
        }

        public sealed override void SaveAsORS(string file_name)
        {
            // Uses the same COM object that was loaded, through its saver interface. It needs a
            // constructor that got past Load.
            var ds = (IOptimizationResultsDataSaver)_data_source;
            ds.SaveAs(file_name);
        }
        
        #endregion
         
        /// <summary>
        /// Hands the data source and then the manager to Utils.ReleaseComRef.
        /// </summary>
        public override void Dispose()
        {
            Utils.ReleaseComRef(_data_source);
            Utils.ReleaseComRef(_optimize_manager);
        }
    }
}
