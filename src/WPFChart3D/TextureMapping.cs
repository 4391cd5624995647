// A pseudo-colour gradient texture used as a material: a value in [0, 1] maps to a texture
// position and colour along the gradient, and a colour maps back to its nearest position.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace ORV.Controls
{
    public class TextureMapping
    {
        private const int SIZE = 64;
        private readonly Color[] m_colors = new Color[SIZE];

        public List<Color> GradientStopColors { get; } = new List<Color> { Colors.Blue, Colors.Cyan, Colors.Lime, Colors.Yellow, Colors.Red };
        public Material Material { get; private set; }
        public Material BackMaterial { get; private set; }

        public TextureMapping() { SetPseudoMapping(); }

        // Builds the SIZE x SIZE texture; each column holds one colour of the gradient.
        public unsafe void SetPseudoMapping()
        {
            for (int i = 0; i < SIZE; i++) m_colors[i] = GradientColor(i / (double)(SIZE - 1));
            WriteableBitmap bmp = new WriteableBitmap(SIZE, SIZE, 96, 96, PixelFormats.Bgr24, null);
            bmp.Lock();
            byte* pixels = (byte*)bmp.BackBuffer;
            for (int y = 0; y < SIZE; y++)
                for (int x = 0; x < SIZE; x++) SetPixel(pixels, x, y, bmp.BackBufferStride, m_colors[x]);
            bmp.AddDirtyRect(new Int32Rect(0, 0, SIZE, SIZE));
            bmp.Unlock();
            // texture coordinates are pixel positions: (x, y) is the centre of pixel x, y
            ImageBrush brush = new ImageBrush(bmp) { ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(-0.5, -0.5, SIZE, SIZE) };
            Material = new DiffuseMaterial(brush);
            BackMaterial = new DiffuseMaterial(brush) { Color = Color.FromRgb(160, 160, 160) };
        }

        private Color GradientColor(double t)
        {
            int n = GradientStopColors.Count;
            if (n < 2) return n == 1 ? GradientStopColors[0] : Colors.Gray;
            double pos = t * (n - 1);
            int i = System.Math.Min((int)pos, n - 2);
            double f = pos - i;
            Color c0 = GradientStopColors[i], c1 = GradientStopColors[i + 1];
            return Color.FromRgb((byte)(c0.R + (c1.R - c0.R) * f + 0.5), (byte)(c0.G + (c1.G - c0.G) * f + 0.5), (byte)(c0.B + (c1.B - c0.B) * f + 0.5));
        }

        // Texture position and colour of value h; values outside [0, 1] (and NaN) are clamped.
        public Point GetMappingPosition(double h, out Color color)
        {
            h = h > 1 ? 1 : h > 0 ? h : 0;
            color = GradientColor(h);
            return new Point(h * (SIZE - 1), SIZE / 2);
        }

        // Texture position of the gradient colour nearest to color.
        public Point GetMappingPosition(Color color)
        {
            int best = 0, bestDist = int.MaxValue;
            for (int i = 0; i < SIZE; i++)
            {
                int dr = m_colors[i].R - color.R, dg = m_colors[i].G - color.G, db = m_colors[i].B - color.B;
                int dist = dr * dr + dg * dg + db * db;
                if (dist < bestDist) { bestDist = dist; best = i; }
            }
            return new Point(best, SIZE / 2);
        }

        // Writes color into a Bgr24 pixel buffer.
        public static unsafe void SetPixel(byte* pixels, int x, int y, int stride, Color color)
        {
            byte* p = pixels + y * stride + x * 3;
            p[0] = color.B; p[1] = color.G; p[2] = color.R;
        }
    }
}
