/*
 * Hosts a LightningChart 3D view driven by a Chart3DLightningChartVM data context. On the first
 * Loaded event it reads the renderer and error settings from the registry, picks a DirectX device
 * type, and styles the walls, axes and frame box. Each time the data context or its data changes,
 * it disposes the old series, lets the view model add new ones, and then adds a translucent water
 * plane whose level a slider moves. Mouse handlers write the hovered coordinates into
 * LabelPositions, open axis menus on right click and switch off series hit-testing while a button
 * is held. When a device fails, chart errors step through the untried renderer types, and Dispose
 * detaches the mouse, error and view-model handlers and frees the series.
 */
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Annotations;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Series3D;
using Arction.Wpf.Charting.Views.View3D;
using ORV.Controls;
using ORV.OResultData;
using BrineLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using Arction.Wpf.Charting.Titles;
using VisualLibrary;
using Microsoft.Win32;
using System.IO;

namespace ORV.Controls.Chart3D_LightningChart
{
    /// <summary>
    /// Interaction logic for Chart3DLightningChartControl.xaml
    /// </summary>
    public partial class Chart3DLightningChartControl : UserControl, IDisposable
    {

        #region Поля и свойства

        #region Зависимости

        /// <summary>
        /// Backs LabelPositions with an empty-string default. It holds the "X: x, Z: z, Y: y" text
        /// of whatever the mouse is over, written by chartControl_MouseMove and
        /// item_MouseTraceCellChanged.
        /// </summary>
        public static readonly DependencyProperty LabelPositionsProperty = DependencyProperty.Register("LabelPositions", typeof(string), typeof(Chart3DLightningChartControl), new UIPropertyMetadata(string.Empty));
        
        #region Координаты

        public string LabelPositions
        {
            get { return (string)GetValue(LabelPositionsProperty); }
            set { SetValue(LabelPositionsProperty, value); }
        }
        #endregion

        #endregion

        /// <summary>
        /// Признак выполненной инициализации
        /// </summary>
        private bool isInit;

        /// <summary>
        /// Последнее состояние чарта, для которого выводилось сообщение
        /// </summary>
        private Chart3DState _lastState;

        /// <summary>
        /// Режимы отрисовки и признак их использования
        /// </summary>
        private Dictionary<RendererDeviceType, bool> _modeRenderers = new Dictionary<RendererDeviceType, bool>()
        {
            { RendererDeviceType.HardwareOnlyD9, false },
            { RendererDeviceType.HardwareOnlyD11, false },
            { RendererDeviceType.SoftwareOnlyD11, false },
            { RendererDeviceType.SoftwareOnlyD9, false }
        };

        /// <summary>
        /// Синхронизация контекстов к основному потоку для обновления формы
        /// </summary>
        protected SynchronizationContext syncContext { get; set; }

        /// <summary>
        /// Поверхность воды
        /// </summary>
        public SurfaceMeshSeries3D m_waterSurface { get; set; }

        /// <summary>
        /// Флаг для однократного вывода сообщения о отсутствии сплошных данных (данные будут выведены в 3D чарт,
        /// но при отсутствии отстоящих на 1 "слой" (иначе сплошных данных просто нет)
        /// </summary>
        public bool _isFirstView = true; 
        /// <summary>
        /// Supplies PixelSize, which chartControl_PreviewMouseDown divides mouse positions by
        /// before it hit-tests the axes.
        /// </summary>
        private DrawHelper helper = new DrawHelper();
        #endregion


        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public Chart3DLightningChartControl()
        {
            InitializeComponent();
            // InitControl runs from Loaded and not from the constructor. Later Loaded events
            // return early through isInit, so handlers are not subscribed twice.
            Loaded += new RoutedEventHandler(Chart3DLightningChartControl_Loaded);
            // On each data context change, the PropertyChanged subscriptions move from the old
            // view model to the new one and the chart is rebuilt.
            DataContextChanged += Chart3DLightningChartControl_DataContextChanged;
            // Ensures this thread has a dispatcher context, so syncContext can marshal work from
            // the background threads in CheckShowMessageHollowData and
            // ORVViewModel_PropertyChanged back to this UI thread.
            if (SynchronizationContext.Current == null || !(SynchronizationContext.Current is System.Windows.Threading.DispatcherSynchronizationContext))
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext());
            this.syncContext = SynchronizationContext.Current;

        }
        #endregion

        #region Методы

        #region Для работы

