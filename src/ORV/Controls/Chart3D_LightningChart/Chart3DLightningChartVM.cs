/*
 * Builds and drives a 3D chart on a LightningChart View3D: one function is the vertical axis, and
 * two signal inputs are the horizontal axes, each selectable both by name and by index.
 * CreateSeries calls AppendSeries once per surface. AppendSeries calls GetPoints, which keeps only
 * the rows whose other inputs equal their current fixed values and checks the grid for gaps. The
 * result becomes either a surface mesh or a sphere point-line series, and the axis ranges widen as
 * each series is added. The selection is captured as a Chart3DState for backup, restore and binary
 * save, and the display flags persist in the registry under RegMain.
 */
namespace ORV.Controls.Chart3D_LightningChart {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using ORV.OResultData;
    using BrineLia;
    using Arction.Wpf.Charting;
    using Arction.Wpf.Charting.Axes;
    using Arction.Wpf.Charting.Titles;
    using Arction.Wpf.Charting.Views.View3D;
    using Arction.Wpf.Charting.SeriesXY;
    using Arction.Wpf.Charting.Markers;
    using Arction.Wpf.Charting.Colorbands;
    using Arction.Wpf.Charting.Palettes;
    using Arction.Wpf.Charting.Series3D;
    using ORV.Properties;
    using Microsoft.Win32;
    using System.Linq.Expressions;

    /// <summary>
    /// Members used here but not declared here, such as ORData, Functions, Inputs,
    /// surfacesSettings, surfacesInputSettings, backupState and the water-level and wireframe
    /// fields, come from Chart3DViewModel. surfacesSettings and surfacesInputSettings are read by
    /// the same index, so they must stay the same length and order.
    /// </summary>
    public class Chart3DLightningChartVM : Chart3DViewModel {
        #region Contexts

        /// <summary>
        /// Registry key shared by LoadSettings and SaveSettings: the application's main key with a
        /// Chart3D subkey appended.
        /// </summary>
        public static string RegMain {
            get {
                return string.Format(@"{0}\Chart3D", Settings.Default.RegMain);
            }
        }
        #endregion

        #region DataContext

        /// <summary>
        /// Column index into the function values (data.Value) and into Functions, and so the
        /// vertical axis of the chart.
        /// </summary>
        private int _selectedFunc;
        /// <summary>
        /// Positions in ORData.SignalInputNames for the horizontal axes; SyncSelectedInputs keeps
        /// them in step with the two selected names.
        /// </summary>
        private int _selectedXInput = 0;
        private int _selectedYInput;
        private string _selectedInputNames1;
        private string _selectedInputNames2;
        /// <summary>
        /// Two flags for the axis context menus; IsOpenMenuAxis is true while either one is set.
        /// </summary>
        private bool _isContextChangeInput;
        private bool _isContextChangeFunc;
        private string _selectedInputNamesMenu;

        /// <summary>
        /// Closes any open axis menu first, then raises DataCollection so listeners see that the
        /// chart content changed.
        /// </summary>
        public int SelectedFunc {
            get {
                return _selectedFunc;
            }
            set {
                if (IsOpenMenuAxis) {
                    IsOpenMenuAxis = false;
                }
                _selectedFunc = value;
                OnPropertyChanged(() => SelectedFunc);
                OnPropertyChanged(() => DataCollection);
            }
        }

        /// <summary>
        /// Setting the index directly leaves SelectedInputNames1 as it is; restore sets the index
        /// first and then the name, and the name setter resyncs the index.
        /// </summary>
        public int SelectedXInput {
            get {
                return _selectedXInput;
            }
            set {
                _selectedXInput = value;
                OnPropertyChanged(() => SelectedXInput);
                OnPropertyChanged(() => DataCollection);
            }
        }

        public int SelectedYInput {
            get {
                return _selectedYInput;
            }
            set {
                _selectedYInput = value;
                OnPropertyChanged(() => SelectedYInput);
                OnPropertyChanged(() => DataCollection);
            }
        }

        /// <summary>
        /// Both selectors offer the same list of input names; with no data loaded they get null.
        /// </summary>
        public IEnumerable<string> InputNames1 {
            get {
                if (ORData == null) {
                    return null;
                }
                return ORData.SignalInputNames;
            }
        }

