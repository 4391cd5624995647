/*
 * Converts between OxyPlot's OxyColor and WPF's Color in both directions for bindings, using the
 * OxyPlot.Wpf extension methods. A value of another type makes the cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using OxyPlot;
using Color = OxyPlot.OxyColor;
using AMColor = System.Windows.Media.Color;
using OxyPlot.Wpf;

namespace ORV.Controls
{
    class OxyColorToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((Color)value).ToColor();             
        }
    
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((AMColor)value).ToOxyColor(); 
        }
    }
}