        /// <summary>
        /// Инициализация контрола
        /// </summary>
        void InitControl()
        {
            // isInit is set before any setup work. If a later step throws, the failure is only
            // traced by the Loaded handler and initialization is not retried.
            if (isInit)
                return;

            // защита от повторной инициализации
            isInit = true;

            // читаем настройки
            string regNameTypeOfAcceleration = "TypeOfAccelerationDX";
            // Defaults used when a registry value is missing. Each value read is checked, and an
            // invalid one is reset to its default and written back. For example, " Software "
            // passes because the check trims and lowercases it, while "DX12" becomes "Hardware"
            // and is saved.
            string typeOfAcceleration = "Hardware";
            string regNameTypeOfDirectXVersion = "TypeOfDirectXVersion";
            string directXVersion = "9";
            string regNameThrowException3DChart = "ThrowException3DChart";
            string throwException3DChart = "False";

            RegHelpers.ReadRegistryString(Chart3DLightningChartVM.RegMain, regNameTypeOfAcceleration, ref typeOfAcceleration, typeOfAcceleration);
            if (typeOfAcceleration.ToLowerInvariant().Trim() != "hardware" && typeOfAcceleration.ToLowerInvariant().Trim() != "software")
            {
                typeOfAcceleration = "Hardware";
                RegHelpers.SaveRegistryString(Chart3DLightningChartVM.RegMain, regNameTypeOfAcceleration, typeOfAcceleration);
            }

            RegHelpers.ReadRegistryString(Chart3DLightningChartVM.RegMain, regNameTypeOfDirectXVersion, ref directXVersion, directXVersion);
            // The DirectX version must be exactly "9" or "11" after trimming. Any other value,
            // such as "10", is replaced by "9" in the registry.
            if (directXVersion.Trim() != "9" && directXVersion.Trim() != "11")
            {
                directXVersion = "9";
                RegHelpers.SaveRegistryString(Chart3DLightningChartVM.RegMain, regNameTypeOfDirectXVersion, directXVersion);
            }

            RegHelpers.ReadRegistryString(Chart3DLightningChartVM.RegMain, regNameThrowException3DChart, ref throwException3DChart, throwException3DChart);
            // Only "true" or "false" are accepted, ignoring case and surrounding spaces. Anything
            // else is stored back as "False".
            if (throwException3DChart.Trim().ToLowerInvariant() != "false" && throwException3DChart.Trim().ToLowerInvariant() != "true")
            {
                throwException3DChart = "False";
                RegHelpers.SaveRegistryString(Chart3DLightningChartVM.RegMain, regNameThrowException3DChart, throwException3DChart);
            }

            // The two settings map to four renderer types: Hardware with 9 gives HardwareOnlyD9,
            // Hardware with 11 gives HardwareOnlyD11, Software with 9 gives SoftwareOnlyD9, and
            // Software with 11 gives SoftwareOnlyD11.
            if (typeOfAcceleration.ToLowerInvariant().Trim() == "hardware")
            {
                if (directXVersion.Trim() == "9")
                    chartControl.ChartRenderOptions.DeviceType = RendererDeviceType.HardwareOnlyD9;
                else
                    chartControl.ChartRenderOptions.DeviceType = RendererDeviceType.HardwareOnlyD11;
            }
            else
            {
                if (directXVersion.Trim() == "9")
                    chartControl.ChartRenderOptions.DeviceType = RendererDeviceType.SoftwareOnlyD9;
                else
                    chartControl.ChartRenderOptions.DeviceType = RendererDeviceType.SoftwareOnlyD11;
            }
            // Marks the chosen renderer as already tried, so chartControl_ChartError skips it when
            // it falls back to another device type. The Add branch covers a type that is not in
            // the preset dictionary.
            if (_modeRenderers.Keys.Contains(chartControl.ChartRenderOptions.DeviceType))
                _modeRenderers[chartControl.ChartRenderOptions.DeviceType] = true;
            else
                _modeRenderers.Add(chartControl.ChartRenderOptions.DeviceType, true);

            // ThrowChartExceptions is only switched on here and is never switched off. With
            // "False", the library's own setting stays as it is.
            if (throwException3DChart.Trim().ToLowerInvariant() == "true")
                chartControl.Options.ThrowChartExceptions = true;

            // This handler traces every chart error and performs the renderer fallback when a
            // device fails.
            chartControl.ChartError += new LightningChartUltimate.ChartErrorHandler(chartControl_ChartError);

            // ChartTitle
            chartControl.Title.Visible = false;

            // SETUP 3D VIEW
            chartControl.View3D.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction3D.None;
            // The right button gets no camera action, which leaves right clicks to
            // chartControl_PreviewMouseDown, where they pick an axis for the axis menus.
            chartControl.View3D.ZoomPanOptions.RotationSensitivity = 0.5;

            // Hide Legend box in 3D view
            chartControl.View3D.LegendBox.Visible = false;

            //Set color theme
            chartControl.ColorTheme = Arction.Wpf.Charting.ColorTheme.Light;

            //Set look and feel for axis'
            foreach (WallBase item in chartControl.View3D.GetWalls())
            {
                // Every wall is made fully transparent and hidden, so only the frame box lines,
                // the axes and the series are drawn.
                item.Material.AmbientColor = Colors.Transparent;
                item.Material.DiffuseColor = Colors.Transparent;
                item.Material.EmissiveColor = Colors.Transparent;
                item.Material.SpecularColor = Colors.Transparent;
                item.SetGridStripColor1(Colors.Black);
                item.AutoHide = false;
                item.Visible = false;
            }

            //Set chart frame box and strip line style
            chartControl.View3D.FrameBox.Style = Arction.Wpf.Charting.Views.View3D.FrameBox.FrameBoxStyle.SeparateLines;
            // FrameBox takes a System.Drawing color, unlike the WPF Colors used elsewhere in this
            // method.
            chartControl.View3D.FrameBox.LineColor = System.Drawing.Color.Gray;

            //Set min view distance
            chartControl.View3D.Camera.MinimumViewDistance = 1;

            // ограничение зоны перемещения
            chartControl.View3D.ClipContents = true;

            //Set look and feel for axis'
            foreach (var axis in chartControl.View3D.GetAxes())
            {
                // All mouse handling on the axes is switched off. chartControl_PreviewMouseDown
                // turns MouseInteraction on only for the moment of its hit test. With
                // AutoFormatLabels off, every value label goes through axis_FormatValueLabel.
                axis.MinorGrid.Visible = false;
                axis.MajorGrid.Color = Colors.Black;
                axis.AxisThickness = 0.1;
                axis.AxisColor = Colors.Gray;
                axis.LabelsColor = Colors.Black;
                axis.MouseDragSnapToDiv = false;
                axis.MouseScaling = false;
                axis.MouseScrolling = false;
                axis.MouseHighlight = MouseOverHighlight.None;
                axis.MouseInteraction = false;
                axis.Title.MouseInteraction = false;
                axis.AutoFormatLabels = false;
                axis.FormatValueLabel += axis_FormatValueLabel;
            }

            // Restores title mouse interaction for the three primary axes only, after the loop
            // above turned it off for every axis.
            this.chartControl.View3D.XAxisPrimary3D.Title.MouseInteraction = true;
            this.chartControl.View3D.ZAxisPrimary3D.Title.MouseInteraction = true;
            this.chartControl.View3D.YAxisPrimary3D.Title.MouseInteraction = true;

            //Add Camera view changed event and re-position axis in new camera view
            this.chartControl.View3D.CameraViewChanged += new View3D.CameraViewChangedHandler(View3D_CameraViewChanged);

            // The chart background copies the control's Background when that is a solid brush and
            // otherwise uses white. Setting the gradient color to the same value gives a flat
            // fill.
            var sBrush = Background as SolidColorBrush;
            {
                var color = Colors.White;
                if (sBrush != null)
                    color = sBrush.Color;

                chartControl.ChartBackground.Color = color;
                chartControl.ChartBackground.GradientColor = color;

                // These subscriptions are undone in Dispose. MouseHook is started when
                // ContextMenuAxes opens and stopped when it closes, so MouseHook_MouseAction acts
                // only while the axis menu is shown.
                chartControl.MouseMove += this.chartControl_MouseMove;
                chartControl.PreviewMouseDown += this.chartControl_PreviewMouseDown;
                chartControl.PreviewMouseUp += this.chartControl_PreviewMouseUp;
                MouseHook.MouseAction += this.MouseHook_MouseAction;
                ContextMenuAxes.Opened += ContextMenuAxes_Opened;
                ContextMenuAxes.Closed += ContextMenuAxes_Closed;
            }
        }

