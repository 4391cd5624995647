// Stand-in for LightningChart: the chart control, its options, materials, palette steps and licence; it draws nothing.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Arction.Wpf.Charting.Palettes;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views.View3D;

[assembly: XmlnsDefinition("http://schemas.arction.com/charting/ultimate/", "Arction.Wpf.Charting")]

namespace Arction.Wpf.Charting
{
    /// <summary>The library's licence: there is none here, so every activation is refused.</summary>
    public static class ChartLicense
    {
        public static void Activate()
        {
            throw new LicenseException(typeof(ChartLicense), null, "No licence for the chart library: activation refused.");
        }
    }

    public enum RendererDeviceType { HardwareOnlyD9, HardwareOnlyD11, SoftwareOnlyD9, SoftwareOnlyD11 }
    public enum ErrorType { EngineDeviceFailure }
    public enum ColorTheme { Light }
    public enum MouseOverHighlight { None }
    public enum MouseButtonAction3D { None }
    public enum Axis3DBinding { Primary }
    public enum PaletteType { Gradient }
    public enum SurfaceWireframeType3D { None, Wireframe }
    public enum ContourLineType3D { None }

    public class ChartRenderOptions { public RendererDeviceType DeviceType { get; set; } }
    public class ChartOptions { public bool ThrowChartExceptions { get; set; } }
    public class ChartFill { public Color Color { get; set; } public Color GradientColor { get; set; } }

    public class Material3D
    {
        public Color AmbientColor { get; set; }
        public Color DiffuseColor { get; set; }
        public Color EmissiveColor { get; set; }
        public Color SpecularColor { get; set; }
        public double SpecularPower { get; set; }
    }

    public class PaletteStep : IDisposable
    {
        public PaletteStep(ContourPalette owner, Color color, double maxValue) { Color = color; MaxValue = maxValue; }
        public Color Color { get; set; }
        public double MaxValue { get; set; }
        public void Dispose() { }
    }

    public class EngineInitResult
    {
        public DateTime DateTime { get; set; }
        public RendererDeviceType DeviceType { get; set; }
        public bool Success { get; set; }
        public Exception[] Exceptions { get; set; }
    }

    /// <summary>The chart control: holds its 3D view and options; no engine is started, so nothing is drawn.</summary>
    public class LightningChartUltimate : Control, IDisposable
    {
        public delegate void ChartErrorHandler(ErrorType errorType, string errorDescription, string details, LightningChartUltimate chart, object source, DateTime timeStamp);
        public event ChartErrorHandler ChartError;

        public ChartRenderOptions ChartRenderOptions { get; } = new ChartRenderOptions();
        public ChartOptions Options { get; } = new ChartOptions();
        public ChartTitle Title { get; } = new ChartTitle();
        public ChartFill ChartBackground { get; } = new ChartFill();
        public ColorTheme ColorTheme { get; set; }
        public View3D View3D { get; } = new View3D();

        /// <summary>
        /// BeginUpdate and EndUpdate do nothing in this stub; in LightningChart they suspend
        /// rendering, and EndUpdate redraws the chart with the batched changes.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        /// <summary>
        /// Always null in this stub; LightningChart returns the chart object under the mouse.
        /// </summary>
        public object GetActiveMouseOverObject() => null;
        public EngineInitResult[] GetLastEngineInitResults() => new EngineInitResult[0];

        /// <summary>Writes the control as it is shown (nothing of a chart) as PNG.</summary>
        public void SaveToStream(Stream stream)
        {
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }

        /// <summary>
        /// Always writes PNG, whatever the file's extension, unlike LightningChart, which picks the
        /// image format from the extension.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            using (var file = File.Create(fileName))
                SaveToStream(file);
        }

        public void Dispose() { }
    }
}
