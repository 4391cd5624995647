/*
 * Shows a standalone 3D surface chart window bound to an ORVViewModel, with the model's 3D chart
 * context as the chart's DataContext. When the model names a settings file, the chart state is
 * loaded from it on construction, and the chart's temporary files are deleted on close, before the
 * model is disposed. Command handlers copy the chart image to the clipboard, save it to a file,
 * edit the chart settings with a backup-and-restore step, and call AddORSFile to add a surface.
 */
using ORV.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BrineLia;

namespace ORV
{
    /// <summary>
    /// Interaction logic for SurfaceChart3DWindow.xaml
    /// </summary>
    public partial class SurfaceChart3DWindow : Window
    {
        public SurfaceChart3DWindow(ORVViewModel model)
        {
            InitializeComponent();
            DataContext = model;
            var con3dvm = model.Chart3DLightningChartContext;
            ucChart3d.DataContext = con3dvm;

            if (!string.IsNullOrEmpty(model.SettingsFile))
                 con3dvm.LoadState(model.SettingsFile);
        }

        /// <summary>
        /// The DataContext is disposed on every close, so the model cannot be reused after this
        /// window closes.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            var context = this.DataContext as ORVViewModel;
            if (context != null)
            {
                if (!string.IsNullOrEmpty(context.SettingsFile))
                {
                    var cdvm = ucChart3d.DataContext as Chart3DViewModel;
                    cdvm.DeleteTempFiles();
                }
            }
            ((IDisposable)this.DataContext).Dispose();
            base.OnClosing(e);
        }

        public void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        public void CopyContent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Renders the chart at its current on-screen size and 96 DPI into a bitmap, truncating
            // the size to whole pixels, and places the bitmap on the clipboard.
            var bmp = new RenderTargetBitmap((int)ucChart3d.ActualWidth, (int)ucChart3d.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bmp.Render((Visual)ucChart3d.Content);
            Clipboard.SetImage(bmp);
        }

        public void SaveContent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            (ucChart3d.DataContext as Chart3DViewModel).SaveToFile();
        }

        public void ShowSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Show3DChartSettings();
        }

        /// <summary>
        /// The settings dialog edits the live chart view model, so backUp runs first to let a
        /// cancel restore the previous state, and only confirmed changes rebuild the surface.
        /// </summary>
        private void Show3DChartSettings()
        {
            var model = this.DataContext as ORVViewModel;
            if (model == null)
                throw new ApplicationException("invalid DataContext");

            var winSettings = new Chart3DSettingsWindow();
            winSettings.Owner = this;
            var vm = ucChart3d.DataContext as Chart3DViewModel;
            vm.backUp();
            winSettings.DataContext = ucChart3d.DataContext;
            if (winSettings.ShowDialog() != true)
            {
                vm.restore();
            }
            else
                vm.OnRebuildSurface(true);
        }

        private void AddSurface_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var model = this.DataContext as ORVViewModel;
            if (model == null)
                throw new ApplicationException("invalid DataContext");

            var chart3DVM = ucChart3d.DataContext as Chart3DViewModel;
            if (chart3DVM != null)
                chart3DVM.AddORSFile();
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
