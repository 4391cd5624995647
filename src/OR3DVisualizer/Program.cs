// Start of the older 3D viewer: OR3DVisualizer.exe "<file>" shows the file in SurfaceChart3DWindow.
using System;
using System.Windows;
using ORV;
using ORV.Properties;

namespace OR3DVisualizer
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var app = new Application();
            string file = args.Length > 0 ? args[0] : "";
            ORVViewModel model;
            try
            {
                model = ORVViewModel.FromFile(file, MainWindowMode.Chart3D, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            if (model == null || model.Data == null)
            {
                MessageBox.Show(string.Format(Resources.FileNotLoaded, file));
                return;
            }
            app.Run(new SurfaceChart3DWindow(model));
        }
    }
}
