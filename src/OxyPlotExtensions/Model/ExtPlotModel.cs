/*
 * Extends the OxyPlot model with WPF controls laid over the plot and a hit test that works on line
 * segments. After each base render it places a custom legend at the top right of the plot area and
 * an error control at its center. It also places one title control under each horizontal
 * ExtLinearAxis, all on the PlotView's RenderCanvas. shownControls remembers the control in each
 * slot across renders, so a factory that returns a new instance replaces the old one on the
 * canvas. GetSeriesFromPoint picks the visible data series whose drawn line passes closest to a
 * screen point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace OxyPlotExtensions.Model
{
	public class ExtPlotModel : PlotModel
	{
		/// <summary>
		/// Maps a slot key ("legend", "error" or "title" plus an axis key) to the control last
		/// placed on the canvas.
		/// </summary>
		private readonly Dictionary<string, Control> shownControls = new Dictionary<string, Control>();

		public ExtPlotModel()
		{ }

		/// <summary>Creates the legend shown over the plot for a parent view, in place of OxyPlot's own.</summary>
		public Func<object, Control> CustomLegendControl { get; set; }
		/// <summary>Creates the control shown over the plot while IsCustomError.</summary>
		public Func<object, Control> CustomErrorControl { get; set; }
		public bool IsCustomLegend { get; set; }
		public bool IsCustomError { get; set; }

		/// <summary>
		/// Null when the model is not hosted by a WPF PlotView, and then no overlays are drawn.
		/// </summary>
		public new OxyPlot.Wpf.PlotView PlotView
		{
			get { return base.PlotView as OxyPlot.Wpf.PlotView; }
		}

		protected override void RenderOverride(IRenderContext rc, double width, double height)
		{
			// Factories run on every render: returning the same control keeps it on the canvas,
			// while a new instance replaces the old one.
			base.RenderOverride(rc, width, height);
			if (PlotView == null)
				return;
			// The legend shows only when both the custom flag and IsLegendVisible are set.
			ShowControl("legend", CustomLegendControl, IsCustomLegend && IsLegendVisible, c => new Point(PlotArea.Right - c.ActualWidth, PlotArea.Top));
			ShowControl("error", CustomErrorControl, IsCustomError, c => new Point(PlotArea.Center.X - c.ActualWidth / 2, PlotArea.Center.Y - c.ActualHeight / 2));
			foreach (var axis in Axes.OfType<ExtLinearAxis>().Where(a => a.IsHorizontal()))
				ShowControl("title" + axis.Key, axis.TitleControl, axis.IsAxisVisible, c => new Point((axis.ScreenMin.X + axis.ScreenMax.X - c.ActualWidth) / 2, height - c.ActualHeight));
		}

		/// <summary>Puts the control made for the view on its RenderCanvas (replacing an older one in the same slot) at the given place.</summary>
		void ShowControl(string slot, Func<object, Control> create, bool visible, Func<Control, Point> position)
		{
			var canvas = PlotView.RenderCanvas;
			var control = create?.Invoke(PlotView);
			Control old;
			// A null result from the factory also removes the old control and records null for the
			// slot.
			if (shownControls.TryGetValue(slot, out old) && old != control)
				canvas.Children.Remove(old);
			shownControls[slot] = control;
			if (control == null)
				return;
			// Controls that already have a parent are only moved and toggled, not added again.
			if (control.Parent == null)
				canvas.Children.Add(control);
			control.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			var p = position(control);
			Canvas.SetLeft(control, p.X);
			Canvas.SetTop(control, p.Y);
		}

		public new Series GetSeriesFromPoint(ScreenPoint point, double limit = 100)
		{
			limit = 10;
			double distance = double.MaxValue;
			Series retSeries = null;
			// Points outside the plot area never hit a series.
			if (point.X < this.PlotArea.Left ||
				point.X > this.PlotArea.Left + this.PlotArea.Width ||
				point.Y < this.PlotArea.Top ||
				point.Y > this.PlotArea.Top + this.PlotArea.Height)
			{
				return null;
			}
			// Series are scanned from last to first, and only a strictly smaller distance wins, so
			// on a tie the later-added series is chosen. Series with no points return NaN and are
			// skipped.
			foreach (Series series in Series.Reverse().Where(s => s.IsVisible && s is DataPointSeries))
			{
				double currentDistance = GetSeriesMinDistance(point, series as DataPointSeries);
				if (!double.IsNaN(currentDistance))
				{
					if (currentDistance < distance)
					{
						retSeries = series;
						distance = currentDistance;
					}
				}
			}
			if (distance < limit)
				return retSeries;
			return null;
		}

		/// <summary>
		/// Sorts the points by X, maps them to screen coordinates and walks each segment between
		/// neighbours in small steps. It keeps the smallest distance from point to any sampled
		/// position.
		/// </summary>
		double GetSeriesMinDistance(ScreenPoint point, DataPointSeries series)
		{
			double distance = double.MaxValue;
			ScreenPoint previousPoint = ScreenPoint.Undefined;
			bool foundPoint = false;
			foreach (var p in series.Points.OrderBy(p => p.X))
			{
				var screenX = series.XAxis.Transform(p.X);
				var screenY = series.YAxis.Transform(p.Y);

				ScreenPoint currentPoint = new ScreenPoint(screenX, screenY);
				if (!foundPoint)
				{
					previousPoint = currentPoint;
					foundPoint = true;
				}
				else
				{
					double mX = currentPoint.X - previousPoint.X;
					if (mX < 0) mX *= -1;

					double mY = currentPoint.Y - previousPoint.Y;
					if (mY < 0) mY *= -1;

					// A horizontal segment gets stepX 1 and stepY 0, so it is sampled every pixel
					// along X; a vertical one is the mirror case. A 4 by 4 diagonal gets steps of
					// 2 on both axes.
					double stepX = mY > 0 ? (mX > 0 ? (mX + mY) / mY : 0) : 1;
					double stepY = mX > 0 ? (mY > 0 ? (mX + mY) / mX : 0) : 1;

					double sumX = 0;
					double sumY = 0;

					while (true)
					{
						var lCurrDistance = point.DistanceTo(previousPoint);
						if (distance > lCurrDistance)
							distance = lCurrDistance;

						previousPoint = new ScreenPoint(
							previousPoint.X + (currentPoint.X - previousPoint.X > 0 ? stepX : stepX * -1),
							previousPoint.Y + (currentPoint.Y - previousPoint.Y > 0 ? stepY : stepY * -1));

						// The walk ends once both running sums reach the segment's extent. It then
						// snaps to the segment end, which becomes the start of the next segment.
						if ((sumX += stepX) < mX) continue;
						if ((sumY += stepY) < mY) continue;
						previousPoint = currentPoint;
						break;
					}
				}
			}
			if (!foundPoint)
				return double.NaN;
			return distance;
		}
	}
}
