/*
 * Turns each scatter point into a small 3D shape placed at the point's coordinates, and records
 * the span of vertices each shape takes so later calls can act on one point. GetMeshes must run
 * first, because it fills the nMinI and nMaxI values that HighlightSelection uses to index
 * TextureCoordinates. Select marks points whose projected centres fall inside a viewport
 * rectangle, and HighlightSelection then paints each point's vertices with either the selection
 * colour or the point's own colour.
 */
namespace WPFChart3D
{
    internal class ScatterChart3D : Chart3D
    {
        public ScatterPlotItem Get(int n)
        { return (ScatterPlotItem)m_vertices[n]; }

        public void SetVertex(int n, ScatterPlotItem value)
        { m_vertices[n] = value; }

        public System.Collections.ArrayList GetMeshes()
        {
            int nDataNo = this.GetDataNo();
            // With no data this returns null and adds no axes, so callers must handle a null list.
            if (nDataNo == 0)
            {
                return null;
            }
            System.Collections.ArrayList meshes = new System.Collections.ArrayList();
            int nVertIndex = 0;
            for (int i = 0; i < nDataNo; i++)
            {
                ScatterPlotItem item = this.Get(i);
                // A negative shape gives a negative remainder in C#, which falls through to the
                // default bar.
                int nShape = item.shape % SHAPE_NO;
                float width = item.w;
                float height = item.h;
                // nVertIndex counts the vertices of all earlier meshes, so this point's span
                // starts there. For example, a first cylinder (nRes 7, 16 vertices) spans 0..15,
                // and the next point starts at 16.
                this.m_vertices[i].nMinI = nVertIndex;
                Mesh3D mesh;
                switch (nShape)
                {
                    case 0:
                        mesh = new Bar3D(0.0, 0.0, 0.0, width, width, height);
                        break;
                    case 1:
                        mesh = new WPFChart3D.Ellipse3D(width, width, height, 7);
                        break;
                    case 2:
                        mesh = new WPFChart3D.Cylinder3D(width, width, height, 7);
                        break;
                    case 3:
                        mesh = new WPFChart3D.Cone3D(width, width, height, 7);
                        break;
                    case 4:
                        mesh = new WPFChart3D.Pyramid3D(width, width, height);
                        break;
                    default:
                        mesh = new Bar3D(0.0, 0.0, 0.0, width, width, height);
                        break;
                }
                nVertIndex += mesh.GetVertexNo();
                this.m_vertices[i].nMaxI = nVertIndex - 1;
                TransformMatrix.Transform(mesh, new System.Windows.Media.Media3D.Point3D(item.x, item.y, item.z), 0.0, 0.0);
                mesh.SetColor(item.color);
                meshes.Add(mesh);
            }
            // The axes are appended after every data mesh, so they do not shift the points' vertex
            // spans.
            AddAxesMeshes(meshes);
            return meshes;
        }

        public override void Select(ViewportRect rect, TransformMatrix matrix, System.Windows.Controls.Viewport3D viewport3d)
        {
            int nDataNo = this.GetDataNo();

            int i;

            if (nDataNo == 0)
            {
                return;
            }
            double xMin = rect.XMin();
            double xMax = rect.XMax();
            double yMin = rect.YMin();
            double yMax = rect.YMax();
            for (i = 0; i < nDataNo; i++)
            {
                ScatterPlotItem item = this.Get(i);
                System.Windows.Point point = matrix.VertexToViewportPt(new System.Windows.Media.Media3D.Point3D(item.x, item.y, item.z), viewport3d);
                // The comparisons are strict, so a point exactly on the rectangle's edge is not
                // selected. Every point's flag is rewritten, which clears any earlier selection.
                if (!(((point.X > xMin) && (point.X < xMax)) && ((point.Y > yMin) && (point.Y < yMax))))
                {
                    this.m_vertices[i].selected = false;
                }
                else
                {
                    this.m_vertices[i].selected = true;
                }
            }
        }

        public override void HighlightSelection(System.Windows.Media.Media3D.MeshGeometry3D meshGeometry, System.Windows.Media.Color selectColor)
        {
            int nDataNo = this.GetDataNo();
            if (nDataNo == 0)
            {
                return;
            }
            ORV.Controls.TextureMapping mapping = new ORV.Controls.TextureMapping();
            for (int i = 0; i < nDataNo; i++)
            {
                System.Windows.Point mappingPosition;
                // Unselected points take their own colour's texture position, so a point that is
                // deselected returns to its normal look.
                if (this.m_vertices[i].selected)
                {
                    mappingPosition = mapping.GetMappingPosition(selectColor);
                }
                else
                {
                    mappingPosition = mapping.GetMappingPosition(this.m_vertices[i].color);
                }
                int nMinI = this.m_vertices[i].nMinI;
                // nMaxI is inclusive, so this loop covers every vertex recorded for the point in
                // GetMeshes.
                for (int j = nMinI; j <= this.m_vertices[i].nMaxI; j++)
                {
                    meshGeometry.TextureCoordinates[j] = mappingPosition;
                }
            }
        }
    }
}
