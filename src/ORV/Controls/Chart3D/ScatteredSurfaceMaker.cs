/*
 * Turns each non-null vertex in m_vertices into a small ellipsoid mesh in one colour, which gives
 * a 3D scatter plot. There is no wireframe: both wireframe members return empty lists.
 * MakeSurfaceModel clears the shared _models list and the cached _visiblePoints before it checks
 * the selection. It returns null when no function is selected or the axis selection is invalid.
 * VisiblePoints then rebuilds its cache lazily from the same vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ORV.Controls.Chart3D
{
	public class ScatteredSurfaceMaker : SurfaceMaker, ISurfaceCreator
	{
		/// <summary>
		/// Dot size. Each radius is divided by (11 - _figureSize), so a larger value gives bigger
		/// dots: 1 divides by 10 and 10 divides by 1.
		/// </summary>
		private int _figureSize = 0;

		private Color _color = Color.FromArgb(255, 200, 200, 0);

		public ScatteredSurfaceMaker(NoAxisInputSelector twoAxisInputSelector, OResultData.IORData orData, int selectedFunc, Color dotColor, int figureSize, int x, int y) : base(twoAxisInputSelector, orData, selectedFunc, x, y)
		{
			_color = dotColor;
			_figureSize = figureSize;
		}

		public Color Color
		{
			get { return _color; }
			set
			{
				if (_color != value) _color = value;
			}
		}

		public System.Collections.Generic.IList<ModelVisual3D> MakeSurfaceModel()
		{
			// Clearing the cache here makes VisiblePoints rebuild from m_vertices after each
			// regeneration.
			_visiblePoints = null;
			_models.Clear();
			if (_selectedFuncIndex < 0) return null;


			if (!IsValidAxisSelect) return null;

			foreach (Vertex3D vert in m_vertices)
			{
				if (vert != null)
					_models.Add(makeDot(vert));
			}
			return _models;

		}


		/// <summary>
		/// Returns an empty list rather than null, so callers can always iterate the result.
		/// </summary>
		public System.Collections.Generic.IList<ModelVisual3D> MakeWireframeModel()
		{
			return new List<ModelVisual3D>();
		}

		private ModelVisual3D makeDot(Vertex3D v)
		{
			// Example: with XRange 20 and _figureSize 6, the x radius is 20 * 0.1 / 5 = 0.4. The z
			// radius starts from half its range and is then scaled by 0.3, which flattens the dot.
			double wpfWorldXRange = XRange * 0.1;
			double wpfWorldYRange = YRange * 0.1;
			double wpfWorldZRange = ZRange * 0.5;

			var model = new ModelVisual3D();

			Double xradius = wpfWorldXRange / (11 - _figureSize);
			Double yradius = wpfWorldYRange / (11 - _figureSize);
			Double zradius = wpfWorldZRange / (11 - _figureSize);

			var ellipse = new WPFChart3D.Ellipse3D(xradius, yradius, zradius * 0.3, 7);




			// The dot is drawn at 2 * v.position - Center, so each vertex's offset from Center is
			// doubled; Center (0,0,0) and vertex (1,2,3) give (2,4,6).
			var offset = Center - v.position;

			var position = v.position - offset;
			WPFChart3D.TransformMatrix.Transform(ellipse, position);
			var mesh = new MeshGeometry3D(); ellipse.FillMeshGeometry(mesh);
			DiffuseMaterial material = new DiffuseMaterial(new SolidColorBrush(Color));
			var m_surface = new GeometryModel3D(mesh, material);


			m_surface.Transform = new Transform3DGroup();
			model.Content = m_surface;

			return model;
		}

		public override List<Vertex3D> VisiblePoints
		{
			get
			{
				if (_visiblePoints != null) return _visiblePoints;

				// Only non-null vertices are kept, and they stay in their m_vertices order.
				_visiblePoints = new List<Vertex3D>(m_vertices.Length);

				foreach (Vertex3D v in from vert in m_vertices
									   where vert != null
									   select vert)
				{
					_visiblePoints.Add(v);
				}

				return _visiblePoints;
			}
		}

		public IEnumerable<Geometry> WireFrameSurfaceModel
		{
			get { return new List<Geometry>(); }
		}
	}


}