        /// <summary>
        /// Сохранить чарт в файл
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveAsPng(string fileName)
        {
            chartControl.SaveToFile(fileName);
        }

        /// <summary>
        /// Скопировать чарт в буфер обмена
        /// </summary>
        public void Copy2ClipboardAsPNG()
        {
            // The image comes from makeImageSource, which renders the chart through a memory
            // stream and not through a file.
            Clipboard.SetImage(makeImageSource());
        }

        /// <summary>
        /// Сгенерировать картинку
        /// </summary>
        /// <returns></returns>
        public System.Windows.Media.Imaging.BitmapSource makeImageSource()
        {
            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
            bmp.BeginInit();
            // SaveToStream leaves the stream position at its end. The position is reset to 0 so
            // that BitmapImage decodes from the first byte; without the reset it would find
            // nothing to read.
            MemoryStream mem = new MemoryStream();
            chartControl.SaveToStream(mem);
            mem.Position = 0;
            bmp.StreamSource = mem;
            bmp.EndInit();
            return bmp;
        }

        /// <summary>
        /// Создать chart с учетом результатов расчета
        /// </summary>
        void CreateChart()
        {
            // When the data context is not a Chart3DLightningChartVM, nothing happens and the
            // existing series stay on screen.
            Chart3DLightningChartVM dContext = this.DataContext as Chart3DLightningChartVM;
            if (dContext != null)
            {
                // BeginUpdate and EndUpdate bracket the whole swap, so the chart redraws once
                // instead of after each series change.
                chartControl.BeginUpdate();

                //Remove previous data series
                foreach (SurfaceMeshSeries3D item in chartControl.View3D.SurfaceMeshSeries3D)
                {
                    // Each old surface is unhooked and disposed first, and the collections are
                    // cleared only after the loops. Clearing inside the foreach would invalidate
                    // the enumerator.
                    item.MouseTraceCellChanged -= new SurfaceSeries3DBase.MouseTraceCellChangedEventHandler(item_MouseTraceCellChanged);
                    item.Dispose();
                }
                foreach (PointLineSeries3D item in chartControl.View3D.PointLineSeries3D)
                    item.Dispose();
                chartControl.View3D.SurfaceMeshSeries3D.Clear();
                chartControl.View3D.PointLineSeries3D.Clear();

                // The view model adds its series to the view. Every surface present at this point
                // gets the cell-trace handler that updates LabelPositions. The water plane is
                // added afterwards, so it gets no such handler.
                dContext.CreateSeries(chartControl.View3D);
                foreach (SurfaceMeshSeries3D item in chartControl.View3D.SurfaceMeshSeries3D)
                    item.MouseTraceCellChanged += new SurfaceSeries3DBase.MouseTraceCellChangedEventHandler(item_MouseTraceCellChanged);

                // AddWave reads the axis minimum and maximum to place the plane, so it runs after
                // the data series have been created.
                AddWave();

                chartControl.EndUpdate();
                // The hollow-data message is checked on the first build, or when
                // CompareFromMessage reports that the new StateLightning differs from the last
                // one. A rebuild with the same state does not show the message again.
                if (_lastState == null || !_lastState.CompareFromMessage(dContext.StateLightning))
                    CheckShowMessageHollowData();

                _lastState = dContext.StateLightning;
            }
        }


