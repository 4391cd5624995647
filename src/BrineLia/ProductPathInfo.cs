// The product's name and application-data folders, and a message box captioned with the name.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ProductPathInfo
{
    public static class ProductPathInfo
    {
        private static string _productName;

        /// <summary>The starting program's product name (the host's when ORV runs inside it).</summary>
        public static string ProductName
        {
            get { return _productName ?? (_productName = ReadProductName()); }
        }

        public static string ApplicationData
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }

        public static string ProductApplicationDataPath
        {
            get { return Path.Combine(ApplicationData, ProductName); }
        }

        private static string ReadProductName()
        {
            string name = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            try
            {
                if (string.IsNullOrEmpty(name))
                    name = Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName;
            }
            catch (Exception) { } // no main module to read (restricted process)
            return string.IsNullOrEmpty(name) ? "Optimization Result Visualizer" : name;
        }

        public static DialogResult MessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return System.Windows.Forms.MessageBox.Show(text, ProductName, buttons, icon);
        }
    }
}
