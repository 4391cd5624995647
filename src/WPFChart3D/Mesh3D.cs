// A triangle mesh: points, triangles, bounding box and colour; base of the chart's shapes.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace WPFChart3D
{
    public class Mesh3D
    {
        internal Point3D[] m_points;
        internal Triangle3D[] m_triangles;
        internal Color m_color;
        public double m_xMin, m_xMax, m_yMin, m_yMax, m_zMin, m_zMax;

        public void SetSize(int nPoints, int nTriangles)
        {
            m_points = new Point3D[nPoints];
            m_triangles = new Triangle3D[nTriangles];
        }

        public void SetPoint(int n, double x, double y, double z) { m_points[n] = new Point3D(x, y, z); }

        public void SetTriangle(int n, int n0, int n1, int n2) { m_triangles[n] = new Triangle3D(n0, n1, n2); }

        public int GetVertexNo() { return m_points.Length; }

        public void SetColor(Color color) { m_color = color; }

        // Appends this mesh's points and triangles to the geometry, after what it already holds.
        public void FillMeshGeometry(MeshGeometry3D geometry)
        {
            int nBase = geometry.Positions.Count;
            foreach (Point3D pt in m_points) geometry.Positions.Add(pt);
            foreach (Triangle3D tri in m_triangles)
            {
                geometry.TriangleIndices.Add(nBase + tri.n0);
                geometry.TriangleIndices.Add(nBase + tri.n1);
                geometry.TriangleIndices.Add(nBase + tri.n2);
            }
        }
    }
}
