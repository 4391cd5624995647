/*
 * Builds and drives the view model behind the results window. Static factories load an IORData
 * either from a report file or from an optimizer results object, and assigning Data fills the
 * per-input value lists and the strategy text. The table, 2D chart and 3D chart contexts are each
 * created on first read and given this view model. Commands bound to the window dispatch on the
 * type of control passed as their parameter: they copy, save, show settings, or start a separate
 * ORVisualizer.exe process that reopens the data together with a saved state file. Dispose
 * releases the contexts and the data, then deletes the temporary settings and report files unless
 * the mode is All.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using System.Windows.Input;
using Microsoft.Win32;
using System.Windows;


using System.Windows.Controls;
using BrineLia;

using ORV.Controls;
using ORV.Properties;
using ORV.OResultData;
using Optimization;
using OptimizeManager.interop;

using System.Collections.ObjectModel;
using ORV.Controls.Chart3D_LightningChart;
using ProductPathInfo;
using NetStgManaged;
using NetStgInterfaces;

namespace ORV
{
    public class ORVViewModel : BaseViewModel
    {
        /*******************************************************/
        public String Title
        {
            get
            {
                // The title is built once and cached in _title, so later changes to _cInfo do not
                // change it. For example, with Symbol "ABC", ResolutionSizeId "5" and
                // ResolutionName "Minute", the title ends in " - ABC - 5 Minute".
                if (string.IsNullOrWhiteSpace(_title))
                {
                    StringBuilder title = new StringBuilder();
                    title.Append(ProductPathInfo.ProductPathInfo.ProductName).Append(" - ");
                    title.Append(Resources.Title);

                    if (_cInfo != null)
                    {
                        if (!string.IsNullOrWhiteSpace(_cInfo.Symbol))
                        {
                            title.Append(" - ");
                            title.Append(_cInfo.Symbol);
                        }
                        // The resolution part is added only when both the size id and the name are
                        // present.
                        if (!string.IsNullOrWhiteSpace(_cInfo.ResolutionSizeId) && !string.IsNullOrWhiteSpace(_cInfo.ResolutionName))
                        {
                            title.Append(" - ");
                            title.Append(_cInfo.ResolutionSizeId).Append(" ").Append(_cInfo.ResolutionName);
                        }
                        if (!string.IsNullOrWhiteSpace(_cInfo.DataFeed))
                        {
                            title.Append(" - ");
                            title.Append(_cInfo.DataFeed);
                        }
                    }
                    _title = title.ToString().Trim();
                }
                return _title;
            }
        }
        /*******************************************************/
        public bool IsFakeWnd
        {
            set;
            get;
        }
        /*******************************************************/
        //Used to forward ContextInfo
        private ContextInfo _cInfo = new ContextInfo();
        /// <summary>
        /// An empty _title means the title has not been built yet; Title fills it on its first
        /// read.
        /// </summary>
        private string _title = "";
        /*******************************************************/
        private string _strategyInfo;
        public string StrategyInfo
        {
            get
            {
                return _strategyInfo;
            }
            set
            {
                _strategyInfo = value;
                // IsStrategyInfo is derived from StrategyInfo, so bindings on it are refreshed
                // here too.
                OnPropertyChanged(() => StrategyInfo);
                OnPropertyChanged(() => IsStrategyInfo);
            }
        }
        /*******************************************************/
        public bool IsStrategyInfo
        {
            get
            {
                return !string.IsNullOrWhiteSpace(StrategyInfo);
            }
        }
        /// <summary>
        /// The mode is set only by the static factories, right after construction.
        /// </summary>
        private MainWindowMode _mode;
        public MainWindowMode Mode
        {
            get
            {
                return _mode;
            }
        }
        private IORData _data;
        public IORData Data
        {
            set
            {
                _data = value;
                // ExtractInputValuesFromData reads _data directly, so the input value lists are
                // rebuilt from the new data before StrategyInfo and Is3DEnabled notifications are
                // raised.
                ExtractInputValuesFromData();
                if (_data != null)
                {
                    StrategyInfo = _data.StrategyInfo;
                    OnPropertyChanged(() => Is3DEnabled);
                }
            }
            get
            {
                return _data;
            }
        }
       /**************************************************************************************/

        private string _ors_file_name;

        /// <summary>
        /// Path of the settings file passed to FromFile; Dispose deletes it unless the mode is All.
        /// </summary>
        private string _settings_file_name;

        private bool _isFileMode;

        /**************************************************************************************/

        private TableViewDataContext _spreadsheetDataContext;
        public TableViewDataContext SpreadsheetDataContext
        {
            get
            {
                // Built once from the _data present at the first read; a later Data assignment
                // does not rebuild this context.
                if (_spreadsheetDataContext == null)
                {
                    _spreadsheetDataContext = TableViewDataContext.FromORSData(_data, this);
                }
                return _spreadsheetDataContext;
            }
        }

        /**************************************************************************************/

        private ORV.Controls.Chart2DViewModel _chart2DContext;

        public ORV.Controls.Chart2DViewModel Chart2DContext
        {
            get
            {
                // Created on first read and kept for the lifetime of this view model; Dispose
                // disposes it.
                if (_chart2DContext == null)
                {
                    _chart2DContext = new Chart2DViewModel(this);
                }
                return _chart2DContext;
            }
        }

        /**************************************************************************************/

        private ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartVM _Chart3DLightningChartContext;

        public ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartVM Chart3DLightningChartContext
        {
            get
            {
                // Created on first read and kept; it also holds the chart state that
                // CreateChart3DWindow saves to a file.
                if (_Chart3DLightningChartContext == null)
                {
                    _Chart3DLightningChartContext = new ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartVM(this);
                }
                return _Chart3DLightningChartContext;
            }
        }

        /**************************************************************************************/

        private bool _ShowWaterLevel;

        public bool ShowWaterLevel
        {
            get
            {
                return _ShowWaterLevel;
            }
            set
            {
                // Notifies only on a real change, unlike ShowGrid, which notifies on every set.
                if (_ShowWaterLevel != value)
                {
                    _ShowWaterLevel = value;
                    OnPropertyChanged(() => ShowWaterLevel);
                }
            }
        }

        /**************************************************************************************/
        
        private bool _ShowGrid;

        public bool ShowGrid
        {
            get
            {
                return _ShowGrid;
            }
            set
            {
                _ShowGrid = value;
                OnPropertyChanged(() => ShowGrid);
            }
        }
        
        /**************************************************************************************/

        private int _SliderValue = 500;

        /// <summary>
        /// Holds the water level in thousandths; SliderValueAsWaterLevelAltitude divides by 1000,
        /// so the default 500 gives 0.5.
        /// </summary>
        public int SliderValue
        {
            get
            {
                return _SliderValue;
            }
            set
            {
                if (_SliderValue != value)
                {
                    _SliderValue = value;
                    OnPropertyChanged(() => SliderValue);
                }
            }
        }
        
        /**************************************************************************************/

        private double _slValue;

        /// <summary>
        /// Write-only: it stores the raw slider position and refreshes only the tooltip text.
        /// </summary>
        public double SliderDValue
        {
            set
            {
                if(_slValue != value)
                {
                    _slValue = value;
                    OnPropertyChanged(() => SliderToolTipText);
                }
            }
        }

        /**************************************************************************************/

        public string SliderToolTipText
        {
            get
            {
                // Rounding keeps as many decimals as the absolute floor of log10 of the magnitude.
                // For example, 0.0123 gives floor(-1.91) = -2, so 2 decimals and "0.01"; 1234.5
                // gives floor(3.09) = 3, so 3 decimals and "1234.5".
                double v = _slValue < 0 ? -_slValue : _slValue;
                // Zero is mapped to log10(1) = 0, which means rounding to 0 decimals instead of
                // taking the log of zero.
                string text = Math.Round(_slValue, Math.Abs((int)Math.Floor(Math.Log10(v == 0 ? 1 : v)))).ToString();
                return "Water Level position : " + text;
            }  
        }

        /**************************************************************************************/

        private int _SelectedTab;

        public int SelectedTab
        {
            get
            {
                return _SelectedTab;
            }
            set
            {
                // The tab flags below are all derived from the selected index, so each of them is
                // re-announced on every change.
                _SelectedTab = value;
                OnPropertyChanged(() => SelectedTab);
                OnPropertyChanged(() => Is3DTabShown);
                OnPropertyChanged(() => Is2DTabShown);
                OnPropertyChanged(() => IsCopyEnabled);
                OnPropertyChanged(() => IsDetachEnabled);
            }
        }

        /**************************************************************************************/
        //SpreadsheetWindow(Copy) :
        public static int SpreadSheetTab
        {
            // Tab indices used by the flags below; the 3D tab index 2 is written directly in
            // Is3DTabShown.
            get
            {
                return  0;
            }
        }

        public static int Chart2DTab
        {
            get
            {
                return 1;
            }
        }

        public bool Is3DTabShown
        {
            get
            {
                return _SelectedTab == 2;
            }
        }

        public bool Is2DTabShown
        {
            get
            {
                return _SelectedTab == Chart2DTab;
            }
        }

        public bool IsDetachEnabled
        {
            get
            {
                // Detaching is offered on every tab except the spreadsheet, which matches
                // CreateCopyWindowCommand accepting only chart controls.
                return _SelectedTab != SpreadSheetTab;
            }
        }
        /**************************************************************************************/
        //CopyWindow(Detach) :
        /**************************************************************************************/
        public bool IsCopyEnabled
        {
            get
            {
                // Copying is offered for tab indices 0 through 2 only.
                return (_SelectedTab >= 0 && _SelectedTab <= 2);
            }
        }

        public bool Is3DEnabled
        {
            get
            {
                if (_data == null)
                {
                    return false;
                }
                // A 3D view needs at least two input dimensions, so data with a single input
                // disables it.
                return _data.InputNames.Length > 1;
            }
        }

        /**************************************************************************************/
        public string SettingsFile
        {
            get
            {
                return _settings_file_name;
            }
        }

        /*******************************************************/
        //Sets a New "item" is displayed within the DropDownList for Input Values
        public ObservableCollection<InputValueSelector> InputValues;

        /**************************************************************************************/

        private ORVViewModel(ContextInfo cInfo = null,bool isFileMode = false)
            : base(null)
        {
            // The cInfo argument replaces the field initializer, so _cInfo stays null unless a
            // ContextInfo is passed; Title and MakeDefaultFileName both check for null.
            _cInfo = cInfo;
            _isFileMode = isFileMode;
            // The chart library license is activated on every construction, before any chart
            // context can be created.
            LicenseLigtningChart.Instance.Activate();
            // Dispose returns early when IsFakeWnd is true.
            IsFakeWnd = false;
        }

        /**************************************************************************************/

        //Setups ORVViewModel from a 'file' is saved to temp
        public static ORVViewModel FromFile(string filePath, MainWindowMode mode,string settings_file_name)
        {
            // The lowercased extension is matched with Contains, so ".MCReport" and ".mcreport"
            // both take this branch.
            bool isMCReport = Path.GetExtension(filePath).ToLowerInvariant().Contains("mcreport");

            ORVViewModel result = null;

            if (isMCReport)
            {
                OptimizeManager.interop.IOptimizationResultsHelper pOptimizeResults = new OptimizeManager.interop.CClassicReportContainer();
                (pOptimizeResults as OptimizeManager.interop.IReportContainer).LoadMCReport(filePath);
                // The file is loaded into a report container and then goes through the
                // optimizer-results factory in file mode. That factory sets the mode to All, so
                // the requested mode and file names are applied afterwards.
                result = FromStrategyOptimizerResults(ref pOptimizeResults,filePath,true);
                if (result == null) return null;
                result._mode = mode;
                result._ors_file_name = filePath;
                result._settings_file_name = settings_file_name;
            }
            else
            {
                result = new ORVViewModel();
                result._mode = mode;
                result._ors_file_name = filePath;
                result._settings_file_name = settings_file_name;

                // When the file does not exist, the view model is returned without Data; Dispose
                // then does no cleanup because _data is null.
                if (File.Exists(filePath))
                {
                    try
                    {

                        bool isError = false;
                        string errorMsg = "";
                        IORData ORSResults = Factory.createORData(filePath, out isError, out errorMsg);

                        // A null result or an error flag both cause a null return, but a message
                        // is shown only when the error flag is set. _cInfo is null here, so the
                        // caption holds just the product name and the resource title.
                        if (ORSResults == null || isError)
                        {
                            if (isError)
                            {
                                MessageBox.Show(errorMsg, result.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            return null;
                        }

                        result.Data = ORSResults;
                    }
                    catch (Exception ex)
                    {
                        // Any exception while loading is reported in a message box and turns into
                        // a null return instead of propagating.
                        ProductPathInfo.ProductPathInfo.MessageBox(ex.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return null;
                    }
                }
            }
            return result;
        }
        //Setups ORVViewModel from a 'strategyOptimizer':
        public static ORVViewModel FromStrategyOptimizerResults(ref IOptimizationResultsHelper strategyOptimizer,
                                                                string filePath,bool isFileMode) {

            //Building ContextInfo deducing from filePath's extension:

            var cInfo = new ContextInfo();

            // filePath may be empty when the results come straight from an optimizer object; in
            // that case no context is read.
            bool isMCReport = !string.IsNullOrWhiteSpace(filePath) && Path.GetExtension(filePath).ToLowerInvariant().Contains("mcreport");

            if (isMCReport)
            {
                StrorageFactory storFactory = new StrorageFactory();
                IFileStorage storage = storFactory.CreateFileStorage();
                try
                {
                    storage.OpenFile(filePath);
                    IContext ctx = storage.CreateContext();
                    var stg = storage as IStorage;
                    // The storage contexts are entered in this fixed nesting order to reach the
                    // Request node that holds the chart context properties.
                    ctx.EnterContext("MCReport");
                    ctx.EnterContext("OptimizationReport");
                    ctx.EnterContext("ChartContext");
                    ctx.EnterContext("Chart_0");
                    ctx.EnterContext("Series_0");
                    ctx.EnterContext("DataSeries");
                    ctx.EnterContext("Request");
                    object obj = null;
                    // Each public property of ContextInfo is loaded by its own name and converted
                    // to the property's type; a property that loads as null keeps its default
                    // value.
                    var props = cInfo.GetType().GetProperties();
                    foreach (var i in props)
                    {
                        stg.LoadProperty(ctx, i.Name, out obj);
                        if (obj != null)
                        {
                            i.SetValue(cInfo, Convert.ChangeType(obj, i.PropertyType), null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read failures are only traced, so cInfo keeps whatever properties were
                    // filled before the failure.
                    Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
                }
                finally
                {
                    // The storage file is closed whether or not the read succeeded.
                    storage.CloseFile();
                }
            }

            var result = new ORVViewModel(cInfo,isFileMode);
            // Mode All stops deleteTmpFiles from deleting anything; FromFile replaces this mode
            // afterwards for report files.
            result._mode = MainWindowMode.All;
            result._ors_file_name = filePath;

            // Setting up ORData:

            try
            {

                bool isError = false;
                string errorMsg = "";
                IORData ORSResults = Factory.createORData(ref strategyOptimizer, isFileMode, out isError, out errorMsg);

                // Unlike FromFile, only a null result is treated as failure here; the error flag
                // matters only for showing the message.
                if (ORSResults == null)
                {
                    if (isError)
                    {
                        MessageBox.Show(errorMsg, result.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // _data is still null at this point, so Dispose returns at once.
                    result.Dispose();
                    return null;
                }

                result.Data = ORSResults;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }
        //Setups ORVViewModel from a 'fake strategy optimizer': 
        public static ORVViewModel FakeResults()
        {
            // Test data: mode All and no context info, so Title holds only the product name and
            // resource title, and nothing is deleted on Dispose.
            var result = new ORVViewModel();
            result._mode = MainWindowMode.All;

            try
            {
                result.Data = new FakeDataOR();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        
        /**************************************************************************************/

        // Does SliderValue represents a value to be forwarded directly to 3DChartLightningChartControl

        public double SliderValueAsWaterLevelAltitude()
        {
            // Converts the slider's thousandths to the altitude the 3D chart uses; for example,
            // 250 becomes 0.25.
            return SliderValue / 1000.0d;
        }

        /**************************************************************************************/
        //Called to apply row of index 'selectedRow' value
        //going to be applied underlying Strategy OptimizationResultsHelper object
        public void ApplyRow(int selectedRow, Window owner)
        {
            // The row index and the owner window are passed on unchanged to the data object, which
            // applies that row's values.
            _data.ApplyRow(selectedRow,owner);
        }

        /**************************************************************************************/
        //Called to save as file of extension '.mcreport' or '.ors'
        public void SaveAsFormatReport(string fileName)
        {
            // The format follows the loaded data: MCReport data is saved as MCReport, everything
            // else as ORS.
            if (_data.IsMCReport)
            {
                SaveAsMCReport(fileName);
            }
            else
            {
                SaveAsORS(fileName);
            }
        }

        /**************************************************************************************/
        //Called to save as file of extension '.ors'
        //delegates the syncronous heavy lifting to '_data' a ORSData instance
        public void SaveAsORS(string fileName)
        {
            try
            {
                // Any existing file is removed first; a failure to delete is ignored and the save
                // is attempted anyway.
                File.Delete(fileName);
            }
            catch (Exception)
            {

            }

             _data.SaveAsORS(fileName);
        }

        /**************************************************************************************/
        //Called to save as file of extension '.mcreport'
        //delegates the syncronous heavy lifting to '_data' a ORSData instance
        public void SaveAsMCReport(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (Exception)
            {

            }
              // Same pattern as SaveAsORS: the target is deleted first, with errors ignored.
              _data.SaveAsMCReport(fileName);
        }

        /**************************************************************************************/
        //Called to save as file of extension '.csv'
        //delegates the syncronous heavy lifting to '_data' a ORSData instance
        public void SaveAsCSV(string fileName)
        {
            // No prior delete here; the data object writes the CSV itself.
            _data.SaveAsCSV(fileName);
        }

        /**************************************************************************************/

        private void deleteTmpFiles(bool isMCReport)
        {
            // don't delete while 'strategyOptimizer' owns '_ors_file_name' AND '_settings_file_name'
            if (_mode != MainWindowMode.All)
            {
                // The settings file is deleted whenever a name is set and the mode is not All.
                if (!string.IsNullOrEmpty(_settings_file_name))
                {
                    try
                    {
                        File.Delete(_settings_file_name);
                    }
                    catch (Exception)
                    {

                    }
                }
                // An MCReport path is kept; only an ORS file is removed.
                if (!string.IsNullOrEmpty(_ors_file_name) && !isMCReport)
                {
                    try
                    {
                        File.Delete(_ors_file_name);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /**************************************************************************************/

        //Function Operate with a Selector

        public void GetFuncSelector(out FuncSelector result)
        {
            // Hands out a new selector bound to the current data through the out parameter.
            result = new FuncSelector();
            result.ORData = _data;
        }

        /// <summary>
        /// Enum order does not drive the save dialog; SaveContentCommand builds its own list in
        /// filter order.
        /// </summary>
        public enum FileType
        {
            unknown,
            mcreport,
            ors,
            csv,
            png
        }

        /**************************************************************************************/
        /**************************************************************************************/

        private void ExtractInputValuesFromData()
        {
            // Builds one selector per signal input. Column n of the Input matrix holds that
            // input's value for each row.
            int numDimensions = _data.SignalInputNames.Count();

            string format;
            ObservableCollection<InputValueSelector> temp = new ObservableCollection<InputValueSelector>();
            for (int n = 0; n < numDimensions; ++n)
            {

                int numValues = _data.Input.GetLength(0);
                double[] iVals = new double[numValues];
                for (int z = 0; z < numValues; ++z)
                {
                    iVals[z] = _data.Input[z, n];
                }
                // Duplicates are removed and the values sorted ascending; for example, a column
                // {2, 1, 2, 3} becomes {1, 2, 3}.
                double[] localInpts = iVals.Distinct().ToArray();
                Array.Sort(localInpts);
                // A single number format is chosen from all of this input's distinct values, so
                // every entry in a list is formatted the same way.
                format = BrineLia.StringHelpers.GetStringFormatForValues(localInpts, 2, 9, 2, true, true);
                int numLocalInputValues = localInpts.Count();
                string[] vals = new string[numLocalInputValues];
                for (int zz = 0; zz < numLocalInputValues; ++zz)
                {
                    vals[zz] = localInpts[zz].ToString(format);
                }

                temp.Add(new InputValueSelector(_data.SignalInputNames[n], vals));
            }

            // The whole collection is replaced at once instead of being edited in place.
            InputValues = temp;
        }

        /// <summary>
        /// Holds the formatted distinct values of one input together with the currently selected
        /// index.
        /// </summary>
        public class InputValueSelector
        {
            private string[] _ValuesRaw;
            public string Name
            {
                get;
                set;
            }
            public int SelectedIndex
            {
                get;
                set;
            }

            //Settings up values including "X-axis"
            public IEnumerable<string> Values2D
            {
                get
                {
                    // A copy one longer than the raw values ends with "X-Axis". For example, {"1",
                    // "2"} becomes {"1", "2", "X-Axis"}, so index 2 selects the axis entry.
                    string[] values = new string[_ValuesRaw.Count() + 1];
                    _ValuesRaw.CopyTo(values, 0);
                    values[values.Count() - 1] = "X-Axis";

                    return values.AsEnumerable<string>();
                }
            }

            public InputValueSelector(string _Name, string[] _Values)
            {
                Name = _Name;
                SelectedIndex = 0;
                // The values are copied, so later changes to the caller's array do not affect this
                // selector.
                _ValuesRaw = new string[_Values.Count<string>()];
                _Values.CopyTo(_ValuesRaw, 0);
            }
        }

        /**************************************************************************************/
        /**************************************************************************************/
        /********************* Process 3D window is Forwarded to OR3DVisualizer ***************/
        /**************************************************************************************/
        public void Update3DState(ORV.Controls.Chart3DState state)
        {
            // Copies a saved 3D chart state into the slider, water level and grid properties; each
            // setter raises its own change notification.
            SliderValue = state.WaterLevelPosition;
            ShowWaterLevel = state.ShowWaterLevel;
            ShowGrid = state.ShowGrid;
        }
        /**************************************************************************************/
        /**** Function responses to setting 'dialog.FilterIndex' an matching among seeks ******/
        /**************************************************************************************/
        public static void UseDefaultExtAsFilterIndex(FileDialog dialog)
        {
            // Filter strings alternate description and pattern, so the patterns sit at odd
            // indices. The matching pattern's pair number becomes the 1-based FilterIndex: i = 1
            // gives 1, i = 3 gives 2, i = 5 gives 3. The match is exact and case sensitive, and
            // with no match FilterIndex is left unchanged.
            string defaultExt = "*."+dialog.DefaultExt;
            string filter = dialog.Filter;
            string[] filters = filter.Split('|');
            for (int i = 1; i < filters.Length; i += 2)
            {
                if (filters[i] == defaultExt)
                {
                    dialog.FilterIndex = 1 + (i-1)/2;
                    break;
                }
            }
        }

        private void CreateChart3DWindow()
        {
            // MCReport data is reopened from its existing path. Other data is first written to a
            // new temporary ORS file, so the new process sees the current data.
            string filePath = _ors_file_name;

            if(!_data.IsMCReport)
            {
                filePath = Utils.TempFileName;
                SaveAsORS(filePath);
            }

            string settings = Utils.TempFileName;

            // The current chart state goes to its own temporary file, which is passed to the new
            // process after /settings.
            Chart3DLightningChartContext.SaveState(settings);
            
            Process proc = new Process();
            // ORVisualizer.exe is started from this application's base directory. The paths are
            // quoted so spaces survive, and /3d selects the view.
            proc.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + "ORVisualizer.exe";
            proc.StartInfo.Arguments = "\"" + filePath + "\" /3d /settings \"" + settings + "\"";
            proc.Start();    
            // Dispose releases only this Process object; the started program keeps running.
            proc.Dispose();
        }

        private void CreateChart2DWindow()
        {
            // Same steps as CreateChart3DWindow, except that the 2D state is saved and the /2d
            // switch is passed.
            string filePath = _ors_file_name;

            if (!_data.IsMCReport)
            {
                filePath = Utils.TempFileName;
                SaveAsORS(filePath);
            }

            string settings = Utils.TempFileName;

            Chart2DContext.SaveState(settings);

            Process proc = new Process();
            proc.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + "ORVisualizer.exe";
            proc.StartInfo.Arguments = "\"" + filePath + "\" /2d /settings \"" + settings + "\"";
            proc.Start(); 
            proc.Dispose();
        }
        /**************************************************************************************/
        /**************************************************************************************/

        //Called to get default filename

        public static string MakeDefaultFileName(ContextInfo cInfo)
        {
            // Builds "Title DataFeed Symbol Exchange Resolution yyyyMMdd-HHmmss", skipping empty
            // parts, then strips the characters * | \ : " < > ? / that file names cannot contain.
            // For example, the symbol "AB/C" becomes "ABC".
            StringBuilder result = new StringBuilder();
            result.Append(Resources.Title).Append(" ");
            if (cInfo != null)
            {
                if (!string.IsNullOrWhiteSpace(cInfo.DataFeed))
                {
                    result.Append(cInfo.DataFeed).Append(" ");
                }
                if (!string.IsNullOrWhiteSpace(cInfo.Symbol))
                {
                    result.Append(cInfo.Symbol).Append(" ");
                }
                if (!string.IsNullOrWhiteSpace(cInfo.Exchange))
                {
                    result.Append(cInfo.Exchange).Append(" ");
                }
                if (!string.IsNullOrWhiteSpace(cInfo.ResolutionSizeId) && !string.IsNullOrWhiteSpace(cInfo.ResolutionName))
                {
                    result.Append(cInfo.ResolutionSizeId).Append(" ").Append(cInfo.ResolutionName).Append(" ");
                }
            }
            // The time stamp uses a hyphen rather than colons, so it survives the character
            // stripping.
            result.Append(DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            return result.ToString().Trim().Replace("*", "").Replace("|", "").Replace("\\", "").Replace(":", "")
                                             .Replace("\"", "").Replace("<", "").Replace(">", "").Replace("?", "")
                                             .Replace("/", "");
        }
        /**************************************************************************************/
        /**************************************************************************************/
        private void ShowTableSettingsDialog(object sender)
        {
            // ShowSettingsCommand passes the owner window here; only an ORVWindow opens the table
            // settings, and anything else is ignored.
            if(sender is ORVWindow)
            {
                (sender as ORVWindow).ShowTableSettingsDialog();
            }
        }
        /**************************************************************************************/
        private void Show3DChartLightningChartSettings(Window owner)
        {
            // Forwards to the 3D context, which owns the settings dialog.
            Chart3DLightningChartContext.Show3DChartLightningChartSettings(owner);
        }
        /**************************************************************************************/
        /******* Commands bound to ORVWindow and OR3DVisualizer ChartControl usage ************/
        /**************************************************************************************/
        public ICommand CopyContentCommand
        {
            get
            {
                // Each read of a command property returns a new command. The action depends on the
                // control passed: a table is copied as text from its grid, charts are copied as
                // PNG, and other controls are ignored.
                return new BaseCommand( (object control) =>
                {
                    if(control is TableControl)
                    {
                        SpreadsheetDataContext.Copy2ClipBoardAsText((control as TableControl).grid.CustomDgv);
                    }
                    else if(control is ORV.Controls.Chart2DControl)
                    {
                        Chart2DContext.Copy2ClipboardAsPNG();
                    }
                    else if(control is ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl)
                    {
                        (control as ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl).Copy2ClipboardAsPNG();
                    }
                });
            }
        }

        /**************************************************************************************/

        public ICommand AddSurfaceCommand
        {
            get
            {
                return new BaseCommand((object control) =>
                {
                    // A surface from another ORS file is added only when the parameter is the 3D
                    // chart control.
                    if (control is ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl)
                    {
                        Chart3DLightningChartContext.AddORSFile();
                    }
                });
            }
        }
        /**************************************************************************************/
        public ICommand ShowSettingsCommand
        {
            get
            {
                return new BaseCommand((object control) =>
                {
                    // The owner is the window that contains the control; it stays null when no
                    // control is passed.
                    Window owner = null;
                    if(control != null)
                    {
                        owner = Window.GetWindow(control as DependencyObject);
                    }
                    if (control is TableControl)
                    {
                        ShowTableSettingsDialog(owner);
                    }
                    else if (control is ORV.Controls.Chart2DControl)
                    {
                        Chart2DContext.ShowSettings(owner);
                    }
                    else if (control is ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl)
                    {
                        Show3DChartLightningChartSettings(owner);
                    }
                    else
                    {
                        // Any other parameter, including null, throws.
                        throw new Exception("Invalid Tab Index");
                    }
                });
            }
        }
        /**************************************************************************************/
        public ICommand CreateCopyWindowCommand
        {
            get
            {
                return new BaseCommand((object control) =>
                {
                    // Only chart controls can be detached; a table or any other parameter throws,
                    // in line with IsDetachEnabled.
                    if (control is ORV.Controls.Chart2DControl)
                    {
                        CreateChart2DWindow();
                    }
                    else if (control is ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl)
                    {
                        CreateChart3DWindow();
                    }
                    else
                    {
                        throw new Exception("Invalid Tab Index");
                    }
                });
            }
        }
        /**************************************************************************************/
        public ICommand SaveContentCommand
        {
            get
            {
                return new BaseCommand( (object control) =>
                {
                    // The parameter is either a TabControl or one of the three content controls.
                    // For a TabControl, the selected content is saved, and the table is taken from
                    // the single tab whose content is a TableControl.
                    TabControl tabControl = control as TabControl;

                    object ctrl = null;

                    TableControl tableCtrl = null;

                    if (tabControl != null)
                    {
                        ctrl = tabControl.SelectedContent;

                        var grd = from item in tabControl.Items.Cast<TabItem>()
                                  where item.Content is TableControl
                                  select item;

                        // SingleOrDefault throws if more than one tab holds a TableControl, and
                        // gives null if none does.
                        var gGrd = grd.SingleOrDefault();

                        if (gGrd != null)
                        {
                            tableCtrl = gGrd.Content as TableControl;
                        }
                    }
                    else if(control is TableControl ||
                       control is ORV.Controls.Chart2DControl ||
                       control is ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl)
                    {
                        if (control is TableControl)
                        {
                            tableCtrl = control as TableControl;
                        }
                        ctrl = control;
                    }
                    if (ctrl != null)
                    {
                        SaveFileDialog dialog = new SaveFileDialog();

                        dialog.FileName = MakeDefaultFileName(_cInfo);

                        // Each filter entry is appended in step with fileTypes, so FilterIndex - 1
                        // indexes the list. For example, a chart with ORS data gets "ors|csv|png",
                        // and FilterIndex 3 maps to png.
                        dialog.Filter = "";
                        List<FileType> fileTypes = new List<FileType>();
                        
                        if(_data.IsMCReport)
                        {
                            dialog.Filter = string.Format("{0}|*.MCReport", Resources.FileFilter_MCReport);
                            fileTypes.Add(FileType.mcreport);
                        }

                        // The separator is needed only when an MCReport entry comes first.
                        dialog.Filter += (_data.IsMCReport ? "|" : "") + string.Format("{0}|*.ors", Resources.FileFilter_ors);
                        fileTypes.Add(FileType.ors);

                        dialog.Filter += string.Format("|{0}|*.csv", Resources.FileFilter_csv);
                        fileTypes.Add(FileType.csv);

                        if (ctrl is ORV.Controls.Chart2DControl || ctrl is ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl)
                        {
                            dialog.Filter += string.Format("|{0}|*.png", Resources.FileFilter_png);
                            fileTypes.Add(FileType.png);
                        }

                        // Charts default to PNG, otherwise MCReport data defaults to MCReport and
                        // all other data to CSV.
                        dialog.DefaultExt = ctrl is ORV.Controls.Chart2DControl || ctrl is ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl ? ".png" : _data.IsMCReport ? ".MCReport" : ".csv";
                        UseDefaultExtAsFilterIndex(dialog);
                        dialog.AddExtension = true;
                        
                        if (dialog.ShowDialog() == true)
                        {
                            // FilterIndex is 1-based, hence the subtraction.
                            switch (fileTypes[dialog.FilterIndex - 1])
                            {
                                case FileType.mcreport:
                                    SaveAsMCReport(dialog.FileName);
                                    break;
                                case FileType.csv:
                                    // When a table is known, its grid is saved, so the CSV follows
                                    // the table's current view. Otherwise the data object exports
                                    // the CSV.
                                    if (tableCtrl != null)
                                    {
                                        SpreadsheetDataContext.SaveAsCSV(dialog.FileName, tableCtrl.grid.CustomDgv);
                                    }
                                    else
                                    {
                                        SaveAsCSV(dialog.FileName);
                                    }
                                    break;
                                case FileType.png:
                                    if (ctrl is ORV.Controls.Chart2DControl)
                                    {
                                        Chart2DContext.SaveAsPNG(dialog.FileName);
                                    }
                                    else if(ctrl is ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl)
                                    {
                                        (ctrl as ORV.Controls.Chart3D_LightningChart.Chart3DLightningChartControl).SaveAsPng(dialog.FileName);
                                    }
                                    break;
                                case FileType.ors:
                                    SaveAsORS(dialog.FileName);
                                    break;
                                default:
                                    throw new Exception("Unknown FilterIndex");
                            }
                        }
                    }
                    else
                    {
                        // A TabControl with no selected content, or any other parameter, throws.
                        throw new Exception("Invalid Tab Index");
                    }
                });
            }
        }

        /**************************************************************************************/
        /**************************************************************************************/

        public ICommand Show3DOldCommand
        {
            get
            {
                // Always writes the data to a temporary ORS file, even for MCReport data, and
                // opens it in OR3DVisualizer.exe. Failures are only traced.
                return new BaseCommand(() =>
                {
                    try
                    {
                            var tmpFile = Utils.TempFileName;
                            SaveAsORS(tmpFile);

                            Process proc = new Process();
                            proc.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + "OR3DVisualizer.exe";
                            proc.StartInfo.Arguments = string.Format("\"{0}\"", tmpFile);
                            proc.Start();
                            proc.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(string.Format("{0}\r{1}\r{2}", ex.Message, ex.InnerException, ex.StackTrace));
                    }
                });
            }
        }

        /**************************************************************************************/
        /**************************************************************************************/
        public override void Dispose()
        {
            // Fake windows and view models without data skip all cleanup.
            if (IsFakeWnd || _data == null)
            {
                return;
            }
            // These getters create any context not built yet, so a context may be constructed here
            // only to be disposed.
            if (SpreadsheetDataContext != null)
            {
                SpreadsheetDataContext.Dispose();
            }
            if (Chart2DContext != null)
            {
                Chart2DContext.Dispose();
            }
            if (Chart3DLightningChartContext != null)
            {
                Chart3DLightningChartContext.Dispose();
            }
            // The report type is read before the data is disposed, because deleteTmpFiles needs it
            // after that.
            bool IsMCReport = _data.IsMCReport;
            _data.Dispose();
            // Temporary files are deleted only after the contexts and the data have been released.
            deleteTmpFiles(IsMCReport);
        }
    }
}
