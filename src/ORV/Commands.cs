/*
 * Defines the routed UI command Show3D, with its display text, name and owning type.
 */
using System.Windows.Input;

namespace ORV
{
    internal class Commands
    {
        public Commands() { }

        public static readonly RoutedUICommand Show3D = new RoutedUICommand
 (
         "Show int 3D Visualizer",
         "Show3D",
         typeof(Commands)
 );
    }
}