        public IEnumerable<string> InputNames2 {
            get {
                if (ORData == null) {
                    return null;
                }
                return ORData.SignalInputNames;
            }
        }

        /// <summary>
        /// Swaps rather than duplicates, so both axes never show the same input. Example: X is "A"
        /// and Y is "B"; setting X to "B" moves "A" to Y. The check against old skips the swap when
        /// the value equals the current name.
        /// </summary>
        public string SelectedInputNames1 {
            get {
                return _selectedInputNames1;
            }
            set {
                IsOpenMenuAxis = false;
                string old = _selectedInputNames1;
                _selectedInputNames1 = value;

                if (_selectedInputNames2 == value && _selectedInputNames2 != old) {
                    _selectedInputNames2 = old;
                    OnPropertyChanged(() => SelectedInputNames2);
                }

                SyncSelectedInputs();
                OnPropertyChanged(() => SelectedInputNames1);
                OnPropertyChanged(() => DataCollection);
            }
        }

        /// <summary>
        /// Linear scan that maps the two names back to indices, raising a notification only when an
        /// index actually changes. If a name is missing, its index stays as it was; if a name
        /// occurs twice, the last match wins.
        /// </summary>
        void SyncSelectedInputs() {
            if (ORData != null) {
                for (int i = 0; i < ORData.SignalInputNames.Length; i++) {
                    if (ORData.SignalInputNames[i] == _selectedInputNames1 && _selectedXInput != i) {
                        _selectedXInput = i;
                        OnPropertyChanged(() => SelectedXInput);
                    }

                    if (ORData.SignalInputNames[i] == _selectedInputNames2 && _selectedYInput != i) {
                        _selectedYInput = i;
                        OnPropertyChanged(() => SelectedYInput);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of SelectedInputNames1: taking the X axis's name gives the old Y name to X.
        /// </summary>
        public string SelectedInputNames2 {
            get {
                return _selectedInputNames2;
            }
            set {
                IsOpenMenuAxis = false;
                string old = _selectedInputNames2;
                _selectedInputNames2 = value;

                if (_selectedInputNames1 == value && _selectedInputNames1 != old) {
                    _selectedInputNames1 = old;
                    OnPropertyChanged(() => SelectedInputNames1);
                }

                SyncSelectedInputs();
                OnPropertyChanged(() => SelectedInputNames2);
                OnPropertyChanged(() => DataCollection);
            }
        }

        /// <summary>
        /// The getter returns null; the class raises change notifications on this property after
        /// every selection change.
        /// </summary>
        public List<Point3D> DataCollection {
            get {
                return null;
            }
        }

        /// <summary>
        /// Raises IsOpenMenuAxis too, because that property is derived from this flag.
        /// </summary>
        public bool IsContextChangeInput {
            get {
                return _isContextChangeInput;
            }
            set {
                _isContextChangeInput = value;
                OnPropertyChanged(() => IsContextChangeInput);
                OnPropertyChanged(() => IsOpenMenuAxis);
            }
        }

        public bool IsContextChangeFunc {
            get {
                return _isContextChangeFunc;
            }
            set {
                _isContextChangeFunc = value;
                OnPropertyChanged(() => IsContextChangeFunc);
                OnPropertyChanged(() => IsOpenMenuAxis);
            }
        }

        /// <summary>
        /// Reads as the OR of both context flags. Setting false clears both flags, notifying only
        /// if one was set; setting true changes nothing but still raises a notification.
        /// </summary>
        public bool IsOpenMenuAxis {
            get {
                return IsContextChangeInput
                || IsContextChangeFunc;
            }
            set {
                if (!value) {
                    if (_isContextChangeInput || _isContextChangeFunc) {
                        _isContextChangeInput = _isContextChangeFunc = value;
                        OnPropertyChanged(() => IsContextChangeInput);
                        OnPropertyChanged(() => IsContextChangeFunc);
                    }
                }
                OnPropertyChanged(() => IsOpenMenuAxis);
            }
        }

        /// <summary>
        /// The comparison uses the menu value from before this call, so it must run before the
        /// assignment below. If that value equals the X name, the menu was for X and the pick goes
        /// to SelectedInputNames1; otherwise it goes to the Y name. Either name setter swaps when
        /// needed.
        /// </summary>
        public string SelectedInputNamesMenu {
            get {
                return _selectedInputNamesMenu;
            }
            set {
                if (IsOpenMenuAxis) {
                    if (_selectedInputNames1 == _selectedInputNamesMenu) {
                        SelectedInputNames1 = value;
                    } else {
                        SelectedInputNames2 = value;
                    }
                    IsOpenMenuAxis = false;
                }

                _selectedInputNamesMenu = value;
                OnPropertyChanged(() => SelectedInputNamesMenu);
            }
        }

        /// <summary>
        /// Builds a fresh snapshot on every read, which has a side effect. For each surface after
        /// the first, the data is written to a new temp ORS file, unless the source already ends in
        /// ".mcreport" (any case), in which case that file is referenced. The first surface gets no
        /// file name.
        /// </summary>
        public Chart3DState StateLightning {
            get {
                var state = new Chart3DState();

                state.SelectedFuncIndex = SelectedFunc;
                state.SelectedXAxis = SelectedXInput;
                state.SelectedYAxis = SelectedYInput;
                state.SelectedInputNamesXAxis = SelectedInputNames1;
                state.SelectedInputNamesYAxis = SelectedInputNames2;
                state.ShowWaterLevel = _isWaterLevelVisible;
                // Stored as thousandths truncated to int: 0.4567 becomes 456.
                state.WaterLevelPosition = (int)(_waterLevelAltitudePosition * 1000);
                state.ShowGrid = _isWireframe;

                // Each surface is stored with its settings and the state of every one of its
                // inputs, in the surfaces' order.
                for (int i = 0; i < surfacesSettings.Count; i++) {
                    SurfaceNodeParams sn = new SurfaceNodeParams();
                    sn.Surface = new SurfaceState(surfacesSettings[i]);
                    var inputsInfo = surfacesInputSettings[i];
                    if (i > 0) {
                        if (!surfacesSettings[i].SourceFile.ToLowerInvariant().EndsWith(".mcreport")) {
                            sn.ORSFileName = Utils.TempFileName;
                            inputsInfo.ORData.SaveAsORS(sn.ORSFileName);
                        } else {
                            sn.ORSFileName = surfacesSettings[i].SourceFile;
                        }
                    }
                    foreach (var input in inputsInfo) {
                        sn.Inputs.Add(input.State);
                    }

                    state.Surfaces.Add(sn);
                }

                return state;
            }
        }

        public bool IsShowSettings {
            get;
            set;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// InitDefault picks the default axes and function and loads the registry flags, so it
        /// needs the base constructor to have set ORData.
        /// </summary>
        public Chart3DLightningChartVM(ORVViewModel orvVM) : base(orvVM) {
            InitDefault();
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// With no data, or with both axes on one input, every out value is null or false and the
        /// method returns null. Otherwise values holds the function column per row, and xValues and
        /// yValues hold the sorted distinct inputs, so a point's position in these lists is its
        /// grid index.
        /// </summary>
        List<Point3DTableHelper> GetPoints(int func, int xInput, int yInput, IORData data, int index, out double[] values, out List<double> xValues, out List<double> yValues, out bool isContainsHollow, out bool isSurfaceAvailable) {
            if (data == null || xInput == yInput) {
                isContainsHollow = true;
                isSurfaceAvailable = false;
                values = null;
                xValues = null;
                yValues = null;
                return null;
            }
            values = GetValues(data, func).ToArray();
            xValues = GetInputs(data, xInput).Distinct().OrderBy(v => v).ToList();
            yValues = GetInputs(data, yInput).Distinct().OrderBy(v => v).ToList();

            var dihs = new DetectInputHollow[xValues.Count];

            List<Point3DTableHelper> result = new List<Point3DTableHelper>();

            // Every input other than the two axes is pinned to the CurrentValue in this surface's
            // input settings, keyed by input index.
            Dictionary<int, double> inputsFix = new Dictionary<int, double>();
            for (var i = 0; i < surfacesInputSettings.ElementAt(index).Count; i++) {
                if (i != xInput && i != yInput) {
                    inputsFix.Add(i, surfacesInputSettings.ElementAt(index).ElementAt(i).CurrentValue);
                }
            }

            int x = -1, y = -1;
            for (var i = 0; i < data.RowCount; i++) {
                // A row is kept only if every pinned input equals its current value exactly,
                // compared as double.
                if (!inputsFix.Any(ei => data.Input[i, ei.Key] != ei.Value)) {
                    x = xValues.IndexOf(data.Input[i, xInput]);
                    y = yValues.IndexOf(data.Input[i, yInput]);
                    if (x > -1 && y > -1) {
                        // Row is the y index and Col is the x index; the point holds (x input, y
                        // input, function value).
                        result.Add(new Point3DTableHelper(y, x, new Point3D(xValues[x], yValues[y], values[i])));
                        // For each x column that has rows, a detector collects its y values; GA
                        // data skips this and is never drawn as a mesh.
                        if (data.DataTypeComplete != ResultCompleteType.GA) {
                            if (dihs[x] == null) {
                                dihs[x] = new DetectInputHollow(data.IsNormalizeData, data.IsNormalizeDataToDetectHollow);
                            }
                            dihs[x].AddVal(yValues[y]);
                        }
                    }
                }
            }
            if (data.DataTypeComplete == ResultCompleteType.GA) {
                isContainsHollow = true;
                isSurfaceAvailable = false;
            } else {
                // Gaps are found in three ways: an x column with no rows, columns holding
                // different counts, or a detector reporting a gap. Example: xValues {1,2,3} with
                // rows only at 1 and 3 leaves dihs[1] null, which counts as a gap. The null test
                // comes first, so the later lambdas never read a null entry, and dihs[0] is set
                // when reached.
                isContainsHollow = dihs.Any(d => d == null)
                    || dihs.Any(d => d.CountVals != dihs[0].CountVals)
                    || dihs.Any(d => d.CheckIsDataContainsHollow());
                // A mesh needs at least two x columns with data and at least one column with more
                // than one y value. Two columns of one point each give a line only, so spheres are
                // drawn instead.
                isSurfaceAvailable = dihs.Where(d => d != null).Count() > 1
                    && dihs.Where(d => d != null).Any(d => d.CountVals > 1);
            }

            return result;
        }

        /// <summary>
        /// Appends every surface, each of which widens the axes, and then pads all three ranges.
        /// The padding is a fraction of each range: range / 100 × factor. The vertical Y axis,
        /// which carries the function, gets twice that. Example: X range 0..50 with factor 0.1
        /// gives 0.05 on each side.
        /// </summary>
        public void CreateSeries(View3D view3D) {
            for (int i = 0; i < surfacesSettings.Count; i++) {
                AppendSeries(view3D, SelectedFunc, SelectedXInput, SelectedYInput, surfacesInputSettings[i].ORData, i);
            }

            double factor = 0.1;

            // When any surface is drawn as spheres (GA), the factor becomes the largest sphere
            // size, so bigger spheres get more margin. A size of 2 pads 2% of the range.
            if (surfacesSettings.Any(s => s.SurfaceType == ESurfaceType.eGA)) {
                factor = surfacesSettings.Where(s => s.SurfaceType == ESurfaceType.eGA).Max(s => s.FigureSize);
            }

            var minR = view3D.YAxisPrimary3D.Minimum;
            var maxR = view3D.YAxisPrimary3D.Maximum;
            var minA = view3D.XAxisPrimary3D.Minimum;
            var maxA = view3D.XAxisPrimary3D.Maximum;
            var minF = view3D.ZAxisPrimary3D.Minimum;
            var maxF = view3D.ZAxisPrimary3D.Maximum;

            var tempA = GetAbsRangeValue(minA, maxA) / 100 * factor;
            var tempR = GetAbsRangeValue(minR, maxR) / 100 * (factor * 2);
            var tempF = GetAbsRangeValue(minF, maxF) / 100 * factor;

            view3D.YAxisPrimary3D.SetRange(minR - tempR, maxR + tempR);
            view3D.XAxisPrimary3D.SetRange(minA - tempA, maxA + tempA);
            view3D.ZAxisPrimary3D.SetRange(minF - tempF, maxF + tempF);

            // The index guards cover unset or out-of-range selections, such as -1 when InitDefault
            // does not find the optimized function's name in Functions.
            if (ORData != null && SelectedFunc >= 0 && Functions.Count() > SelectedFunc) {
                view3D.YAxisPrimary3D.Title.Text = Functions.ElementAt(SelectedFunc);
            }
            if (ORData != null && SelectedXInput >= 0 && ORData.SignalInputNames.Count() > SelectedXInput) {
                view3D.XAxisPrimary3D.Title.Text = ORData.SignalInputNames.ElementAt(SelectedXInput);
            }
            if (ORData != null && SelectedYInput >= 0 && ORData.SignalInputNames.Count() > SelectedYInput) {
                view3D.ZAxisPrimary3D.Title.Text = ORData.SignalInputNames.ElementAt(SelectedYInput);
            }
        }

        /// <summary>
        /// Chart axes are mapped as point X to chart X, point Y (second input) to chart Z, and
        /// function value to chart Y (vertical). OrderBy is stable, so the second sort gives order
        /// by Col and then by Row.
        /// </summary>
        private void AppendSeries(View3D view3D, int func, int xInput, int yInput, IORData data, int index) {
            if (ORData != null && xInput != yInput) {
                double[] values;
                List<double> xValues, yValues;
                bool isContainsHollow = false;
                bool isSurfaceAvailable = true;
                var pointsTab = GetPoints(func, xInput, yInput, data, index, out values, out xValues, out yValues, out isContainsHollow, out isSurfaceAvailable).
                    OrderBy(o => o.Row).
                    OrderBy(o => o.Col).
                    ToArray();
                // The gap and mesh flags are recorded on this surface's settings for later reads.
                surfacesSettings[index].IsContainsHollow = isContainsHollow;
                surfacesSettings[index].IsSurfaceAvailable = isSurfaceAvailable;

                double minF = 0;
                double maxF = 0;
                double minA = 0;
                double maxA = 0;
                double minR = 0;
                double maxR = 0;
                // With no matching points, every bound stays 0 and is widened by
                // GetCorrectValue(0) below.
                if (pointsTab.Any()) {
                    minF = pointsTab.Select(p => p.Value.Z).Min();
                    maxF = pointsTab.Select(p => p.Value.Z).Max();

                    minA = pointsTab.Select(p => p.Value.X).Min();
                    maxA = pointsTab.Select(p => p.Value.X).Max();

                    minR = pointsTab.Select(p => p.Value.Y).Min();
                    maxR = pointsTab.Select(p => p.Value.Y).Max();

                    // A mesh is built only for non-GA data that passed the surface test;
                    // everything else falls through to spheres.
                    if (data.DataTypeComplete != ResultCompleteType.GA && isSurfaceAvailable != false) {
                        var sms1 = new SurfaceMeshSeries3D(view3D, Axis3DBinding.Primary, Axis3DBinding.Primary, Axis3DBinding.Primary);
                        sms1.Tag = data;
                        sms1.MouseInteraction = true;
                        // The grid has one column per distinct x value and one row per distinct y
                        // value; Data is indexed [column, row].
                        sms1.SizeX = xValues.Count;
                        sms1.SizeZ = yValues.Count;

                        foreach (var item in pointsTab) {
                            sms1.Data[item.Col, item.Row].X = item.Value.X;
                            sms1.Data[item.Col, item.Row].Z = item.Value.Y;
                            sms1.Data[item.Col, item.Row].Y = item.Value.Z;
                            sms1.Data[item.Col, item.Row].Value = item.Value.Z;
                            // Tag true marks a node filled from data; the pass below treats a null
                            // Tag as a node still to fill.
                            sms1.Data[item.Col, item.Row].Tag = true;
                        }
                        //Соединение видимых поверхностей

                        for (int x = 0; x < sms1.SizeX; x++) {
                            for (int y = 0; y < sms1.SizeZ; y++) {
                                // Each unfilled node walks back toward the origin until it meets a
                                // filled node. The walk alternates between x and y, stepping first
                                // along whichever axis the node is relatively further out on.
                                // Example, 4×4 grid, node (3,1): 3/4 > 1/4, so x drops to 2 first,
                                // then y to 0. Where one index is already 0, that turn makes no
                                // move. If (0,0) is reached and is still empty, the node is left
                                // unfilled.
                                if (sms1.Data[x, y].Tag == null) {
                                    bool isY = (double)x / sms1.SizeX > (double)y / sms1.SizeZ;
                                    int yTemp = y, xTemp = x;
                                    bool isFound = true;
                                    do {
                                        isY = !isY;
                                        if (isY && yTemp > 0) {
                                            yTemp--;
                                        } else if (!isY && xTemp > 0) {
                                            xTemp--;
                                        } else if (yTemp == 0 && xTemp == 0) {
                                            isFound = false;
                                            break;
                                        }
                                    } while (sms1.Data[xTemp, yTemp].Tag == null);

                                    if (!isFound) {
                                        continue;
                                    }

                                    // The node takes the found node's X/Z position and NaN height
                                    // and value, then is marked filled so later nodes can borrow
                                    // it in turn.
                                    sms1.Data[x, y].X = sms1.Data[xTemp, yTemp].X;
                                    sms1.Data[x, y].Z = sms1.Data[xTemp, yTemp].Z;
                                    sms1.Data[x, y].Y = double.NaN;
                                    sms1.Data[x, y].Value = double.NaN;
                                    sms1.Data[x, y].Tag = true;
                                }
                            }
                        }

                        // The palette steps split [minF, maxF] evenly. Example: 0..10 with 5 steps
                        // gives step maxima 2, 4, 6, 8 and 10.
                        var step = GetAbsRangeValue(minF, maxF) / sms1.ContourPalette.Steps.Count;
                        var temp = minF + step;
                        sms1.ContourPalette.MinValue = minF;
                        for (int i = 0; i < sms1.ContourPalette.Steps.Count; i++) {
                            sms1.ContourPalette.Steps[i].MaxValue = temp;
                            temp += step;
                        }

                        sms1.WireframeType = IsWireframe ? SurfaceWireframeType3D.Wireframe : SurfaceWireframeType3D.None;
                        sms1.Fill = SurfaceFillStyle.PalettedByY;
                        sms1.ContourPalette.Type = PaletteType.Gradient;
                        sms1.ContourLineType = ContourLineType3D.None;

                        view3D.SurfaceMeshSeries3D.Add(sms1);
                        sms1.InvalidateData();
                    } else {
                        // Sphere size is the surface's FigureSize and line width is a sixth of it.
                        // Lines join the points, in Col-then-Row order, only for non-GA data that
                        // could not form a mesh.
                        float mj = surfacesSettings[index].FigureSize;
                        var pl = new PointLineSeries3D(view3D, Axis3DBinding.Primary, Axis3DBinding.Primary, Axis3DBinding.Primary);
                        pl.Tag = data;
                        pl.MouseInteraction = true;
                        pl.MouseHighlight = MouseOverHighlight.None;
                        pl.PointStyle.Shape3D = PointShape3D.Sphere;
                        pl.PointStyle.Size3D.SetValues(mj, mj, mj);
                        pl.Material.DiffuseColor = surfacesSettings[index].FigureColor;
                        pl.Material.SpecularColor = Colors.Red;
                        pl.Material.SpecularPower = 20;
                        pl.LineVisible = data.DataTypeComplete != ResultCompleteType.GA;
                        pl.LineStyle.Color = surfacesSettings[index].FigureColor;
                        pl.LineStyle.Width = mj / 6;
                        pl.AddPoints(pointsTab.Select(p => new SeriesPoint3D(p.Value.X, p.Value.Z, p.Value.Y)).ToArray(), false);
                        view3D.PointLineSeries3D.Add(pl);
                    }
                }

                // The count includes the series just added. Once the view holds more than one
                // series, this series' extent is merged with the current axis ranges so earlier
                // series stay in view. The first series sets the axes from its own points alone.
                if (view3D.SurfaceMeshSeries3D.Count + view3D.PointLineSeries3D.Count > 1) {
                    if (view3D.YAxisPrimary3D.Minimum < minF)
                        minF = view3D.YAxisPrimary3D.Minimum;
                    if (view3D.YAxisPrimary3D.Maximum > maxF)
                        maxF = view3D.YAxisPrimary3D.Maximum;

                    if (view3D.XAxisPrimary3D.Minimum < minA)
                        minA = view3D.XAxisPrimary3D.Minimum;
                    if (view3D.XAxisPrimary3D.Maximum > maxA)
                        maxA = view3D.XAxisPrimary3D.Maximum;

                    if (view3D.ZAxisPrimary3D.Minimum < minR)
                        minR = view3D.ZAxisPrimary3D.Minimum;
                    if (view3D.ZAxisPrimary3D.Maximum > maxR)
                        maxR = view3D.ZAxisPrimary3D.Maximum;
                }

                // A zero-width range is widened on both sides by GetCorrectValue, so SetRange
                // never gets min equal to max.
                if (minF == maxF) {
                    var temp = GetCorrectValue(minF);
                    minF -= temp;
                    maxF += temp;
                }
                if (minA == maxA) {
                    var temp = GetCorrectValue(minA);
                    minA -= temp;
                    maxA += temp;
                }
                if (minR == maxR) {
                    var temp = GetCorrectValue(minR);
                    minR -= temp;
                    maxR += temp;
                }

                view3D.YAxisPrimary3D.SetRange(minF, maxF);
                view3D.XAxisPrimary3D.SetRange(minA, maxA);
                view3D.ZAxisPrimary3D.SetRange(minR, maxR);
            }
        }

        /// <summary>
        /// Returns half of 10 to the power minus n, where n is the count that
        /// GetStringFormatDoubleCountForValue returns for the value. Example: n = 2 gives 0.005; n
        /// of 0 or less gives 0.5.
        /// </summary>
        double GetCorrectValue(double value) {
            var result = 1d;
            var temp = value.GetStringFormatDoubleCountForValue();
            for (int i = 0; i < temp; i++) {
                result = result / 10;
            }
            result = result / 2;
            return result;
        }

        /// <summary>
        /// When max is negative, both ends are shifted up by |max|, so the result is still max −
        /// min. Example: (−5, −2) becomes (−3, 0), giving 3.
        /// </summary>
        double GetAbsRangeValue(double min, double max) {
            if (max < 0) {
                min += Math.Abs(max);
                max += Math.Abs(max);
            }
            return max - min;
        }

        /// <summary>
        /// One entry per row in row order, so values[i] matches row i in GetPoints.
        /// </summary>
        List<double> GetValues(IORData data, int func) {
            var result = new List<double>();
            for (int i = 0; i < data.RowCount; i++) {
                result.Add(data.Value[i, func]);
            }
            return result;
        }

        /// <summary>
        /// Values of one input column in row order, duplicates included; callers apply Distinct
        /// themselves.
        /// </summary>
        List<double> GetInputs(IORData data, int index) {
            var result = new List<double>();
            for (int i = 0; i < data.RowCount; i++) {
                result.Add(data.Input[i, index]);
            }
            return result;
        }
        #endregion

        #region Save/Load Settings

        /// <summary>
        /// Only non-blank strings that parse as bool are applied, and nothing is read without the
        /// parent view model. The water-level and grid flags go to that parent, while the
        /// hollow-data message flag stays on this object.
        /// </summary>
        void LoadSettings() {
            if (_orvVM != null) {
                string value = string.Empty;
                bool t;
                RegHelpers.ReadRegistryString(RegMain, "IsWaterLevel", ref value);
                if (!string.IsNullOrWhiteSpace(value) && bool.TryParse(value, out t)) {
                    _orvVM.ShowWaterLevel = t;
                }
                RegHelpers.ReadRegistryString(RegMain, "IsWireframe", ref value);
                if (!string.IsNullOrWhiteSpace(value) && bool.TryParse(value, out t)) {
                    _orvVM.ShowGrid = t;
                }
                RegHelpers.ReadRegistryString(RegMain, "IsDisableMessage3DHollowData", ref value);
                if (!string.IsNullOrWhiteSpace(value) && bool.TryParse(value, out t)) {
                    this.IsDisabledMessage3DHollowData = t;
                }
            }
        }

        /// <summary>
        /// Writes bool.ToString() ("True"/"False"), which bool.TryParse in LoadSettings reads back.
        /// </summary>
        void SaveSettings() {
            RegHelpers.SaveRegistryString(RegMain, "IsWaterLevel", IsWaterLevelVisible.ToString());
            RegHelpers.SaveRegistryString(RegMain, "IsWireframe", IsWireframe.ToString());
            RegHelpers.SaveRegistryString(RegMain, "IsDisableMessage3DHollowData", IsDisabledMessage3DHollowData.ToString());
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Needs at least two inputs and picks the two with the most distinct values. Example:
        /// counts [3, 5, 4] give X = input 1 and Y = input 2. On a tie, the earlier input keeps the
        /// higher slot. The fields are set directly so the swap logic in the name setters is
        /// skipped, and then the indices are synced.
        /// </summary>
        public void InitDefault() {
            if (ORData != null && ORData.SignalInputNames != null && ORData.SignalInputNames.Length >= 2) {
                int maxIndex1 = 0, maxCount1 = -1;
                int maxCount2 = -1, maxIndex2 = 0;
                for (int i = 0; i < ORData.SignalInputNames.Length; i++) {
                    var countV1 = GetInputs(ORData, i).Distinct().Count();
                    if (countV1 > maxCount1) {
                        if (maxCount1 > -1) {
                            maxCount2 = maxCount1;
                            maxIndex2 = maxIndex1;
                        }
                        maxCount1 = countV1;
                        maxIndex1 = i;
                    } else if (countV1 > maxCount2) {
                        maxCount2 = countV1;
                        maxIndex2 = i;
                    }
                }
                _selectedInputNames1 = ORData.SignalInputNames[maxIndex1];
                _selectedInputNames2 = ORData.SignalInputNames[maxIndex2];
                OnPropertyChanged(() => SelectedInputNames1);
                OnPropertyChanged(() => SelectedInputNames2);
                SyncSelectedInputs();
                OnPropertyChanged(() => DataCollection);
            }
            // IndexOf gives −1 when the optimized function's name is not among Functions;
            // CreateSeries then leaves the vertical title unchanged.
            if (ORData != null && !string.IsNullOrWhiteSpace(ORData.FuncOptimizeName)) {
                SelectedFunc = Functions.ToList().IndexOf(ORData.FuncOptimizeName);
            }

            LoadSettings();
        }

        /// <summary>
        /// Re-raises DataCollection so listeners redraw with the current selection.
        /// </summary>
        public void Update() {
            OnPropertyChanged(() => DataCollection);
        }

        /// <summary>
        /// Reading StateLightning can write temp ORS files for the extra surfaces.
        /// </summary>
        public override void backUp() {
            backupState = StateLightning;
        }

        // The base state carries the old chart's selection; a detached window gets this chart's one.
        public new bool SaveState(string file_name) {
            // Creates or overwrites the file; any exception during writing gives false instead of
            // being thrown.
            try {
                using (var fs = new System.IO.FileStream(file_name, System.IO.FileMode.Create)) {
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(fs, StateLightning);
                    return true;
                }
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// The base loads the stored selection into its own properties. Applying it through the
        /// setters here runs the swap and index sync, so the names decide the final indices.
        /// </summary>
        public new bool LoadState(string file_name) {
            if (!base.LoadState(file_name)) {
                return false;
            }
            SelectedFunc = SelectedFunctionIndex;
            SelectedInputNames1 = Inputs[SelectedAxisXInput];
            SelectedInputNames2 = Inputs[SelectedAxisYInput];
            return true;
        }

        /// <summary>
        /// Base state is restored first; indices are then set, and the name setters overwrite them
        /// through SyncSelectedInputs.
        /// </summary>
        public override void restore() {
            base.restore();
            SelectedFunc = backupState.SelectedFuncIndex;
            SelectedXInput = backupState.SelectedXAxis;
            SelectedYInput = backupState.SelectedYAxis;
            SelectedInputNames1 = backupState.SelectedInputNamesXAxis;
            SelectedInputNames2 = backupState.SelectedInputNamesYAxis;
        }

        /// <summary>
        /// The snapshot is taken before the dialog opens, so Cancel or closing (false or null
        /// result) restores it. After OK, a notification is raised only when CompareFromMessage
        /// reports that the snapshot and the new state differ.
        /// </summary>
        public void Show3DChartLightningChartSettings(System.Windows.Window owner) {
            IsShowSettings = true;
            var window = new Chart3DLightningChartSettingsWindow();
            window.Owner = owner;
            window.DataContext = this;
            backUp();
            if (!window.ShowDialog().GetValueOrDefault()) {
                restore();
                IsShowSettings = false;
                return;
            }
            IsShowSettings = false;
            if(!backupState.CompareFromMessage(StateLightning))
                OnPropertyChanged(() => "CheckShowMessageHollowData");
        }

        /// <summary>
        /// Settings are saved to the registry before the base class is disposed.
        /// </summary>
        public override void Dispose() {
            SaveSettings();
            base.Dispose();
        }
        #endregion
    }
}
