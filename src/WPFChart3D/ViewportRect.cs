// A rectangle in viewport coordinates, used to select the points projected inside it.
using System.Windows;

namespace WPFChart3D
{
    public class ViewportRect
    {
        private Rect m_rect;

        public ViewportRect(Point pt1, Point pt2) { m_rect = new Rect(pt1, pt2); }

        public double XMin() { return m_rect.Left; }
        public double XMax() { return m_rect.Right; }
        public double YMin() { return m_rect.Top; }
        public double YMax() { return m_rect.Bottom; }
    }
}
