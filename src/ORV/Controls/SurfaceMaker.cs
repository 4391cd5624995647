/*
 * Turns tabular result data into a grid of 3D vertices for a surface chart, where two chosen
 * inputs span the X and Y axes and a chosen function gives the height. The constructor calls
 * fillDataGrid, which keeps only the data rows whose other inputs equal the selector's current
 * values. Each kept row is placed in a cell by the index of its X and Y values, and all of its
 * function values are cached in funcGrid. Later changes of SelectedFunc rewrite Z from that cache
 * without rereading the data. The inherited DataRange min/max values drive the projection matrix
 * and the water-level plane, and OnTransformChart projects every vertex to screen coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using ORV.OResultData;

namespace ORV.Controls
{
    public abstract class SurfaceMaker : DataRange
    {
        /// <summary>
        /// Index into the third dimension of funcGrid, naming the function whose values become
        /// vertex heights.
        /// </summary>
        protected int _selectedFuncIndex;

        protected NoAxisInputSelector selector;
        protected IORData data;
        /// <summary>
        /// Set once at the end of fillDataGrid. It is true only when the count of matching rows
        /// equals _rows * _cols.
        /// </summary>
        protected bool isFullData; // false если не все углы имеют значения
        public bool IsFullData { get { return isFullData; } }

        /// <summary>
        /// The grid is flattened row-major through vertexIdx. A cell with no matching data row
        /// stays null.
        /// </summary>
        public Vertex3D[] m_vertices;

        protected int _selectedAxisXInput;
        protected int _selectedAxisYInput;

        /// <summary>
        /// Indexed [row, col, function]. A null entry means no data row landed in that cell.
        /// </summary>
        protected fval[,,] funcGrid; // [_[rows], _[cols], _[funcs]]

        /// <summary>
        /// The grid size comes from the count of distinct values of the X input (rows) and of the Y
        /// input (cols).
        /// </summary>
        protected int _rows;    // x
        protected int _cols;    // y

        public abstract List<Vertex3D> VisiblePoints { get; }                    // вернет только видимые точки

        /// <summary>
        /// Kept from the last MakeWaterlevelModel call so that WaterLevelPosition can use it later.
        /// </summary>
        private double _wlRelAltitude;                // высота поверхности воды

        protected List<Vertex3D> _visiblePoints;

        # region Collection
        /// <summary>
        /// Setting either axis index does not rebuild the grid, which is built only once by the
        /// constructor.
        /// </summary>
        public int SelectedAxisXInput
        {
            get
            {
                return _selectedAxisXInput;
            }
            set
            {
                this._selectedAxisXInput = value;
            }
        }
        public int SelectedAxisYInput
        {
            get
            {
                return _selectedAxisYInput;
            }
            set
            {
                this._selectedAxisYInput = value;
            }
        }
        public int SelectedFunc
        {
            get
            {
                return _selectedFuncIndex;
            }
            set
            {
                // Only a real change triggers a rebuild of all vertex heights.
                if (value != _selectedFuncIndex)
                {
                    _selectedFuncIndex = value;
                    OnSelectedFuncIndexChanged();
                }
            }
        }

        protected void OnSelectedFuncIndexChanged()
        {
            // Reading Length throws if SetDataNo has not yet created the array.
            if (m_vertices.Length <= 0)
                return;

            // The Z bounds are cleared first so that they end up covering only the new function's
            // values, which each SetZ adds back.
            resetMinMaxZ();
            for (int y = 0; y < _rows; y++)
                for (int x = 0; x < _cols; x++)
                {
                    // Cells with no data and cells with no vertex are skipped, so they keep no Z
                    // value and do not affect the bounds.
                    if (funcGrid[y, x, _selectedFuncIndex] == null || m_vertices[vertexIdx(y, x)] == null)
                        continue;
                    SetZ(y, x, funcGrid[y, x, _selectedFuncIndex].Value);
                }
        }
        #endregion

        /// <summary>
        /// Row-major flat index. For example, with _cols = 4, row 2 and col 1 give 2 * 4 + 1 = 9.
        /// </summary>
        protected int vertexIdx(int row, int col)
        {
            return row * _cols + col;
        }
        /// <summary>
        /// Never returns null. An empty cell or an out-of-range index gives a placeholder whose Row
        /// and Col are -1, so IsValid is false, and whose position is double.MinValue on every
        /// axis.
        /// </summary>
        protected Vertex3D getVertex(int row, int col)
        {
            try
            {
                Vertex3D vertex = m_vertices[vertexIdx(row, col)];
                if (vertex == null)
                {
                    vertex = new Vertex3D(-1, -1, -1);
                    vertex.position = new Point3D(double.MinValue, double.MinValue, double.MinValue);
                }
                return vertex;
            }
            catch (Exception)
            {
                return new Vertex3D(-1, -1, -1) { position = new Point3D(double.MinValue, double.MinValue, double.MinValue) };
            }
        }

        /// <summary>
        /// insert coordinates
        /// </summary>
        protected void SetPoint(int row, int col, double x, double y, double z, int _ors_row)
        {
            // Any vertex already in this cell is replaced, not merged.
            int idx = vertexIdx(row, col);

            Vertex3D v = new Vertex3D(row, col, _ors_row);
            v.position = new Point3D(x, y, z);

            m_vertices[idx] = v;
        }

        #region utils
        /// <summary>
        /// The vertex must already exist through SetPoint. The value widens the Z bounds before it
        /// is stored.
        /// </summary>
        public void SetZ(int row, int col, double z)
        {
            int idx = vertexIdx(row, col);

            updateMinMax(z, ref m_zMin, ref m_zMax);

            m_vertices[idx].position.Z = z;
        }

        public void SetColor(int row, int col, Color color)
        {
            int idx = vertexIdx(row, col);
            m_vertices[idx].color = color;
        }

        public int GetDataNo() { return m_vertices.Length; }
        /// <summary>
        /// The old array is dropped along with all vertices it held.
        /// </summary>
        public void SetDataNo(int nSize)
        {
            m_vertices = new Vertex3D[nSize];
        }

        /// <summary>
        /// The getter exposes this object as its own range. The setter hands a new range to the
        /// inherited update method.
        /// </summary>
        public DataRange Range { get { return this; } set { update(value); } }

        #endregion


        public class Vertex3D
        {
            public Color color;
            public Point texPos;
            public Point3D position;
            /// <summary>
            /// The comment below speaks of the previous and next point on a line, but this class
            /// never sets nMinI or nMaxI itself.
            /// </summary>
            public double AvgDeltaH;        // the average amount of heigh varition from neighboor

            public Vector3D normal;

            // idnex of point on line before(MinI) and after(MaxI) point
            public int nMinI;
            public int nMaxI;

            public bool selected;


            // индексы колонок для матрицы данных
            public int Row;
            /// <summary>
            /// Row and Col are grid indices, not coordinates. The placeholder that getVertex builds
            /// uses -1 for both.
            /// </summary>
            public int Col;
            // будет использоваться для отображения
            public Point3D Point2D;

            // idnex of data in ors file, 
            public int ors_row;

            // конструктор
            public Vertex3D(int row, int col, int _ors_row)
            {
                Row = row;
                Col = col;
                ors_row = _ors_row;
            }

            // для удобства
            public Point point { get { return new Point(Point2D.X, Point2D.Y); } }

            /// <summary>
            /// Only the grid indices are checked. The position and color are not.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    if (Row < 0 || Col < 0)
                        return false;

                    return true;
                }
            }
        }

        protected List<ModelVisual3D> _models = new List<ModelVisual3D>();

        protected class fval
        {
            /// <summary>
            /// A cell counts as existing only if it was given a non-NaN value in the constructor,
            /// or any value through the Value setter.
            /// </summary>
            bool exist;
            double v;

            public fval()
            {
                exist = false;
                v = double.NaN;
            }

            public fval(double val)
            {
                v = val;
                // A NaN value is kept as non-existing.
                exist = !double.IsNaN(v);
            }

            public bool IsExist { get { return exist; } }

            public double Value
            {
                get
                {
                    return v;
                }
                set
                {
                    v = value;
                    // The setter marks the cell as existing even when the value assigned is NaN.
                    exist = true;
                }
            }
        }

        /// <summary>
        /// The fields are assigned before fillDataGrid because it reads the selector, the data,
        /// both axis indices and the selected function. Since the grid is built here, it is
        /// complete before any derived constructor body runs.
        /// </summary>
        protected SurfaceMaker(NoAxisInputSelector twoAxisInputSelector, IORData orData, int selectedFunc, int x, int y)
        {
            selector = twoAxisInputSelector;
            _selectedAxisXInput = x;
            _selectedAxisYInput = y;
            data = orData;

            _selectedFuncIndex = selectedFunc;

            fillDataGrid();
        }

        /// <summary>
        /// A row is kept only if every input other than the two axis inputs equals the current
        /// value of its selector entry, as judged by Utils.Equals.
        /// </summary>
        private bool filter(int row)
        {
            for (int c = 0; c < selector.Count; ++c)
            {
                if (c != SelectedAxisXInput && c != SelectedAxisYInput)
                {
                    if (!Utils.Equals(data.Input[row, c], selector[c].CurrentValue))
                        return false;
                }
            }
            return true;
        }

        private void fillDataGrid()
        {
            int x_indx = SelectedAxisXInput;
            int y_indx = SelectedAxisYInput;

            InputInfo ii_x = selector[x_indx];
            InputInfo ii_y = selector[y_indx];

            // The cell indices come from where each value sits in the selector's value lists, so X
            // maps to the row and Y to the column.
            _rows = ii_x.Values.Count;
            _cols = ii_y.Values.Count;
            SetDataNo(_rows * _cols);

            // The bounds are reset before the loop so that only rows passing the filter set the X,
            // Y and Z ranges.
            resetMinMax();
            int funcCnt = data.FuncNames.Length;
            funcGrid = new fval[_rows, _cols, funcCnt];

            // fill data w/o funcs
            int filled_rows = 0;
            for (int row = 0; row < data.RowCount; ++row)
            {
                if (!filter(row))
                    continue;

                double x = data.Input[row, x_indx];
                double y = data.Input[row, y_indx];

                updateXYMinMax(x, y);

                // A row's position in the grid is found by value lookup, not by its order in the
                // data.
                int cx = ii_x.IndexOf(x);
                int cy = ii_y.IndexOf(y);
                // Z starts at 0 here. fillFunc then sets the height from the selected function.
                SetPoint(cx, cy, x, y, 0, row);

                fillFunc(cx, cy, row);

                filled_rows++;
            }

            isFullData = filled_rows == (_rows * _cols);
        }

        /// <summary>
        /// Both axes must be in the range [0, selector.Count) and must be different inputs.
        /// </summary>
        public bool IsValidAxisSelect
        {
            get
            {
                if (SelectedAxisXInput < 0)
                    return false;
                if (SelectedAxisYInput < 0)
                    return false;
                if (SelectedAxisXInput == SelectedAxisYInput)
                    return false;

                if (SelectedAxisXInput >= selector.Count)
                    return false;
                if (SelectedAxisYInput >= selector.Count)
                    return false;

                return true;
            }
        }

        private void fillFunc(int cx, int cy, int dataRow)
        {
            // fill for each функции value
            for (int func_idx = 0; func_idx < data.FuncNames.Length; ++func_idx)
            {
                // Every function's value is cached so that SelectedFunc can switch heights without
                // reading the data again.
                double val = data.Value[dataRow, func_idx];

                // fill current func
                if (func_idx == _selectedFuncIndex)
                    SetZ(cx, cy, val);

                funcGrid[cx, cy, func_idx] = new fval(val);
            }
        }

        #region build
        public IList<ModelVisual3D> Models
        {
            get
            {
                return _models;
            }
        }

        public void UpdateProjectionMatrix(WPFChart3D.TransformMatrix transform)
        {
            if (Models.Count > 0)
            {
                // Z is padded by a third of its range on each side. For example, zMin 0 and zMax 9
                // give the span -3 to 12.
                transform.CalculateProjectionMatrix(xMin, xMax,
                                                    yMin, yMax,
                                                    zMin - ZRange / 3.0, zMax + ZRange / 3.0, 0.25);
            }
            else
            {
                // With no models, a unit cube stands in as the range.
                transform.CalculateProjectionMatrix(0, 1,
                                                     0, 1,
                                                     0, 1, 0.25);
            }
        }

        public ModelVisual3D MakeWaterlevelModel(double wlRelAltitude)
        {
            _wlRelAltitude = wlRelAltitude;
            ModelVisual3D model = new ModelVisual3D();

            MeshGeometry3D mesh = new MeshGeometry3D();
            // The plane reaches half a range beyond each X and Y bound, so it extends past the
            // surface's footprint.
            double x_stretch = XRange / 2;
            double y_stretch = YRange / 2;
            double z_stretch = ZRange / 2;
            // The altitude maps from 0 to 1 onto zMin - ZRange/2 to zMin + 1.5 * ZRange. For
            // example, zMin 0, ZRange 10 and 0.25 give -5 + 20 * 0.25 = 0.
            double z = zMin - z_stretch + (ZRange + z_stretch * 2) * wlRelAltitude;
            mesh.Positions.Add(new Point3D(xMin - x_stretch, yMax + y_stretch, z));
            mesh.Positions.Add(new Point3D(xMax + x_stretch, yMax + y_stretch, z));
            mesh.Positions.Add(new Point3D(xMin - x_stretch, yMin - y_stretch, z));
            mesh.Positions.Add(new Point3D(xMax + x_stretch, yMin - y_stretch, z));

            Vector3D normal = new Vector3D(0, 0, 1);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);

            // Two triangles, (2,0,1) and (2,1,3), cover the four corners of the quad.
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(3);

            Material material;

            // Alpha 100 of 255 makes the plane partly transparent. The same material is used for
            // the back face so the plane shows from below too.
            material = new DiffuseMaterial(new SolidColorBrush(Color.FromArgb(100, 0, 150, 255)));
            GeometryModel3D geometry = new GeometryModel3D(mesh, material);
            geometry.Transform = new Transform3DGroup();
            geometry.BackMaterial = material;
            model.Content = geometry;
            return model;
        }

        public double WaterLevelPosition
        {
            // The stored altitude is mapped without the padding used for the drawn plane. For
            // example, zMin 0, ZRange 10 and 0.25 give 2.5.
            get { return zMin + ZRange * _wlRelAltitude; }
        }

        public void OnTransformChart(System.Windows.Controls.Viewport3D vp, WPFChart3D.TransformMatrix tr)
        {
            // Cleared before every vertex gets new screen coordinates from the current transform.
            _visiblePoints = null;

            foreach (Vertex3D v in m_vertices)
                Update2DCoords(v, vp, tr);
        }

        protected void Update2DCoords(Vertex3D v, System.Windows.Controls.Viewport3D vp, WPFChart3D.TransformMatrix tr)
        {
            // Cells with no data have no vertex and are skipped.
            if (v == null)
                return;

            // The point is reflected through Center, which gives 2 * position - Center. For
            // example, Center (1,1,1) and position (2,3,1) give (3,5,1).
            Vector3D v1 = Center - v.position;
            Point3D ptPos = v.position - v1;
            Point3D pt2 = tr.VertexToScreenPt3(ptPos, vp);
            v.Point2D = pt2;
        }
        #endregion

        #region Camera
        public void UpdateCamera(Camera camera)
        {
            // The camera is left untouched when no models exist or when it is not a
            // ProjectionCamera. Otherwise it sits at z = 10 looking straight down the negative Z
            // axis.
            if (Models.Count > 0)
            {
                ProjectionCamera cam = camera as ProjectionCamera;
                if (cam != null)
                {
                    cam.Position = new Point3D(0, 0, 10);
                    cam.LookDirection = new Vector3D(0, 0, -1);
                }
            }
        }
        #endregion
    }
}
