// Stand-in for LightningChart: the 3D view with its camera, walls, frame, axes, titles, legend and series lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Arction.Wpf.Charting.Annotations;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Series3D;

namespace Arction.Wpf.Charting.Views.View3D
{
    public class Camera3D
    {
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }
        public double MinimumViewDistance { get; set; }
    }

    public class WallBase
    {
        public Material3D Material { get; } = new Material3D();
        /// <summary>
        /// The colour is ignored in this stub; LightningChart sets the wall's first grid strip
        /// colour.
        /// </summary>
        public void SetGridStripColor1(Color color) { }
        public bool AutoHide { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class FrameBox
    {
        public enum FrameBoxStyle { SeparateLines }
        public FrameBoxStyle Style { get; set; }
        public System.Drawing.Color LineColor { get; set; }
    }

    public class ZoomPanOptions3D
    {
        public MouseButtonAction3D RightMouseButtonAction { get; set; }
        public double RotationSensitivity { get; set; }
    }

    public class View3D
    {
        public delegate void CameraViewChangedHandler(Camera3D newCameraViewPoint, View3D view, LightningChartUltimate chart);
        /// <summary>
        /// Never raised in this stub; LightningChart raises it when the camera is rotated or
        /// zoomed.
        /// </summary>
        public event CameraViewChangedHandler CameraViewChanged;

        private readonly WallBase[] _walls = Enumerable.Range(0, 6).Select(_ => new WallBase()).ToArray();

        public ZoomPanOptions3D ZoomPanOptions { get; } = new ZoomPanOptions3D();
        public LegendBox3D LegendBox { get; } = new LegendBox3D();
        public FrameBox FrameBox { get; } = new FrameBox();
        public Camera3D Camera { get; } = new Camera3D();
        public bool ClipContents { get; set; }
        public AxisX3D XAxisPrimary3D { get; } = new AxisX3D();
        public AxisY3D YAxisPrimary3D { get; } = new AxisY3D();
        public AxisZ3D ZAxisPrimary3D { get; } = new AxisZ3D();
        public List<SurfaceMeshSeries3D> SurfaceMeshSeries3D { get; } = new List<SurfaceMeshSeries3D>();
        public List<PointLineSeries3D> PointLineSeries3D { get; } = new List<PointLineSeries3D>();

        public WallBase[] GetWalls() => _walls;
        public Axis3DBase[] GetAxes() => new Axis3DBase[] { XAxisPrimary3D, YAxisPrimary3D, ZAxisPrimary3D };
    }
}

namespace Arction.Wpf.Charting.Annotations
{
    public class LegendBox3D { public bool Visible { get; set; } = true; }
}

namespace Arction.Wpf.Charting.Titles
{
    /// <summary>A title of the chart, an axis or a series; nothing is drawn, so the mouse is never over it.</summary>
    public class ChartTitle
    {
        public string Text { get; set; } = string.Empty;
        public bool Visible { get; set; } = true;
        public bool MouseInteraction { get; set; } = true;
        public bool IsMouseOver(int x, int y, bool useDipCoordinates) => false;
    }
}

namespace Arction.Wpf.Charting.Axes
{
    using Arction.Wpf.Charting.Titles;

    public enum AxisXLocation3D { BottomBack, BottomFront, TopFront, TopBack }
    public enum AxisYLocation3D { LeftFront, LeftBack, RightFront, RightBack }
    public enum AxisZLocation3D { LeftBottom, LeftTop, RightBottom, RightTop }

    public class GridOptions { public bool Visible { get; set; } = true; public Color Color { get; set; } }

    public class FormatValueLabelEventArgs : EventArgs
    {
        public double Value { get; }
    }

    public abstract class Axis3DBase
    {
        public delegate string FormatValueLabelHandler(object sender, FormatValueLabelEventArgs e);
        /// <summary>
        /// Never raised in this stub, so no label is ever formatted through it; LightningChart
        /// raises it so a handler can format axis labels.
        /// </summary>
        public event FormatValueLabelHandler FormatValueLabel;

        public ChartTitle Title { get; } = new ChartTitle();
        public GridOptions MajorGrid { get; } = new GridOptions();
        public GridOptions MinorGrid { get; } = new GridOptions();
        public double AxisThickness { get; set; }
        public Color AxisColor { get; set; }
        public Color LabelsColor { get; set; }
        public bool MouseDragSnapToDiv { get; set; }
        public bool MouseScaling { get; set; }
        public bool MouseScrolling { get; set; }
        public MouseOverHighlight MouseHighlight { get; set; }
        public bool MouseInteraction { get; set; } = true;
        public bool AutoFormatLabels { get; set; } = true;
        public double Minimum { get; private set; }
        public double Maximum { get; private set; } = 10;

        public void SetRange(double minimum, double maximum) { Minimum = minimum; Maximum = maximum; }
        /// <summary>
        /// Always false in this stub; LightningChart tests whether the point lies over the axis.
        /// </summary>
        public bool IsMouseOver(int x, int y, bool useDipCoordinates) => false;
    }

    public class AxisX3D : Axis3DBase { public AxisXLocation3D Location { get; set; } }
    public class AxisY3D : Axis3DBase { public AxisYLocation3D Location { get; set; } }
    public class AxisZ3D : Axis3DBase { public AxisZLocation3D Location { get; set; } }
}
