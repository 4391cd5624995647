/*
 * Exposes a COM-visible entry point that builds a view model from optimization results passed in
 * by the host. It then shows them in a WPF window owned by the host's window handle. An
 * out-of-memory error or any other exception is reported in a message box and written to the trace
 * log. DoEvents and ExitFrame let queued dispatcher work run without leaving the caller.
 */
using System;
using ORVProxyInterface.Interop;
using BrineLia;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using ORVProxyInterface;

namespace ORV
{
  [Guid("D7297A1E-4095-4b94-91BE-CC0FEB85D76B")]
  [ProgId("ORVisualizerLibrary.ORVisualizerLibrary.1")]
  [ClassInterface(ClassInterfaceType.AutoDual)]
  public class OptimizationReport: IOptimizationReport
  {
    public void ShowReport(object pObject, int hWnd, int isRealModal, string report_file_path)
    {
      // A direct cast throws InvalidCastException when pObject does not implement the interface. A
      // null pObject stays null and returns at the next check.
      OptimizeManager.interop.IOptimizationResultsHelper optResults = (OptimizeManager.interop.IOptimizationResultsHelper) pObject;
      if (optResults == null)
        return;
      Trace.TraceInformation("ShowReport: Init model");
      // Returns without showing anything when no model can be built.
      ORVViewModel model = ORVViewModel.FromStrategyOptimizerResults(ref optResults, report_file_path, false);
      if (model == null)
        return;
      Trace.TraceInformation("ShowReport: Model created");
      Trace.TraceInformation("ShowReport: Init Window");
            try
            {
                ORVWindow reportWindow = _window = new ORVWindow(model);
                reportWindow.Closed += (s, e) => _window = null;
                Trace.TraceInformation("ShowReport: Window created");
                WindowInteropHelper interopHelper = new WindowInteropHelper(reportWindow);
                // Making the host's window the owner keeps the report above it and ties the report
                // to it.
                interopHelper.Owner = new System.IntPtr(hWnd);
                reportWindow.ShowActivated = true;

                Trace.TraceInformation("ShowReport: Show Dialog");
                // Zero shows the window modelessly and hands it to DoWhileExit. Any other value
                // uses ShowDialog, which blocks until the window closes.
                if (isRealModal == 0)
                {
                    reportWindow.Show();
                        BrineLia.BrabevelWPF.WindowMessages.DoWhileExit(reportWindow);
                }
                else
                    reportWindow.ShowDialog();
                // This is reached only when showing the window returned without throwing.
                Utils.ReleaseComRef(optResults);
      } catch (System.OutOfMemoryException ex)
            {
                MessageBox.Show(Properties.Resources.OutOfMemoty, model != null ? model.Title : ProductPathInfo.ProductPathInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
                // The trace entry puts the message and the stack trace on either side of a
                // carriage return.
                Trace.TraceError(string.Format("{0}\r{1}", ex.Message, ex.StackTrace));
                Utils.ReleaseComRef(optResults);
            }
            catch (System.Exception ex)
      {
                MessageBox.Show(ex.Message, model != null ? model.Title : ProductPathInfo.ProductPathInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Trace.TraceError(string.Format("{0}\r{1}", ex.Message, ex.StackTrace));
                Utils.ReleaseComRef(optResults);
      }
    }
        

        /// <summary>
        /// Pushes a nested dispatcher frame and queues ExitFrame at Background priority. The loop
        /// therefore handles pending work of higher priority before the frame ends and the call
        /// returns.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame dispatcherFrame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(this.ExitFrame), dispatcherFrame);
            Dispatcher.PushFrame(dispatcherFrame);
        }

        /// <summary>
        /// Clearing Continue makes the matching PushFrame call return.
        /// </summary>
        public object ExitFrame(object f)
    {
      ((DispatcherFrame) f).Continue = false;
      return null;
    }

    private ORVWindow _window;

    public void Close()
    {
      _window?.Close();
    }
  }
}