        /// <summary>
        /// Shows an information box when any non-GA surface contains hollow data. It returns
        /// silently when there is no view model, when settings are shown, or when the user chose
        /// not to be asked. Otherwise it continues only with no OrvVM, in Chart3D mode, or with the
        /// 3D tab shown.
        /// </summary>
        public void CheckShowMessageHollowData()
        {
            Chart3DLightningChartVM dContext = this.DataContext as Chart3DLightningChartVM;

            if (dContext == null || dContext.IsShowSettings || dContext.IsDisabledMessage3DHollowData)
                return;

            if (dContext.OrvVM == null || dContext.OrvVM.Mode == MainWindowMode.Chart3D || dContext.OrvVM.Is3DTabShown)
            {
                Window wnd = Window.GetWindow(this);
                if (wnd != null)
                {
                    // A background thread polls IsLoaded every 200 ms. It uses Send, which is
                    // synchronous, so the property is read on the UI thread. It then posts the
                    // check back to the UI thread. If the window is already loaded, the loop is
                    // skipped and the post happens at once.
                    var isLoaded = wnd.IsLoaded;
                    new Thread(delegate ()
                    {
                        while (!isLoaded)
                        {
                            Thread.Sleep(200);
                            syncContext.Send((__) => { isLoaded = wnd.IsLoaded; }, null);
                        }

                        syncContext.Post((__) =>
                        {
                            // Для 3D графиков гименты - разрешается отстуствие сплошных данных
                            if (dContext.surfacesSettings.Any(d => d.ResultTypeData != ResultCompleteType.GA && d.IsContainsHollow))
                            {
                                // Clearing the flag stops ORVViewModel_PropertyChanged from
                                // scheduling another check when the 3D tab is shown.
                                _isFirstView = false;
                                var result = WPFControls.CustomMessageBox.Show(
                                    string.Format(ORV.Properties.Resources.MessageGraphHollow, "3D"),
                                    dContext.OrvVM?.Title,
                                    WPFControls.CustomMessageBoxButtons.OKNotAsk,
                                    WPFControls.CustomMessageBoxImage.Information,
                                    WPFControls.CustomMessageBoxResult.OK, wnd, 500, 400);

                                // Choosing OKNotAsk sets IsDisabledMessage3DHollowData, which
                                // makes every later call return at the first check.
                                if (result == WPFControls.CustomMessageBoxResult.OKNotAsk)
                                    dContext.IsDisabledMessage3DHollowData = true;
                            }
                        }, null);

                    }).Start();
                }
            }
        }

        /// <summary>
        /// Добавить поверхность воды
        /// </summary>
        void AddWave()
        {
            // A new plane is made on each rebuild. The old m_waterSurface was already disposed and
            // cleared with the other surfaces in CreateChart.
            m_waterSurface = new SurfaceMeshSeries3D(chartControl.View3D, Axis3DBinding.Primary, Axis3DBinding.Primary, Axis3DBinding.Primary);
            chartControl.View3D.SurfaceMeshSeries3D.Add(m_waterSurface);
            m_waterSurface.Title.Text = "Water";
            m_waterSurface.WireframeType = SurfaceWireframeType3D.None;
            m_waterSurface.ContourLineType = ContourLineType3D.None;
            m_waterSurface.FadeAway = 0;
            //Modify material to obtain nice material properties
            m_waterSurface.Material.SpecularPower = 25;
            // The palette steps are disposed and cleared first. Two translucent steps (alpha 50:
            // blue at 5, near-white at 10) are added back only when IsWaterLevelVisible is true.
            // dContext_PropertyChanged repeats this when that flag changes.
            foreach (PaletteStep item in m_waterSurface.ContourPalette.Steps)
                item.Dispose();
            m_waterSurface.ContourPalette.Steps.Clear();

            Chart3DLightningChartVM dContext = this.DataContext as Chart3DLightningChartVM;
            if (dContext != null && dContext.IsWaterLevelVisible)
            {
                m_waterSurface.ContourPalette.Steps.Add(new PaletteStep(m_waterSurface.ContourPalette, System.Windows.Media.Color.FromArgb(50, 70, 175, 255), 5));
                m_waterSurface.ContourPalette.Steps.Add(new PaletteStep(m_waterSurface.ContourPalette, System.Windows.Media.Color.FromArgb(50, 250, 250, 250), 10));
            }
            // A 2 by 2 mesh whose four corners sit at the X and Z axis minimum and maximum, all at
            // Y = 0, so the plane spans the whole floor of the current axis box. The level itself
            // is carried by InitialValue.
            m_waterSurface.SetSize(2, 2);
            m_waterSurface.Data[0, 0].X = chartControl.View3D.XAxisPrimary3D.Minimum;
            m_waterSurface.Data[0, 0].Z = chartControl.View3D.ZAxisPrimary3D.Minimum;
            m_waterSurface.Data[0, 0].Y = 0;

            m_waterSurface.Data[0, 1].X = chartControl.View3D.XAxisPrimary3D.Minimum;
            m_waterSurface.Data[0, 1].Z = chartControl.View3D.ZAxisPrimary3D.Maximum;
            m_waterSurface.Data[0, 1].Y = 0;

            m_waterSurface.Data[1, 0].X = chartControl.View3D.XAxisPrimary3D.Maximum;
            m_waterSurface.Data[1, 0].Z = chartControl.View3D.ZAxisPrimary3D.Minimum;
            m_waterSurface.Data[1, 0].Y = 0;

            m_waterSurface.Data[1, 1].X = chartControl.View3D.XAxisPrimary3D.Maximum;
            m_waterSurface.Data[1, 1].Z = chartControl.View3D.ZAxisPrimary3D.Maximum;
            m_waterSurface.Data[1, 1].Y = 0;

            // определение уровня воды
            m_waterSurface.ContourPalette.Type = PaletteType.Gradient;
            // The level is a fraction of the Y range. For a Y axis of 0 to 200 and a
            // WaterLevelAltitudePosition of 0.25, the level is 0 + 200 × 0.25 = 50. Without a view
            // model the fraction is 0.5, giving 100.
            var newWaterValue = chartControl.View3D.YAxisPrimary3D.Minimum + (chartControl.View3D.YAxisPrimary3D.Maximum - chartControl.View3D.YAxisPrimary3D.Minimum) * (dContext != null ? dContext.WaterLevelAltitudePosition : 0.5);
            m_waterSurface.InitialValue = newWaterValue;
            // The slider is set 0.001 inside both axis ends, and its range is set before its
            // value. With a position of 0, a level of 0 is coerced to 0.001. Setting Value raises
            // waterSlide_ValueChanged when the value differs, which also writes SliderValue back.
            waterSlide.Minimum = chartControl.View3D.YAxisPrimary3D.Minimum + 0.001;
            waterSlide.Maximum = chartControl.View3D.YAxisPrimary3D.Maximum - 0.001;
            waterSlide.Value = newWaterValue;
        }

