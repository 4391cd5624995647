// Screen metrics for drawing: the size of one device pixel in WPF units.
using System;
using System.Drawing;

namespace VisualLibrary
{
    public class DrawHelper
    {
        /// <summary>96 / screen DPI: WPF units per device pixel, e.g. 0.8 at 120 DPI.</summary>
        public double PixelSize { get; }

        public DrawHelper()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                PixelSize = 96.0 / graphics.DpiX;
        }
    }
}
