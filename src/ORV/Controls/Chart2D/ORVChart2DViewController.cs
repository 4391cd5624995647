/*
 * Extends a chart view controller with a switch that can turn off mouse-wheel and mouse-down
 * handling. When the switch is off, each such event is marked handled and reported as handled, so
 * the base zoom and pan never run. When it is on, a single click goes to the base handler, and a
 * double click or more resets all axes instead.
 */
using OxyPlot;

namespace ORV.Controls.Chart2D
{
    public class ORVChart2DViewController : BrineLia.BrabevelWPF.Chart2DViewController
    {
        /// <summary>
        /// It is used by InTradeViewerViewModel and RecoveryLeaksViewModel to restore Chart original state.
        /// </summary>
        public bool IsStateChartsDefault { get; set; }

        /// <summary>
        /// Starts as true, so input reaches the base controller until a caller turns it off.
        /// </summary>
        private bool _isManipulationEnabled = true;
        public bool IsManipulationEnabled
        {
            get { return _isManipulationEnabled; }
            set { _isManipulationEnabled = value; }
        }
        public override bool HandleMouseWheel(IView view, OxyMouseWheelEventArgs args)
        {
            if (!IsManipulationEnabled)
            {
                // Setting Handled and returning true stops the event here, so the wheel zoom does
                // not happen.
                args.Handled = true;
                return true;
            }
            return base.HandleMouseWheel(view, args);
        }

        public override bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
        {
            if (!IsManipulationEnabled)
            {
                args.Handled = true;
                return true;
            }
            else
                if (args.ClickCount < 2) return base.HandleMouseDown(view, args);
            // Only a ClickCount of 2 or more reaches this line. Reset always returns true, so the
            // double click is reported as handled.
            return Reset(view);
        }

        /// <summary>
        /// Optimize the zooming levels
        /// </summary>
        public bool Reset(IView view)
        {
            (view as OxyPlot.Wpf.PlotView).ResetAllAxes();
            return true;
        }

    }
}
