// A data point of a chart: position, colour, selection flag and the span of its mesh vertices.
using System.Windows.Media;

namespace WPFChart3D
{
    public class Vertex3D
    {
        public float x, y, z;
        public Color color;
        public bool selected;
        public int nMinI, nMaxI;
    }
}
