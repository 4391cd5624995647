/*
 * Builds a cone mesh over an elliptical base: nRes ring points, a center point at index nRes and
 * an apex at nRes+1, joined by nRes side triangles and nRes base triangles.
 */
using System;

namespace WPFChart3D
{
	/// <summary>
	/// Cone surface defined by eliptical base
	/// </summary>
	public class Cone3D : Mesh3D
	{
		/// <summary>Resolution</summary>
		private int m_nRes;

		/// <summary>Constructor</summary>
		/// <param name="a">Ellipstic base x-radius</param>
		/// <param name="b">y-radius</param>
		/// <param name="h">Cone height</param>
		/// <param name="nRes">Resolution</param>
		public Cone3D(double a, double b, double h, int nRes)
		{			
			// SetMesh must run first, since it stores m_nRes, which SetData uses for the angle
			// step and the center and apex indices.
			SetMesh(nRes);
			SetData(a,b,h);
		}

		/// <summary>Allocate memorgy and define triangles</summary>
		/// <param name="nRes">Resolution</param>
		private void SetMesh(int nRes)
		{
			int nPts = nRes + 2;
			int nTris = 2 * nRes;
			SetSize(nPts, nTris);
			for(int i=0; i<nRes-1; i++)
			{
				SetTriangle(i, i, i+1, nRes+1);
				SetTriangle(nRes+i, i+1, i, nRes);
			}
			// The closing pair wraps the ring back to point 0; with nRes = 4 they are triangle 3 =
			// (3, 0, 5) to the apex and triangle 7 = (0, 3, 4) to the center.
			SetTriangle(nRes-1, nRes-1, 0, nRes+1);
			SetTriangle(2*nRes-1, 0, nRes-1, nRes);

			m_nRes = nRes;
		}

		/// <summary>Set the point data</summary>
		/// <param name="a">x-radius</param>
		/// <param name="b">y-radius</param>
		/// <param name="h">Cone height</param>
		private void SetData(double a, double b, double h)
		{			
			double twopi = 6.283185f;
			double dTheta = twopi / m_nRes;
			
			// ellipse
			for(int i=0; i<m_nRes; i++)
			{
				double th = i*dTheta;
				SetPoint(i, a*Math.Cos(th), b*Math.Sin(th), 0.0);
			}

			// Center
			SetPoint(m_nRes, 0.0, 0.0, 0.0);

			// top
			SetPoint(m_nRes+1, 0.0, 0.0, h);

			// Bounding box
			m_xMin = -a; m_xMax = a;
			m_yMin = -b; m_yMax = b;
			m_zMin = 0; m_zMax = h;
		}
	}
}