        /// <summary>
        /// Установка формата для осей
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        string axis_FormatValueLabel(object sender, FormatValueLabelEventArgs e)
        {
            // задаем формат вывода
            return e.Value.ToString(e.Value.GetStringFormatForValues());
        }

        /// <summary>
        /// Обработчик ошибок библиотеки LightningChart
        /// </summary>
        /// <param name="errorType"></param>
        /// <param name="errorDescription"></param>
        /// <param name="details"></param>
        /// <param name="chart"></param>
        /// <param name="source"></param>
        /// <param name="timeStamp"></param>
        void chartControl_ChartError(ErrorType errorType, string errorDescription, string details, LightningChartUltimate chart, object source, System.DateTime timeStamp)
        {
            // Every error is traced. Only EngineDeviceFailure goes on to log the engine results
            // and switch renderers.
            Trace.TraceError(string.Format("{0} - \"{1}\", ({2})", errorType, errorDescription, details));

            if (errorType == ErrorType.EngineDeviceFailure)
            {
                //Or call GetLastEngineInitResults to get results for all engines the control tried to initialize
                //during start up
                var lastEngineInitResults = chart.GetLastEngineInitResults();

                // One trace line per engine the chart tried to start, with its exception messages
                // joined by "; ".
                foreach (var result in lastEngineInitResults)
                {
                    StringBuilder sb = new StringBuilder();
                    if (result.Exceptions != null)
                        foreach (var ex in result.Exceptions)
                            sb.Append(String.Format("{0}; ", ex.Message));

                    Trace.TraceInformation(String.Format("{0} - {1}, Success={2}, Description={3}",
                        result.DateTime, result.DeviceType, result.Success, sb.ToString().Trim()));
                }
                // When every renderer in _modeRenderers is already marked as tried, the control
                // disposes itself and empties gridBase, leaving a blank area instead of a chart.
                if (_modeRenderers.Values.All(v => v))
                {
                    Trace.TraceError("All mode render create failed. 3D chart will to disposed.");
                    Dispose();
                    gridBase.Children.Clear();
                    return;
                }

                // ToList copies the pairs, so the flag can be set inside the loop without breaking
                // enumeration. The flag is set before the DeviceType assignment: if that
                // assignment throws, the type still counts as tried and the loop moves on to the
                // next untried one.
                foreach (var item in _modeRenderers.ToList())
                {
                    if (item.Value == false)
                    {
                        _modeRenderers[item.Key] = true;
                        try
                        {
                            Trace.TraceInformation(string.Format("Mode activated: {0}", item.Key.ToString()));
                            chartControl.ChartRenderOptions.DeviceType = item.Key;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation(string.Format("{0}: \r{1}", ex.Message, ex.StackTrace));
                        }
                    }
                }
            }
        }

        private void ContextMenuAxes_Closed(object sender, EventArgs e)
        {
            MouseHook.stop();
        }

        private void ContextMenuAxes_Opened(object sender, EventArgs e)
        {
            MouseHook.Start();
        }

