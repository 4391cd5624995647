// An ellipsoid with radii a, b, c centred on the origin: two poles and nRes-1 rings of nRes points.
using System;

namespace WPFChart3D
{
    public class Ellipse3D : Mesh3D
    {
        public Ellipse3D(double a, double b, double c, int nRes)
        {
            // Point 0 is the south pole (z = -c), points 1..nNorth-1 are the rings, and nNorth is
            // the north pole. Example: nRes = 4 gives 3 rings of 4 points, nNorth = 13, 14 points
            // and 24 triangles.
            int nRings = nRes - 1, nNorth = 1 + nRings * nRes;
            // Each pole fan has nRes triangles and each of the nRings-1 bands has 2·nRes: 2nRes +
            // 2nRes(nRes-2) = 2nRes(nRes-1).
            SetSize(nNorth + 1, 2 * nRes * (nRes - 1));
            SetPoint(0, 0, 0, -c);
            SetPoint(nNorth, 0, 0, c);
            for (int k = 0; k < nRings; k++)
            {
                // phi runs from π/nRes to π(nRes-1)/nRes, so the poles are excluded. Since z =
                // -c·cos(phi), ring 0 sits next to the south pole.
                double phi = Math.PI * (k + 1) / nRes;
                for (int i = 0; i < nRes; i++)
                {
                    double th = 2 * Math.PI * i / nRes;
                    SetPoint(1 + k * nRes + i, a * Math.Sin(phi) * Math.Cos(th), b * Math.Sin(phi) * Math.Sin(th), -c * Math.Cos(phi));
                }
            }
            int nTri = 0;
            for (int i = 0; i < nRes; i++)
            {
                // For the last i, j wraps to 0, closing each ring.
                int j = (i + 1) % nRes;
                SetTriangle(nTri++, 0, 1 + j, 1 + i);
                // The north fan uses the last ring, which starts at 1 + (nRings-1)·nRes.
                SetTriangle(nTri++, nNorth, 1 + (nRings - 1) * nRes + i, 1 + (nRings - 1) * nRes + j);
                for (int k = 0; k < nRings - 1; k++)
                {
                    // The band between ring k and ring k+1, each split into two triangles per
                    // segment.
                    int lo = 1 + k * nRes, up = lo + nRes;
                    SetTriangle(nTri++, lo + i, lo + j, up + i);
                    SetTriangle(nTri++, up + i, lo + j, up + j);
                }
            }
            m_xMin = -a; m_xMax = a;
            m_yMin = -b; m_yMax = b;
            m_zMin = -c; m_zMax = c;
        }
    }
}
