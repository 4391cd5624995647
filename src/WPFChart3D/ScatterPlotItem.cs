/*
 * A Vertex3D with two added floats, w and h, and an integer shape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace WPFChart3D
{
    class ScatterPlotItem : Vertex3D
    {
        public float w;
        public float h;
        public int shape;
    }
}