        /// <summary>
        /// Any hooked mouse action outside the axis menu closes it by clearing IsOpenMenuAxis, but
        /// only when the menu is marked open.
        /// </summary>
        private void MouseHook_MouseAction(object sender, EventArgs e)
        {
            if (!ContextMenuAxes.IsMouseOver)
            {
                var dContext = DataContext as Chart3DLightningChartVM;
                if (dContext != null && dContext.IsOpenMenuAxis)
                    dContext.IsOpenMenuAxis = false;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the axis menu through the view model, and the key is marked handled
            // only while the menu is open.
            if (ContextMenuAxes.IsOpen && e.Key == Key.Escape)
            {
                var dContext = DataContext as Chart3DLightningChartVM;
                if (dContext != null && dContext.IsOpenMenuAxis)
                    dContext.IsOpenMenuAxis = false;
                e.Handled = true;
            }
        }

        #endregion

        #region Обработчики событий

        /// <summary>
        /// Обработчик загрузки контрола
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Chart3DLightningChartControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setup failures are traced and not rethrown. Because isInit is already true, a
                // later Loaded does not retry the setup.
                InitControl();
            }
            catch (Exception ex)
            {
                Trace.TraceError(String.Format("{0}, {1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// View3D camera changed event
        /// </summary>
        /// <param name="newCameraViewPoint"></param>
        /// <param name="view"></param>
        /// <param name="chart"></param>
        void View3D_CameraViewChanged(Camera3D newCameraViewPoint, View3D view, LightningChartUltimate chart)
        {
            //Re-locate axis' to get best view from new camera vantage point
            AxisLocations(newCameraViewPoint, view, chart);
        }

        /// <summary>
        /// Re-locate axis' to get the best looking 3D view
        /// </summary>
        /// <param name="newCameraViewPoint"></param>
        /// <param name="view"></param>
        /// <param name="chart"></param>
        private void AxisLocations(Camera3D newCameraViewPoint, View3D view, LightningChartUltimate chart)
        {
            // For example, with RotationX 20 and RotationY 30: X goes to BottomBack, Y to
            // LeftFront because |30| ≤ 45, yWay is false, and Z goes to RightTop. RotationZ is
            // read but does not affect the placement.
            chart.BeginUpdate();
            double rotX = newCameraViewPoint.RotationX;
            double rotY = newCameraViewPoint.RotationY;
            double rotZ = newCameraViewPoint.RotationZ;
            bool xWay = false;
            bool yWay = false;

            //Modify XAxis3D 
            if (rotX > 0)
            {
                xWay = true;
                if (rotY < 90 && rotY > -90)
                    view.XAxisPrimary3D.Location = AxisXLocation3D.BottomBack;
                else
                    view.XAxisPrimary3D.Location = AxisXLocation3D.BottomFront;
            }
            else
            {
                if (rotY < 90 && rotY > -90)
                    view.XAxisPrimary3D.Location = AxisXLocation3D.TopFront;
                else
                    view.XAxisPrimary3D.Location = AxisXLocation3D.TopBack;
            }

            // The Y axis is placed by 45-degree bands of |RotationY|, and the sign picks the side.
            // For example, RotationY -100 falls in the (90, 135] band with a negative sign, which
            // gives LeftFront.
            if (Math.Abs(rotY) > 135)
                view.YAxisPrimary3D.Location = (rotY >= 0) ? AxisYLocation3D.RightFront : AxisYLocation3D.LeftBack;
            else if (Math.Abs(rotY) > 90)
                view.YAxisPrimary3D.Location = (rotY >= 0) ? AxisYLocation3D.RightBack : AxisYLocation3D.LeftFront;
            else if (Math.Abs(rotY) > 45)
                view.YAxisPrimary3D.Location = (rotY >= 0) ? AxisYLocation3D.LeftBack : AxisYLocation3D.RightFront;
            else
                view.YAxisPrimary3D.Location = (rotY >= 0) ? AxisYLocation3D.LeftFront : AxisYLocation3D.RightBack;

            // yWay is true when the Y axis is on a back edge. Together with xWay it chooses one of
            // the four Z positions.
            yWay = (view.YAxisPrimary3D.Location == AxisYLocation3D.LeftBack || view.YAxisPrimary3D.Location == AxisYLocation3D.RightBack);

            if (xWay)
                view.ZAxisPrimary3D.Location = yWay ? AxisZLocation3D.RightBottom : AxisZLocation3D.RightTop;
            else
                view.ZAxisPrimary3D.Location = yWay ? AxisZLocation3D.LeftTop : AxisZLocation3D.LeftBottom;
            chart.EndUpdate();
        }

        private void Chart3DLightningChartControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model and its OrvVM are unhooked first, so they can no longer trigger
            // rebuilds or messages on this control.
            if (e.OldValue is Chart3DLightningChartVM dContext)
            {
                if (dContext.OrvVM != null)
                    dContext.OrvVM.PropertyChanged -= ORVViewModel_PropertyChanged;

                dContext.PropertyChanged -= dContext_PropertyChanged;
            }

            if (e.NewValue is Chart3DLightningChartVM chart)
            {
                chart.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(dContext_PropertyChanged);
                if (chart.OrvVM != null)
                    chart.OrvVM.PropertyChanged += ORVViewModel_PropertyChanged;
                // The chart is rebuilt at once for the new view model. A null or foreign data
                // context leaves the previous series on screen.
                CreateChart();
            }
        }

        /// <summary>
        /// Обработчик изменения уровня воды
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void waterSlide_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The check is needed because the slider can move before the first AddWave has created
            // the plane.
            if (m_waterSurface != null)
            {
                chartControl.BeginUpdate();
                m_waterSurface.InitialValue = e.NewValue;
                chartControl.EndUpdate();
                // SliderValue keeps the level as thousandths of the function axis, as the state saves it
                var axis = chartControl.View3D.YAxisPrimary3D;
                // For example, on a 0 to 200 axis a level of 50 gives (50 - 0) / 200 × 1000 = 250.
                if (DataContext is Chart3DLightningChartVM dContext && dContext.OrvVM != null)
                    dContext.OrvVM.SliderValue = (int)Math.Round((e.NewValue - axis.Minimum) / (axis.Maximum - axis.Minimum) * 1000);
            }
        }

        /// <summary>
        /// Обработчик событий изменений 3D контрола
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ORVViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This acts only on the first time Is3DTabShown turns true while _isFirstView is still
            // set. After a 100 ms delay on a background thread, the check is posted back to the UI
            // thread.
            if (sender is ORVViewModel vm && _isFirstView && e.PropertyName == Notify.GetPropertyName(() => vm.Is3DTabShown) && vm.Is3DTabShown)
            {
                _isFirstView = false;
                new Thread(() =>
                    {
                        Thread.Sleep(100);
                        syncContext.Post((__) =>
                            {
                                CheckShowMessageHollowData();
                            }, null);
                    }).Start();
            }
        }
        /// <summary>
        /// Обработчик изменений свойств модели представления
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Dispatches on the property name. DataCollection or "Model" rebuild everything,
            // "CheckShowMessageHollowData" acts only as a signal, IsWaterLevelVisible rebuilds the
            // water palette, and IsWireframe toggles the wireframe on the data surfaces.
            Chart3DLightningChartVM dContext = sender as Chart3DLightningChartVM;
            if (e.PropertyName == Notify.GetPropertyName(() => dContext.DataCollection) || e.PropertyName == "Model")
                CreateChart();
            else if (e.PropertyName == "CheckShowMessageHollowData")
                CheckShowMessageHollowData();
            else if (e.PropertyName == Notify.GetPropertyName(() => dContext.IsWaterLevelVisible))
            {
                chartControl.BeginUpdate();
                // This relies on m_waterSurface from the last AddWave. It uses the same two
                // palette steps as AddWave, so both places must stay in step.
                foreach (PaletteStep item in m_waterSurface.ContourPalette.Steps)
                    item.Dispose();
                m_waterSurface.ContourPalette.Steps.Clear();
                if (dContext.IsWaterLevelVisible)
                {
                    m_waterSurface.ContourPalette.Steps.Add(new PaletteStep(m_waterSurface.ContourPalette, System.Windows.Media.Color.FromArgb(50, 70, 175, 255), 5));
                    m_waterSurface.ContourPalette.Steps.Add(new PaletteStep(m_waterSurface.ContourPalette, System.Windows.Media.Color.FromArgb(50, 250, 250, 250), 10));
                }
                chartControl.EndUpdate();
            }
            else if (e.PropertyName == Notify.GetPropertyName(() => dContext.IsWireframe))
            {
                   chartControl.BeginUpdate();
                   foreach (SurfaceMeshSeries3D item in this.chartControl.View3D.SurfaceMeshSeries3D)
                   {
                       // The water plane is skipped and keeps no wireframe. Every other surface
                       // follows IsWireframe.
                       if (item != m_waterSurface)
                           item.WireframeType = dContext.IsWireframe ? SurfaceWireframeType3D.Wireframe : SurfaceWireframeType3D.None;
                   }
                   chartControl.EndUpdate();
            }
        }

        #region Мышь

        #region Для курсоров
        private void chartControl_MouseMove(object sender, MouseEventArgs e)
        {
            chartControl.BeginUpdate();
            // Only a PointLineSeries3D under the cursor writes a label here, using the point at
            // LastMouseHitTestIndex. A surface under the cursor leaves the text to
            // item_MouseTraceCellChanged, and an empty spot clears it.
            object obj = chartControl.GetActiveMouseOverObject();

            if (obj != null)
            {
                if (obj is PointLineSeries3D plotter)
                {
                    var pos = plotter.Points[plotter.LastMouseHitTestIndex];
                    // Labels are ordered X, Z, Y and named by the current axis titles, matching
                    // the format used for surfaces.
                    this.LabelPositions = string.Format("{0}: {1}, {2}: {3}, {4}: {5}", chartControl.View3D.XAxisPrimary3D.Title.Text, pos.X, chartControl.View3D.ZAxisPrimary3D.Title.Text, pos.Z, chartControl.View3D.YAxisPrimary3D.Title.Text, pos.Y);
                }
            }
            //If mouse pointer is not on top of any PointLineSeries3D, clear labels
            else
                this.LabelPositions = "";
            chartControl.EndUpdate();
        }

        /// <summary>
        /// Обработчик события изменения лоакции курсора
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void item_MouseTraceCellChanged(object sender, MouseTraceCellChangedEventArgs e)
        {
            if (e.Series != null)
            {
                // Reads the coordinates of the data cell at the new column and row, in the same X,
                // Z, Y order as chartControl_MouseMove.
                this.LabelPositions = string.Format("{0}: {1}, {2}: {3}, {4}: {5}",
                    chartControl.View3D.XAxisPrimary3D.Title.Text, e.Series.GetDataXValue(e.NewColumn, e.NewRow),
                    chartControl.View3D.ZAxisPrimary3D.Title.Text, e.Series.GetDataZValue(e.NewColumn, e.NewRow),
                    chartControl.View3D.YAxisPrimary3D.Title.Text, e.Series.GetDataYValue(e.NewColumn, e.NewRow));
            }
        }
        #endregion

        /// <summary>
        /// Обработка события отпускания кнопки мыши
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void chartControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var dContext = DataContext as Chart3DLightningChartVM;
            // While the axis menu is open, the release is swallowed and series interaction stays
            // off until a later release.
            if (dContext != null && dContext.IsOpenMenuAxis)
            {
                e.Handled = true;
                return;
            }

            // Turns hit-testing back on for every data series, except the water plane, after the
            // press had turned it off.
            chartControl.BeginUpdate();
            foreach (SurfaceMeshSeries3D item in this.chartControl.View3D.SurfaceMeshSeries3D)
            {
                if (item != m_waterSurface)
                    item.MouseInteraction = true;
            }
            foreach (PointLineSeries3D plotter in chartControl.View3D.PointLineSeries3D)
                plotter.MouseInteraction = true;
            chartControl.EndUpdate();
        }

        /// <summary>
        /// Обработка события нажатия кнопки мыши
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void chartControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var dContext = DataContext as Chart3DLightningChartVM;
            if (dContext != null)
            {
                // Any press closes an open axis menu before anything else is handled.
                if (dContext.IsOpenMenuAxis)
                    dContext.IsOpenMenuAxis = false;


                if (e.RightButton == MouseButtonState.Pressed)
                {
                    var point = e.GetPosition(chartControl);
                    // The position is divided by PixelSize to get chart pixel units. For example,
                    // (500, 250) with PixelSize 1.25 becomes (400, 200).
                    var scaledPoint = new System.Windows.Point(point.X / helper.PixelSize, point.Y / helper.PixelSize);

                    List<Axis3DBase> axises = new List<Axis3DBase>() { this.chartControl.View3D.XAxisPrimary3D, this.chartControl.View3D.ZAxisPrimary3D, this.chartControl.View3D.YAxisPrimary3D };
                    foreach (var item in axises)
                    {
                        // Each axis gets mouse interaction only around its own IsMouseOver checks
                        // and loses it again right after.
                        item.MouseInteraction = true;
                        if (item is AxisX3D || item is AxisZ3D)
                        {
                            if (item.IsMouseOver((int)(scaledPoint.X), (int)(scaledPoint.Y), false) || item.Title.IsMouseOver((int)scaledPoint.X, (int)scaledPoint.Y, false))
                            {
                                // An X or Z axis hit passes that axis's title as the selected
                                // input and asks for the input menu. A Y axis hit asks for the
                                // function menu instead.
                                dContext.SelectedInputNamesMenu = item.Title.Text;
                                dContext.IsContextChangeInput = true;
                                e.Handled = true;
                            }
                        }
                        else if (item is AxisY3D)
                        {
                            if (item.IsMouseOver((int)(scaledPoint.X), (int)(scaledPoint.Y), false) || item.Title.IsMouseOver((int)scaledPoint.X, (int)scaledPoint.Y, false))
                            {
                                dContext.IsContextChangeFunc = true;
                                e.Handled = true;
                            }
                        }
                        item.MouseInteraction = false;
                        // The loop stops as soon as the view model reports the menu open. The
                        // method then returns, leaving series interaction untouched.
                        if (dContext.IsOpenMenuAxis)
                            break;
                    }

                    if (dContext.IsOpenMenuAxis)
                        return;
                }
            }

            // For every other press, hit-testing is switched off on the data series and point
            // lines for the duration of the press. PreviewMouseUp switches it back on.
            chartControl.BeginUpdate();
            foreach (SurfaceMeshSeries3D item in this.chartControl.View3D.SurfaceMeshSeries3D)
            {
                if (item != m_waterSurface)
                    item.MouseInteraction = false;
            }
            foreach (PointLineSeries3D plotter in chartControl.View3D.PointLineSeries3D)
                plotter.MouseInteraction = false;
            chartControl.EndUpdate();
        }
        #endregion

        /// <summary>
        /// Dispose of object
        /// </summary>
        public void Dispose()
        {
            // These handlers are detached whether or not a view model is present. The series, the
            // chart and the view model are disposed only when DataContext is a
            // Chart3DLightningChartVM.
            chartControl.MouseMove -= this.chartControl_MouseMove;
            chartControl.PreviewMouseDown -= this.chartControl_PreviewMouseDown;
            chartControl.PreviewMouseUp -= this.chartControl_PreviewMouseUp;
            chartControl.ChartError -= this.chartControl_ChartError;
            MouseHook.MouseAction -= this.MouseHook_MouseAction;
            ContextMenuAxes.Opened -= ContextMenuAxes_Opened;
            ContextMenuAxes.Closed -= ContextMenuAxes_Closed;

            if (DataContext is Chart3DLightningChartVM dContext)
            {
                dContext.PropertyChanged -= dContext_PropertyChanged;
                if (dContext.OrvVM != null)
                    dContext.OrvVM.PropertyChanged -= ORVViewModel_PropertyChanged;
                chartControl.BeginUpdate();

                //Remove previous data series
                foreach (SurfaceMeshSeries3D item in chartControl.View3D.SurfaceMeshSeries3D)
                {
                    item.MouseTraceCellChanged -= new SurfaceSeries3DBase.MouseTraceCellChangedEventHandler(item_MouseTraceCellChanged);
                    item.Dispose();
                }
                foreach (PointLineSeries3D item in chartControl.View3D.PointLineSeries3D)
                    item.Dispose();
                chartControl.View3D.SurfaceMeshSeries3D.Clear();
                chartControl.View3D.PointLineSeries3D.Clear();

                chartControl.EndUpdate();
                chartControl.Dispose();
                // The view model is disposed together with the chart, so it must not be reused
                // after this control has been disposed.
                dContext.Dispose();
            }
        }
        #endregion
        #endregion
    }
}
