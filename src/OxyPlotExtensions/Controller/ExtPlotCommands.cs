// A controller command beside OxyPlot's PlotCommands: select the series under the mouse.
using OxyPlot;
using OxyPlotExtensions.Model;

namespace OxyPlotExtensions.Controller
{
	public static class ExtPlotCommands
	{
		public static IViewCommand<OxyMouseDownEventArgs> SeriesSelect { get; } = new DelegatePlotCommand<OxyMouseDownEventArgs>((view, controller, args) =>
		{
			var series = (view.ActualModel as ExtPlotModel)?.GetSeriesFromPoint(args.Position);
			if (series != null && series.Selectable)
				series.Select();
		});
	}
}
