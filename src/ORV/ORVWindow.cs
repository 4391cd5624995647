/*
 * Hosts the main results window, where a spreadsheet view, a 2D chart and, when the 3D chart
 * license activates, a 3D chart control are each bound to their part of the ORVViewModel given as
 * DataContext. For a model that is not a fake window, the window starts far off-screen. The first
 * Loaded or size event then restores size, position and state from the registry, later size
 * changes keep the window's bottom edge on its screen, and OnClosing writes those values back. The
 * table's column layout and sorting are applied when the grid loads, edited in a settings dialog
 * that works on a copy, and saved to the registry. A row picked in the grid is translated to its
 * underlying table row before it reaches the 2D chart and the model.
 */
namespace ORV
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using ORV.Controls;
    using ProductPathInfo;
    using BrineLia.SyraRia;
    using BrineLia;
    using System.Data;
    using System.Linq;
    using ORV.Controls.Chart3D_LightningChart;
    using System.Windows.Forms;
    using ORV.Properties;
    using System.Diagnostics;

    /// <summary>
    /// Interaction logic for ORVWindow.xaml
    /// </summary>
    public partial class ORVWindow : PerMonitorDPIWindow
    {
        /// <summary>
        /// This is null whenever DataContext is not an ORVViewModel, which is why every use checks
        /// it first.
        /// </summary>
        private ORVViewModel _model { get => DataContext as ORVViewModel; }

        /// <summary>
        /// The first size pass sets this flag, so the registry restore runs only once.
        /// </summary>
        private bool IsSizeInit = false;
        /// <summary>
        /// DPIChanged sets this flag so that the size change following a DPI change skips the
        /// bottom-edge correction once.
        /// </summary>
        private bool IsDpiChanged = false;
        /// <summary>
        /// No InitializeComponent call or DataContext assignment happens here, so _model is null
        /// and InitHelper attaches no handlers.
        /// </summary>
        private ORVWindow() : base() 
        {
            InitHelper();
        }

        public ORVWindow(ORVViewModel model): base() 
        {
            try
            {
                Trace.TraceInformation("ORVWindow: InitializeComponent");
                InitializeComponent();

                // DataContext must be set before InitHelper, because InitHelper reads it through
                // _model to decide whether to park the window and hook its events.
                DataContext = model;
                InitHelper();

                BrineLia.BrabevelWPF.ButtonsHider.CreateHider(this, true, false);

                ucChartTb.DataContext = model.SpreadsheetDataContext;
                ucChartTb.Loaded += ucChartTb_Loaded;
                ucChartTb.grid.GridKeyDown += grid_GridKeyDown;
                ucChart2d.DataContext = model.Chart2DContext;
                ucChartTb.Visibility = Visibility.Hidden;

                ORV.Controls.Chart3D_LightningChart.LicenseLigtningChart.Instance.Activate();
                if (!ORV.Controls.Chart3D_LightningChart.LicenseLigtningChart.Instance.IsError)
                {
                    Chart3DLightningChartControl cc = new Chart3DLightningChartControl() { Name = "ucChart3dLightningChart" };
                    cc.DataContext = model.Chart3DLightningChartContext;
                    // The new control is hosted once in a 1x1 window placed far off-screen and
                    // kept out of the taskbar. That window's Closing handler clears Content, so
                    // closing it detaches cc, which can then become ucChart3d's content, since a
                    // WPF element may have only one logical parent.
                    Window window = new Window() { Width = 1, Height = 1, ShowInTaskbar = false, Top = -10e6, Left = -10e7, Content = cc };
                    window.Show();
                    window.Closing += (s, a) => { ((Window)s).Content = null; };
                    window.Close();
                    ucChart3d.Content = cc;
                }
                else
                {
                    // License activation failed, so the 3D chart and its toolbar buttons are
                    // hidden, and the old 3D viewer button is shown unless the lowercased product
                    // name contains the given text.
                    ucChart3d.Visibility = Visibility.Collapsed;

                    tBtnShowWaterLevel.Visibility = Visibility.Collapsed;
                    tBtnShowGrid.Visibility = Visibility.Collapsed;
                    this.tBtnShowGrid.Visibility = Visibility.Collapsed;
                    this.BtnAddSurface.Visibility = Visibility.Collapsed;
                    if (!ProductPathInfo.ProductName.ToLowerInvariant().Contains("optimization result visualizer"))
                        BtnShow3DOld.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Any failure during construction is only traced, so the window can still open
                // with part of its setup missing.
                Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles Windows Forms key events raised by the grid, ignoring events that are already
        /// handled. Escape closes the window containing this control, and Ctrl+Tab moves to the
        /// next results tab and then returns focus to the window.
        /// </summary>
        void grid_GridKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.Handled)
                return;

            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                Window.GetWindow(this).Close();
                e.Handled = true;
            }
            else if (e.Control && e.KeyCode == System.Windows.Forms.Keys.Tab)
            {
                tabResults.SelectedIndex += 1;
                e.Handled = true;
                this.Focus();
            }
        }


        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // The first size pass also calls this with null. The delay runs on a worker thread,
            // and the focus move is posted back through the SynchronizationContext captured here
            // so that it runs on the UI thread.
            if (e == null || e.NewFocus == null || e.NewFocus == this)
            {
                // There is no way to get inside the Window by pressing Tab or Shift-Tab,
                // so check for that edge-case and do MoveFocus.
                var sc=System.Threading.SynchronizationContext.Current;
                (new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.Sleep(100);
                    sc.Post(__ => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)),null);
                })).Start();
            }
        }
        #region Init Helpers


        /// <summary>
        /// This applies only when the model is not a fake window: the window is parked far
        /// off-screen until the first size pass moves it, and the handlers below drive that pass
        /// and the later corrections.
        /// </summary>
        private void InitHelper()
        {
            if (_model != null && !_model.IsFakeWnd)
            {
                //  start by ourselves:
                Left = -1e+7;
                Top = -1e+7;

                SizeChangedLegacy += ORVWindow_SizeChangedLegacy;
                DPIChanged += (e, a) => { IsDpiChanged = true; };
                Loaded += ORVWindow_Loaded;
            }
        }

        /// <summary>
        /// Runs the size pass on load, and IsSizeInit makes the registry restore happen only once,
        /// whether Loaded or a size change comes first.
        /// </summary>
        private void ORVWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ORVWindow_SizeChangedLegacy(null, null);
        }

        private void ORVWindow_SizeChangedLegacy(object sender, EventArgs e)
        {
            if (_model != null && !_model.IsFakeWnd)
            {
                if (!IsSizeInit)
                {
                    IsSizeInit = true;
                    IsDpiChanged = false;

                    // The default size is 1000x800 divided by ScaleFactorBy96DPI and clamped to
                    // the primary working area; for example a scale of 1.25 gives 800x640. Values
                    // found in the registry replace these defaults.
                    var pr = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

                    double w = 1000 ;
                    w /=ScaleFactorBy96DPI;
                    if (w > pr.Width)
                        w = pr.Width;
                    double width = w;
                    RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "ORVW_Width", ref width);

                    double h = 800 ;
                    h /= ScaleFactorBy96DPI;
                    if (h > pr.Height)
                        h = pr.Height;
                    double height = h;
                    RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "ORVW_Height", ref height);
                    
                    // The default position centres the window, using the possibly registry-read
                    // size, on the primary working area; for example an area at 0,0 of 1920x1040
                    // with an 800x640 window gives left 560 and top 200.
                    double t = pr.Y + (pr.Height / 2d - height / 2);
                    double top = t;
                    RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "ORVW_Top", ref top);
                    
                    double l = pr.X + (pr.Width / 2d - width / 2);
                    double left = l;
                    RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "ORVW_Left", ref left);
                    // If the saved top-left corner lies in no screen's working area, the window
                    // falls back to the centred position.
                    if (!System.Windows.Forms.Screen.AllScreens.Any((s) => s.WorkingArea.Contains((int)left, (int)top)))
                    {
                        top = t;
                        left = l;
                    }


                    IntPtr windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    // Size and position are applied through SetWindowPos on the native handle with
                    // ASYNCWINDOWPOS, so the call does not wait for the window to process the
                    // request.
                    PerMonitorDPIWindow.SetWindowPos(windowHandle, IntPtr.Zero, (int) left, (int) top, (int)width, (int) height, SetWindowPosFlags.ASYNCWINDOWPOS);

                    string windowState = System.Windows.WindowState.Normal.ToString();
                    // The saved state string is parsed back into a WindowState, and without a
                    // saved value the window opens in the Normal state.
                    if (RegHelpers.ReadRegistryString(Settings.Default.RegMain, "ORVW_WindowState", ref windowState))
                        this.WindowState = (WindowState)Enum.Parse(typeof(WindowState), windowState);
                    else
                        this.WindowState = WindowState.Normal;

                    // The grid, which the constructor hid, is shown only once the window has its
                    // restored geometry, and focus is then moved into the window.
                    ucChartTb.Visibility = Visibility.Visible;
                    OnGotKeyboardFocus(null);
                }
                else
                {
                    // On later size changes, if the bottom edge extends past the working area of
                    // the screen containing the top-left corner, the window is moved up until it
                    // meets that edge. For example, an area with Y=0 and height 1040 and a window
                    // with top 700 and height 500 gives 1200 > 1040, so the top becomes 540.
                    if (!IsDpiChanged)
                    {
                        var screen = Screen.AllScreens.SingleOrDefault(s => s.WorkingArea.Contains(WindowPosLegacy.Left, WindowPosLegacy.Top));
                        if (screen != null)
                            if (WindowPosLegacy.Top + WindowPosLegacy.Height > screen.WorkingArea.Y + screen.WorkingArea.Height)
                            {
                                var area = screen.WorkingArea;

                                var top = area.Y + screen.WorkingArea.Height - WindowPosLegacy.Height;
                                IntPtr windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                                PerMonitorDPIWindow.SetWindowPos(windowHandle, IntPtr.Zero, WindowPosLegacy.Left, top, WindowPosLegacy.Width, WindowPosLegacy.Height,
                                                                 SetWindowPosFlags.ASYNCWINDOWPOS);
                            }
                    }
                    else
                        IsDpiChanged = false;
                }

            }
        }
        
        void ucChartTb_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading applies the stored column and sort settings without saving anything back.
            ApplySettings(false, false, true);
        }
        #endregion

        /// <summary>
        /// For a model that is not a fake window, this saves size, position and window state to the
        /// registry. It then stores the grid's table info and disposes the grid, the 3D control
        /// (created only when the license is valid) and the model, all before the base handling
        /// runs.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

            if (_model != null && !_model.IsFakeWnd)
            {
                RegHelpers.SaveRegistryString(Settings.Default.RegMain, "ORVW_Height", WindowPosLegacy.Height.ToString());
                RegHelpers.SaveRegistryString(Settings.Default.RegMain, "ORVW_Width", WindowPosLegacy.Width.ToString());

                RegHelpers.SaveRegistryString(Settings.Default.RegMain, "ORVW_Top", WindowPosLegacy.Top.ToString());
                RegHelpers.SaveRegistryString(Settings.Default.RegMain, "ORVW_Left", WindowPosLegacy.Left.ToString());

                RegHelpers.SaveRegistryString(Settings.Default.RegMain, "ORVW_WindowState", WindowState.ToString());
            }

            if (ucChartTb != null)
            {
                var tvdc = ucChartTb.DataContext as TableViewDataContext;
                if (tvdc != null)
                {
                    if (tvdc.TableInfoObj != null)
                    {
                        tvdc.TableInfoObj.ReorderColumnsByIndexes();
                        // The table info is saved with both the view and sorting flags set to
                        // false.
                        tvdc.TableInfoObj.SaveToRegistry(Path.Combine(Settings.Default.RegMain, Settings.Default.RegTableInfo), false, false);
                    }
                }
                ucChartTb.Dispose();
            }
            if (!LicenseLigtningChart.Instance.IsError)
            {
                var lc3d = ucChart3d.Content as Chart3DLightningChartControl;
                if (lc3d != null)
                {
                    lc3d.Dispose();
                }
            }

            if (_model != null)
                _model.Dispose();


            base.OnClosing(e);

        }

        /// <summary>
        /// The dialog edits a copy of the table info, so cancelling leaves the current settings
        /// untouched. On OK the copy replaces them, is applied, and is saved as the default view
        /// and/or sorting according to the dialog's choices.
        /// </summary>
        public void ShowTableSettingsDialog()
        {
            var vmDC = ucChartTb.DataContext as TableViewDataContext;
            if (vmDC != null && vmDC.TableInfoObj != null)
            {
                vmDC.TableInfoObj.ReorderColumnsByIndexes();

                var vm = new TableSettingsVM(vmDC.Headers, vmDC.TableInfoObj.Copy());
                var win = new TableControlSettingsWindow();
                win.DataContext = vm;
                win.Owner = this;
                if (win.ShowDialog() == true)
                {
                    vmDC.TableInfoObj = vm.TableInfoObj;
                    ApplySettings(win.IsDefaultView, win.IsDefaultSorting);
                }
            }
        }

        /// <summary>
        /// Applies the shown columns and sort headers to the grid, passing isLoad to both calls.
        /// The registry is written only when at least one save flag is set, and the flags are
        /// passed on to pick what gets saved.
        /// </summary>
        public void ApplySettings(bool isSaveView, bool isSaveSorting, bool isLoad = false)
        {
            Trace.TraceInformation("ORVWindow: ApplySettings");
            ucChartTb.ApplyShownColumns(isLoad);
            ucChartTb.ApplySortHeaders(isLoad);
            if (isSaveView || isSaveSorting)
            {
                if (isSaveSorting)
                    ucChartTb.CheckSortHeadersDefaultIsRemove();

                var tvdc = ucChartTb.DataContext as TableViewDataContext;
                tvdc.TableInfoObj.SaveToRegistry(Path.Combine(Settings.Default.RegMain, Settings.Default.RegTableInfo), isSaveView, isSaveSorting);
            }
        }

        private void Show3DChartSettings()
        {
        }

        /// <summary>
        /// Saves the current model to a temporary file and opens it in OR3DVisualizer.exe from the
        /// application directory, quoting the path so spaces survive. Disposing the Process object
        /// only frees its handle; the started viewer keeps running.
        /// </summary>
        private void Show3D_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var model = this.DataContext as ORVViewModel;
            if (model == null)
                return ;

            string tempFile = Utils.TempFileName;
            
            model.SaveAsORS(tempFile);
            
            Process process = new Process
                              {
                                  StartInfo =
                                  {
                                      FileName = AppDomain.CurrentDomain.BaseDirectory + @"\OR3DVisualizer.exe",
                                      Arguments = string.Format("\"{0}\"", tempFile)
                                  }
                              };
            process.Start();
            process.Dispose();
        }
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        /// <summary>
        /// selected_row is the grid's display row, and a negative value means no row, so it is
        /// ignored. The display row is mapped through its bound DataRowView to the row's index in
        /// the underlying DataTable, which can differ from the display row once the view is sorted.
        /// That index goes first to the 2D chart and then to the model.
        /// </summary>
        private void OnApplyRow(object sender, int selected_row)
        {
            if (selected_row < 0) return; 

            var context = (ORVViewModel)this.DataContext;

            var dr = ((System.Data.DataRowView)(ucChartTb.grid.CustomDgv.Rows[selected_row].DataBoundItem)).Row;
            var ri = (ucChartTb.DataContext as TableViewDataContext).View.Table.Rows.IndexOf(dr);

            var cvvm = ucChart2d.DataContext as Chart2DViewModel;
            if (cvvm != null)
                cvvm.FixInputRow(ri);

            context.ApplyRow(ri, this);
        }

        /// <summary>
        /// The same check runs when a toolbar loads and on every resize.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            Utils._overflow_check(sender);
        }

        private void ToolBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Utils._overflow_check(sender);
        }
    }
}
