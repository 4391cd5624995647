// LinearAxis with a control shown as the title, and whether the view is unzoomed.
using System;
using System.Windows.Controls;
using OxyPlot.Axes;

namespace OxyPlotExtensions
{
	public class ExtLinearAxis : LinearAxis
	{
		/// <summary>Creates the control shown in place of the title for a parent view (ExtPlotModel places it).</summary>
		public Func<object, Control> TitleControl { get; set; }

		/// <summary>True while the axis is neither zoomed nor panned.</summary>
		public bool IsViewDefault
		{
			get { return double.IsNaN(ViewMinimum) && double.IsNaN(ViewMaximum); }
		}
	}
}
