/*
 * Hosts a toolbar and two tabs, a table and a 2D chart, over one ORVViewModel whose spreadsheet
 * and chart sub-contexts are handed to the two child controls. The table's column visibility and
 * sort headers are applied when the table loads and again after the settings dialog, and can be
 * saved to the registry. A chosen table row is mapped back to its data row, fixed in the chart and
 * applied through the model. The 3D command writes the results to a temporary file and starts a
 * separate viewer process on it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ORV.Controls;
using Path = System.IO.Path;
using System.Diagnostics;

namespace ORV
{
    public partial class ORVUControl : UserControl
    {
        /// <summary>
        /// Called by the Reset toolbar button; when it is left null, the button does nothing.
        /// </summary>
        public System.Action ResetOptimize { get; set; }
        
        #region default constructors

        /// <summary>
        /// Does not call InitializeComponent, so no toolbar, tabs or child controls exist on an
        /// instance built this way.
        /// </summary>
        public ORVUControl()
        {}

        public ORVUControl(ORVViewModel model)
        {
            this.InitializeComponent();
            this.DataContext = model;
            this.ucChartTb.DataContext = model.SpreadsheetDataContext;
            this.ucChartTb.Loaded += new RoutedEventHandler(ucChartTb_Loaded);

            this.ucChart2d.DataContext = model.Chart2DContext;
        }

        void ucChartTb_Loaded(object sender, RoutedEventArgs e)
        {
            // Reapplies columns and sort headers with isLoad set, and saves nothing because both
            // save flags are false.
            this.ApplySettings(false, false, true);
        }
        #endregion

        #region excel spreadsheet settings window
        /// <summary>
        /// settings
        /// </summary>
        public void ShowTableSettingsDialog()
        {
            var tvdc = ucChartTb.DataContext as TableViewDataContext;
            tvdc.TableInfoObj.ReorderColumnsByIndexes();
            var vm = new TableSettingsVM(tvdc.Headers, tvdc.TableInfoObj.Copy());
            var wind = new Controls.TableControlSettingsWindow();
            wind.DataContext = vm;

            // A null or false dialog result, from closing or cancelling, leaves the table
            // unchanged.
            if (!wind.ShowDialog()??false)
                return;

            tvdc.TableInfoObj = vm.TableInfoObj;
            this.ApplySettings(wind.IsDefaultView, wind.IsDefaultSorting);
        }

        public void ApplySettings(bool isSaveView, bool isSaveSorting, bool isLoad = false)
        {
            this.ucChartTb.ApplyShownColumns(isLoad);
            this.ucChartTb.ApplySortHeaders(isLoad);
            // The registry key RegMain combined with RegTableInfo is written only when at least
            // one save flag is set; otherwise the settings are only applied to the grid.
            if (isSaveView || isSaveSorting)
            {
                if (isSaveSorting)
                    this.ucChartTb.CheckSortHeadersDefaultIsRemove();

                (this.ucChartTb.DataContext as TableViewDataContext).TableInfoObj.SaveToRegistry(
                    Path.Combine(Properties.Settings.Default.RegMain, Properties.Settings.Default.RegTableInfo),
                    isSaveView,isSaveSorting);
            }
        }
        #endregion
        #region 3d visualisation settings window

        private void Show3DChartSettings()
        {
        }
        #endregion

        #region 3d visualisation

        private void Show3D_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var model = this.DataContext as ORVViewModel;
            if (model == null) return;

            // The viewer gets the results only through this file, passed as one quoted argument so
            // that paths with spaces stay whole.
            var path = Utils.TempFileName;
            model.SaveAsORS(path);
            var proc = new Process()
                           {StartInfo ={FileName = AppDomain.CurrentDomain.BaseDirectory + "\\OR3DVisualizer.exe", 
                               Arguments = string.Format("\"{0}\"",path)}};
            proc.Start();
            proc.Dispose();
        }

        private void AddSurface_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
        }

        #region other stuffs

        void OnApplyRow(object sender,int selected_row)
        {
            if (selected_row<0)
                return;

            var model = (ORVViewModel) DataContext;
            
            // selected_row is a position in the displayed, possibly sorted grid; going through the
            // bound DataRowView and IndexOf turns it into the row's index in the underlying table,
            // which both the chart and the model use.
            var row = (this.ucChartTb.grid.CustomDgv.Rows[selected_row].DataBoundItem as System.Data.DataRowView).Row;
            var rowIndex = (this.ucChartTb.DataContext as TableViewDataContext).View.Table.Rows.IndexOf(row);

            var chartContext = ucChart2d.DataContext as Chart2DViewModel;
            if (chartContext != null)
                chartContext.FixInputRow(rowIndex);
            
            model.ApplyRow(rowIndex, Window.GetWindow(this));
        }

        #endregion

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            Utils._overflow_check(sender);
        }

        private void ToolBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Utils._overflow_check(sender);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ResetOptimize != null)
                ResetOptimize();
        }

    }
}
