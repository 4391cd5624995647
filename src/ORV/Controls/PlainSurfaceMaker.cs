/*
 * Builds a WPF 3D surface from the base class's grid of Vertex3D values. MakeSurfaceModel returns
 * null unless a function and valid axes are selected. Otherwise makeGeometry averages per-vertex
 * normals, optionally computes each vertex's mean height difference to its neighbours, writes
 * positions, texture coordinates and normals for every non-null vertex, then splits each cell with
 * four non-null corners into two triangles. Texture coordinates come from a TextureMapping colour
 * scale, and one solid green material is used when every vertex lands on the same texture cell.
 * The nested PlainRect supplies per-cell outlines, depth and 2D containment tests used by
 * IsVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Polygon = System.Windows.Shapes.Polygon;
using Point = System.Windows.Point;

using ORV.OResultData;

namespace ORV.Controls{
    /// <summary>
    /// Grid state such as m_vertices, _rows, _cols, Center, zMin and zMax comes from SurfaceMaker.
    /// Apart from its own caches, this class writes only each vertex's normal, color and AvgDeltaH.
    /// </summary>
    class PlainSurfaceMaker: SurfaceMaker, ISurfaceCreator{

        /// <summary>
        /// Colour scale that turns a 0 to 1 value into a texture position and a colour. The same
        /// instance is handed to every PlainRect.
        /// </summary>
        TextureMapping _textureMapping;

        bool _gH=false;

        /// <summary>
        /// Changing this after construction switches which height function FillTextureCoord uses,
        /// but it does not change the gradient stops chosen in the constructor.
        /// </summary>
        public bool GradientHeightColoring {
            get { return _gH; }
            set {_gH = value ;}
        }

        /// <summary>
        /// Cells whose four corners are all non-null. The list is filled only on the first
        /// triangulation and then reused by IsVisible and ResetRectsZ.
        /// </summary>
        List<PlainRect> _rectangles = new List<PlainRect>();

        /// <summary>
        /// makeWireframe clears and refills this same instance, so a list returned earlier changes
        /// on the next call.
        /// </summary>
        List<Geometry> _wireframeModel = new List<Geometry>();

        public PlainSurfaceMaker(NoAxisInputSelector selector, IORData data, int selected_func, EColoringType coloringType,int selectedX,int selectedY)
            : base(selector, data, selected_func,selectedX,selectedY) {
            // Smoothness colouring colours by neighbour height differences instead of absolute Z,
            // and it swaps the default stops for a green, blue, red scale.
            _gH = coloringType==EColoringType.eSmootness;
            _textureMapping = new TextureMapping();
            if (_gH) {
                _textureMapping.GradientStopColors.Clear();
                _textureMapping.GradientStopColors.Add(Color.FromRgb(0, 255, 0));
                _textureMapping.GradientStopColors.Add(Color.FromRgb(0, 0, 255));
                _textureMapping.GradientStopColors.Add(Color.FromRgb(255, 0, 0));
            }
            _textureMapping.SetPseudoMapping();
        }

        private ModelVisual3D makePlain() {
            return new ModelVisual3D(){ Content=makeGeometry() };
        }

        /// <summary>
        /// Computes the unit cross product of (p2 - p0) and (p1 - p0), so swapping the two outer
        /// points flips the sign.
        /// </summary>
        private Vector3D makeNormal(Point3D[] triangle) {
            Vector3D v1 = triangle[2] - triangle[0];
            Vector3D v2 = triangle[1] - triangle[0];
            Vector3D normal = Vector3D.CrossProduct(v1, v2);
            normal.Normalize();
            return normal;
        }

        /// <summary>
        /// The average is not renormalised, so it can be shorter than unit length. With an empty
        /// list every component is 0/0, which gives NaN.
        /// </summary>
        private Vector3D avgNormal(List<Vector3D> normal) {
            Vector3D res = new Vector3D(0,0,0);
            foreach (Vector3D v in normal) {
                res += v;
            }
            res /= normal.Count;
            // A positive Z is negated so that all averaged normals point toward negative Z.
            if (res.Z>0) {
                res.Z=-res.Z;
            }
            return res;
        }

        /// <summary>
        /// Builds up to four triangles from the vertex and its left, up, right and down neighbours,
        /// one per quadrant inside the grid. They turn in the same order around the vertex, so on a
        /// flat grid their normals agree. If a lookup throws, that triangle is dropped.
        /// </summary>
        private List<Vector3D> normalsForVertex(int r,int c) {
            Point3D[] p3d=new Point3D[3];
            List<Vector3D> normals = new List<Vector3D>();
            if (r > 0 && c > 0) {
                try{
                    p3d[0] = getVertex(r, c).position;
                    p3d[1] = getVertex(r, c-1).position;
                    p3d[2] = getVertex(r-1, c).position;
                    normals.Add(makeNormal(p3d));
                }catch(Exception){
                }
            }

            if (r > 0 && c<_cols-1) {
                try{
                    p3d[0] = getVertex(r, c).position;
                    p3d[1] = getVertex(r-1, c).position;
                    p3d[2] = getVertex(r, c+1).position;
                    normals.Add(makeNormal(p3d));
                }catch(Exception){
                }
            }

            if (r<_rows-1 && c > 0) {
                try{
                    p3d[0] = getVertex(r, c).position;
                    p3d[1] = getVertex(r+1, c).position;
                    p3d[2] = getVertex(r, c-1).position;
                    normals.Add(makeNormal(p3d));
                }catch(Exception){
                }
            }

            if (r<_rows-1  && c<_cols-1) {
                try{
                    p3d[0] = getVertex(r, c).position;
                    p3d[1] = getVertex(r, c+1).position;
                    p3d[2] = getVertex(r+1, c).position;
                    normals.Add(makeNormal(p3d));
                }catch(Exception){
                }
            }
            return normals;
        }

        /// <summary>
        /// Must run before fillPositions, which copies v.normal into the mesh.
        /// </summary>
        private void fillNormals() {
            for (int i = 0; i < _rows; i++) {
                for (int j = 0; j < _cols; j++) {
                    Vertex3D v=m_vertices[vertexIdx(i,j)];
                    if(v!=null){
                        v.normal=avgNormal(normalsForVertex(i,j));
                    }
                }
            }
        }

        /// <summary>
        /// Appends position, texture coordinate and normal for each non-null vertex in array order,
        /// which keeps the three collections aligned. fillTriangleIndexes depends on that order.
        /// Returns true when any vertex maps to a different texture cell than the first one.
        /// </summary>
        private bool fillPositions(MeshGeometry3D g) {
            int iBrushIdx=-1;
            bool isBrushChanged = false;
	        foreach(Vertex3D v in m_vertices)
	        {
		        if(v!=null){
                    // The stored point is position - (Center - position), that is 2·position -
                    // Center. For example, Center (1,1,0) and position (2,1,0) give (3,1,0).
                    Vector3D pos = Center - v.position;
                    g.Positions.Add(v.position - pos);
		            
                    int iTextureIdx = FillTextureCoord(v, g);

                    // The first non-null vertex's texture index becomes the reference that all
                    // later vertices are compared against.
                    if (iBrushIdx < 0) {
                        iBrushIdx = iTextureIdx;
                    }
                    if (iBrushIdx != iTextureIdx) {
                        isBrushChanged = true;
                    }
                    g.Normals.Add(v.normal);
	            }
	        }
            return isBrushChanged;
        }

        /// <summary>
        /// Normalises Z into the zMin..zMax range. For example, zMin 2, zMax 6 and Z 3 give 0.25. A
        /// flat surface gives 0.5.
        /// </summary>
        private double getHAbsColor(Vertex3D v) {
            if (zMax == zMin) {
                return 0.5;
            }
            return (v.position.Z - zMin)/(zMax - zMin);
        }

        /// <summary>
        /// The range of AvgDeltaH over the surface, filled by UpdateSurfaceDeltaH and read by
        /// getHGrColor.
        /// </summary>
        double minDeltaH, maxDeltaH;

        /// <summary>
        /// Maps a vertex's mean neighbour height difference into 0..1. NaN or infinite values, a
        /// flat surface or a zero-width range all give the middle value 0.5.
        /// </summary>
        private double getHGrColor(Vertex3D v) {
            if(Double.IsInfinity(v.AvgDeltaH)){
                return 0.5;
            }

            if (Double.IsNaN(v.AvgDeltaH)) {
                return 0.5;
            }

            if (zMax == zMin) {
                return 0.5;
            }

            if (maxDeltaH == minDeltaH) {
                return 0.5;
            }
            // For example, min 0.1, max 0.5 and average 0.2 give 0.25.
            return (v.AvgDeltaH - minDeltaH) / (maxDeltaH - minDeltaH);
        }

        /// <summary>
        /// Returns the absolute Z difference to the cell at (r, c) when that cell is inside the
        /// grid, non-null and valid. Otherwise it returns false and leaves delta as NaN.
        /// </summary>
        bool HDiff(int r, int c, double z, out double delta) {
            delta = Double.NaN;
            if (r < 0) {
                return false;
            }

            if (c < 0) {
                return false;
            }

            if (r < _rows && c<_cols) {
                Vertex3D v = getVertex(r, c);
                if (v != null && v.IsValid) {
                    delta = v.position.Z - z; if (delta < 0) {
                        delta = -delta;
                    }
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// These sentinels make the first finite average replace both bounds.
        /// </summary>
        private void resetMinMaxH(){
            minDeltaH = Double.MaxValue;
            maxDeltaH = Double.MinValue;
        }

        /// <summary>
        /// Averages the absolute height differences to up to eight surrounding valid cells. For
        /// example, differences 1, 2 and 3 give 2. The vertex's own IsValid flag is not checked.
        /// </summary>
        private void UpdateDeltaH(Vertex3D v){
            if (v == null){
                return;
            }

            List<double> z = new List<double>();

            int r = v.Row;
            int c = v.Col;
            double myz=v.position.Z;
            double delta;

            if (HDiff(r-1, c-1, myz, out delta)) {
                z.Add(delta);
            }
            if (HDiff(r-1, c, myz, out delta)) {
                z.Add(delta);
            }
            if (HDiff(r-1, c+1, myz, out delta)) {
                z.Add(delta);
            }

            if (HDiff(r, c+1, myz, out delta)) {
                z.Add(delta);
            }

            if (HDiff(r+1, c+1, myz, out delta)) {
                z.Add(delta);
            }
            if (HDiff(r+1, c, myz, out delta)) {
                z.Add(delta);
            }
            if (HDiff(r+1, c-1, myz, out delta)) {
                z.Add(delta);
            }

            if (HDiff(r, c-1, myz, out delta)) {
                z.Add(delta);
            }

            // With no valid neighbours the average is NaN. Comparisons with NaN are false, so such
            // a vertex leaves the min/max range unchanged.
            double avg = z.Count > 0 ? z.Average() : Double.NaN;
            if (Double.IsInfinity(avg)) {
                throw new Exception("Infinity");
            }

            if (avg < minDeltaH) {
                minDeltaH = avg;
            }

            if (avg > maxDeltaH) {
                maxDeltaH = avg;
            }

            v.AvgDeltaH = avg;

        }

        /// <summary>
        /// Turns the vertex's 0..1 height value into a texture position that must lie in 0..63 on
        /// both axes, or an exception is thrown. Returns the linear cell index, or -1 for a null
        /// vertex.
        /// </summary>
        private int FillTextureCoord(Vertex3D v,MeshGeometry3D g) {
            if (v == null) {
                return -1;
            }

            double h=_gH
                    ?getHGrColor(v)
                    :getHAbsColor(v)
                    ;

            // This also stores the vertex's colour, which PlainRect.brush later reads.
            // FillTextureCoord must therefore run before any cell polygon is drawn.
            Point texturePos = _textureMapping.GetMappingPosition(h, out v.color);
            if (texturePos.X < 0) {
                throw new Exception("X<0");
            }
            if (texturePos.X > 63) {
                throw new Exception("X>63");
            }
            if (texturePos.Y < 0) {
                throw new Exception("Y<0");
            }
            if (texturePos.Y > 63) {
                throw new Exception("Y>63");
            }
            g.TextureCoordinates.Add(texturePos);
            // Row-major over 64 columns: (3, 2) gives 3 + 2·64 = 131, and fractional parts are
            // truncated after the sum.
            return (int)(texturePos.X+texturePos.Y*64);
        }

        /// <summary>
        /// The order matters. Normals are filled first, then AvgDeltaH and its range, because
        /// getHGrColor reads them inside fillPositions. Triangle indices come last, since they
        /// refer to the positions just written.
        /// </summary>
        private GeometryModel3D makeGeometry() {
            MeshGeometry3D g = new MeshGeometry3D();
            fillNormals();

            if (_gH) {
                UpdateSurfaceDeltaH();
            }

            bool isBrushChanged = fillPositions(g);
            fillTriangleIndexes(g);
            Material materiall, materialr;
            // If every vertex hit one texture cell, a plain green front and a darker green back
            // are used instead of the texture.
            if (isBrushChanged) {
                materiall = _textureMapping.Material;
                materialr = _textureMapping.BackMaterial;
            } else {
                materiall = new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(0, 255, 0)));
                materialr = new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(0, 127, 0)));
            }
            // The model gets its own empty Transform3DGroup, so transforms can be added to it
            // later.
            return new GeometryModel3D(g, materiall){ BackMaterial = materialr, Transform=new Transform3DGroup() }; ;
        }

        private void UpdateSurfaceDeltaH() {
            resetMinMaxH();
            foreach (Vertex3D v in m_vertices) {
                if (v != null) {
                    UpdateDeltaH(v); 
                }
            }
        }

        /// <summary>
        /// A vertex is hidden when any cell with a greater minimum projected Z contains its 2D
        /// point. A cell whose Z is NaN never hides anything. Before the first triangulation
        /// _rectangles is empty, so every vertex counts as visible.
        /// </summary>
        bool IsVisible(Vertex3D v) {
            foreach (PlainRect r in _rectangles) {
                double z = r.getZ();
                if ((z > v.Point2D.Z)) {
                    if (r.IsInternal(v)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clears each cell's cached depth so that the next getZ recomputes it from the current
        /// Point2D values.
        /// </summary>
        void ResetRectsZ() {
            foreach (PlainRect r in _rectangles) {
                r.resetZ();
            }
        }

        /// <summary>
        /// Built once and cached until MakeSurfaceModel resets it. It lists every non-null vertex
        /// and does no visibility test.
        /// </summary>
        void makeVisiblePoints() {
            if (_visiblePoints != null) {
                return;
            }
            _visiblePoints = new List<Vertex3D>(m_vertices.Length);
            foreach (Vertex3D v in m_vertices.Where((vert)=>{return vert!=null;})) {
                _visiblePoints.Add(v);
            }
        }

        public override List<Vertex3D> VisiblePoints {
            get {
                makeVisiblePoints();
                return _visiblePoints;
            }
        }
        /// <summary>
        /// One grid cell described by four indices into the shared vertex array. n00 is (r,c), n01
        /// is (r,c+1), n11 is (r+1,c+1) and n10 is (r+1,c), so n00, n10, n11, n01 trace its
        /// outline.
        /// </summary>
        class PlainRect{

            Vertex3D[] v;

            TextureMapping _textureMapping;

            public TextureMapping textureMapping { get { return _textureMapping; } set { _textureMapping = value; } }

            Brush _br;

            double _Z=Double.NaN;
            public PlainRect(int _n00,int _n01,int _n11, int _n10, Vertex3D[] _v) {
                n00 = _n00;
                n01 = _n01;
                n11 = _n11;
                n10 = _n10;
                v = _v;
            }

            public int n00 { get; private set; }

            public int n01 { get; private set; }

            public int n11 { get; private set; }

            public int n10 {get; private set; }

            public void resetZ() {
                _Z = Double.NaN;
            }

            /// <summary>
            /// While _Z is NaN the comparison is false, so z2 is returned; this lets getZ seed the
            /// minimum.
            /// </summary>
            private double min(double z2) {
                if (_Z < z2) {
                    return _Z;
                }
                return z2;
            }

            private Point getPoint(int idx) {
                return new Point(v[idx].Point2D.X,v[idx].Point2D.Y);
            }

            public List<Geometry> Lines {
                get {
                    List<Geometry> res = new List<Geometry>(4){
						new LineGeometry(getPoint(n00),getPoint(n10)),
						new LineGeometry(getPoint(n10),getPoint(n11)),
						new LineGeometry(getPoint(n11),getPoint(n01)),
						new LineGeometry(getPoint(n01),getPoint(n00))
			        };

                    return res;
                }
            }

            public Polyline Lines1 {
                get {
                    Polyline pl = new Polyline() { Points = { getPoint(n00), getPoint(n10), getPoint(n11), getPoint(n01), getPoint(n00) }, StrokeThickness = 0.5, Stroke = Brushes.Black };
                    return pl;
                }
            }

            /// <summary>
            /// Cached 2x2 Bgr24 bitmap, one pixel per corner colour, which ImageBrush stretches
            /// across the cell polygon. The back buffer is written between Lock and Unlock, and
            /// AddDirtyRect marks all four pixels as changed.
            /// </summary>
            unsafe Brush brush {
                get {
                    if (_br != null) {
                        return _br;
                    }
                    int TEXTURE_SIZE=2;
                    WriteableBitmap bmp = new WriteableBitmap(TEXTURE_SIZE, TEXTURE_SIZE, 96, 96, PixelFormats.Bgr24, null);
                    bmp.Lock();
                    byte* pixels = (byte*)bmp.BackBuffer;


                    int stride = bmp.BackBufferStride;
 
                    // The pixel placement follows the polygon point order: n00 at (0,0), n10 at
                    // (1,0), n11 at (1,1) and n01 at (0,1).
                    TextureMapping.SetPixel(pixels,0,0,stride , v[n00].color);
                    TextureMapping.SetPixel(pixels, 1, 0, stride , v[n10].color);
                    TextureMapping.SetPixel(pixels, 1, 1, stride, v[n11].color);
                    TextureMapping.SetPixel(pixels, 0, 1, stride, v[n01].color);

                    bmp.AddDirtyRect(new Int32Rect(0, 0, TEXTURE_SIZE, TEXTURE_SIZE));
                    bmp.Unlock();

                     _br = new ImageBrush(bmp);

                    return _br;
                }
            }

            public Polygon Polygon {
                get {
                    Polygon poly = new Polygon(){Points={ getPoint(n00),getPoint(n10),getPoint(n11), getPoint(n01)} };
                    poly.Fill =brush;
                    poly.ClipToBounds = true;
                    poly.StrokeThickness = 0.5;
                    poly.Stroke = Brushes.Black;
                    return poly;
                }

            }

            /// <summary>
            /// The cell's depth is the smallest projected Z of its four corners, cached until
            /// resetZ. If a corner lookup throws, the value reached so far is kept.
            /// </summary>
            public double getZ() {
                if (Double.IsNaN(_Z)) {
                    try {
                        _Z = v[n00].Point2D.Z;
                        _Z = min(v[n01].Point2D.Z);
                        _Z = min(v[n11].Point2D.Z);
                        _Z = min(v[n10].Point2D.Z);
                    } catch (Exception) {
                    }
                }
                return _Z;
            }

            /// <summary>
            /// Bounding box spanned by the n00 and n11 corners in 2D. The Rect constructor orders
            /// the points, so either diagonal direction works.
            /// </summary>
            public Rect rect2d {
                get {
                    try {
                        return new Rect(new Point(v[n00].Point2D.X, v[n00].Point2D.Y), new Point(v[n11].Point2D.X, v[n11].Point2D.Y));
                    } catch (Exception) {
                        return new Rect();
                    }
                }
            }

            /// <summary>
            /// Mean of the four corners. For example, (0,0), (2,0), (2,2) and (0,2) give (1,1).
            /// </summary>
            public Point Center{
                get {
                    return new Point((v[n00].Point2D.X+v[n01].Point2D.X+v[n10].Point2D.X+v[n11].Point2D.X)/4,
                                        (v[n00].Point2D.Y+v[n01].Point2D.Y+v[n10].Point2D.Y+v[n11].Point2D.Y)/4);
                }
            }

            /// <summary>
            /// True when the point lies within 90 degrees of the corner-to-centre direction. For
            /// example, corner (0,0), centre (1,1) and point (2,-1) give a dot product of 1, so
            /// true. The point (-1,-1) gives -2, so false.
            /// </summary>
            public bool isDirEqCenter(int nn,Point pt) {
                Vector c2n = Center - v[nn].point;
                Vector c2pt = pt - v[nn].point;
                double dotProduct = c2n * c2pt;
                if (dotProduct < 0) {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Accepts the point only if the direction test passes at all four corners.
            /// </summary>
            public bool IsInternal(Vertex3D vertex3D) {
                Rect r=rect2d;
                if (r.IsEmpty) {
                    return false;
                }

                Point p = vertex3D.point;

                if (!isDirEqCenter(n00, p)) {
                    return false;
                }

                if (!isDirEqCenter(n01, p)) {
                    return false;
                }

                if (!isDirEqCenter(n10, p)) {
                    return false;
                }

                if (!isDirEqCenter(n11, p)) {
                    return false;
                }
                return true;
            }

        }

        /// <summary>
        /// Each cell whose four corners are non-null becomes a PlainRect. Cells touching a null
        /// vertex are left out of the mesh.
        /// </summary>
        private void fillRectangles() {
            for(int r=0;r<_rows-1;r++){
                for(int c=0;c<_cols-1;c++){
                    int v00idx=vertexIdx(r,c);
                    int v01idx=vertexIdx(r,c+1);
                    int v11idx = vertexIdx(r + 1, c + 1);
                    int v10idx = vertexIdx(r + 1, c);

                    if (m_vertices[v00idx] != null && m_vertices[v01idx] != null && m_vertices[v10idx] != null && m_vertices[v11idx] != null) {
                        _rectangles.Add(new PlainRect(v00idx, v01idx, v11idx, v10idx, m_vertices){textureMapping=_textureMapping});
                    }
                }
            }
        }

        public IEnumerable<Geometry> WireFrameSurfaceModel {
            get {
                return makeWireframe();
            }
        }

        /// <summary>
        /// Builds 2D line segments between horizontally adjacent valid vertices, then vertically
        /// adjacent ones. It uses each vertex's projected point, not its 3D position.
        /// </summary>
        private IEnumerable<Geometry> makeWireframe() {
             _wireframeModel.Clear();
            for (int r = 0; r < _rows; r++) {
                for (int c = 1; c < _cols; c++) {
                    var v0 = getVertex(r, c - 1);
                    var v1 = getVertex(r, c);
                    if (v0 != null && v1 != null && v0.IsValid && v1.IsValid) {
                        _wireframeModel.Add(new LineGeometry(v0.point, v1.point));
                    }
                }
            }

            for (int c = 0; c < _cols; c++) {
                for (int r = 1; r < _rows; r++) {
                    var v0 = getVertex(r-1, c);
                    var v1 = getVertex(r, c);
                    if (v0 != null && v1 != null && v0.IsValid && v1.IsValid) {
                        _wireframeModel.Add(new LineGeometry(v0.point, v1.point));
                    }
                }
            }
            return _wireframeModel;
        }

        private void fillTriangleIndexes(MeshGeometry3D g) {
            if (_rectangles.Count == 0) {
                fillRectangles();
            }

            // fillPositions skips the null vertices: pos maps a grid index to its position's index
            int[] pos = new int[m_vertices.Length];
            // For example, m_vertices [a, null, b] gives pos [0, 0, 1].
            for (int i = 0, n = 0; i < pos.Length; i++) if (m_vertices[i] != null) pos[i] = n++;
            foreach (PlainRect r in _rectangles) {
                // The two triangles n00, n11, n01 and n00, n10, n11 share the n00-n11 diagonal and
                // use the same winding.
                g.TriangleIndices.Add(pos[r.n00]);
                g.TriangleIndices.Add(pos[r.n11]);
                g.TriangleIndices.Add(pos[r.n01]);

                g.TriangleIndices.Add(pos[r.n00]);
                g.TriangleIndices.Add(pos[r.n10]);
                g.TriangleIndices.Add(pos[r.n11]);
            }

        }

        /// <summary>
        /// Clears the visible-point cache and the model list first, so both invalid cases return
        /// null with the list left empty. On success it returns the shared _models list holding one
        /// visual.
        /// </summary>
        public IList<ModelVisual3D> MakeSurfaceModel() {
            _visiblePoints = null;
            _models.Clear();
            if (_selectedFuncIndex < 0) {
                return null;
            }

            if (!IsValidAxisSelect)
            {
                return null;
            }

            _models.Add(makePlain());

            return _models;
        }

        
    }
}
