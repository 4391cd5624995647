// Stand-in for the OxyPlot.Wpf colour conversions between OxyColor and the WPF Color.
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public static class ConverterExtensions
    {
        public static OxyColor ToOxyColor(this Color color) { return OxyColor.FromArgb(color.A, color.R, color.G, color.B); }
        public static Color ToColor(this OxyColor color) { return Color.FromArgb(color.A, color.R, color.G, color.B); }
    }
}
