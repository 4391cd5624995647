using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace OxyPlotExtensions.Model
{
	public class ExtPlotModel : PlotModel
	{
		public ExtPlotModel()
		{ }

		public override Series GetSeriesFromPoint(ScreenPoint point, double limit = 100)
		{
			limit = 10;
			double distance = double.MaxValue;
			Series retSeries = null;
			if (point.X < this.PlotArea.Left ||
				point.X > this.PlotArea.Left + this.PlotArea.Width ||
				point.Y < this.PlotArea.Top ||
				point.Y > this.PlotArea.Top + this.PlotArea.Height)
			{
				return null;
			}
			foreach (Series series in Series.Reverse().Where(s => s.IsVisible))
			{
				double currrentDistance = GetSeriesMinDistance(point, series as DataPointSeries);
				if (currrentDistance != double.NaN)
				{
					if (currrentDistance < distance)
					{
						retSeries = series;
						distance = currrentDistance;
					}
				}
			}
			if (distance < limit)
				return retSeries;
			return null;
		}

		double GetSeriesMinDistance(ScreenPoint point, DataPointSeries series)
		{
			double distance = double.MaxValue;
			ScreenPoint previousPoint = ScreenPoint.Undefined;
			bool foundPoint = false;
			foreach (var p in series.Points.OrderBy(p => p.X))
			{
				var sp = series.XAxis.Transform(p.X);
				var cSp = series.YAxis.Transform(p.Y);

				ScreenPoint currentPoint = new OxyPlot.ScreenPoint(sp, cSp);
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
