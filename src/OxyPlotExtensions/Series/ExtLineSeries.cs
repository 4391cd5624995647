// LineSeries with a cap on the markers drawn and a custom tracker text.
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;

namespace OxyPlotExtensions
{
	public class ExtLineSeries : LineSeries
	{
		/// <summary>At most this many markers are drawn per line (evenly spread); 0 draws all.</summary>
		public int MaxCountMarkers { get; set; }

		/// <summary>Tracker text from (series title, x axis title, x value, y axis title, y value).</summary>
		public Func<string, string, object, string, object, string> CustomTrackerInfo { get; set; }

		public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
		{
			var result = base.GetNearestPoint(point, interpolate);
			if (result != null && CustomTrackerInfo != null)
				result.Text = CustomTrackerInfo(Title, XAxis.Title, XAxis.GetValue(result.DataPoint.X), YAxis.Title, YAxis.GetValue(result.DataPoint.Y));
			return result;
		}

		protected override void RenderLineAndMarkers(IRenderContext rc, OxyRect clippingRect, IList<ScreenPoint> pointsToRender)
		{
			var markerType = MarkerType;
			if (MaxCountMarkers <= 0 || markerType == MarkerType.None || pointsToRender.Count <= MaxCountMarkers)
			{
				base.RenderLineAndMarkers(rc, clippingRect, pointsToRender);
				return;
			}
			MarkerType = MarkerType.None;
			base.RenderLineAndMarkers(rc, clippingRect, pointsToRender);
			MarkerType = markerType;
			int step = (pointsToRender.Count + MaxCountMarkers - 1) / MaxCountMarkers;
			rc.DrawMarkers(pointsToRender.Where((p, i) => i % step == 0).ToList(), clippingRect, markerType, MarkerOutline, MarkerSize, ActualMarkerFill, MarkerStroke, MarkerStrokeThickness, MarkerResolution);
		}
	}
}
