// Base of the 3D charts: the data points, their selection and the axes added to the meshes.
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace WPFChart3D
{
    public abstract class Chart3D
    {
        public const int SHAPE_NO = 5;

        protected Vertex3D[] m_vertices = new Vertex3D[0];

        public int GetDataNo() { return m_vertices.Length; }

        public abstract void Select(ViewportRect rect, TransformMatrix matrix, Viewport3D viewport3d);

        public abstract void HighlightSelection(MeshGeometry3D meshGeometry, Color selectColor);

        // Adds thin bars along the x, y and z edges of the data's bounding box that meet at its minimum corner.
        public void AddAxesMeshes(ArrayList meshes)
        {
            double xMin = double.MaxValue, yMin = double.MaxValue, zMin = double.MaxValue;
            double xMax = double.MinValue, yMax = double.MinValue, zMax = double.MinValue;
            foreach (Vertex3D v in m_vertices)
            {
                xMin = Math.Min(xMin, v.x); xMax = Math.Max(xMax, v.x);
                yMin = Math.Min(yMin, v.y); yMax = Math.Max(yMax, v.y);
                zMin = Math.Min(zMin, v.z); zMax = Math.Max(zMax, v.z);
            }
            double t = Math.Max(xMax - xMin, Math.Max(yMax - yMin, zMax - zMin)) * 0.01;
            if (t <= 0) t = 0.01;
            meshes.Add(new Bar3D((xMin + xMax) / 2, yMin, zMin, xMax - xMin, t, t) { m_color = Colors.Red });
            meshes.Add(new Bar3D(xMin, (yMin + yMax) / 2, zMin, t, yMax - yMin, t) { m_color = Colors.Green });
            meshes.Add(new Bar3D(xMin, yMin, (zMin + zMax) / 2, t, t, zMax - zMin) { m_color = Colors.Blue });
        }
    }
}
