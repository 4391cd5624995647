// A box of size w x l x h centred on (x, y, z): 8 corners, 12 triangles.
namespace WPFChart3D
{
    public class Bar3D : Mesh3D
    {
        /// <summary>
        /// Corners 0–3 lie at zMin and 4–7 at zMax. Within each group, k = 0..3 walks the rectangle
        /// (xMin,yMin), (xMax,yMin), (xMax,yMax), (xMin,yMax).
        /// </summary>
        public Bar3D(double x, double y, double z, double w, double l, double h)
        {
            m_xMin = x - w / 2; m_xMax = x + w / 2;
            m_yMin = y - l / 2; m_yMax = y + l / 2;
            m_zMin = z - h / 2; m_zMax = z + h / 2;
            SetSize(8, 12);
            for (int i = 0; i < 8; i++)
            {
                int k = i % 4;
                SetPoint(i, k == 0 || k == 3 ? m_xMin : m_xMax, k < 2 ? m_yMin : m_yMax, i < 4 ? m_zMin : m_zMax);
            }
            // Side i joins bottom edge i→j with top edge 4+i→4+j as two triangles; i = 3 gives j =
            // 0, closing the loop.
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) % 4;
                SetTriangle(i * 2, i, j, 4 + i);
                SetTriangle(i * 2 + 1, 4 + i, j, 4 + j);
            }
            // Triangles 8–9 cover the bottom face and 10–11 the top, with opposite winding.
            SetTriangle(8, 0, 2, 1); SetTriangle(9, 0, 3, 2);
            SetTriangle(10, 4, 5, 6); SetTriangle(11, 4, 6, 7);
        }
    }
}
