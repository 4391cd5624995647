// A pyramid over the base [-a, a] x [-b, b] at z = 0 with its apex at height h: 5 points, 6 triangles.
namespace WPFChart3D
{
    public class Pyramid3D : Mesh3D
    {
        public Pyramid3D(double a, double b, double h)
        {
            SetSize(5, 6);
            SetPoint(0, -a, -b, 0); SetPoint(1, a, -b, 0); SetPoint(2, a, b, 0); SetPoint(3, -a, b, 0);
            SetPoint(4, 0, 0, h);
            for (int i = 0; i < 4; i++) SetTriangle(i, i, (i + 1) % 4, 4);
            SetTriangle(4, 0, 2, 1); SetTriangle(5, 0, 3, 2);
            m_xMin = -a; m_xMax = a;
            m_yMin = -b; m_yMax = b;
            m_zMin = 0; m_zMax = h;
        }
    }
}
