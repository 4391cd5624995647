// Stand-in for LightningChart: 3D surface and point-line series, their data, palette, point and line styles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Arction.Wpf.Charting.Colorbands;
using Arction.Wpf.Charting.Markers;
using Arction.Wpf.Charting.Palettes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views.View3D;

namespace Arction.Wpf.Charting.Series3D
{
    /// <summary>One node of a surface grid: position, value and the caller's tag.</summary>
    public struct SurfacePoint
    {
        public double X, Y, Z, Value;
        public object Tag;
    }

    public struct SeriesPoint3D
    {
        public SeriesPoint3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X, Y, Z;
    }

    public class MouseTraceCellChangedEventArgs : EventArgs
    {
        public SurfaceSeries3DBase Series { get; }
        public int NewColumn { get; }
        public int NewRow { get; }
    }

    public abstract class SurfaceSeries3DBase : IDisposable
    {
        public delegate void MouseTraceCellChangedEventHandler(object sender, MouseTraceCellChangedEventArgs e);
        /// <summary>
        /// Never raised in this stub; LightningChart raises it as the mouse moves between surface
        /// cells.
        /// </summary>
        public event MouseTraceCellChangedEventHandler MouseTraceCellChanged;

        public object Tag { get; set; }
        public ChartTitle Title { get; } = new ChartTitle();
        public bool MouseInteraction { get; set; } = true;
        public Material3D Material { get; } = new Material3D();
        public ContourPalette ContourPalette { get; } = new ContourPalette();
        public SurfaceWireframeType3D WireframeType { get; set; }
        public ContourLineType3D ContourLineType { get; set; }
        public SurfaceFillStyle Fill { get; set; }
        public double FadeAway { get; set; }
        public double InitialValue { get; set; }

        /// <summary>The grid, [column (X), row (Z)]; resized by SizeX, SizeZ and SetSize.</summary>
        public SurfacePoint[,] Data { get; private set; } = new SurfacePoint[0, 0];
        public int SizeX { get => Data.GetLength(0); set => SetSize(value, SizeZ); }
        public int SizeZ { get => Data.GetLength(1); set => SetSize(SizeX, value); }

        public void SetSize(int sizeX, int sizeZ)
        {
            var data = new SurfacePoint[sizeX, sizeZ];
            for (int x = 0; x < Math.Min(sizeX, SizeX); x++)
                for (int z = 0; z < Math.Min(sizeZ, SizeZ); z++)
                    data[x, z] = Data[x, z];
            Data = data;
        }

        public double GetDataXValue(int column, int row) => Data[column, row].X;
        public double GetDataYValue(int column, int row) => Data[column, row].Y;
        public double GetDataZValue(int column, int row) => Data[column, row].Z;
        /// <summary>
        /// Empty in this stub; in LightningChart it makes the chart redraw after Data was changed.
        /// </summary>
        public void InvalidateData() { }
        public void Dispose() { }
    }

    public class SurfaceMeshSeries3D : SurfaceSeries3DBase
    {
        /// <summary>
        /// The view and axis bindings are ignored in this stub; in LightningChart they tie the
        /// series to that view's axes.
        /// </summary>
        public SurfaceMeshSeries3D(View3D view, Axis3DBinding xAxis, Axis3DBinding yAxis, Axis3DBinding zAxis) { }
    }

    public class PointLineSeries3D : IDisposable
    {
        public PointLineSeries3D(View3D view, Axis3DBinding xAxis, Axis3DBinding yAxis, Axis3DBinding zAxis) { }
        public object Tag { get; set; }
        public bool MouseInteraction { get; set; } = true;
        public MouseOverHighlight MouseHighlight { get; set; }
        public PointStyle3D PointStyle { get; } = new PointStyle3D();
        public Material3D Material { get; } = new Material3D();
        public bool LineVisible { get; set; } = true;
        public LineStyle LineStyle { get; } = new LineStyle();
        public SeriesPoint3D[] Points { get; private set; } = new SeriesPoint3D[0];
        /// <summary>Index of the point last under the mouse; nothing is drawn, so none (-1).</summary>
        public int LastMouseHitTestIndex { get; private set; } = -1;

        /// <summary>
        /// Appends the points, but the invalidate flag is ignored; LightningChart redraws the chart
        /// when it is true.
        /// </summary>
        public void AddPoints(SeriesPoint3D[] points, bool invalidate) { Points = Points.Concat(points).ToArray(); }
        public void Dispose() { }
    }
}

namespace Arction.Wpf.Charting.Palettes
{
    /// <summary>Colours by value: each step's colour reaches up to its MaxValue, from MinValue.</summary>
    public class ContourPalette
    {
        public ContourPalette()
        {
            Steps = new List<PaletteStep>
            {
                new PaletteStep(this, Colors.Blue, 25), new PaletteStep(this, Colors.Lime, 50),
                new PaletteStep(this, Colors.Yellow, 75), new PaletteStep(this, Colors.Red, 100)
            };
        }
        public List<PaletteStep> Steps { get; }
        public double MinValue { get; set; }
        public PaletteType Type { get; set; }
    }
}

namespace Arction.Wpf.Charting.Markers
{
    public enum PointShape3D { Sphere }

    public class PointSize3D
    {
        /// <summary>
        /// All three sizes are ignored and nothing is stored; in LightningChart they set the
        /// points' width, height and depth.
        /// </summary>
        public void SetValues(double width, double height, double depth) { }
    }

    public class PointStyle3D
    {
        public PointShape3D Shape3D { get; set; }
        public PointSize3D Size3D { get; } = new PointSize3D();
    }
}

namespace Arction.Wpf.Charting.Colorbands
{
    public enum SurfaceFillStyle { PalettedByY }
}

namespace Arction.Wpf.Charting.SeriesXY
{
    public class LineStyle { public Color Color { get; set; } public double Width { get; set; } = 1; }
}
