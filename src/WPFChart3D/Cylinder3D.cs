/*
 * Builds a closed elliptic cylinder centred on the origin. It has nRes points on the bottom rim
 * and nRes on the top rim, followed by the bottom and top centre points. SetMesh must run before
 * SetData, which reads m_nRes.
 */
namespace WPFChart3D
{
    public class Cylinder3D : Mesh3D
    {
        int m_nRes;

        public Cylinder3D(double a, double b, double h, int nRes) {
            SetMesh(nRes);
            SetData(a,b,h);
        }

        private void SetMesh(int nRes) {

            // For nRes 7 this gives 16 points and 28 triangles: each segment has two side
            // triangles and one triangle in each cap.
            int nPt = 2*nRes + 2;
            int nTri = 4*nRes;
            SetSize(nPt, nTri);

            int i;
            int ip1 = 0;
            for(i=0; i<nRes; i++) {
                // ip1 wraps to 0 on the last segment so the surface closes.
                if(i == nRes-1) ip1 = 0; else ip1 = i+1;
                SetTriangle(i*4, i, ip1, nRes+i);
                SetTriangle(i*4+1, nRes+i, ip1, nRes+ip1);
                SetTriangle(i*4+2, ip1, i, 2*nRes);
                SetTriangle(i*4+3, nRes+i, nRes+ip1, 2*nRes+1);
            }
            m_nRes = nRes;
        }

        private void SetData(double a, double b, double h) {

            double c = 2.0*(float)System.Math.PI/m_nRes;
            int i;

            for(i=0; i<m_nRes; i++) {
                double d = i * c;
                SetPoint(i, a*System.Math.Cos(d), b*System.Math.Sin(d), -h/2.0);
            }

            for(i=0; i<m_nRes; i++) {
                double d = i * c;
                SetPoint(m_nRes+i, a*System.Math.Cos(d), b*System.Math.Sin(d), h/2.0);
            }

            SetPoint(2*m_nRes, 0.0, 0.0, -h/2.0);
            SetPoint(2*m_nRes+1, 0.0, 0.0, h/2.0);

            m_xMin= -a;
            m_xMax= a;
            m_yMin= -b;
            m_yMax= b;
            m_zMin= -h/2.0;
            m_zMax= h/2.0;
        }

    }
}
