// Draws watermark elements (placed by Canvas attached properties) over a chart image, to a bitmap or a PNG file.
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ORV.Controls.Chart2D
{
    public class WaterMark2BitMap
    {
        private readonly List<UIElement> _marks = new List<UIElement>();

        public int Width { get; set; }
        public int Height { get; set; }
        public double Resolution { get; set; }

        public void AddWaterMark(UIElement mark)
        {
            _marks.Add(mark);
        }

        public BitmapSource FlushWaterMarks2BitMapSource(BitmapSource source)
        {
            var canvas = new Canvas { Width = Width, Height = Height };
            canvas.Children.Add(new Image { Source = source, Width = Width, Height = Height, Stretch = Stretch.Fill });
            foreach (var mark in _marks) canvas.Children.Add(mark);
            _marks.Clear();
            var size = new Size(Width, Height);
            canvas.Measure(size);
            canvas.Arrange(new Rect(size));
            canvas.UpdateLayout();
            var bitmap = new RenderTargetBitmap((int)(Width * Resolution / 96), (int)(Height * Resolution / 96), Resolution, Resolution, PixelFormats.Pbgra32);
            bitmap.Render(canvas);
            return bitmap;
        }

        public void FlushWaterMarks2PNGFile(BitmapSource source, string fileName)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(FlushWaterMarks2BitMapSource(source)));
            using (var stream = File.Create(fileName)) encoder.Save(stream);
        }
    }
}
