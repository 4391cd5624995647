// Stand-in for the OxyPlot.Wpf PlotView: hosts a PlotModel and passes mouse input to its controller; it draws none of
// the plot (the model is laid out with a render context that draws nothing), RenderCanvas holds what the model puts there.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Does nothing, so a zoom drag shows no rectangle here, unlike OxyPlot's own view, which draws
    /// one over the plot while zooming.
    /// </summary>
    public class PlotView : ContentControl, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue)));
        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(nameof(Controller), typeof(IController), typeof(PlotView));

        private readonly ToolTip tracker = new ToolTip { Placement = PlacementMode.Relative };
        private IController defaultController;

        public PlotView()
        {
            Focusable = true;
            Content = RenderCanvas = new Canvas { Background = Brushes.Transparent, ClipToBounds = true };
            tracker.PlacementTarget = this;
            SizeChanged += (s, e) => InvalidatePlot(false);
        }

        public Canvas RenderCanvas { get; }
        public PlotModel Model { get { return (PlotModel)GetValue(ModelProperty); } set { SetValue(ModelProperty, value); } }
        public IController Controller { get { return (IController)GetValue(ControllerProperty); } set { SetValue(ControllerProperty, value); } }
        public PlotModel ActualModel { get { return Model; } }
        Model IView.ActualModel { get { return Model; } }
        public IController ActualController { get { return Controller ?? (defaultController ?? (defaultController = new PlotController())); } }
        public OxyRect ClientArea { get { return new OxyRect(0, 0, ActualWidth, ActualHeight); } }

        private void OnModelChanged(PlotModel oldModel)
        {
            if (oldModel != null) ((IPlotModel)oldModel).AttachPlotView(null);
            if (Model != null) ((IPlotModel)Model).AttachPlotView(this);
            InvalidatePlot(true);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            var model = (IPlotModel)ActualModel;
            if (model == null) return;
            model.Update(updateData);
            // The model is laid out at once, with a context that draws nothing, and only when the
            // view has a size; OxyPlot's own view instead renders the plot on its next arrange
            // pass.
            if (ActualWidth > 0 && ActualHeight > 0) model.Render(new NullRenderContext(), ActualWidth, ActualHeight);
        }

        public void ResetAllAxes()
        {
            ActualModel?.ResetAllAxes();
            InvalidatePlot(false);
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
            tracker.Content = trackerHitResult.Text;
            tracker.HorizontalOffset = trackerHitResult.Position.X + 10;
            tracker.VerticalOffset = trackerHitResult.Position.Y + 10;
            tracker.IsOpen = true;
        }

        public void HideTracker() { tracker.IsOpen = false; }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void HideZoomRectangle() { }
        public void SetCursorType(CursorType cursorType) { Cursor = cursorType == CursorType.Default ? null : cursorType == CursorType.Pan ? Cursors.Hand : Cursors.Cross; }
        public void SetClipboardText(string text) { Clipboard.SetText(text); }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            Focus();
            CaptureMouse();
            e.Handled = ActualController.HandleMouseDown(this, new OxyMouseDownEventArgs { ChangedButton = (OxyMouseButton)(e.ChangedButton + 1), ClickCount = e.ClickCount, Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            e.Handled = ActualController.HandleMouseMove(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            e.Handled = ActualController.HandleMouseUp(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            e.Handled = ActualController.HandleMouseWheel(this, new OxyMouseWheelEventArgs { Delta = e.Delta, Position = Position(e), ModifierKeys = Modifiers() });
        }

        private ScreenPoint Position(MouseEventArgs e)
        {
            var p = e.GetPosition(this);
            return new ScreenPoint(p.X, p.Y);
        }

        private static OxyModifierKeys Modifiers()
        {
            var m = Keyboard.Modifiers;
            return (m.HasFlag(ModifierKeys.Control) ? OxyModifierKeys.Control : 0) | (m.HasFlag(ModifierKeys.Alt) ? OxyModifierKeys.Alt : 0)
                | (m.HasFlag(ModifierKeys.Shift) ? OxyModifierKeys.Shift : 0) | (m.HasFlag(ModifierKeys.Windows) ? OxyModifierKeys.Windows : 0);
        }

        /// <summary>Lays the model out (text measured roughly) and draws nothing.</summary>
        private sealed class NullRenderContext : RenderContextBase
        {
            public override void DrawLine(System.Collections.Generic.IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased) { }
            public override void DrawPolygon(System.Collections.Generic.IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased) { }
            public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize) { }

            /// <summary>
            /// Text is estimated here, not measured from glyphs: width is the longest line's length
            /// times 0.6 of the font size, and height is the line count times 1.2 of it, so "AB\nC"
            /// at size 10 gives 12 by 24.
            /// </summary>
            public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
            {
                var lines = (text ?? "").Split('\n');
                int longest = 0;
                foreach (var line in lines) longest = System.Math.Max(longest, line.Length);
                return new OxySize(longest * fontSize * 0.6, lines.Length * fontSize * 1.2);
            }
        }
    }
}
