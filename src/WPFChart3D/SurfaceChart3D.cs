/*
 * Lets a surface chart select vertices with a screen rectangle and show the selection as colour.
 * Select projects each vertex into viewport coordinates and flags the ones that fall strictly
 * inside the rectangle. HighlightSelection then points each vertex's texture coordinate at either
 * the selection colour or the vertex's own colour. Select has to run first for the highlight to
 * match the rectangle. Both methods return at once when there are no data points.
 */
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows;
using System.IO.Ports;
using System.Windows.Media;

using ORV.Controls;

namespace WPFChart3D
{    
	internal class SurfaceChart3D : Chart3D
	{

        #region Select/Highlight
        public override void Select(ViewportRect rect, TransformMatrix matrix, Viewport3D viewport3d)
        {
            int dataNo = GetDataNo();
            if (dataNo == 0)    return;

            double xMin = rect.XMin(), 
                   xMax = rect.XMax(), 
                   yMin = rect.YMin(),
                   yMax = rect.YMax();

            for(int i=0; i<dataNo; i++)
            {
                Point pt = matrix.VertexToViewportPt(new Point3D(m_vertices[i].x, m_vertices[i].y, m_vertices[i].z), viewport3d);

                // The comparisons are strict, so a vertex exactly on an edge is not selected.
                // Every flag is overwritten, which clears the previous selection.
                if(pt.X>xMin  &&  pt.X<xMax  &&  pt.Y>yMin  &&  pt.Y<yMax)
                    m_vertices[i].selected = true;
                else	m_vertices[i].selected = false;
            }			
        }

        public override void HighlightSelection(MeshGeometry3D meshGeometry, Color selectColor)
		{
            int dataNo = GetDataNo();
            if (dataNo == 0)    return;

            // The new mapping turns a colour into the texture position that shows that colour.
            TextureMapping textureMapping = new TextureMapping();

			for(int i=0; i<dataNo; i++)
			{
                Point uv;
				if(m_vertices[i].selected)
					uv = textureMapping.GetMappingPosition(selectColor);
				else	uv = textureMapping.GetMappingPosition(m_vertices[i].color);

				int index = m_vertices[i].nMinI;   // the result of selection does not change when using nMaxI 
				meshGeometry.TextureCoordinates[index] = uv;
			}
		}
        #endregion
    }
}
