/*
 * Draws a framed box around a 3D data range: six semi-transparent checkered walls as WPF 3D
 * visuals, plus a 2D overlay of box edges, tick marks, tick values and axis titles placed in
 * canvas coordinates. The constructor records twelve edges as pairs of corner indices and computes
 * eight corners from the DataRange, widening x and y by half their span and z by a 10% margin and
 * then half of the widened span. MakeAxisModel builds the walls, each textured by makeSurfaceBrush
 * with bands between the tick values chosen by getRisks. update2DAxisModel must be called after
 * each view change: it projects the corners through the given TransformMatrix, then
 * redraw2DAxisModel rebuilds the element list behind Axis2DModel, hiding edges that touch the
 * extreme-depth corners and labelling one edge per axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using WPFChart3D;
using Media3D = System.Windows.Media.Media3D;

namespace ORV.Controls
{
    /// <summary>
    /// State flows one way: the constructor fills axisPoints and axisMap, update2DAxisModel fills
    /// axisPoints2D, and everything that reads screen positions depends on that call having run at
    /// least once.
    /// </summary>
    public class AxisBox
    {
        #region 2DAxis
        /// <summary>
        /// One box edge stored as two corner indices into axisPoints and axisPoints2D; in every
        /// instance the constructor creates, the two corners differ only in the AxisType
        /// coordinate, with From at the lower value and To at the higher.
        /// </summary>
        public class Axis2D
        {
            private int _from;
            private int _to;
            private string _axisText;
            public EAxisType AxisType { get; private set; }
            public enum EAxisType
            {
                X, Y, Z
            } ;
            public Axis2D(EAxisType at, int f, int t, string aText)
            {
                AxisType = at;
                _from = f;
                _to = t;
                _axisText = aText;
                this.Brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            /// <summary>
            /// Defaults to black; it strokes the edge line in redraw2DAxisModel and colors the axis
            /// title in AddAxisLabel.
            /// </summary>
            public System.Windows.Media.SolidColorBrush Brush
            {
                get;
                set;
            }

            public int To
            {
                get { return _to; }
            }
            public int From
            {
                get { return _from; }
            }
            public string AxisText
            {
                get { return _axisText; }
            }
            /// <summary>
            /// Packs both corner indices into one number, e.g. From 4 and To 0 give 40; with
            /// indices 0 to 7 each of the twelve edges gets a distinct value.
            /// </summary>
            public override int GetHashCode()
            {
                var tenF = _from * 10;
                return tenF + _to;
            }
            /// <summary>
            /// Each corner touches three edges, so when near and far are different corners at most
            /// six of the twelve edges are hidden, and three when both indices name the same
            /// corner.
            /// </summary>
            public bool Visible(int nearindex, int farindex)
            {
                if (_from == nearindex) return false;
                if (_from == farindex) return false;
                if (_to == nearindex) return false;
                if (_to == farindex) return false;
                return true;
            }
        }
        #endregion //2daxis

        /// <summary>
        /// Box corners in data space; makeAxisPoints fills indices 0 to 7. Corners 0-3 lie at the
        /// high x and 4-7 at the low x; within each group the offset means 0 = (low y, low z), 1 =
        /// (low y, high z), 2 = (high y, high z), 3 = (high y, low z).
        /// </summary>
        private Media3D.Point3D[] axisPoints;
        /// <summary>
        /// Number of real box corners; detectNearFarAxispoints scans only this many entries of
        /// axisPoints2D.
        /// </summary>
        private int axisPointsCount = 8;
        /// <summary>
        /// Corners after projection by update2DAxisModel: X and Y are canvas coordinates, and Z is
        /// the depth value the transform returns, compared to pick near and far corners and nearest
        /// edges.
        /// </summary>
        private Media3D.Point3D[] axisPoints2D;
        private DataRange _range;
        private string _xAxisText;
        private string _yAxisText;
        private string _zAxisText;
        /// <summary>
        /// Width and height in pixels of each wall bitmap, and the pixel scale that
        /// risksToTextureCoords maps tick values onto.
        /// </summary>
        private static int TextureSize = 512;


        /// <summary>
        /// The twelve box edges, named by axis and From corner: x edges join corner i+4 to i, and
        /// the y and z edges join corners that differ only in that coordinate.
        /// </summary>
        private Axis2D x4;
        private Axis2D x5;
        private Axis2D x6;
        private Axis2D x7;
        private Axis2D y0;
        private Axis2D y1;
        private Axis2D y5;
        private Axis2D y4;
        private Axis2D z0;
        private Axis2D z4;
        private Axis2D z7;
        private Axis2D z3;

        /// <summary>
        /// Overlay elements rebuilt by redraw2DAxisModel; the list object is cleared and reused, so
        /// Axis2DModel returns the same instance every time.
        /// </summary>
        private List<System.Windows.UIElement> _Axis2DModel = new List<System.Windows.UIElement>();
        /// <summary>
        /// Set at the end of update2DAxisModel; redraw2DAxisModel computes its own pair and does
        /// not read these.
        /// </summary>
        private int _farIndex;
        private int _nearIndex;
        /// <summary>
        /// All twelve edges in a fixed order, filled by fillAxis2dMap and iterated by
        /// redraw2DAxisModel to decide visibility.
        /// </summary>
        private Axis2D[] axisMap;
        /// <summary>
        /// The edge objects must exist before makeAxisPoints runs, because fillAxis2dMap copies
        /// them into axisMap. The wall colors set here can be replaced through SurfaceColor1 and
        /// SurfaceColor2 before MakeAxisModel, which reads them when it builds the brushes.
        /// </summary>
        public AxisBox(DataRange r, string xAxisText, string yAxisText, string zAxisText)
        {
            SurfaceColor1 = System.Windows.Media.Colors.Beige;
            SurfaceColor2 = System.Windows.Media.Colors.Bisque;

            _xAxisText = xAxisText;
            _yAxisText = yAxisText;
            _zAxisText = zAxisText;
            x4 = new Axis2D(Axis2D.EAxisType.X, 4, 0, _xAxisText);
            x5 = new Axis2D(Axis2D.EAxisType.X, 5, 1, _xAxisText);
            x6 = new Axis2D(Axis2D.EAxisType.X, 6, 2, _xAxisText);
            x7 = new Axis2D(Axis2D.EAxisType.X, 7, 3, _xAxisText);
            y0 = new Axis2D(Axis2D.EAxisType.Y, 0, 3, _yAxisText);
            y1 = new Axis2D(Axis2D.EAxisType.Y, 1, 2, _yAxisText);
            y5 = new Axis2D(Axis2D.EAxisType.Y, 5, 6, _yAxisText);
            y4 = new Axis2D(Axis2D.EAxisType.Y, 4, 7, _yAxisText);
            z0 = new Axis2D(Axis2D.EAxisType.Z, 0, 1, _zAxisText);
            z4 = new Axis2D(Axis2D.EAxisType.Z, 4, 5, _zAxisText);
            z7 = new Axis2D(Axis2D.EAxisType.Z, 7, 6, _zAxisText);
            z3 = new Axis2D(Axis2D.EAxisType.Z, 3, 2, _zAxisText);
            _range = r;
            makeAxisPoints();
        }

        /// <summary>
        /// Returns the live list; after each update2DAxisModel its contents are new elements, so a
        /// host must remove the old ones and add these again. They are placed with Canvas.Left and
        /// Canvas.Top, which take effect only inside a Canvas.
        /// </summary>
        public IEnumerable<UIElement> Axis2DModel
        {
            get
            {
                return _Axis2DModel;
            }
        }
        #region Build2DAxisModel Block
        private void setAxis(int idx, Axis2D a)
        {
            axisMap[idx] = a;
        }
        /// <summary>
        /// This order is the iteration order in redraw2DAxisModel, and nearestAxis keeps the
        /// earlier edge when two midpoints have equal depth.
        /// </summary>
        private void fillAxis2dMap()
        {
            axisMap = new Axis2D[12];
            int n = 0;
            setAxis(n++, x4);
            setAxis(n++, x5);
            setAxis(n++, x6);
            setAxis(n++, x7);
            setAxis(n++, y0);
            setAxis(n++, y1);
            setAxis(n++, y5);
            setAxis(n++, y4);
            setAxis(n++, z0);
            setAxis(n++, z4);
            setAxis(n++, z7);
            setAxis(n, z3);
        }
        /// <summary>
        /// Lower z bound widened by 10% of the data z span; e.g. zMin 0 and zMax 10 give -1.
        /// </summary>
        private double zMin
        {
            get
            {
                double delta = _range.ZRange * 0.1; // 10%
                return _range.zMin - delta;
            }
        }
        /// <summary>
        /// Upper counterpart of zMin; the same range gives 11.
        /// </summary>
        private double zMax
        {
            get
            {
                double delta = _range.ZRange * 0.1; //10%
                return _range.zMax + delta;
            }
        }
        /// <summary>
        /// Span between the widened zMin and zMax, the data span plus 10% on each side, so 12 for a
        /// span of 10. buildAxisRisks uses these three for the z axis, so z ticks and texture bands
        /// cover the widened range.
        /// </summary>
        private double ZRange
        { get {

            return _range.ZRange + _range.ZRange * 0.2;
        } }

        /// <summary>
        /// Each face extends half the axis span beyond the bounds on both sides, so the box is
        /// twice the data width in x and y. Example: x 0 to 10 gives -5 to 15; z 0 to 10 first
        /// widens to -1..11, span 12, then by 6 more to -7..17.
        /// </summary>
        private void makeAxisPoints()
        {
            fillAxis2dMap();
            double xInflate = _range.XRange / 2.0;
            double yInflate = _range.YRange / 2.0;
            double zInflate = ZRange / 2.0;
            axisPoints = new Media3D.Point3D[20];
            axisPoints2D = new Media3D.Point3D[20];

            double trxMax = _range.xMax + xInflate;
            double trxMin = _range.xMin - xInflate;
            double tryMax = _range.yMax + yInflate;
            double tryMin = _range.yMin - yInflate;
            double trzMax = zMax + zInflate;
            double trzMin = zMin - zInflate;

            //Z0
            axisPoints[0] = new Media3D.Point3D(trxMax, tryMin, trzMin);
            axisPoints[1] = new Media3D.Point3D(trxMax, tryMin, trzMax);
            axisPoints[2] = new Media3D.Point3D(trxMax, tryMax, trzMax);
            axisPoints[3] = new Media3D.Point3D(trxMax, tryMax, trzMin);
            //Z4
            axisPoints[4] = new Media3D.Point3D(trxMin, tryMin, trzMin);
            axisPoints[5] = new Media3D.Point3D(trxMin, tryMin, trzMax);
            axisPoints[6] = new Media3D.Point3D(trxMin, tryMax, trzMax);
            axisPoints[7] = new Media3D.Point3D(trxMin, tryMax, trzMin);
        }
        #endregion //Build2DAxisModel

        #region Create3DAxisGeometryModel

        #region 3Daxis Build
        /// <summary>
        /// Splits the quad of four consecutive positions starting at n0 along the n0 to n0+2
        /// diagonal into two triangles; with the corner orders the callers use, this winding makes
        /// the front side of every wall face into the box.
        /// </summary>
        private void addaxisplaneTriangle(int n0, Media3D.MeshGeometry3D g)
        {
            g.TriangleIndices.Add(n0); g.TriangleIndices.Add(n0 + 2); g.TriangleIndices.Add(n0 + 1);
            g.TriangleIndices.Add(n0); g.TriangleIndices.Add(n0 + 3); g.TriangleIndices.Add(n0 + 2);
        }

        /// <summary>
        /// Adds one normal per position, so it must follow the four positions of a single quad to
        /// keep Normals aligned with Positions.
        /// </summary>
        private void addaxisPlaneNormals(Media3D.MeshGeometry3D g, Media3D.Vector3D n)
        {
            g.Normals.Add(n);
            g.Normals.Add(n);
            g.Normals.Add(n);
            g.Normals.Add(n);
        }
        #endregion // 3Daxis Build


        /// <summary>
        /// Maps tick values to pixel offsets across the texture, rounded to the nearest pixel: min
        /// 0, range 10 and ticks 0, 2.5, 5, 7.5, 10 give 0, 128, 256, 384, 512. The trailing
        /// int.MaxValue acts as a sentinel, so the band index in makeSurfaceBrush stops advancing
        /// after the last tick instead of reading past the end.
        /// </summary>
        private List<int> risksToTextureCoords(List<double> rX, double minX, double rangeX)
        {
            List<int> rv = new List<int>(rX.Count);
            for (int i = 0; i < rX.Count; i++)
            {
                double tV = rX[i];
                double dV = tV - minX;
                double len = (dV * TextureSize) / rangeX;
                rv.Add( (int)(len+0.5));
            }
            rv.Add(int.MaxValue);
            return rv;
        }
        /// <summary>
        /// Paints a square bitmap in two colors: rows are split into bands at the tick pixels of
        /// axis y and columns at those of axis x. A pixel gets SurfaceColor1 when its row band and
        /// column band have the same parity and SurfaceColor2 otherwise, which forms a
        /// checkerboard.
        /// </summary>
        public System.Windows.Media.ImageBrush makeSurfaceBrush(Axis2D.EAxisType x, Axis2D.EAxisType y)
        {
            double minX, minY;
            double rangeX, rangeY, maxX, maxY;
            var vX = buildAxisRisks(x, out minX, out maxX, out rangeX);
            var vY = buildAxisRisks(y, out minY, out maxY, out rangeY);

            var rawX = risksToTextureCoords(vX, minX, rangeX);
            var rawY = risksToTextureCoords(vY, minY, rangeY);

            System.Windows.Media.Imaging.WriteableBitmap pMap = new WriteableBitmap(TextureSize, TextureSize, 96.0, 96.0,
                System.Windows.Media.PixelFormats.Bgra32, null);
            // The back buffer may be written only between Lock and Unlock; AddDirtyRect inside the
            // lock marks the whole image as changed.
            pMap.Lock();
            unsafe
            {
                byte* img = (byte*)pMap.BackBuffer;
                int stride = pMap.BackBufferStride;
                int rX = 0;
                int rY = 0;
                bool fS = false;
                bool fT = false;
                for (int i = 0; i < TextureSize; i++)
                {
                    // Parity is read before the band index advances, so a new band shows from the
                    // row after the one where i passes the tick. The index moves at most one band
                    // per row, even if several ticks share a pixel.
                    fT = 0 != rY % 2;
                    if (i > rawY[rY])
                        rY++;
                    // The column band index restarts on every row.
                    rX = 0;
                    for (int j = 0; j < TextureSize; j++)
                    {
                        fS = 0 != rX % 2;
                        if (j > rawX[rX])
                            rX++;
                        var colorV = Colors.Black;
                        // Only pixels in the first or last row or column stay black, framing the
                        // wall. Every pixel is written in Bgra32 byte order B, G, R, A with alpha
                        // 160, so the walls are partly transparent.
                        if (i > 0 & i < TextureSize - 1 & j > 0 & j < TextureSize - 1)
                            colorV = fS == fT ? SurfaceColor1 : SurfaceColor2;

                        *(img + i * stride + j * 4) = colorV.B;
                        *(img + i * stride + j * 4 + 1) = colorV.G;
                        *(img + i * stride + j * 4 + 2) = colorV.R;
                        *(img + i * stride + j * 4 + 3) = 128 + 32;              
                    }
                }
                pMap.AddDirtyRect(new Int32Rect(0, 0, TextureSize, TextureSize));
            }
            pMap.Unlock();
            return new System.Windows.Media.ImageBrush(pMap);
        }

        /// <summary>
        /// Read by makeSurfaceBrush while the walls are built; a change after MakeAxisModel does
        /// not reach walls already built.
        /// </summary>
        public System.Windows.Media.Color SurfaceColor1 { get; set; }
        public System.Windows.Media.Color SurfaceColor2 { get; set; }

        /// <summary>
        /// Builds the six walls as separate ModelVisual3D objects, each a two-triangle quad with
        /// one flat normal and its own brush. On every wall the triangle winding and the normal
        /// both point into the box, and BackMaterial is null, so a wall renders only when seen from
        /// inside: walls on the camera's side are not drawn and the far walls show behind the data.
        /// Each call returns new visuals built from the corners computed in the constructor.
        /// </summary>
        public IList<Media3D.Visual3D> MakeAxisModel()
        {
            var rv = new List<Media3D.Visual3D>();
            // left
            var LA3 = new Media3D.ModelVisual3D();
            // Wall at high x through corners 0 to 3; u is 1 at low y and 0 at high y, and v runs
            // from 0 at low z to 1 at high z.
            var LG = new Media3D.MeshGeometry3D();

            var la3_n0 = LG.Positions.Count;
            LG.Positions.Add(axisPoints[0]);
            LG.Positions.Add(axisPoints[3]);
            LG.Positions.Add(axisPoints[2]);
            LG.Positions.Add(axisPoints[1]);

            LG.TextureCoordinates.Add(new System.Windows.Point(1, 0));
            LG.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            LG.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            LG.TextureCoordinates.Add(new System.Windows.Point(1, 1));

            addaxisplaneTriangle(la3_n0, LG);
            addaxisPlaneNormals(LG, new Media3D.Vector3D(-1, 0, 0));

            var LM = new Media3D.DiffuseMaterial(
                                      makeSurfaceBrush(Axis2D.EAxisType.Y, Axis2D.EAxisType.Z));

            var LGM = new Media3D.GeometryModel3D(LG, LM);
            // An empty Transform3DGroup acts as the identity transform.
            LGM.Transform = new Media3D.Transform3DGroup();
            LGM.BackMaterial = null;
            LA3.Content = LGM;
            LA3.Transform = new Media3D.Transform3DGroup();
            rv.Add(LA3);

            // bottom
            var BA3 = new Media3D.ModelVisual3D();
            // Wall at low y through corners 0, 1, 5 and 4, with an X-Z brush.
            var BG = new Media3D.MeshGeometry3D();

            var ba3_n0 = BG.Positions.Count;
            BG.Positions.Add(axisPoints[0]);
            BG.Positions.Add(axisPoints[1]);
            BG.Positions.Add(axisPoints[5]);
            BG.Positions.Add(axisPoints[4]);

            BG.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            BG.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            BG.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            BG.TextureCoordinates.Add(new System.Windows.Point(1, 0));


            addaxisplaneTriangle(ba3_n0, BG);
            addaxisPlaneNormals(BG, new Media3D.Vector3D(0, 1, 0));

            var BM = new Media3D.DiffuseMaterial(
                              makeSurfaceBrush(Axis2D.EAxisType.X, Axis2D.EAxisType.Z));

            var BGM = new Media3D.GeometryModel3D(BG, BM);
            BGM.Transform = new Media3D.Transform3DGroup();
            BGM.BackMaterial = null;
            BA3.Content = BGM;
            BA3.Transform = new Media3D.Transform3DGroup();
            rv.Add(BA3);

            // right
            var RA3 = new Media3D.ModelVisual3D();
            // Wall at low x through corners 4 to 7, the counterpart of the high-x wall with the
            // same Y-Z brush.
            var RG = new Media3D.MeshGeometry3D();

            var ra3_n0 = RG.Positions.Count;
            RG.Positions.Add(axisPoints[4]);
            RG.Positions.Add(axisPoints[5]);
            RG.Positions.Add(axisPoints[6]);
            RG.Positions.Add(axisPoints[7]);

            RG.TextureCoordinates.Add(new System.Windows.Point(1, 0));
            RG.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            RG.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            RG.TextureCoordinates.Add(new System.Windows.Point(0, 0));

            addaxisplaneTriangle(ra3_n0, RG);
            addaxisPlaneNormals(RG, new Media3D.Vector3D(1,0, 0));

            var RM = new Media3D.DiffuseMaterial(
                              makeSurfaceBrush(Axis2D.EAxisType.Y, Axis2D.EAxisType.Z));

            var RGM = new Media3D.GeometryModel3D(RG, RM);
            RGM.Transform = new Media3D.Transform3DGroup();
            RGM.BackMaterial = null;
            RA3.Content = RGM;
            RA3.Transform = new Media3D.Transform3DGroup();
            rv.Add(RA3);

            // top
            var TA3 = new Media3D.ModelVisual3D();
            // Wall at high y with an X-Z brush; its normal points down the y axis.
            var TG = new Media3D.MeshGeometry3D();

            var ta3_n0 = TG.Positions.Count;
            TG.Positions.Add(axisPoints[7]);
            TG.Positions.Add(axisPoints[6]);
            TG.Positions.Add(axisPoints[2]);
            TG.Positions.Add(axisPoints[3]);

            TG.TextureCoordinates.Add(new System.Windows.Point(1, 0));
            TG.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            TG.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            TG.TextureCoordinates.Add(new System.Windows.Point(0, 0));

            addaxisplaneTriangle(ta3_n0, TG);
            addaxisPlaneNormals(TG, new Media3D.Vector3D(0, -1, 0));

            var TM = new Media3D.DiffuseMaterial(
                              makeSurfaceBrush(Axis2D.EAxisType.X, Axis2D.EAxisType.Z));

            var TGM = new Media3D.GeometryModel3D(TG, TM);
            TGM.Transform = new Media3D.Transform3DGroup();
            TGM.BackMaterial = null;
            TA3.Content = TGM;
            TA3.Transform = new Media3D.Transform3DGroup();

            rv.Add(TA3);
            // front
            var FA3 = new Media3D.ModelVisual3D();
            // Wall at high z with an X-Y brush; its normal points toward lower z.
            var FG = new Media3D.MeshGeometry3D();
            var fa3_n0 = FG.Positions.Count;
            FG.Positions.Add(axisPoints[2]);
            FG.Positions.Add(axisPoints[6]);
            FG.Positions.Add(axisPoints[5]);
            FG.Positions.Add(axisPoints[1]);

            FG.TextureCoordinates.Add(new System.Windows.Point(1, 0));
            FG.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            FG.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            FG.TextureCoordinates.Add(new System.Windows.Point(1, 1));

             addaxisplaneTriangle(fa3_n0, FG);
            addaxisPlaneNormals(FG, new Media3D.Vector3D(0,0,-1));

            var FM = new Media3D.DiffuseMaterial(
                              makeSurfaceBrush(Axis2D.EAxisType.X, Axis2D.EAxisType.Y));

            var FGM = new Media3D.GeometryModel3D(FG, FM);
            FGM.Transform = new Media3D.Transform3DGroup();
            FGM.BackMaterial = null;
            FA3.Content = FGM;
            FA3.Transform = new Media3D.Transform3DGroup();

            rv.Add(FA3);
            // back
            var BA3_ = new Media3D.ModelVisual3D();
            // Wall at low z; the trailing underscores keep these names apart from the low-y wall's
            // BA3, BG and BM.
            var BG_ = new Media3D.MeshGeometry3D();
            var ba3__n0 = BG_.Positions.Count;

            BG_.Positions.Add(axisPoints[0]);
            BG_.Positions.Add(axisPoints[4]);
            BG_.Positions.Add(axisPoints[7]);
            BG_.Positions.Add(axisPoints[3]);

            BG_.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            BG_.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            BG_.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            BG_.TextureCoordinates.Add(new System.Windows.Point(1, 0));

            addaxisplaneTriangle(ba3__n0, BG_);
            addaxisPlaneNormals(BG_, new Media3D.Vector3D(0, 0, 1));

            var BM_ = new Media3D.DiffuseMaterial(
                              makeSurfaceBrush(Axis2D.EAxisType.X, Axis2D.EAxisType.Y));

            var BGM_ = new Media3D.GeometryModel3D(BG_, BM_);
            BGM_.Transform = new Media3D.Transform3DGroup();
            BGM_.BackMaterial = null;
            BA3_.Content = BGM_;
            BA3_.Transform = new Media3D.Transform3DGroup();

            rv.Add(BA3_);
            return rv;
        }
        #endregion  // Create3Daxis

        #region Update2DAxis
        /// <summary>
        /// Projects every axisPoints entry into canvas space through tr, then rebuilds the overlay
        /// from those projections. The projection must come first, because redraw2DAxisModel and
        /// AddAxisLabel read axisPoints2D. The near and far indices are stored last, so they
        /// describe the same projection the overlay used.
        /// </summary>
        public void update2DAxisModel( System.Windows.Controls.Viewport3D vp, TransformMatrix tr)
        {
            for (int i = 0; i < axisPoints.Length; i++)
            {
                axisPoints2D[i] = tr.VertexToScreenPt3(axisPoints[i], vp);
            }
            redraw2DAxisModel(vp);
             detectNearFarAxispoints(out _nearIndex, out _farIndex);
        }
        /// <summary>
        /// The largest projected Z counts as near and the smallest as far; on ties the earlier
        /// corner index is kept, and if all depths are equal both results are 0.
        /// </summary>
        private void detectNearFarAxispoints(out int nearindex, out int farindex)
        {
            nearindex = 0;
            farindex = 0;
            Media3D.Point3D nearV = axisPoints2D[0];
            Media3D.Point3D farV = axisPoints2D[0];
            for (int i = 1; i < axisPointsCount; i++)
            {
                Media3D.Point3D testV = axisPoints2D[i];
                if (nearV.Z < testV.Z)
                {
                    nearV = testV;
                    nearindex = i;
                }
                if (farV.Z > testV.Z)
                {
                    farV = testV;
                    farindex = i;
                }
            }
        }
        /// <summary>
        /// Midpoint of the projected edge, Z included, so nearestAxis can compare edges by average
        /// depth and AddAxisLabel can anchor the title.
        /// </summary>
        private Media3D.Point3D GetCenter2D(Axis2D ax)
        {
            Media3D.Point3D fromPoint = axisPoints2D[ax.From];
            Media3D.Point3D toPoint = axisPoints2D[ax.To];
            return new  Media3D.Point3D( (fromPoint.X + toPoint.X)/2, (fromPoint.Y + toPoint.Y)/2, (fromPoint.Z + toPoint.Z)/2 );
        }
        /// <summary>
        /// Of two edges on the same axis, keeps the one whose projected midpoint has the larger Z,
        /// the same direction detectNearFarAxispoints treats as near. Null means there is no
        /// candidate yet, and equal depths keep the current one.
        /// </summary>
        private Axis2D nearestAxis(Axis2D nearest, Axis2D other)
        {
            if (nearest == null) return other;
            var c1 = GetCenter2D(other);
            var c2 = GetCenter2D(nearest);
            if (c1.Z > c2.Z)
                return other;
            return nearest;
        }
        /// <summary>
        /// Counts the decimal places needed to show a value below 1: the order of magnitude plus
        /// one. For example 0.003 has log10 -2.52, floor -3, so 4, and 0.5 gives 2. Values of 1 or
        /// more, and 0 (treated as 1), give 0. The caller passes the absolute value, because log10
        /// of a negative number is NaN.
        /// </summary>
        private static int GetDigits(double dVal)
        {
            double absV = Math.Log10(dVal == 0 ? 1.0 : dVal);
            int k = 0;
            if (absV >= 0.0)
                k = (int)Math.Ceiling(absV);
            else k = (int)Math.Floor(absV);
            k = Math.Abs(k);
            if (k < MaxTenOrder && absV < 0)
                return k + 1;
            return 0;
        }
        /// <summary>
        /// Exponents of magnitude 20 or more fall outside the lookup in GetTenPower.
        /// </summary>
        private static int MaxTenOrder = 20;
        /// <summary>
        /// Powers of ten indexed by the exponent's magnitude, looked up by GetTenPower.
        /// </summary>
        private static double[] gNegativeTenPowers = new double[] {1, 0.1, 0.01, 0.001, 0.0001, 0.00001, 0.000001, 0.0000001, 0.00000001, 0.000000001,
                                                                 0.0000000001, 0.00000000001, 0.000000000001, 0.0000000000001, 0.00000000000001, 0.000000000000001,
                                                                 0.0000000000000001, 0.00000000000000001, 0.000000000000000001, 0.0000000000000000001, 0.00000000000000000001 };
        private static double[] gPositiveTenPowers = new double[] {1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000,
                                                                 10000000000, 100000000000, 1000000000000, 10000000000000, 100000000000000, 1000000000000000,
                                                                 10000000000000000, 100000000000000000, 1000000000000000000, 10000000000000000000, 100000000000000000000.0 };
        private static double gZero = 0;
        /// <summary>
        /// Exact table value for exponents from -19 to 19, e.g. 2 gives 100 and -3 gives 0.001; any
        /// exponent beyond that returns gZero.
        /// </summary>
        private static double GetTenPower(int exponent)
        {
            var absV = Math.Abs(exponent);
            if (absV < MaxTenOrder)
            {
                if (exponent >= 0)
                    return gPositiveTenPowers[absV];
                else return gNegativeTenPowers[absV];
            }
            return gZero;
        }

        /// <summary>
        /// Chooses tick values in [minV, maxV]. The step starts at the power of ten at or below the
        /// span, the search interval is widened outward to step multiples, and the step is halved
        /// until that interval holds at least five steps. Example: 0..10 gives step 10 and interval
        /// -10..10, halved to 5 and then 2.5, so the ticks are 0, 2.5, 5, 7.5 and 10. Equal bounds
        /// return that one value; a non-positive span uses step 1.
        /// </summary>
        private List<double> getRisks(double minV, double maxV, double rV)
        {
            List<double> rv = new List<double>();
            if (minV == maxV)
            {
                rv.Add(minV);
                return rv;
            }
            double base100_10;
            if (rV > 0)
                base100_10 = GetTenPower((int)Math.Floor(Math.Log10(rV)));
            else base100_10 = 1;
            double x1 = (Math.Floor(minV / base100_10)) * base100_10;      // make left point minimal one < minV

            // The counter throws once 10000 subtractions have not moved x1 below minV, which can
            // happen when the step is too small to change x1 at double precision.
            int numIter = 0;
            while (x1 >= minV)                      // makes left pointer smaller even for negative minimal value
            {
                x1 = x1 - base100_10;
                if (++numIter > 10000) throw new Exception("Live Lock");
            }
            double x2 = (Math.Ceiling(maxV / base100_10)) * base100_10;    // make right point maximal one >= maxV
            while (x1 >= x2)                                           // this can happen when on rounding the x2  minimal value is same as x1 minimal
                x2 = x2 + base100_10;
            // Halving gives steps such as 10, 5, 2.5, 1.25; x1 and x2 stay fixed, so the number of
            // steps between them doubles each time.
            while (true)
            {
                if ((x2 - x1) / base100_10 < 5)  // we must have at least 5 risks -> then we divide the base100 by two and make risk
                    base100_10 = base100_10 / 2;
                else break;
            }
            // Walks from x1 in steps and keeps only values inside [minV, maxV]; each kept value is
            // snapped to the nearest multiple of the step, which removes error built up by
            // repeated addition.
            double dSave = x1;
            for (; dSave <= maxV; )
            {
                if (dSave >= minV)
                {
                    var nDV = Math.Round(dSave / base100_10) * base100_10;
                    rv.Add(nDV);
                }
                dSave += base100_10;
            }
            return rv;
        }
        /// <summary>
        /// Supplies one axis's value range together with its ticks, so callers can map a tick to a
        /// position. X and Y use the raw data range, while Z uses the widened zMin, zMax and
        /// ZRange.
        /// </summary>
        private List<double> buildAxisRisks(Axis2D.EAxisType _type, out double minV, out double  maxV, out double  rV)
        {
            
            switch (_type)
            {
                case Axis2D.EAxisType.X:
                    minV = _range.xMin;
                    maxV = _range.xMax;
                    rV = _range.XRange;
                    break;
                case Axis2D.EAxisType.Y:
                    minV = _range.yMin;
                    maxV = _range.yMax;
                    rV = _range.YRange;
                    break;
                case Axis2D.EAxisType.Z:
                    minV = zMin;
                    maxV = zMax;
                    rV = ZRange;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("_type");
                    
            }
            return getRisks(minV, maxV, rV);
            
        }
        /// <summary>
        /// Adds ticks, tick values and the axis title for one edge in canvas coordinates. A tick
        /// sits at the fraction (value - min) / range of the projected edge length, measured from
        /// the From end. Everything is placed on the side of the edge facing away from the viewport
        /// centre, so labels fall outside the box outline.
        /// </summary>
        private void AddAxisLabel(Axis2D x, System.Windows.Controls.Viewport3D vp)
        {
            if (x != null)
            {
                Media3D.Point3D fromPoint = axisPoints2D[x.From];
                Media3D.Point3D toPoint = axisPoints2D[x.To];
                var center = GetCenter2D(x);
                System.Windows.Point start = new System.Windows.Point(fromPoint.X, fromPoint.Y);
                System.Windows.Point end = new System.Windows.Point(toPoint.X, toPoint.Y);
                System.Windows.Point endOfArrow = new System.Windows.Point(center.X, center.Y);
                var axisV = end - start;
                // A projection of zero length has no direction to normalise, so nothing is drawn
                // for this edge.
                if (axisV.X == 0 && axisV.Y == 0) return;  
                var axisLength = axisV.Length;
                axisV.Normalize();
                // Unit vector perpendicular to the edge on screen, the edge direction turned by 90
                // degrees; it is scaled to 4 px for the tick length and 5 px for the tick value
                // offset.
                var axisNV = new System.Windows.Vector(axisV.Y, -axisV.X);

                var axisNV2 = axisNV * 5;
                axisNV = axisNV * 4;
                
                var screenC = new System.Windows.Point(vp.ActualWidth / 2, vp.ActualHeight / 2);
   

              
                // press the risks

                List<double> Xrisks;
                double minX, maxX, rangeX;
                Xrisks = buildAxisRisks(x.AxisType, out minX, out maxX, out rangeX);

                // Dot product of the midpoint-to-centre offset with the normal. A non-negative
                // value means the normal points toward the viewport centre, so ticks go along the
                // negative normal; otherwise they go along the positive one.
                var dstV = screenC - endOfArrow;
                double dst_axis = dstV * axisNV;

                for (int i = 0; i < Xrisks.Count; i++)
                {
                    var riskV = Xrisks[i];

                    var dV = riskV - minX;
                    // Example: on an edge 200 px long with min 0 and range 10, tick 2.5 lands 50
                    // px from the From end.
                    var tV = axisLength * dV / rangeX;
                    var t = start + axisV * tV;
                    System.Windows.Point LS0, LS1;
                    if (dst_axis >= 0)
                    {
                        LS0 = t - axisNV;
                        LS1 = t - axisNV2;
                    }
                    else
                    {
                        LS0 = t + axisNV;
                        LS1 = t + axisNV2;
                    }
                    System.Windows.Shapes.Line lV = new System.Windows.Shapes.Line();
                    lV.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    lV.StrokeThickness = 1;
                    lV.X1 = t.X;
                    lV.Y1 = t.Y;
                    lV.X2 = LS0.X;
                    lV.Y2 = LS0.Y;
                    lV.ClipToBounds = true;
                    _Axis2DModel.Add(lV);


                    // GetDigits needs a non-negative input, so the sign is removed and then
                    // restored. Rounding to digits+1 places sets the text length: 0.003 keeps 5
                    // places, and any value of 1 or more keeps 1. ToString formats with the
                    // current culture.
                    double dSign = 1;
                    if (riskV < 0)
                    {
                        dSign = -1;
                        riskV = -riskV;
                    }
                    int digits = GetDigits(riskV);
                    if (dSign < 0)
                        riskV = -riskV;
                    var rVR = Math.Round(riskV, digits+1);

                    var tVS = rVR.ToString();
                    
                    System.Windows.Controls.Label vL = new System.Windows.Controls.Label();
                    vL.Content = tVS;
                    vL.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(170, 255,255,255));
                    // Measuring with unlimited size gives the label's natural DesiredSize before
                    // it belongs to any panel; that size is needed to move the label clear of the
                    // tick.
                    vL.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    vL.ClipToBounds = true;
                    var size = vL.DesiredSize.Width;
                    var hSize = vL.DesiredSize.Height;
                    // If the label starts left of the tick end and would reach across it, it moves
                    // left by its full width so it ends before the tick; the vertical check does
                    // the same with its height.
                    if (LS1.X < LS0.X && LS1.X + size > LS0.X)
                        LS1.X = LS1.X - size;
                    if (LS1.Y < LS0.Y && LS1.Y + hSize > LS0.Y)
                        LS1.Y = LS1.Y - hSize;
                    // Labels that would start at a negative canvas coordinate are skipped, though
                    // the tick line for that value has already been added.
                    if (LS1.X < 0 || LS1.Y < 0) continue;
                    vL.SetValue(System.Windows.Controls.Canvas.LeftProperty, LS1.X);
                    vL.SetValue(System.Windows.Controls.Canvas.TopProperty, LS1.Y);
                    // When From is at least as deep as To, values nearer the From end get a higher
                    // ZIndex, so overlapping labels there draw on top; otherwise ZIndex keeps its
                    // default.
                    if (fromPoint.Z >= toPoint.Z)
                    {
                        System.Windows.Controls.Panel.SetZIndex(vL, Xrisks.Count - i);
                    }
                    _Axis2DModel.Add(vL);
                }
                // xlabel
                {
                    System.Windows.Controls.Label xAxisL = new System.Windows.Controls.Label();
                    xAxisL.Content = x.AxisText;
                    xAxisL.Foreground = x.Brush;
                    xAxisL.ClipToBounds = true;
                    xAxisL.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    var w_x = xAxisL.DesiredSize.Width;
                    var h_x = xAxisL.DesiredSize.Height;
                    // The title sits 7 px from the edge midpoint on the same outward side as the
                    // ticks. It is shifted by its width or height when it lies left of or above
                    // the midpoint, so it grows away from the edge.
                    var fS = axisNV * 7;
                    System.Windows.Point AX;
                    if (dst_axis >= 0)
                        AX = endOfArrow - fS;
                    else AX = endOfArrow + fS;

                    if (AX.X < endOfArrow.X)
                        AX.X -= w_x;
                    if (AX.Y < endOfArrow.Y)
                        AX.Y -= h_x;
                    // A title that would start past the canvas's left or top edge is dropped by
                    // returning; the ticks and values for this edge stay.
                    if (AX.X < 0 || AX.Y < 0) return;
                    xAxisL.SetValue(System.Windows.Controls.Canvas.LeftProperty, AX.X);
                    xAxisL.SetValue(System.Windows.Controls.Canvas.TopProperty, AX.Y);
                    _Axis2DModel.Add(xAxisL);
                }
            }
        }

        /// <summary>
        /// Rebuilds the overlay from the current projection. It hides edges that touch the near or
        /// far corner, draws each remaining edge as a 0.5 px line in its brush, and for each axis
        /// keeps the shown edge whose midpoint has the largest projected Z to carry ticks and
        /// title. Each corner touches one edge of each axis, so at most two of an axis's four edges
        /// are hidden and every axis keeps a labelled edge.
        /// </summary>
        private void redraw2DAxisModel(System.Windows.Controls.Viewport3D vp)
        {
            // Clearing first drops the previous projection's elements from the list; a host still
            // showing them must remove them itself.
            _Axis2DModel.Clear();

            int nearindex;
            int farindex;

            detectNearFarAxispoints(out nearindex, out farindex);

            var axisToShow = new List<Axis2D>();
            foreach(var item in axisMap)
            {
                if (item.Visible(nearindex, farindex))
                    axisToShow.Add(item);
            }

            Axis2D xAxis = null;
            Axis2D yAxis = null;
            Axis2D zAxis = null;
            foreach (var x in axisToShow)
            {
                System.Windows.Shapes.Line lV = new System.Windows.Shapes.Line();
                lV.Stroke = x.Brush;
                lV.StrokeThickness = 0.5;
                Media3D.Point3D fromPoint = axisPoints2D[x.From];
                Media3D.Point3D toPoint = axisPoints2D[x.To];
                switch (x.AxisType)
                { 
                    case Axis2D.EAxisType.X:
                        xAxis = nearestAxis(xAxis, x);
                        break;
                    case Axis2D.EAxisType.Y:
                        yAxis = nearestAxis(yAxis, x);
                        break;
                    case Axis2D.EAxisType.Z:
                        zAxis = nearestAxis(zAxis, x);
                        break;
                }
                lV.ClipToBounds = true;
                lV.X1 = fromPoint.X;
                lV.Y1 = fromPoint.Y;
                lV.X2 = toPoint.X;
                lV.Y2 = toPoint.Y;

                _Axis2DModel.Add(lV);
             
            }
            AddAxisLabel(xAxis, vp);
            AddAxisLabel(yAxis, vp);
            AddAxisLabel(zAxis, vp);
        }
        #endregion // Update2DAxisModel
    }
}
