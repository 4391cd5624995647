/*
 * Builds and drives a two-dimensional OxyPlot chart from IORData results. In the
 * multiple-functions view it makes one line per function; in the single-function view it makes one
 * line per value of a second chosen input, and in both views it keeps only the data rows whose
 * other inputs equal their selected values. Setting ORData calls CreateSeries, which ends in
 * RebuildModel; RebuildModel fills values, then points, then an X axis plus one Y axis per series
 * and a default Y axis, then visibility. Property setters and selector events re-enter that path.
 * Each Y axis is visible only while its index equals SelectedYAxisFunc. View state can be backed
 * up, restored, and saved to or loaded from a binary file, and one registry flag is read in the
 * constructor and written in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ORV.Controls.Chart2D;
using ORV.OResultData;
using ORV.Properties;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using OxyPlotExtensions.Model;
using ProductPathInfo;
using BrineLia;
using LineSeries = OxyPlotExtensions.ExtLineSeries;
using LinearAxis = OxyPlotExtensions.ExtLinearAxis;
using Series = OxyPlot.Series.Series;

namespace ORV.Controls {

    public partial class Chart2DViewModel : BaseViewModel {
        #region Fields

        /// <summary>
        /// Registry key for this chart's settings: the application's main settings key with a
        /// Chart2D subkey appended; LoadSettings and SaveSettings read and write the hollow-data
        /// message flag under it.
        /// </summary>
        public static string RegMain { get { return String.Format("{0}\\Chart2D", Properties.Settings.Default.RegMain); } }

        private ORVViewModel _orvVM;
        private IORData _data;
        /// <summary>
        /// One ValueSeria per line series, index-aligned with Model.Series and with the Y axis at
        /// Model.Axes[i + 1]; its length sets how many Y axes createAxes builds and is fixed by
        /// CreateSeries for the current view type.
        /// </summary>
        private ValueSeria[] _series;

        private ExtPlotModel _model;

        #region Status
        private bool _isSelectedDataContainsHollow;
        /// <summary>
        /// Results of the last fillActualSeries pass; IsChartError depends on the availability
        /// flag.
        /// </summary>
        private bool _isSelectedDataAvailable;
        #endregion

        #region SingleFunc View Controls
        private bool _isEnableSingleFunc;
        /// <summary>
        /// Range control state for the populate-inputs view: how many series to show and the first
        /// and last series index of the range; onChangeInput clamps them whenever the inputs
        /// change.
        /// </summary>
        private int _singleFuncCountView;
        private int _singleFuncDiapasonIndexStart;
        private int _singleFuncDiapasonIndexStop;
        #endregion
        /// <summary>
        /// Indexes into InputSelector for the per-series input and the X-axis input; each setter
        /// swaps them when one is set to the other's value, so a change through the setters never
        /// leaves both on the same input.
        /// </summary>
        private int _selectedSingleInput;
        private int _selectedAxisXInput;

        /// <summary>
        /// -1 means no Y axis chosen yet; the SelectedYAxisFunc getter then resolves it to the
        /// first visible function, or to FuncSelector.Count, the index of the default Y axis, when
        /// none is visible.
        /// </summary>
        private int _selectedYAxisFunc = -1;

        /// <summary>
        /// Loaded from the registry in the constructor and written back in Dispose.
        /// </summary>
        private bool _isDisabledMessage2DHollowData;

        #endregion

        #region Constructors

        public Chart2DViewModel(ORVViewModel orvVM)
            : base(null) {
            // Controller and model are created first, then both selectors, because the ORData
            // setter below hands the data to the selectors and builds series into the model.
            Controller = createPlotController();

            _model = new ExtPlotModel {Title = Title};
            // The model asks these factories for legend and error controls per parent element;
            // they cache one control per parent.
            _model.CustomLegendControl = GetLegend;
            _model.CustomErrorControl = GetError;
            _model.IsCustomLegend = true;

            InputSelector = new NoAxisInputSelector();
            FuncSelector = new FuncSelector();
            // Hooked before ORData is set, so IsChartError changes raised during the first build
            // already reach Controller and Model.
            PropertyChanged += Chart2DViewModel_PropertyChanged;
            LoadSettings();

            // OrvVM must be assigned before ORData because the ORData setter reads
            // OrvVM.Is3DEnabled. With a null orvVM no data is set, and members that read ORData
            // throw until data is set.
            OrvVM = orvVM;
            if (OrvVM != null) {
                ORData = OrvVM.Data;
            }
        }

        #endregion

        #region Private Methods & Properties

        /// <summary>
        /// Re-fits the range controls to the values of the newly chosen inputs and notifies every
        /// dependent property. Start is clamped first, then stop, then the count, because the count
        /// default comes from SingleFuncMaxDiapasonCountView, which reads the new start and stop.
        /// Example with 5 values: the slider tops out at 4, a start of 7 becomes 4, and a stop of 0
        /// or 5 becomes 4. A count of 0 then becomes 2, since a range of 4..4 holds one value and
        /// is raised to the minimum of 2.
        /// </summary>
        private void onChangeInput() {
            OnPropertyChanged(() => SingleFuncMaxCountView);
            OnPropertyChanged(() => SingleFuncMaxCountViewSlider);
            if (_singleFuncDiapasonIndexStart > SingleFuncMaxCountViewSlider) {
                _singleFuncDiapasonIndexStart = SingleFuncMaxCountViewSlider;
                OnPropertyChanged(() => SingleFuncDiapasonIndexStart);
            }
            if (_singleFuncDiapasonIndexStop == 0 || _singleFuncDiapasonIndexStop >= SingleFuncMaxCountView) {
                _singleFuncDiapasonIndexStop = SingleFuncMaxCountView - 1;
                OnPropertyChanged(() => SingleFuncDiapasonIndexStop);
            }
            if (_singleFuncCountView == 0 || _singleFuncCountView > SingleFuncMaxCountView) {
                _singleFuncCountView = SingleFuncMaxDiapasonCountView;
                OnPropertyChanged(() => SingleFuncCountView);
            }
            OnPropertyChanged(() => SingleFuncMaxDiapasonCountView);
            OnPropertyChanged(() => SingleFuncDiapasonFirstValue);
            OnPropertyChanged(() => SingleFuncDiapasonLastValue);
            OnPropertyChanged(() => ToolTipContentLower);
            OnPropertyChanged(() => ToolTipContentHigher);
            OnPropertyChanged(() => InputSelectorView);
            OnPropertyChanged(() => IsInputSelectorView);
            OnPropertyChanged(() => IsSingleFuncMaxCountViewExceeds);
        }

        /// <summary>
        /// Input currently on the X axis; createXAxis and fillPlot take its range and values from
        /// here.
        /// </summary>
        private InputInfo SelectedInputInfo {
            get { return InputSelector[SelectedAxisXInput]; }
        }

        #region Methods

        /// <summary>
        /// Сгенерировать серию
        /// </summary>
        private void CreateSeries() {
            // Detaches the selection handler from the old series before clearing them, so
            // discarded series no longer call LsOnSelectionChanged. The new series start empty;
            // RebuildModel at the end fills their data and creates matching axes.
            if (_model.Series != null && _model.Series.Any()) {
                foreach (var s in _model.Series) {
                    ((LineSeries)s).SelectionChanged -= LsOnSelectionChanged;
                }
                _model.Series.Clear();
            }
            switch (FuncSelector.RegViewType) {
                case RegView2D.MultipleFunctions:
                    // Multiple-functions view: one line per function, taking name, visibility and
                    // color from FuncSelector.
                    _series = new ValueSeria[_data.FuncNames.Length];
                    for (int i = 0; i < FuncSelector.Count; i++) {
                        _series[i] = new ValueSeria();
                        var ls = new LineSeries {
                                                            Title = string.Format("{0}", FuncSelector[i].Name),
                                                            IsVisible = FuncSelector[i].IsVisible,
                                                            Selectable = true,
                                                            Color = FuncSelector[i].Color,
                                                            ToolTip = Resources.Oxy_toolTip,
                                                            MarkerType = MarkerType.None,
                                                            MarkerFill = Colors.Black.ToOxyColor(),
                                                            InterpolationAlgorithm = FuncSelector.IsSmooth ? InterpolationAlgorithms.CanonicalSpline : null,
                                                            MaxCountMarkers = 20,
                                                            CustomTrackerInfo = CustomTrackerInfo,
                                                            CanTrackerInterpolatePoints = false
                                                        };
                        ls.SelectionChanged += LsOnSelectionChanged;
                        _model.Series.Add(ls);
                    }
                    break;
                case RegView2D.SingleFunction:
                    // Single-function view: one line per distinct value of the selected single
                    // input, all plotting SelectedSingleFunc. Lines start hidden;
                    // FillVisibleFunction picks which to show and FillGradientColor colors them.
                    _series = new ValueSeria[InputSelector[SelectedSingleInput].Values.Count];
                    for (int i = 0; i < _series.Length; i++) {
                        _series[i] = new ValueSeria();
                        // The bracketed "input: value" part of the title is read back by
                        // CustomTrackerInfo for the tracker text.
                        var ls = new LineSeries {
                                                            Title = string.Format("{0} [{1}: {2}]", FuncSelector[SelectedSingleFunc].Name, InputSelector[SelectedSingleInput].Name, InputSelector[SelectedSingleInput].Values[i]),
                                                            IsVisible = false,
                                                            Selectable = true,
                                                            ToolTip = Resources.Oxy_toolTip,
                                                            MarkerType = MarkerType.None,
                                                            MarkerFill = Colors.Black.ToOxyColor(),
                                                            InterpolationAlgorithm = FuncSelector.IsSmooth ? InterpolationAlgorithms.CanonicalSpline : null,
                                                            MaxCountMarkers = 20,
                                                            CustomTrackerInfo = CustomTrackerInfo,
                                                            CanTrackerInterpolatePoints = false
                                                        };
                        ls.SelectionChanged += LsOnSelectionChanged;
                        _model.Series.Add(ls);
                    }
                    break;
            }
            RebuildModel();
        }

        /// <summary>
        /// Выставить тона палитры серий
        /// </summary>
        /// <param name="isInvalidatePlot"></param>
        private void FillGradientColor(bool isInvalidatePlot = true) {
            // Spreads the visible series evenly along a two-stop gradient; hidden series keep
            // their color. Example: 5 visible series give cnt = 4 and positions 0, 0.25, 0.5, 0.75
            // and 1. With one or no visible series, cnt is raised to 1, which avoids a division by
            // zero and puts a single series at the gradient start.
            var gsc = ColorHelper.GetGradientStopCollection(new[] {FuncSelector.GradientColorFrom.ToColor(), FuncSelector.GradientColorTo.ToColor()});

            var visibleSeries = Model.Series.Where(s => s.IsVisible).ToArray();
            double cnt = (visibleSeries.Length - 1);
            if (cnt < 1) {
                cnt = 1;
            }
            int i = 0;
            foreach (var series in visibleSeries) {
                var s = (LineSeries)series;
                s.Color = ColorHelper.GetRelativeColor(i / cnt, gsc).ToOxyColor();
                ++i;
            }
            // Callers pass false when they invalidate the plot themselves afterwards, which avoids
            // a second redraw.
            if (isInvalidatePlot) {
                Model.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Выставить отображение функций (видимость и ось)
        /// </summary>
        /// <param name="isInvalidatePlot"></param>
        private void FillVisibleFunction(bool isInvalidatePlot = true) {
            // Decides which series are shown and keeps the active Y axis on a visible series. In
            // the populate-inputs view it picks up to SingleFuncCountView evenly spaced series
            // inside the start..stop range, both ends included. In the other view, visibility
            // already comes from FuncSelector and is only scanned.
            if (FuncSelector == null) {
                return;
            }
            bool needIncSelectedFunc = true;
            int firstVisibleFuncIdx = -1;
            if (IsViewPopulateInputs) {
                int singleFuncCountView = SingleFuncCountView;
                // The requested count cannot exceed the range size as clamped by
                // SingleFuncMaxDiapasonCountView.
                if (singleFuncCountView > SingleFuncMaxDiapasonCountView) {
                    singleFuncCountView = SingleFuncMaxDiapasonCountView;
                }
                // Spacing between shown series, in series indexes. Example: range 0..9 with 10
                // allowed and a count of 4 gives step (10-1)/(4-1) = 3, so series 0, 3, 6 and 9
                // are shown. The ends always count, and an inner series is taken once its offset
                // from start reaches the running visibleStep. A count of 1 divides by zero in
                // double arithmetic and gives an infinite step, so only the two ends show.
                double step = (SingleFuncMaxDiapasonCountView - 1.0) / (singleFuncCountView - 1.0);
                double visibleStep = 0.0;
                int visibleCount = 0;

                bool isVisible = false;
                for (int seriesI = 0; seriesI < Model.Series.Count; seriesI++) {
                    if (!SingleFuncCountViewEnable) {
                        isVisible = true;
                    }
                    else {
                        isVisible = false;
                        if (seriesI >= SingleFuncDiapasonIndexStart && seriesI <= SingleFuncDiapasonIndexStop) {
                            if (seriesI == SingleFuncDiapasonIndexStart || seriesI == SingleFuncDiapasonIndexStop) {
                                visibleCount++;
                                visibleStep += step;
                                isVisible = true;
                            }
                            else if (visibleCount < singleFuncCountView - 1 && seriesI - SingleFuncDiapasonIndexStart >= visibleStep) {
                                visibleCount++;
                                visibleStep += step;
                                isVisible = true;
                            }
                        }
                    }

                    // Records the first visible series and whether the series owning the active Y
                    // axis is still visible.
                    if (isVisible) {
                        if (firstVisibleFuncIdx < 0) {
                            firstVisibleFuncIdx = seriesI;
                        }
                        if (seriesI == SelectedYAxisFunc) {
                            needIncSelectedFunc = false;
                        }
                    }
                    Model.Series[seriesI].IsVisible = isVisible;
                }

                // The visible set changed, so the gradient is reapplied; its own redraw is skipped
                // because this method invalidates at the end.
                FillGradientColor(false);
                OnPropertyChanged(() => ActualSeries);
            }
            else {
                // In this branch only the scan is done; it stops early once the series holding the
                // active Y axis is found visible.
                for (int i = 0; i < Model.Series.Count; i++) {
                    if (Model.Series[i].IsVisible) {
                        if (firstVisibleFuncIdx < 0) {
                            firstVisibleFuncIdx = i;
                        }
                        if (i == SelectedYAxisFunc) {
                            needIncSelectedFunc = false;
                            break;
                        }
                    }
                }
            }
            // If the active axis belongs to a hidden series, the first visible series takes over
            // through the setter, which calls SetYAxis. Otherwise SetYAxis is reapplied so axis
            // visibility and square markers match the current axes. With nothing visible, the
            // selection is left as it is.
            if (needIncSelectedFunc && firstVisibleFuncIdx >= 0) {
                SelectedYAxisFunc = firstVisibleFuncIdx;
            }
            else {
                SetYAxis(SelectedYAxisFunc);
            }

            if (isInvalidatePlot) {
                Model.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Writes FuncSelector state, InputSelector state and the X-axis input index to file_name
        /// with BinaryFormatter, creating or overwriting the file. Any exception from opening or
        /// writing returns false; the other fields that BackUpState records are not included.
        /// </summary>
        public bool SaveState(string file_name) {
             var state = new Chart2DState {
                 FuncSelectorState = FuncSelector.State,
                 InputSelectorState = InputSelector.State,
                 SelectedAxisX = SelectedAxisXInput
             };
             var frm = new BinaryFormatter();
             try {
                 using (Stream fs = new FileStream(file_name, FileMode.Create)) {
                     frm.Serialize(fs, state);
                 }
             } catch (Exception) {
                 return false;
             }
             return true;
        }

        /// <summary>
        /// Reads a state written by SaveState and applies it: input state first, then function
        /// state, then the X-axis index, whose setter rebuilds the chart. A missing file returns
        /// false without changing anything. Any failure, including a type rejected by StateBinder
        /// or a stream that is not a Chart2DState, reloads FuncSelector from the registry and
        /// returns false. An input update applied before the failure stays in effect.
        /// </summary>
        public bool LoadState(string file_name) {
            if (!File.Exists(file_name)) {
                return false;
            }

            var frm = new BinaryFormatter {Binder = new StateBinder()};
            try {
                using (var fs = new FileStream(file_name, FileMode.OpenOrCreate)) {
                    var state = (Chart2DState) frm.Deserialize(fs);
                    InputSelector.Update(state.InputSelectorState);
                    FuncSelector.UpdateFromDefault(state.FuncSelectorState);
                    SelectedAxisXInput = state.SelectedAxisX;
                    return true;
                }
            }
            catch (Exception) {
                FuncSelector.LoadFromRegistry();
            }
            return false;
        }

        /// <summary>
        /// Допускает при чтении состояния только известные типы
        /// </summary>
        private sealed class StateBinder : SerializationBinder {
            /// <summary>
            /// Resolves each serialized type by name. It admits the type only if it lives in the
            /// assembly of Chart2DState or of OxyColor, or if it comes from the core library and is
            /// a primitive, enum, array, string, decimal, DateTime or a System.Collections.Generic
            /// type. Names that do not resolve, and every other type, throw SerializationException,
            /// which the catch in LoadState turns into a false result.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) {
                var type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
                if (type != null) {
                    if (type.Assembly == typeof(Chart2DState).Assembly || type.Assembly == typeof(OxyColor).Assembly) {
                        return type;
                    }
                    if (type.Assembly == typeof(object).Assembly && (type.IsPrimitive || type.IsEnum || type.IsArray || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type.Namespace == "System.Collections.Generic")) {
                        return type;
                    }
                }
                throw new SerializationException(String.Format("Type {0} is not allowed", typeName));
            }
        }

        #region Create Plot

        /// <summary>
        /// Выставить активность осей Y
        /// </summary>
        /// <param name="index"></param>
        private void SetYAxis(int index) {
            // Shows exactly one Y axis, on the left, and gives its series square markers; every
            // other Y axis gets Position None and its series no markers. Axes[0] is the X axis and
            // Axes[i + 1] belongs to series i, so valid indexes run from 0 to Axes.Count - 2, the
            // last one being the default axis. Any other index leaves the axes unchanged. Example:
            // 3 series give 5 axes, and index 2 shows Axes[3] and marks Model.Series[2].
            if (Model != null && Model.Axes != null && index >= 0 && index < Model.Axes.Count - 1) {
                bool flag = false;
                for (int i = 0; i < Model.Axes.Count - 1; i++) {
                    LineSeries series = null;
                    flag = i == index;
                    // Position is only rewritten when visibility actually flips.
                    if (Model.Axes[i + 1].IsAxisVisible != flag) {
                        Model.Axes[i + 1].IsAxisVisible = flag;
                        Model.Axes[i + 1].Position = flag ? AxisPosition.Left : AxisPosition.None;
                    }

                    if (Model.Series.Count > i) {
                        series = Model.Series[i] as LineSeries;
                        if (series != null) {
                            series.MarkerType = flag ? MarkerType.Square : MarkerType.None;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fallback Y axis with a fixed 0..100 range, keyed by FuncSelector.Count. It is visible
        /// only when SelectedYAxisFunc equals FuncSelector.Count, which the getter chooses when no
        /// function is visible.
        /// </summary>
        private LinearAxis createDefaultYAxis() {
            return new LinearAxis {
                                              Key = FuncSelector.Count.ToString(),
                                              Title = "",
                                              Position = (SelectedYAxisFunc == FuncSelector.Count ? AxisPosition.Left : AxisPosition.None),
                                              Minimum = 0,
                                              Maximum = 100,

                                              MaximumPadding = 100,
                                              MaximumRange = 1000,
                                              MinimumRange = 50,

                                              TickStyle = TickStyle.Inside,

                                              IsAxisVisible = (SelectedYAxisFunc == FuncSelector.Count),
                                              AxisTitleDistance = 30
                                          };
        }

        /// <summary>
        /// fidx - функция индекс
        /// </summary>
        /// <param name="fidx"></param>
        /// <returns></returns>
        private LinearAxis createYAxis(int fidx) {
            // Indexes past the last series get the default axis, and createAxes asks for exactly
            // one such index. The title comes from Model.Series[fidx], so series must exist before
            // axes are built.
            if (fidx >= _series.Length) {
                return createDefaultYAxis();
            }
            var curFncValue = _series[fidx];
            // In the multiple-functions view each axis fits its own series. In the single-function
            // view all axes share the overall minimum, maximum and largest interval, so switching
            // the active axis keeps one common scale.
            var fncValueMin = FuncSelector.RegViewType == RegView2D.MultipleFunctions ? curFncValue.Min : _series.Min(s => s.Min);
            var fncValueMax = FuncSelector.RegViewType == RegView2D.MultipleFunctions ? curFncValue.Max : _series.Max(s => s.Max);

            var fncValueInterval = FuncSelector.RegViewType == RegView2D.MultipleFunctions ? curFncValue.Interval : _series.Max(s => s.Interval);
            // The visible range pads both ends by 2.5% of the interval, and zooming is limited to
            // between half and ten times the interval. Example: min 10, max 50 and interval 40
            // give a range of 9..51, with zoom limits of 20 and 400.
            var y = new LinearAxis {
                                   Key = fidx.ToString(),

                                   Title = _model.Series[fidx].Title,
                                   Position = (SelectedYAxisFunc == fidx ? AxisPosition.Left : AxisPosition.None),
                                   Minimum = fncValueMin - fncValueInterval*0.025,
                                   Maximum = fncValueMax + fncValueInterval*0.025,

                                   MaximumPadding = fncValueInterval,
                                   MaximumRange = fncValueInterval*10,
                                   MinimumRange = fncValueInterval/2,

                                   TickStyle = TickStyle.Inside,

                                   IsAxisVisible = (SelectedYAxisFunc == fidx),
                                   LabelFormatter = (d => string.Format("{0}", d)),
                                   AxisTitleDistance = 30
                               };
            return y;
        }

        /// <summary>
        /// Генерация графика
        /// </summary>
        private void RebuildModel() {
            // Refills the existing series from the current selections without recreating them, and
            // returns early until CreateSeries has run. The order matters: values first, then
            // points, then axes, whose ranges read the filled values, then visibility, whose
            // SetYAxis call needs the new axes.
            if (Model == null || _series == null) {
                return;
            }

            // The subtitle shows the name of the input on the X axis.
            Model.Subtitle = ORData.SignalInputNames[_selectedAxisXInput];
            Model.IsLegendVisible = FuncSelector.IsLegendVisible;

            fillActualSeries();

            rebuildPlotSeries();
            createAxes();
            FillVisibleFunction(false);

            Model.InvalidatePlot(true);
            // Snapshots the view state and raises CheckShowMessageHollowData only when the
            // snapshot differs from the previous one, as judged by CompareFromMessage, or on the
            // first rebuild, when _lastState is still null.
            var state = new Chart2DState();
            BackUpState(state);
            if (_lastState == null || !_lastState.CompareFromMessage(state)) {
                OnPropertyChanged(() => CheckShowMessageHollowData);
            }
            _lastState = state;
            OnPropertyChanged(() => ActualSeries);
        }

        /// <summary>
        /// Collects the data rows that match the current selector values into a map from X value to
        /// one value per series. It sets the hollow and availability flags, then copies the map
        /// into _series in ascending X order.
        /// </summary>
        private void fillActualSeries() {
            clearSeries();

            var series = new Dictionary<double, double[]>(); //key - value input selected, []<datapoints>
            double val = 0;
            switch (FuncSelector.RegViewType) {
                case RegView2D.MultipleFunctions:
                    // Multiple-functions view: every matching row gives one X point, with column f
                    // of Value going to series f.
                    var dih = new DetectInputHollow(ORData.IsNormalizeData, ORData.IsNormalizeDataToDetectHollow);
                    for (int r = 0; r < _data.RowCount; r++) {
                        if (filter(r)) {
                            val = _data.Input[r, _selectedAxisXInput];
                            dih.AddVal(val);
                            series.Add(val, new double[_series.Length]);
                            for (int f = 0; f < _series.Length; f++) {
                                series[val][f] = _data.Value[r, f];
                            }
                        }
                    }
                    // Availability needs more than one X value, so a single matching row counts as
                    // no data and sets IsChartError.
                    IsSelectedDataContainsHollow = dih.CheckIsDataContainsHollow();
                    IsSelectedDataAvailable = dih.CountVals > 1;
                    break;
                case RegView2D.SingleFunction:
                    // Single-function view: each matching row goes to the series whose index is
                    // the position of the row's single-input value in that input's Values list.
                    // One detector per series is created on first use.
                    var dihs = new DetectInputHollow[_series.Length];
                    int curFuncFilterIdx = 0;
                    for (int r = 0; r < _data.RowCount; r++) {
                        if (filterSingle(r)) {
                            val = _data.Input[r, _selectedAxisXInput];
                            curFuncFilterIdx = InputSelector[_selectedSingleInput].Values.IndexOf(_data.Input[r, _selectedSingleInput]);
                            if (dihs[curFuncFilterIdx] == null) {
                                dihs[curFuncFilterIdx] = new DetectInputHollow(ORData.IsNormalizeData, ORData.IsNormalizeDataToDetectHollow);
                            }
                            dihs[curFuncFilterIdx].AddVal(val);
                            if (!series.Keys.Contains(val)) {
                                series.Add(val, new double[_series.Length]);
                                // A new X value starts as all NaN, so a series with no row at that
                                // X gets a gap rather than a zero.
                                OxyPlot.ArrayBuilder.Fill(series[val], double.NaN);
                            }
                            series[val][curFuncFilterIdx] = _data.Value[r, SelectedSingleFunc];
                        }
                    }
                    // Flagged when some series received no rows, when series hold different
                    // numbers of X values, or when any detector reports a gap. The null test comes
                    // first, and the later tests short-circuit behind it, so they never read a
                    // null detector.
                    IsSelectedDataContainsHollow = dihs.Any(d => d == null) || dihs.Any(d => d.CountVals != dihs[0].CountVals) || dihs.Any(d => d.CheckIsDataContainsHollow());
                    // Available only if at least one series received rows and each series that did
                    // has more than one X value.
                    IsSelectedDataAvailable = dihs.Where(d => d != null).Count() > 0 && dihs.Where(d => d != null).All(d => d.CountVals > 1);
                    break;
                // An unrecognized view type leaves the chart in its error state.
                default:
                    IsSelectedDataContainsHollow = true;
                    IsSelectedDataAvailable = false;
                    break;
            }

            // Each series gets one entry per known X value in ascending order, with NaN where no
            // row matched. Example: X values 3, 1, 2 with rows only at 1 and 3 give [v1, NaN, v3].
            if (series.Any()) {
                foreach (var key in InputSelector[_selectedAxisXInput].Values.OrderBy(o => o).ToArray()) {
                    for (int vi = 0; vi < _series.Length; vi++) {
                        if (series.ContainsKey(key)) {
                            _series[vi].Add(series[key][vi]);
                        }
                        else {
                            _series[vi].Add(double.NaN);
                        }
                    }
                }
            }
        }

        private void clearSeries() {
            // Series objects are reused across rebuilds, so their old values are dropped before
            // refilling.
            foreach (var valueSeria in _series) {
                valueSeria.clear();
            }
        }

        private bool filterSingle(int row) {
            // A row passes when every input other than the X input and the single input equals
            // that input's currently selected value.
            for (int ii = 0; ii < InputSelector.Count; ii++) {
                if (ii != SelectedAxisXInput && ii != _selectedSingleInput && !Utils.Equals(_data.Input[row, ii], InputSelector[ii].CurrentValue)) {
                    return false;
                }
            }
            return true;
        }

        private bool filter(int row) {
            // A row passes when every input except the X input equals its selected value; one
            // failed comparison rejects it.
            for (int ii = 0; ii < InputSelector.Count; ii++) {
                if (ii != _selectedAxisXInput && !Utils.Equals(_data.Input[row, ii], InputSelector[ii].CurrentValue)) {
                    return false;
                }
            }
            return true;
        }

        private void createAxes() {
            // Old axes are unhooked before removal. The new layout is the X axis at index 0, then
            // one Y axis per series, then the default Y axis, giving _series.Length + 2 axes;
            // SetYAxis and the YAxisKey set in fillPlot rely on this layout.
            if (Model.Axes.Any()) {
                foreach (var axis in Model.Axes) {
                    axis.AxisChanged -= Axis_AxisChanged;
                }
            }
            Model.Axes.Clear();
            Model.Axes.Add(createXAxis());
            for (int i = 0; i <= _series.Length; i++) {
                var yAxis = createYAxis(i);
                yAxis.AxisChanged += Axis_AxisChanged;
                Model.Axes.Add(yAxis);
            }
        }

        private OxyPlot.Axes.LinearAxis createXAxis() {
            // The range comes from the X input's smallest and largest value. When the two are
            // equal, the absolute limits widen by 1 on each side so the axis still has a span: min
            // = max = 5 gives absolute limits 4 and 6. The title is replaced by the combo box from
            // GetCmb, which chooses the X input.
            var x = new LinearAxis {
                                          Title = _data.SignalInputNames[SelectedInputInfo.MyIndex],
                                          TitleControl = GetCmb,
                                          Position = AxisPosition.Bottom,
                                          Minimum = SelectedInputInfo.MinVal,
                                          Maximum = SelectedInputInfo.MaxVal,
                                          TickStyle = TickStyle.Inside,
                                          AbsoluteMaximum = Math.Abs(SelectedInputInfo.MaxVal - SelectedInputInfo.MinVal) <= double.Epsilon ? SelectedInputInfo.MinVal + 1 : SelectedInputInfo.MaxVal,
                                          AbsoluteMinimum = Math.Abs(SelectedInputInfo.MaxVal - SelectedInputInfo.MinVal) <= double.Epsilon ? SelectedInputInfo.MinVal - 1 : SelectedInputInfo.MinVal,
                                          LabelFormatter = (d => string.Format("{0}", d)),
                                          AxisTitleDistance = 30
                                      };
            // Axis changes refresh IsChartsViewDefault.
            x.AxisChanged += Axis_AxisChanged;

            return x;
        } 

        private void rebuildPlotSeries() {
            for (int i = 0; i < _series.Length; i++) {
                fillPlot(i);
            }
        }

        /// <summary>
        /// Rebuilds the points of series funcIdx by pairing the j-th X value of the selected input
        /// with the j-th stored value, stopping at the shorter list; an empty value list leaves the
        /// series without points. YAxisKey is the index as a string, which matches the Y axis Key
        /// from createYAxis and is parsed back by LsOnSelectionChanged.
        /// </summary>
        private void fillPlot(int funcIdx) {
            var data = _series[funcIdx];
            var ls = Model.Series[funcIdx] as LineSeries;
            if (data != null && ls != null) {
                ls.Points.Clear();
                var keyValues = SelectedInputInfo.Values;
                var values = data.Values;
                if (values.Length > 0) {
                    for (int j = 0; j < keyValues.Count; j++) {
                        if (j < keyValues.Count && j < values.Count()) {
                            ls.Points.Add(new DataPoint(keyValues[j], values[j]));
                        }
                    }
                }
                ls.YAxisKey = funcIdx.ToString();
            }
        }

        #endregion

        private static ORVChart2DViewController createPlotController() {
            return new ORVChart2DViewController();
        }

        /// <summary>
        /// Builds a new overlay the size of the plot on each read, with the product name at top
        /// right and the current time at bottom right, both in black at alpha 120 of 255, so
        /// exported images show when they were made.
        /// </summary>
        private WaterMark2BitMap WaterMark {
            get {
                var waterMark = new WaterMark2BitMap {
                    Width = (int)Model.Width,
                    Height = (int)Model.Height,
                    Resolution = 96
                };
                var productLabel = new Label {
                    Content = ProductPathInfo.ProductPathInfo.ProductName,
                    Foreground = new SolidColorBrush(Color.FromArgb(120, 0, 0, 0))
                };
                Canvas.SetRight(productLabel, 5);
                Canvas.SetTop(productLabel, 5);
                waterMark.AddWaterMark(productLabel);
                var createdLabel = new Label {
                    Content = "Created: " + DateTime.Now,
                    Foreground = new SolidColorBrush(Color.FromArgb(120, 0, 0, 0))
                };
                Canvas.SetRight(createdLabel, 5);
                Canvas.SetBottom(createdLabel, 5);
                waterMark.AddWaterMark(createdLabel);
                return waterMark;
            }
        }

        /// <summary>
        /// Exports the rendered plot canvas at the model's current pixel size on a white
        /// background, then draws the watermarks onto that bitmap.
        /// </summary>
        private BitmapSource makeImageSource() {
            var pngExporter = new PngExporter {
                                                             Width = (int)Model.Width,
                                                             Height = (int)Model.Height,
                                                             Background = OxyColors.White
                                                         };
            var imgsource = pngExporter.ExportToBitmap(Model.PlotView.RenderCanvas);
            return WaterMark.FlushWaterMarks2BitMapSource(imgsource);
        }

        public void Copy2ClipboardAsPNG() {
            // The clipboard receives the watermarked bitmap.
            Clipboard.SetImage(makeImageSource());
        }

        public void SaveAsPNG(string fileName) {
            // Same export as makeImageSource, but the watermarks are drawn and written straight to
            // fileName.
            var pngExporter = new PngExporter {
                                                             Width = (int)Model.Width,
                                                             Height = (int)Model.Height,
                                                             Background = OxyColors.White
                                                         };
            var imgsource = pngExporter.ExportToBitmap(Model.PlotView.RenderCanvas);
            WaterMark.FlushWaterMarks2PNGFile(imgsource, fileName);
        }

        #region Вспомогательные методы

		/// <summary>
		/// Зафиксировать текущую строку по активным значениям
		/// </summary>
		/// <param name="index"></param>
        public void FixInputRow(int index) {
            // Selects, for every input, the value it has in data row index, so the selectors point
            // at that row; index must be a valid row of the data.
            for (int i = 0; i < InputSelector.Count; i++) {
                var input = InputSelector[i];
                var val = _data.Input[index, i];
                input.Select(val);
            }
        }
        #endregion

        #endregion

        #endregion

        #region Public Members

        #region Properties

        #region Form
        public string Title {
            get {
                return Properties.Resources.Title;
            }
        }
        #endregion

        /// <summary>
        /// Окружение
        /// </summary>
        public ORVViewModel OrvVM {
            get {
                return _orvVM;
            }
            private set {
                _orvVM = value;
            }
        }

        /// <summary>
        /// Результаты для построения
        /// </summary>
        public IORData ORData {
            // Reading before data is set throws NullReferenceException, so every member that reads
            // ORData depends on the constructor having received data; the setter rejects null the
            // same way.
            get {
                if (_data == null) {
                    throw new NullReferenceException("get ORData");
                }
                return _data;
            }
            set {
                if (value == null) {
                    throw new NullReferenceException("set ORData");
                }
                _data = value;

                // The selectors need the data before any series can be built.
                InputSelector.ORData = _data;
                FuncSelector.ORData = _data;

                for (int i = 0; i < FuncSelector.Count; i++) {
                    // Functions whose color is still automatic get the model's default colors.
                    if (FuncSelector[i].Color.IsAutomatic()) {
                        FuncSelector[i].Color = _model.GetDefaultColor();
                    }
                }
                // Without 3D support the single-function view is not allowed, so the view switches
                // back to multiple functions. This line reads OrvVM, which must not be null here.
                if (!OrvVM.Is3DEnabled && FuncSelector.RegViewType == RegView2D.SingleFunction) {
					FuncSelector.RegViewType = RegView2D.MultipleFunctions;
                }
                // The single-function view needs a second input to split by; with more than one
                // input, input 1 becomes the default.
                IsEnableSingleFunc = InputSelector.Count > 1;
                if (IsEnableSingleFunc) {
                    SelectedSingleInput = 1;
                }

                // Builds series, data, axes and visibility for the new data; the selector events
                // below are hooked only afterwards.
                CreateSeries();

                InputSelector.AxisXChanged += InputSelectorOnAxisXChanged;
                InputSelector.InputValueSelected += InputSelectorOnInputValueSelected;
                FuncSelector.LegendVisibleChange += LegendVisibleChange;
                FuncSelector.RegViewChange += RegViewChange;
                FuncSelector.VisibleChange += FuncVisibleChange;
                FuncSelector.ColorChange += FuncColorChange;
                FuncSelector.GradientColorChange += GradientColorChange;
                FuncSelector.SmoothChange += SmoothChange;
                // Runs the handler directly so that Controller and Model reflect IsChartError once
                // the data is in place, whatever notifications came before.
                Chart2DViewModel_PropertyChanged(this, new PropertyChangedEventArgs(Notify.GetPropertyName(() => IsChartError)));
            }
        }

        public NoAxisInputSelector InputSelector { get; private set; }
        /// <summary>
        /// Inputs offered as value filters: all but the X input and, in the populate-inputs view,
        /// also the single input, since those two are driven by the axis and range controls.
        /// </summary>
        public IEnumerable<InputInfo> InputSelectorView {
            get {
                return InputSelector.Where((s, i) =>
                {
                    bool res = i != SelectedAxisXInput;
                    if (res && IsViewPopulateInputs) {
                        res = i != SelectedSingleInput;
                    }
                    return res;
                });
            }
        }
        public bool IsInputSelectorView {
            // False when no input is left to filter by.
            get { return InputSelectorView.Count() > 0; }
        }

        public FuncSelector FuncSelector { get; private set; }

        /// <summary>
        /// Графический контроллер
        /// </summary>
        public ORVChart2DViewController Controller { get; set; }

        /// <summary>
        /// Модель данных
        /// </summary>
        public ExtPlotModel Model {
            get {
                return _model;
            }
            private set {
                _model = value;
                OnPropertyChanged(() => Model);
            }
        }

        public bool IsSelectedDataContainsHollow {
            get {
                return _isSelectedDataContainsHollow;
            }
            set {
                _isSelectedDataContainsHollow = value;
                OnPropertyChanged(() => IsSelectedDataContainsHollow);
            }
        }
        public bool IsSelectedDataAvailable {
            get {
                return _isSelectedDataAvailable;
            }
            set {
                _isSelectedDataAvailable = value;
                OnPropertyChanged(() => IsSelectedDataAvailable);
                // IsChartError depends on availability, so it is raised too; the PropertyChanged
                // handler then updates the controller and the error overlay.
                OnPropertyChanged(() => IsChartError);
            }
        }
        public bool IsChartError {
            get {
                // An error when the result type is GA or Corrupted, or when the current selection
                // has fewer than two points.
                return (ORData.DataTypeComplete == ResultCompleteType.GA || ORData.DataTypeComplete == ResultCompleteType.Corrupted || !IsSelectedDataAvailable);
            }
        }
        public bool IsGA {
            get {
                return ORData.DataTypeComplete == ResultCompleteType.GA;
            }
        }
        public bool IsMCReport {
            get {
                return ORData.IsMCReport;
            }
        }
        public bool IsChartsViewDefault {
            // True when at least one axis reports IsViewDefault as false; Axis_AxisChanged raises
            // it again on every axis change.
            get { return Model.Axes.OfType<LinearAxis>().Any(a => !a.IsViewDefault); }
        }

        /// <summary>
        /// SingleFunc: возможно ли включить просмотр по одной функции
        /// </summary>
        public bool IsEnableSingleFunc {
            get { return _isEnableSingleFunc; }
            set {
                _isEnableSingleFunc = value;
                OnPropertyChanged(() => IsEnableSingleFunc);
            }
        }

        public string[] Inputs {
            get {
                if (_data == null) {
                    throw new NullReferenceException("get Inputs");
                }
                // Names bound as the items of the X-axis combo box; throws while no data is set.
                return _data.SignalInputNames;
            }
        }

        #region SingleFunc: Controls

        #region SingleFuncCountView
        /// <summary>
        /// SingleFunc: видимость элемента просмотра только определенного количества функций
        /// </summary>
        public bool SingleFuncCountViewEnable {
            get {
                return true;
            }
        }
        /// <summary>
        /// SingleFunc: количество отображаемых функций заданного диапазона
        /// </summary>
        public int SingleFuncCountView {
            get { return _singleFuncCountView; }
            // A changed count reruns FillVisibleFunction, which redraws.
            set {
                if (_singleFuncCountView != value) {
                    _singleFuncCountView = value;
                    OnPropertyChanged(() => SingleFuncCountView);
                    if (SingleFuncCountViewEnable) {
                        FillVisibleFunction();
                    }
                }
            }
        }
        #endregion

        #region SingleFuncDiapasonStart
        /// <summary>
        /// SingleFuncDiapason: Первое значение для отображения функций на графике
        /// </summary>
        public double SingleFuncDiapasonFirstValue {
            get {
                // Returns 0 when there is no selector, the single-input index is out of range, or
                // the input has no values.
                if (InputSelector == null || (int)InputSelector.Count <= SelectedSingleInput || InputSelector[SelectedSingleInput].Values == null || !InputSelector[SelectedSingleInput].Values.Any()) {
                    return 0;
                }
                return InputSelector[SelectedSingleInput].Values.First();
            }
        }

        /// <summary>
        /// SingleFuncDiapason: Последнее значение для отображения функций на графике
        /// </summary>
        public double SingleFuncDiapasonLastValue {
            get {
                if (InputSelector == null || (int)InputSelector.Count <= SelectedSingleInput || InputSelector[SelectedSingleInput].Values == null || !InputSelector[SelectedSingleInput].Values.Any()) {
                    return 0;
                }
                return InputSelector[SelectedSingleInput].Values.Last();
            }
        }

        /// <summary>
        /// SingleFuncDiapason: Индекс первого отображаемого значения функции отображения функций
        /// </summary>
        public int SingleFuncDiapasonIndexStart {
            get { return _singleFuncDiapasonIndexStart; }
            set {
                if (_singleFuncDiapasonIndexStart != value) {
                    // No clamping happens here; onChangeInput re-fits the range when inputs
                    // change. The dependent count, tooltip and limit flag are raised before
                    // visibility is recomputed.
                    _singleFuncDiapasonIndexStart = value;
                    OnPropertyChanged(() => SingleFuncDiapasonIndexStart);
                    OnPropertyChanged(() => SingleFuncMaxDiapasonCountView);
                    OnPropertyChanged(() => ToolTipContentLower);
                    OnPropertyChanged(() => IsSingleFuncMaxCountViewExceeds);
                    FillVisibleFunction();
                }
            }
        }
        public string ToolTipContentLower {
            get {
                if (InputSelector == null || (int)InputSelector.Count <= SelectedSingleInput || InputSelector[SelectedSingleInput].Values == null || !InputSelector[SelectedSingleInput].Values.Any()) {
                    return "";
                }
                // Text of the value at the start index; the index must lie inside the input's
                // Values list.
                return InputSelector[SelectedSingleInput].Values[SingleFuncDiapasonIndexStart].ToString();
            }
        }
        #endregion
        #region SingleFuncDiapasonStop
        /// <summary>
        /// SingleFuncDiapason: Индекс последнего отображаемого значения функции отображения функций
        /// </summary>
        public int SingleFuncDiapasonIndexStop {
            get { return _singleFuncDiapasonIndexStop; }
            set {
                if (_singleFuncDiapasonIndexStop != value) {
                    _singleFuncDiapasonIndexStop = value;
                    OnPropertyChanged(() => SingleFuncDiapasonIndexStop);
                    OnPropertyChanged(() => SingleFuncMaxDiapasonCountView);
                    OnPropertyChanged(() => ToolTipContentHigher);
                    OnPropertyChanged(() => IsSingleFuncMaxCountViewExceeds);
                    FillVisibleFunction();
                }
            }
        }
        public string ToolTipContentHigher {
            get {
                if (InputSelector == null || (int)InputSelector.Count <= SelectedSingleInput || InputSelector[SelectedSingleInput].Values == null || !InputSelector[SelectedSingleInput].Values.Any()) {
                    return "";
                }
                // Text of the value at the stop index, under the same index rule as
                // ToolTipContentLower.
                return InputSelector[SelectedSingleInput].Values[SingleFuncDiapasonIndexStop].ToString();
            }
        }

        #endregion

        #region SingleFuncDiapasonCountView
        /// <summary>
        /// SingleFuncDiapason: Максимально возможное количество значений
        /// </summary>
        public int SingleFuncMaxDiapasonCountView {
            get {
                // Range size clamped to between 2 and FuncSelector.SingleFuncMaxCountView, with
                // the upper limit checked first. Example: start 3 and stop 12 give 10, which is
                // cut to 8 if that is the limit; start equal to stop gives 1, which is raised to
                // 2.
                int res = SingleFuncDiapasonIndexStop - SingleFuncDiapasonIndexStart + 1;
                if (res >= FuncSelector.SingleFuncMaxCountView) {
                    res = FuncSelector.SingleFuncMaxCountView;
                } else if (res < 2) {
                    res = 2;
                }
                return res;
            }
        }
        /// <summary>
        /// SingleFuncDiapason: может ли отображаться вариант при нынешних разрешениях
        /// </summary>
        public bool IsSingleFuncMaxCountViewExceeds {
            // True when the unclamped range size is above the limit, for example 10 values against
            // a limit of 8.
            get { return (SingleFuncDiapasonIndexStop - SingleFuncDiapasonIndexStart + 1) > FuncSelector.SingleFuncMaxCountView; }
        }
        public string SingleFuncMaxCountViewDescription {
            get { return String.Format(Resources.SingleFuncMaxCountViewDescription, FuncSelector.SingleFuncMaxCountView); }
        }
        #endregion

        #region SingleFuncMaxCountView

        /// <summary>
        /// Максимально возможное количество уникальных значений для Selected Input
        /// </summary>
        public int SingleFuncMaxCountView {
            get {
                if (InputSelector == null || (int)InputSelector.Count <= SelectedSingleInput || InputSelector[SelectedSingleInput].Values == null) {
                    return 0;
                }
                // Number of values of the single input, which in the single-function view is also
                // the number of series.
                return InputSelector[SelectedSingleInput].Values.Count;
            }
        }
        /// <summary>
        /// Используспользования в инициализации слайдера задающего диапазон отображения в графике [0; MaxCount-1]
        /// </summary>
        public int SingleFuncMaxCountViewSlider {
            get {
                // Top index for the range slider, which runs 0..count-1; an input with no values
                // gives 0 rather than -1.
                if (SingleFuncMaxCountView <= 0) {
                    return 0;
                }
                return SingleFuncMaxCountView - 1;
            }
        }
        #endregion

        public bool IsViewStrategyFunctions { get { return FuncSelector.IsViewStrategyFunctions; } }
        public bool IsViewPopulateInputs { get { return FuncSelector.IsViewPopulateInputs; } }

        /// <summary>
        /// SingleFunc: Выбранный входной сигнал
        /// </summary>
        public int SelectedSingleInput {
            set {
                // Out-of-range values are ignored but still raise the notifications and re-fit the
                // range. Choosing the input that is on the X axis swaps the two: with X = 0 and
                // single = 1, setting 0 moves X to 1. A valid change recreates the series, since
                // their count depends on this input.
                if (value != _selectedSingleInput) {
                    bool isUpdate = false;
                    if (value < (int)InputSelector.Count && value >= 0) {
                        if (value == _selectedAxisXInput) {
                            _selectedAxisXInput = _selectedSingleInput;
                            OnPropertyChanged(() => SelectedAxisXInput);
                        }
                        _selectedSingleInput = value;
                        isUpdate = true;
                    }
                    OnPropertyChanged(() => SelectedSingleInput);
                    onChangeInput();
                    if (isUpdate) {
                        CreateSeries();
                    }
                }
            }
            get { return _selectedSingleInput; }
        }
        /// <summary>
        /// SingleFunc: Выбранная функция
        /// </summary>
        public int SelectedSingleFunc {
            set {
                // Only indexes within FuncSelector.Count are stored and rebuild the series; the
                // notification is raised for any changed value.
                if (value != FuncSelector.SelectedSingleFunc) {
                    bool isUpdate = false;
                    if (value < FuncSelector.Count && value >= 0) {
                        FuncSelector.SelectedSingleFunc = value;
                        isUpdate = true;
                    }
                    if (isUpdate) {
                        CreateSeries();
                    }
                    OnPropertyChanged(() => SelectedSingleFunc);
                }
            }
            get { return FuncSelector.SelectedSingleFunc; }
        }

        public int SelectedAxisXInput {
            set {
                // Out-of-range values change nothing but are still announced. Choosing the single
                // input swaps the two. In the populate-inputs view that changes the series count,
                // so the series are recreated; otherwise only the data and axes are rebuilt.
                if (value != _selectedAxisXInput) {
                    bool isUpdateRebuild = false;
                    bool isUpdateCreateSeries = false;
                    if (value < (int)InputSelector.Count && value >= 0) {
                        if (value == _selectedSingleInput) {
                            isUpdateCreateSeries = IsViewPopulateInputs;
                            _selectedSingleInput = _selectedAxisXInput;
                            OnPropertyChanged(() => SelectedSingleInput);
                        }
                        _selectedAxisXInput = value;
                        isUpdateRebuild = true;
                    }
                    OnPropertyChanged(() => SelectedAxisXInput);
                    onChangeInput();
                    if (isUpdateCreateSeries) {
                        CreateSeries();
                    }
                    else if (isUpdateRebuild) {
                        RebuildModel();
                    }
                }
            }
            get {
                return _selectedAxisXInput;
            }
        }


        /// <summary>
        /// Activity the Y-axis
        /// out of range - set to be active
        /// </summary>
        public int SelectedYAxisFunc {
            get {
                // Resolves -1 lazily: the first visible function gets the axis. SetYAxis with a
                // negative index changes nothing, and with no visible function the index of the
                // default axis, FuncSelector.Count, is stored.
                if (_selectedYAxisFunc < 0) {
                    _selectedYAxisFunc = FuncSelector.FirstVisibleFuncIndex;
                    SetYAxis(_selectedYAxisFunc);
                    if (_selectedYAxisFunc < 0) {
                        _selectedYAxisFunc = FuncSelector.Count;
                    }
                }
                return _selectedYAxisFunc;
            }
            set {
                if (value != _selectedYAxisFunc) {
                    // Setting a negative value, as FuncVisibleChange may do, leaves the axes
                    // untouched and makes the next read resolve a new choice.
                    _selectedYAxisFunc = value;
                    SetYAxis(_selectedYAxisFunc);
                    OnPropertyChanged(() => SelectedYAxisFunc);
                    OnPropertyChanged(() => Model);
                }
            }
        }

        #endregion

        public IEnumerable<Series> ActualSeries {
            get {
                // Visible series for the legend; null before a model exists. The query is lazy, so
                // it reflects visibility at the time it is enumerated.
                if (Model == null || Model.Series == null) {
                    return null;
                }
                return Model.Series.Where(s => s.IsVisible);
            }
        }

        private Dictionary<object, Controls.Chart2D.Chart2DLegendControl> rendersLegend { get; set; }
        /// <summary>
        /// Factory the model calls for a legend control. Each parent element gets one cached
        /// control, dropped from the cache when the parent unloads, while a null parent gets a new,
        /// uncached control every time. Resizing a cached control redraws the plot.
        /// </summary>
        private Func<object, Control> GetLegend {
            get {
                return parent => {
                    if (rendersLegend == null) {
                        rendersLegend = new Dictionary<object, Controls.Chart2D.Chart2DLegendControl>();
                    }
                    if (parent == null || !rendersLegend.ContainsKey(parent)) {
                        var temp = new Controls.Chart2D.Chart2DLegendControl {
                            DataContext = this,
                        };
                        if (parent != null) {
                            if (parent is FrameworkElement) {
                                var frParent = parent as FrameworkElement;
                                frParent.Unloaded += (sender, e) => {
                                    if (rendersLegend.ContainsKey(sender)) {
                                        ((FrameworkElement)sender).SizeChanged -= Control_SizeChanged;
                                        rendersLegend.Remove(sender);
                                    }
                                };
                            }

                            temp.SizeChanged += Control_SizeChanged;
                            rendersLegend.Add(parent, temp);
                        } else {
                            return temp;
                        }
                    }
                    return rendersLegend[parent];
                };
            }
        }

        private Dictionary<object, ComboBox> rendersCombo { get; set; }
        /// <summary>
        /// Same per-parent cache pattern for the X-axis title combo box. Its items are bound to
        /// Inputs and its selected index to SelectedAxisXInput, so choosing an entry goes through
        /// that setter; the style is looked up as a dynamic resource.
        /// </summary>
        private Func<object, Control> GetCmb {
            get {
                return parent => {
                    if (rendersCombo == null) {
                        rendersCombo = new Dictionary<object, ComboBox>();
                    }
                    if (parent == null || !rendersCombo.ContainsKey(parent)) {
                        var temp = new ComboBox {
                            Height = 21,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            Name = "CmbXAxis",
                        };
                        temp.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Inputs") {
                            Source = this,
                        });
                        temp.SetBinding(Selector.SelectedIndexProperty, new Binding("SelectedAxisXInput") {
                            Source = this,
                        });

                        temp.SetResourceReference(FrameworkElement.StyleProperty, "ComboBoxNoBorderStyle");

                        if (parent != null) {
                            if (parent is FrameworkElement) {
                                var frParent = parent as FrameworkElement;
                                frParent.Unloaded += (sender, e) => {
                                    if (rendersCombo.ContainsKey(sender)) {
                                        ((FrameworkElement)sender).SizeChanged -= Control_SizeChanged;
                                        rendersCombo.Remove(sender);
                                    }
                                };
                            }

                            temp.SizeChanged += Control_SizeChanged;
                            rendersCombo.Add(parent, temp);
                        } else {
                            return temp;
                        }
                    }
                    return rendersCombo[parent];
                };
            }
        }

        private Dictionary<object, Controls.Chart2D.Chart2DErrorControl> rendersError { get; set; }
        /// <summary>
        /// Same cache pattern for the error overlay, bound to this view model; Model.IsCustomError,
        /// set from IsChartError, decides whether it shows.
        /// </summary>
        private Func<object, Control> GetError {
            get {
                return parent => {
                    if (rendersError == null) {
                        rendersError = new Dictionary<object, Controls.Chart2D.Chart2DErrorControl>();
                    }
                    if (parent == null || !rendersError.ContainsKey(parent)) {
                        var temp = new Controls.Chart2D.Chart2DErrorControl {
                            DataContext = this,
                        };
                        if (parent != null) {
                            if (parent is FrameworkElement) {
                                var frParent = parent as FrameworkElement;
                                frParent.Unloaded += (sender, e) => {
                                    if (rendersError.ContainsKey(sender)) {
                                        ((FrameworkElement)sender).SizeChanged -= Control_SizeChanged;
                                        rendersError.Remove(sender);
                                    }
                                };
                            }

                            temp.SizeChanged += Control_SizeChanged;
                            rendersError.Add(parent, temp);
                        } else {
                            return temp;
                        }
                    }
                    return rendersError[parent];
                };
            }
        }

        /// <summary>
        /// A plain field with no change notification; it is persisted through the registry.
        /// </summary>
        public bool IsDisabledMessage2DHollowData {
            get { return _isDisabledMessage2DHollowData; }
            set { _isDisabledMessage2DHollowData = value; }
        }

        /// <summary>
        /// True while the settings dialog is open.
        /// </summary>
        public bool IsShowSettings { get; set; }

        #endregion

        #region Methods

        public Func<string, string, object, string, object, string> CustomTrackerInfo {
            get {
                // Builds the tracker text. For multiple functions it shows X and Y, each as
                // "title: value". For a single function it shows the text inside the first
                // brackets of the series title, which CreateSeries fills with "input: value", then
                // X, then the function name with Y. Example: a series titled "F [T: 20]" starts
                // with "T: 20". Any other view type gives an empty string.
                return (Title, xTitle, xValue, yTitle, yValue) => {
                    string result = "";
                    if (FuncSelector != null) {
                        switch (FuncSelector.RegViewType) {
                            case RegView2D.MultipleFunctions:
                                result = String.Format("{0}: {1}\r\n{2}: {3}", xTitle, xValue, yTitle, yValue);
                                break;
                            case RegView2D.SingleFunction:
                                var regex = new Regex(@"\[(.*?)\]");
                                result = String.Format("{0}\r\n{1}: {2}\r\n{3}: {4}", regex.Match(yTitle).Groups[1].Value, xTitle, xValue, FuncSelector[SelectedSingleFunc].Name, yValue);
                                break;
                        }
                    }
                    return result;
                };
            }
        }

        /// <summary>
        /// Copies every setting the settings dialog can change into backupState; RebuildModel and
        /// ShowSettings also use it to detect changes.
        /// </summary>
        public void BackUpState(Chart2DState backupState) {
            backupState.FuncSelectorState = FuncSelector.State;
            backupState.InputSelectorState = InputSelector.State;
            backupState.SelectedAxisX = SelectedAxisXInput;
            backupState.SelectedFunction = SelectedSingleFunc;
            backupState.SelectedInput = SelectedSingleInput;
            backupState.GradientColorFrom = FuncSelector.GradientColorFrom;
            backupState.GradientColorTo = FuncSelector.GradientColorTo;
            backupState.RegViewType = (int)FuncSelector.RegViewType;
            backupState.IsSmooth = FuncSelector.IsSmooth;
            backupState.SingleFuncCountView = SingleFuncCountView;
            backupState.SingleFuncDiapasonIndexStart = SingleFuncDiapasonIndexStart;
            backupState.SingleFuncDiapasonIndexStop = SingleFuncDiapasonIndexStop;
        }
        /// <summary>
        /// Applies a backup in an order that matters. Selector states come first, then the X input,
        /// function and single input, whose setters may rebuild and re-fit the range. Colors, view
        /// type and smoothing follow, and the range values come last, so the saved values override
        /// any clamping done on the way.
        /// </summary>
        public void RestoreState(Chart2DState backupState) {
            InputSelector.Update(backupState.InputSelectorState);
            FuncSelector.UpdateFromDefault(backupState.FuncSelectorState);
            SelectedAxisXInput = backupState.SelectedAxisX;
            SelectedSingleFunc = backupState.SelectedFunction;
            SelectedSingleInput = backupState.SelectedInput;
            FuncSelector.GradientColorFrom = backupState.GradientColorFrom;
            FuncSelector.GradientColorTo = backupState.GradientColorTo;
            FuncSelector.RegViewType = (RegView2D)backupState.RegViewType;
            FuncSelector.IsSmooth = backupState.IsSmooth;
            SingleFuncCountView = backupState.SingleFuncCountView; 
            SingleFuncDiapasonIndexStart = backupState.SingleFuncDiapasonIndexStart;
            SingleFuncDiapasonIndexStop = backupState.SingleFuncDiapasonIndexStop;
        }

        /// <summary>
        /// The dialog edits this view model live through its DataContext, so a snapshot is taken
        /// first and restored on Cancel. On OK the new state is compared with the snapshot,
        /// CheckShowMessageHollowData is raised if it differs, and the new state becomes
        /// _lastState.
        /// </summary>
        public void ShowSettings(Window owner) {
            var backupState = new Chart2DState();
            IsShowSettings = true;
            var dlg = new Chart2DSettingsWindow {
                Owner = owner,
            };
            BackUpState(backupState);
            dlg.DataContext = this;
            if (dlg.ShowDialog() != true) {
                RestoreState(backupState);
                IsShowSettings = false;
            } else {
                IsShowSettings = false;
                var state = new Chart2DState();
                BackUpState(state);
                if (!backupState.CompareFromMessage(state)) {
                    OnPropertyChanged(() => CheckShowMessageHollowData);
                }
                _lastState = state;
            }
        }

        #endregion

        public ICommand ShowSettingsCommand {
            get {
                // A new command is created on each read; its parameter is used as the owner
                // window, and a parameter that is not a Window gives no owner.
                return new BaseCommand(win => ShowSettings(win as Window));
            }
        }
        #region Event Handlers

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e) {
            // A hosted legend, combo box or error control changed size, so the plot is redrawn.
            Model.InvalidatePlot(false);
        }

        private void Chart2DViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only IsChartError is handled: an error disables plot manipulation and turns on the
            // error overlay, and without an error both are reversed.
            var chart2DViewModel = sender as Chart2DViewModel;
            if (chart2DViewModel != null && e.PropertyName == Notify.GetPropertyName(() => chart2DViewModel.IsChartError)) {
                Controller.IsManipulationEnabled = !chart2DViewModel.IsChartError;
                if (Model != null) {
                    Model.IsCustomError = chart2DViewModel.IsChartError;
                }
            }
        }
        #region InputSelector
        private void InputSelectorOnAxisXChanged(object sender, EventArgs eventArgs) {
            // Routes through the setter so the swap and rebuild rules apply.
            SelectedAxisXInput = InputSelector.SelectedAxisX;
        }
        private void InputSelectorOnInputValueSelected(object sender, EventArgs eventArgs) {
            // A filter value changed; the series stay the same and only their data is refilled.
            RebuildModel();
        }
        #endregion 

        #region FuncSelector

        private void LegendVisibleChange(object sender, EventArgs eventArgs) {
            // Notifies only on a real change.
            if (Model.IsLegendVisible != FuncSelector.IsLegendVisible) {
                Model.IsLegendVisible = FuncSelector.IsLegendVisible;
                OnPropertyChanged(() => Model);
            }
        }

        private void RegViewChange(object sender, EventArgs eventArgs) {
            OnPropertyChanged(() => IsViewStrategyFunctions);
            OnPropertyChanged(() => IsViewPopulateInputs);
            OnPropertyChanged(() => InputSelectorView);
            OnPropertyChanged(() => IsInputSelectorView);
            // The series layout depends on the view type, so the series are recreated.
            CreateSeries();
        }
        private void GradientColorChange(object sender, EventArgs eventArgs) {
            FillGradientColor();
        }
        private void SmoothChange(object sender, EventArgs eventArgs) {
            // Smoothing only switches the interpolation; data and axes stay as they are.
            foreach (var s in Model.Series) {
                var series = s as LineSeries;
                if (series != null) {
                    series.InterpolationAlgorithm = FuncSelector.IsSmooth ? InterpolationAlgorithms.CanonicalSpline : null;
                }
            }
            Model.InvalidatePlot(false);
        }

        private void LsOnSelectionChanged(object sender, EventArgs eventArgs) {
            var series = sender as LineSeries;
            // Clicking a series makes its Y axis active, using the index that fillPlot stored in
            // YAxisKey, then clears the selection.
            if (series != null && series.IsSelected()) {
                var yAxisId = int.Parse(series.YAxisKey);
                SelectedYAxisFunc = yAxisId;
                series.ClearSelection();
            }
        }

        private void FuncColorChange(object sender, FuncSelector.IndexEventArg indexEventArg) {
            // Throws if the series at the changed index is not a LineSeries; the index must be a
            // valid series index.
            var series = Model.Series[indexEventArg.Index] as LineSeries;
            if (series == null) {
                throw new Exception("No LineSeries object");
            }
            series.Color = FuncSelector[indexEventArg.Index].Color;
            Model.InvalidatePlot(false);
        }

        private void FuncVisibleChange(object sender, FuncSelector.IndexEventArg indexEventArg) {
            // A function being shown takes the Y axis when no function holds it, for example while
            // the default axis is active. Hiding the function that holds the axis passes it to the
            // first visible function.
            if (FuncSelector[indexEventArg.Index].IsVisible) {
                if (SelectedYAxisFunc < 0 || SelectedYAxisFunc >= FuncSelector.Count) {
                    SelectedYAxisFunc = indexEventArg.Index;
                }
            } else if (SelectedYAxisFunc == indexEventArg.Index) {
                SelectedYAxisFunc = FuncSelector.FirstVisibleFuncIndex;
            }

            Model.Series[indexEventArg.Index].IsVisible = FuncSelector[indexEventArg.Index].IsVisible;
            OnPropertyChanged(() => ActualSeries);
            Model.InvalidatePlot(false);
        }
        #endregion

        #region AxisEvents
        private void Axis_AxisChanged(object sender, AxisChangedEventArgs e) {
            OnPropertyChanged(() => IsChartsViewDefault);
        }
        #endregion

        #endregion

        #endregion

        #region Settings

        private void LoadSettings() {
            // Only a value that parses as a bool changes the flag; a missing, blank or unparsable
            // value leaves it false.
            string value = string.Empty;
            bool isDisabled = false;
            RegHelpers.ReadRegistryString(RegMain, "IsDisableMessage2DHollowData", ref value, string.Empty, false, null);
            if (!string.IsNullOrWhiteSpace(value) && bool.TryParse(value, out isDisabled)) {
                IsDisabledMessage2DHollowData = isDisabled;
            }
        }

        private void SaveSettings() {
            // Stores the flag as bool.ToString text, True or False, which LoadSettings parses
            // back.
            RegHelpers.SaveRegistryString(RegMain, "IsDisableMessage2DHollowData", IsDisabledMessage2DHollowData.ToString(), false, null);
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Last state snapshot from RebuildModel or ShowSettings; it is null until the first
        /// rebuild, so that rebuild always raises CheckShowMessageHollowData.
        /// </summary>
        private Chart2DState _lastState;

        public override void Dispose() {
            // Dispose only writes the hollow-data flag to the registry.
            SaveSettings();
        }

        #endregion
    }
}
