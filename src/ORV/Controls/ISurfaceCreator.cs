// What Chart3DViewModel and Chart3DControl ask of a surface maker (PlainSurfaceMaker, ScatteredSurfaceMaker).
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using WPFChart3D;

namespace ORV.Controls
{
    /// <summary>
    /// Callers build the visuals with MakeSurfaceModel and MakeWaterlevelModel, then push camera,
    /// projection and chart transform changes through UpdateCamera, UpdateProjectionMatrix and
    /// OnTransformChart.
    /// </summary>
    public interface ISurfaceCreator
    {
        IList<ModelVisual3D> MakeSurfaceModel();
        ModelVisual3D MakeWaterlevelModel(double wlRelAltitude);
        void OnTransformChart(Viewport3D vp, TransformMatrix tr);
        DataRange Range { get; set; }
        void UpdateCamera(Camera camera);
        void UpdateProjectionMatrix(TransformMatrix transform);
        List<SurfaceMaker.Vertex3D> VisiblePoints { get; }
        double WaterLevelPosition { get; }
        IEnumerable<Geometry> WireFrameSurfaceModel { get; }
    }
}
