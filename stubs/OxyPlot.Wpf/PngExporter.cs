// Stand-in for the OxyPlot.Wpf PngExporter: renders a visual (the PlotView's RenderCanvas) over the background to a bitmap.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter
    {
        public int Width { get; set; } = 600;
        public int Height { get; set; } = 400;
        public OxyColor Background { get; set; } = OxyColors.White;

        /// <summary>
        /// Copies the visual's top-left Width-by-Height area unscaled; OxyPlot's exporter instead
        /// renders a plot model at that size.
        /// </summary>
        public BitmapSource ExportToBitmap(Visual visual)
        {
            var rect = new Rect(0, 0, Width, Height);
            var drawing = new DrawingVisual();
            using (var dc = drawing.RenderOpen())
            {
                dc.DrawRectangle(new SolidColorBrush(Background.ToColor()), null, rect);
                dc.DrawRectangle(new VisualBrush(visual) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = rect, Stretch = Stretch.None }, null, rect);
            }
            var bitmap = new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawing);
            return bitmap;
        }
    }
}
