/*
 * Exposes one static routed UI command for resetting charts through command bindings.
 */
using System.Windows.Input;

namespace ORV.Controls
{
    class Chart2DCommands
    {
        public static readonly RoutedUICommand ResetCharts = new RoutedUICommand("Reset charts", "ResetCharts", typeof(Commands));
    }
}
