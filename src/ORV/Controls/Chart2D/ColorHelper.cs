// Colours along a gradient: the 2D chart colours its series from one colour to another.
using System;
using System.Linq;
using System.Windows.Media;

namespace ORV.Controls.Chart2D
{
    public static class ColorHelper
    {
        public static GradientStopCollection GetGradientStopCollection(Color[] colors)
        {
            var stops = new GradientStopCollection();
            for (int i = 0; i < colors.Length; i++)
                stops.Add(new GradientStop(colors[i], colors.Length > 1 ? (double)i / (colors.Length - 1) : 0));
            return stops;
        }

        /// <summary>The colour at offset (0..1) between the stops around it.</summary>
        public static Color GetRelativeColor(double offset, GradientStopCollection stops)
        {
            var sorted = stops.OrderBy(s => s.Offset).ToArray();
            var before = sorted.LastOrDefault(s => s.Offset <= offset) ?? sorted.First();
            var after = sorted.FirstOrDefault(s => s.Offset >= offset) ?? sorted.Last();
            if (after.Offset <= before.Offset) return before.Color;
            double t = (offset - before.Offset) / (after.Offset - before.Offset);
            Func<byte, byte, byte> mix = (from, to) => (byte)Math.Round(from + (to - from) * t);
            return Color.FromArgb(mix(before.Color.A, after.Color.A), mix(before.Color.R, after.Color.R),
                                  mix(before.Color.G, after.Color.G), mix(before.Color.B, after.Color.B));
        }
    }
}
