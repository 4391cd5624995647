// Start of ORVisualizer.exe "<file>" [/2d|/3d] [/settings "<file>"]: the main window, or a detached 2D or 3D chart.
using System;
using System.Windows;
using ORV;
using ORV.Controls;
using ORV.Controls.Chart3D_LightningChart;
using ORV.Properties;

namespace ORVisualizer
{
    static class Program
    {
        /// <summary>
        /// WPF's Application and the clipboard require a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var app = new Application();
            // The first argument is always the file; with no arguments it is an empty string.
            string file = args.Length > 0 ? args[0] : "";
            // Flags count only at index > 0, so the file argument is never read as a flag. /2d
            // wins if both are given, and matching is case-sensitive.
            var mode = Array.IndexOf(args, "/2d") > 0 ? MainWindowMode.Chart2D : Array.IndexOf(args, "/3d") > 0 ? MainWindowMode.Chart3D : MainWindowMode.All;
            // The settings path is the argument right after /settings; if there is none it is
            // null.
            int s = Array.IndexOf(args, "/settings");
            ORVViewModel model;
            try
            {
                model = ORVViewModel.FromFile(file, mode, s > 0 && s + 1 < args.Length ? args[s + 1] : null);
            }
            catch (Exception ex)
            {
                // A loading exception shows its message under the BrokenReport title and ends the
                // program; a null model or null Data shows FileNotLoaded instead.
                MessageBox.Show(ex.Message, Resources.BrokenReport);
                return;
            }
            if (model == null || model.Data == null)
            {
                MessageBox.Show(string.Format(Resources.FileNotLoaded, file));
                return;
            }
            // The 3D mode opens the LightningChart window only after a successful licence
            // activation; IsError starts true, so otherwise the SurfaceChart3DWindow is used.
            Window window = mode == MainWindowMode.All ? new ORVWindow(model)
                : mode == MainWindowMode.Chart2D ? new Window { Title = model.Title, Content = new Chart2DControl { DataContext = model.Chart2DContext } }
                : LicenseLigtningChart.Instance.IsError ? new SurfaceChart3DWindow(model) : new Chart3DLightningChartWindow(model);
            // The saved state is applied to the 2D context that the new control shows.
            if (mode == MainWindowMode.Chart2D && !string.IsNullOrEmpty(model.SettingsFile))
                model.Chart2DContext.LoadState(model.SettingsFile);
            if (mode == MainWindowMode.Chart2D || window is Chart3DLightningChartWindow)
                window.Closed += (sender, e) => model.Dispose(); // the other windows dispose their model when closing
            // Run blocks until the window closes.
            app.Run(window);
        }
    }
}
