/*
 * Draws a 3D chart supplied by a Chart3DViewModel bound as DataContext, and keeps a 2D canvas
 * overlay (axis lines, wireframe image, hovered-point marker, tooltip) lined up with it. Trackball
 * mouse input changes a shared transform, and each change runs TransformChart. TransformChart
 * writes the trackball matrices into every chart model's Transform3DGroup, lets the view model
 * recompute, then rebuilds the overlays. View-model PropertyChanged events rebuild all models or
 * only the water-level model. Chart models always sit after the viewport children declared in
 * XAML, so those fixed children survive every rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using ORV.Chart3D;

namespace ORV.Controls
{
	public partial class Chart3DControl : UserControl
	{
		Chart3DViewModel _viewModel = null;
		ORV.Chart3D.Trackball _trackball = null;
		ToolTip popup = new ToolTip();
		private int m_nFirstChartModelIndex = -1;
		private List<UIElement> _axis2DModel = new List<UIElement>();
		private Image WireframeImage = new Image();
		private bool _isWireframe = false;
		private ModelVisual3D WaterLevel;

		private static Brush pointBrush = new SolidColorBrush(Colors.Blue);
		private Ellipse selectedPoint = null;
		private Point _popUpPos;
		private SurfaceMaker.Vertex3D _selectedVertex = null;

		public Chart3DControl()
		{
			InitializeComponent();

			// Taken straight after InitializeComponent, this count is the number of viewport
			// children declared in XAML, so removeChartModels removes only what createChart added
			// later.
			m_nFirstChartModelIndex = MainViewport.Children.Count;

			_trackball = new ORV.Chart3D.Trackball();
			// Mouse input goes to the CanvasOn3D overlay, which lies over the viewport, so that
			// canvas is the trackball's input surface.
			_trackball.Attach(CanvasOn3D);
			_trackball.MainViewport = MainViewport;
			_trackball.Enabled = true;
			resetView();
			popup.Background = new SolidColorBrush(Colors.LemonChiffon);
			CanvasOn3D.ToolTip = popup;
			_trackball.TransformChanged += (sender, args) => TransformChart();
			// The wireframe is not drawn while the left button is down, so it is rebuilt once the
			// drag ends.
			_trackball.OnMouseLeftUp += (sender, args) => Update2DWireframeModel();
			_trackball.OnLMouseDoubleClick += TrackballOnLMouseDoubleClick;
			CanvasOn3D.MouseRightButtonDown += MouseRDownHandler;
			CanvasOn3D.MouseRightButtonUp += MouseRUpHandler;
			CanvasOn3D.MouseMove += CanvasOn3DOnMouseMove;
			CanvasOn3D.MouseLeave += (sender, args) =>
			{
				popup.IsOpen = false;
			};
			TransformChart();
			// Subscribed last, so a DataContext set later finds the trackball and handlers ready.
			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) 
		{
			try
			{
				// The old view model is detached first, so its events can no longer rebuild the
				// chart once it is replaced.
				if (_viewModel != null)
					_viewModel.PropertyChanged -= ModelOnPropertyChanged;
				_viewModel = (DataContext as Chart3DViewModel);
				if (_viewModel != null)
				{
					_viewModel.SelectedAxisXInput = 0;
					_viewModel.SelectedAxisYInput = 1;
					_viewModel.SelectedFunctionIndex = 0;
					_viewModel.PropertyChanged += ModelOnPropertyChanged;
					// Assigned after subscribing, so any change notification it raises reaches
					// ModelOnPropertyChanged and syncs _isWireframe.
					_viewModel.IsWireframe = false;
					removeChartModels();
					createChart(true);
				}
			}
			catch(Exception ex)
			{
				// Errors while building the chart are shown in a message box, so they do not reach
				// the caller.
				ProductPathInfo.ProductPathInfo.MessageBox(ex.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
		}

		private void removeChartModels() 
		{
			// Clears every overlay element at once: wireframe image, 2D axis lines and selection
			// marker.
			CanvasOn3D.Children.Clear();
			// Removal takes place only when the viewport started with at least one child of its
			// own; each RemoveAt at that fixed index moves the next chart model down into it.
			if (m_nFirstChartModelIndex > 0) 
			{
				while(MainViewport.Children.Count > m_nFirstChartModelIndex)
				{
					MainViewport.Children.RemoveAt(m_nFirstChartModelIndex);
				}
			}
		}

		private void resetView()
		{
			// Sets the trackball projection for a 0 to 1 range on each axis; this is used when
			// there is nothing to chart.
			_trackball.Transform.CalculateProjectionMatrix(0, 1, 0, 1, 0, 1, 0.25);
		}

		/// <summary>
		/// Axis models go in first, then the surface models, then the water level if it is shown.
		/// When isUpdateProjection is false, the current projection and camera are kept, so the
		/// user's view survives a recolour.
		/// </summary>
		private void createChart(bool isUpdateProjection)
		{
			IList<ModelVisual3D> modelList = _viewModel.createModels();
			if (modelList != null)
			{
				IList<Visual3D> axisModelList = _viewModel.MakeAxisModel();
				foreach (Visual3D axisModel in axisModelList)
				{
					MainViewport.Children.Add(axisModel);
				}

				foreach (ModelVisual3D model in modelList)
				{
					MainViewport.Children.Add(model);
				}

				if (_viewModel.IsWaterLevelVisible && _viewModel.Surface != null)
				{
					WaterLevel = _viewModel.Surface.MakeWaterlevelModel(_viewModel.WaterLevelAltitudePosition);
					MainViewport.Children.Add(WaterLevel);
					_viewModel.WaterLevelPosition = _viewModel.Surface.WaterLevelPosition;
				}
				else
				{
					WaterLevel = null;
				}
				if (isUpdateProjection)
				{
					_viewModel.updateProjectionMatrix(_trackball.Transform);
					_viewModel.updateCamera(MainViewport.Camera);
				}
				TransformChart();
			}
			else
			{
				resetView();
			}
		}
		private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A new model needs a fresh projection; a colour change rebuilds the geometry but
				// keeps the current view.
				case "Model":
					removeChartModels();
					createChart(true);
					MainViewport.InvalidateVisual();
					break;
				case "SurfaceColor":
					removeChartModels();
					createChart(false);
					MainViewport.InvalidateVisual();
					break;
				case "IsWireframe":
					_isWireframe = _viewModel.IsWireframe;
					TransformChart();
					break;
				case "IsWaterLevelVisible":
					// Builds the water level only when it is asked for, not already present and a
					// surface exists. Every other case removes it.
					if (_viewModel.IsWaterLevelVisible && WaterLevel == null && _viewModel.Surface != null)
					{
						WaterLevel = _viewModel.Surface.MakeWaterlevelModel(_viewModel.WaterLevelAltitudePosition);
						MainViewport.Children.Add(WaterLevel);
						_viewModel.WaterLevelPosition = _viewModel.Surface.WaterLevelPosition;
						TransformChart();
					}
					else
					{
						MainViewport.Children.Remove(WaterLevel);
						WaterLevel = null;
					}
					MainViewport.InvalidateVisual();
					break;
				// The old water-level model is swapped for one at the new altitude. TransformChart
				// then applies the current trackball matrix to it.
				case "WaterLevelAltitudePosition":
					if (!_viewModel.IsWaterLevelVisible || _viewModel.Surface == null)
						break;
					if (WaterLevel != null)
					{
						MainViewport.Children.Remove(WaterLevel);
					}
					WaterLevel = _viewModel.Surface.MakeWaterlevelModel(_viewModel.WaterLevelAltitudePosition);
					_viewModel.WaterLevelPosition = _viewModel.Surface.WaterLevelPosition;
					MainViewport.Children.Add(WaterLevel);
					TransformChart();
					
					MainViewport.InvalidateVisual();
					break;
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// Screen positions of the marker and wireframe go stale after a resize, so they are
			// dropped before TransformChart recomputes them.
			CanvasOn3D.Children.Remove(selectedPoint);
			ClearWireframeModel();
			popup.IsOpen = false;
			CanvasOn3D.Children.Remove(selectedPoint);
			TransformChart();
		}

		/// <summary>
		/// Line3D visuals get only the view matrix; every other model gets the total matrix.
		/// </summary>
		private static bool IsScaleable(Visual3D obj)
		{
			if (obj is Line3D)
				return false;

			return true;
		}

		private void TransformChart()
		{
			popup.IsOpen = false;
			CanvasOn3D.Children.Remove(selectedPoint);
			foreach (var visual in MainViewport.Children)
			{
				var model = visual as ModelVisual3D;
				if (model != null)
				{
					// If any model visual has no content, the method returns at once, so later
					// models, the view-model callback and the overlays are skipped.
					if (model.Content == null)
						return;

					var tGroup = model.Content.Transform as Transform3DGroup;
					if (tGroup != null)
					{
						// Each group is reset to exactly one MatrixTransform3D, so transforms do
						// not pile up across calls.
						tGroup.Children.Clear();
						if (IsScaleable(visual))
						{							
							tGroup.Children.Add(new MatrixTransform3D(_trackball.Transform.m_totalMatrix));
						}
						else
						{                            
							tGroup.Children.Add(new MatrixTransform3D(_trackball.Transform.m_viewMatrix));
						}
					}
				}
			}
			if (_viewModel != null)
			{
				// The view model receives the viewport and transform and can recompute its 2D
				// projections. The overlays below read from them.
				_viewModel.OnTransformChart(MainViewport, _trackball.Transform);
				if (_viewModel.Surface != null)
				{
					Update2DAxisModel();
					Update2DWireframeModel();
				}
			}
			MainViewport.InvalidateVisual();
		}

		private void ClearWireframeModel()
		{
			CanvasOn3D.Children.Remove(WireframeImage);
		}

		private void Update2DWireframeModel()
		{
			ClearWireframeModel();
            // Skipped during a left-button drag; the OnMouseLeftUp handler rebuilds it afterwards.
            if (_trackball.isLMouseDown) return;
			if (_isWireframe)
			{
				var wfs = _viewModel.WireFrameSurfaceModel;

				var wfGroup = new GeometryGroup();
				if (wfs != null)
				{
					foreach (var wf in wfs)
					{
						wfGroup.Children.Add(wf);
					}

					var gDrawing = new GeometryDrawing
					{
						Pen = new Pen(Brushes.Black, 0.25),
						Geometry = wfGroup,                      
					};

					// A DrawingImage begins at its geometry's bounds, not at the origin, so the
					// image is placed at the bounds' top-left to keep screen coordinates.
					var left = gDrawing.Geometry.Bounds.Left;
					var top = gDrawing.Geometry.Bounds.Top;    
					Canvas.SetLeft(WireframeImage, left);
					Canvas.SetTop(WireframeImage, top);
					WireframeImage.Source = new DrawingImage(gDrawing);
					// if top is out of the screen, we have to clip the drawing
					// Note that the coordinates of the drawing are monitor coordinates
					if (top < 0)
					{
						WireframeImage.Clip = new RectangleGeometry(new Rect(0, -top, double.MaxValue, double.MaxValue));
					}
					else
					{
						WireframeImage.Clip = new RectangleGeometry(new Rect(0, 0, double.MaxValue, double.MaxValue));
					}
					CanvasOn3D.Children.Add(WireframeImage);
				}
				
			}
		}

		private void Update2DAxisModel()
		{
			// Only the elements this method added earlier are removed, so other overlay content
			// stays.
			foreach (var aLine in _axis2DModel)
			{
				CanvasOn3D.Children.Remove(aLine);
			}
			_axis2DModel.Clear();

			foreach (var aLine in _viewModel.Axis2DModel)
			{
				_axis2DModel.Add(aLine);
				CanvasOn3D.Children.Add(aLine);
			}			
		}

		private void MouseRUpHandler(object sender, MouseButtonEventArgs e)
		{
		}

		private void MouseRDownHandler(object sender, MouseButtonEventArgs e)
		{
		}

		private void TrackballOnLMouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Selects the vertex under a double-click, then hands it to the view model together
			// with the owning window.
			var mousePos = e.GetPosition(MainViewport);
			if (_viewModel != null && _viewModel.Surface != null)
			{
				SelectedVertex = _viewModel.SelectVertex(mousePos);
				_viewModel.ApplyInput(_selectedVertex, Window.GetWindow(this));
			}  
		}

		private void CanvasOn3DOnMouseMove(object sender, MouseEventArgs e)
		{
			// Hover selection runs only when no drag is in progress; during a drag the marker and
			// tooltip are hidden.
			if (!_trackball.isLMouseDown)
			{
				var mousePos = e.GetPosition(MainViewport);
				if (_viewModel != null && _viewModel.Surface != null)
				{
					SelectedVertex = _viewModel.SelectVertex(mousePos);
				}
			}
			else
			{
				popup.IsOpen = false;
				CanvasOn3D.Children.Remove(selectedPoint);
			}
			
		}

		private SurfaceMaker.Vertex3D SelectedVertex
		{
			set
			{
				// Only a change of reference rebuilds the marker and tooltip, so moving the mouse
				// within one vertex does not redraw them.
				if (_selectedVertex != value)
				{
					_selectedVertex = value;
					SelectPoint(_selectedVertex);
				}
			}
		}
		private CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
		{
			// Returns a placement at _popUpPos only while a marker exists.
			if (selectedPoint == null)
				return null;
			else
				return new CustomPopupPlacement[] { new CustomPopupPlacement(_popUpPos, PopupPrimaryAxis.Horizontal) };
		}

		/// <summary>
		/// Rounds for display with n decimals. Below 1, n is one more than the count of leading
		/// zeros; from 1 up it is floor(log10). Examples: 0.01234 gives n = 3 and 0.012; 123.456
		/// gives n = 2 and 123.46; 5.678 gives n = 0 and 6; 0 gives 0. The sign is taken off only
		/// to compute n.
		/// </summary>
		private string ToString(double dVal)
		{
			double sign = 1.0;
			if (dVal < 0)
			{
				sign = -1.0;
				dVal = -dVal;
			}

			int n = (int)Math.Floor(Math.Log10(dVal == 0 ? 1 : dVal));
			if (n < 0)
				n = -n + 1;

			if (sign < 0)
				dVal = -dVal;

			double dRounded = Math.Round(dVal, n);
			return dRounded.ToString();
		}


		private void SelectPoint(SurfaceMaker.Vertex3D v)
		{
			CanvasOn3D.Children.Remove(selectedPoint);
			popup.IsOpen = false;

			if (v != null)
			{
				selectedPoint = new Ellipse();
				// Offsets of 2 centre the 4×4 marker on the vertex's screen point. Example:
				// Point2D (100, 50) puts it at (98, 48) and the tooltip anchor at (110, 60).
				Canvas.SetLeft(selectedPoint, v.Point2D.X - 2);
				Canvas.SetTop(selectedPoint, v.Point2D.Y - 2);
				selectedPoint.Fill = pointBrush;
				selectedPoint.Width = 4;
				selectedPoint.Height = 4;

				CanvasOn3D.Children.Add(selectedPoint);

				_popUpPos = new Point(v.Point2D.X + 10, v.Point2D.Y + 10);
				popup.Content = " " + _viewModel.xName + ":" + ToString(v.position.X) + " " + Environment.NewLine +
								 " " + _viewModel.yName + ":" + ToString(v.position.Y) + " " + Environment.NewLine +
								 " " + _viewModel.zName + ":" + ToString(v.position.Z) + " ";
				// The tooltip opens only when its anchor lies inside the canvas.
				popup.IsOpen = _popUpPos.X >= 0 && _popUpPos.X < CanvasOn3D.ActualWidth && _popUpPos.Y >= 0 && _popUpPos.Y < CanvasOn3D.ActualHeight;
			}
			else
			{
				CanvasOn3D.Children.Remove(selectedPoint);
				popup.IsOpen = false;
			}
		}

		private void ShowPoints(List<SurfaceMaker.Vertex3D> visiblePoints)
		{
			// Clears the whole overlay, the wireframe and axis lines included, before drawing a
			// marker for each non-null point.
			CanvasOn3D.Children.Clear();
			
			foreach (var p in visiblePoints)
			{
				if (p == null) continue;
				var point = new Ellipse();
				Canvas.SetLeft(point, p.Point2D.X - 2);
				Canvas.SetTop(point, p.Point2D.Y - 2);
				point.Fill = pointBrush;
				point.Width = 4;
				point.Height = 4;

				CanvasOn3D.Children.Add(point);
			}
		}

	}
}
