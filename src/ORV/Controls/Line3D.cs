/*
 * Draws a 3D line as a bar of square cross-section Width, running from From to To. The bar is
 * built along +X from the origin, rotated onto Direction and moved to From. Every property setter
 * rebuilds Content, and each private getter returns new objects on each call.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ORV.Controls
{
	class Line3D : ModelVisual3D
	{
		#region Constructors
		public Line3D()
		{
			this.From = new Point3D(0, 0, 0);
			this.To = new Point3D(0, 0, 0);
			this.Width = 0.01d;
			this.Color = Color.FromArgb(255, 0, 0, 0);

			// Content is built only after all four properties hold their final values.
			Content = _Geometry;
		}

		public Line3D(Point3D from, Point3D to, double w, Color cl)
		{
			this.From = from;
			this.To = to;
			this.Width = w;
			this.Color = cl;

			Content = _Geometry;
		}

		public Line3D(Point3D from, Point3D to)
		{
			this.From = from;
			this.To = to;
			this.Width = 0.01d;
			this.Color = Color.FromArgb(255, 0, 0, 0);

			Content = _Geometry;
		}

		public Line3D(Point3D from, Point3D to, double w)
		{
			this.From = from;
			this.To = to;
			this.Width = w;
			this.Color = Color.FromArgb(255, 0, 0, 0);

			Content = _Geometry;
		}
		#endregion

		#region Properties
		// each change rebuilds the content
		private Point3D _from, _to;
		private double _width;
		private Color _color;

		public Point3D From
		{
			get { return _from; }
			set { _from = value; Content = _Geometry; }
		}

		public Point3D To
		{
			get { return _to; }
			set { _to = value; Content = _Geometry; }
		}

		public double Width
		{
			get { return _width; }
			set { _width = value; Content = _Geometry; }
		}

		public Color Color
		{
			get { return _color; }
			set { _color = value; Content = _Geometry; }
		}
		#endregion

		#region Private Properties
		/// <summary>
		/// Each call returns a new model that uses one material on both faces. Its empty
		/// Transform3DGroup is what Chart3DControl.TransformChart fills.
		/// </summary>
		private GeometryModel3D _Geometry
		{
			get
			{
				var model = new GeometryModel3D();
				model.BackMaterial = new DiffuseMaterial(new SolidColorBrush(Color));
				model.Material = model.BackMaterial;
				model.Geometry = _Mesh;
				model.Transform = new Transform3DGroup();
				return model;
			}
		}

		private Matrix3D _TransformMatrix
		{
			get
			{
				// one rotation turns the bar, built along X, to the direction; about Y when it is -X
				var angle = Vector3D.AngleBetween(new Vector3D(1, 0, 0), Direction);
				var axis = Vector3D.CrossProduct(new Vector3D(1, 0, 0), Direction);

				var matrix = new Matrix3D();
				// The cross product is zero only when Direction lies along X, where +X needs no
				// turn and -X needs a 180° turn. Example: Direction (0,1,0) gives angle 90 and
				// axis (0,0,1).
				if (axis.Length > 0)
					matrix.Rotate(new Quaternion(axis, angle));
				else if (Direction.X < 0)
					matrix.Rotate(new Quaternion(new Vector3D(0, 1, 0), 180));

				// The translation is appended after the rotation, so the bar turns about its own
				// start and then moves to From.
				matrix.Translate(new Vector3D(From.X, From.Y, From.Z));

				return matrix;
			}
		}

		private MeshGeometry3D _Mesh
		{
			get
			{
				var mesh = new MeshGeometry3D();
				mesh.Positions = new Point3DCollection(_BarPoints);
				mesh.TriangleIndices = new Int32Collection(_TriangleIndexes);
				mesh.Normals = new Vector3DCollection(_Normals);
				return mesh;
			}
		}

		private Vector3D Vector
		{
			get { return To - From; }
		}

		public Vector3D Direction
		{
			get
			{
				var d = Vector;
				d.Normalize();
				return d;
			}
		}

		public double Length
		{
			get { return Vector.Length; }
		}

		private double HalfW
		{
			get { return Width * 0.5d; }
		}

		private Point3D[] _BarPoints
		{
			get
			{
				var bL = this.Length;
				var bW = this.HalfW;

				// Example: Width 0.01 and Length 2 give a cross-section of ±0.005 and x from 0 to
				// 2, before the transform.
				var points = new Point3D[8];

				points[0] = new Point3D(0, -bW, -bW);
				points[1] = new Point3D(0, bW, -bW);
				points[2] = new Point3D(0, bW, bW);
				points[3] = new Point3D(0, -bW, bW);

				points[4] = new Point3D(bL, -bW, -bW);
				points[5] = new Point3D(bL, bW, -bW);
				points[6] = new Point3D(bL, bW, bW);
				points[7] = new Point3D(bL, -bW, bW);

				_TransformMatrix.Transform(points);

				return points;
			}
		}

		private Vector3D[] _Normals
		{
			get
			{
				// Each corner normal points diagonally outward, so adjoining faces share normals
				// and shading runs smoothly around the bar.
				var normalList = new Vector3D[8];

				normalList[0] = new Vector3D(-1, -1, -1);
				normalList[1] = new Vector3D(-1, 1, -1);
				normalList[2] = new Vector3D(-1, 1, 1);
				normalList[3] = new Vector3D(-1, -1, 1);

				normalList[4] = new Vector3D(1, -1, -1);
				normalList[5] = new Vector3D(1, 1, -1);
				normalList[6] = new Vector3D(1, 1, 1);
				normalList[7] = new Vector3D(1, -1, 1);

				// Normalize
				for (int i = 0; i < normalList.Length; i++)
				{
					normalList[i].Normalize();
				}

				// Transforming vectors with a Matrix3D ignores its translation, so the normals are
				// only rotated.
				_TransformMatrix.Transform(normalList);

				return normalList;
			}
		}

		private int[] _TriangleIndexes
		{
			get
			{
				// Two triangles per face, in the order: x = 0 end, x = Length end, +Z side, +Y
				// side, -Z side, -Y side.
				var indexes = new int[] {
					0,1,2, 0,2,3,
					4,6,5, 4,7,6,
					3,2,6, 3,6,7,
					2,1,5, 2,5,6,
					0,5,1, 0,4,5,
					3,4,0, 3,7,4
				};
				return indexes;
			}
		}
		#endregion
	}
}
