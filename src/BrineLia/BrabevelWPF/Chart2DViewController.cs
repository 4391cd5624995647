/*
 * Changes an OxyPlot plot controller so that a plain single left or right click first selects a
 * series and then pans (left button) or snap-tracks (right button). It also removes the Ctrl+Alt+C
 * key binding. Mouse-down events go to the plot model first. Only when the model leaves them
 * unhandled are they matched against the gesture bindings, and every binding for that gesture then
 * runs in the order it was added.
 */
using System;
using System.Linq;
using OxyPlot;
using OxyPlotExtensions.Controller;


namespace BrineLia.BrabevelWPF
{
    public class Chart2DViewController : PlotController
    {
        public Chart2DViewController()
        {
            // Bind is overridden below to append rather than replace, which lets two commands
            // share one gesture. Because of that, the default plain single-click bindings must be
            // removed here, or they would keep running next to the new ones.
            this.UnbindMouseDown(OxyMouseButton.Right, OxyModifierKeys.None, clickCount: 1);
            this.UnbindMouseDown(OxyMouseButton.Left, OxyModifierKeys.None, clickCount: 1);
            // Order matters: SeriesSelect is added before SnapTrack and PanAt, so HandleGesture
            // runs selection first for each button.
            this.BindMouseDown(OxyMouseButton.Right, ExtPlotCommands.SeriesSelect);
            this.BindMouseDown(OxyMouseButton.Right, PlotCommands.SnapTrack);
            this.BindMouseDown(OxyMouseButton.Left, ExtPlotCommands.SeriesSelect);
            this.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
            this.UnbindKeyDown(OxyKey.C, OxyModifierKeys.Control | OxyModifierKeys.Alt);
        }

        /// <summary>
        /// Adds a binding without removing any existing one for the same gesture, so several
        /// commands can stack on one mouse-down gesture. A null command is simply ignored.
        /// </summary>
        public override void Bind(OxyMouseDownGesture gesture, IViewCommand<OxyMouseDownEventArgs> command)
        {
            if (command != null)
            {
                this.InputCommandBindings.Add(new InputCommandBinding(gesture, command));
            }
        }

        /// <summary>
        /// Returns every binding whose gesture equals the given one, in insertion order, as an
        /// array.
        /// </summary>
        private InputCommandBinding[] GetCommands(OxyInputGesture gesture)
        {
            return this.InputCommandBindings.Where(icb => icb.Gesture.Equals(gesture)).ToArray();
        }

        /// <summary>
        /// Every matching command runs even after one reports it did not handle the event. The
        /// result is true only when at least one binding matched and all of them handled it. For
        /// example, SeriesSelect returning false and PanAt returning true gives false, and no match
        /// at all also gives false.
        /// </summary>
        public sealed override bool HandleGesture(IView view, OxyInputGesture gesture, OxyInputEventArgs args)
        {
            bool handled = true;

            InputCommandBinding[] commands = GetCommands(gesture);
            foreach (InputCommandBinding icb in commands)
            {
                if (!HandleCommand(icb.Command, view, args))
                {
                    handled = false;
                }
            }
            return handled && commands.Length > 0;
        }

        /// <summary>
        /// Handles the MouseDown event.
        /// </summary>
        /// <param name="view">The sender.</param>
        /// <param name="args">The <see cref="OxyMouseDownEventArgs" /> instance containing the event data.</param>
        public override bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
        {
            // The model gets the event first under the view's sync lock. If the model marks args
            // as handled, no controller binding runs.
            lock (this.GetSyncRoot(view))
            {
                if (view.ActualModel != null)
                {
                    view.ActualModel.HandleMouseDown(this, args);
                    if (args.Handled)
                    {
                        return true;
                    }
                }
                // The gesture is rebuilt from button, modifiers and click count, so a double click
                // matches only bindings registered with clickCount 2.
                return this.HandleGesture(view, new OxyMouseDownGesture(args.ChangedButton, args.ModifierKeys, args.ClickCount), args);
            }
        }
    }
}
