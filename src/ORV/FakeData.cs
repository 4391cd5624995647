/*
 * Supplies a fixed two-run result set and uses it to open a results window and close it again at
 * once. The window is zero-sized, placed far off screen and kept out of the taskbar, so it is
 * built without being seen.
 */
using System;
using System.Diagnostics;
using System.Windows;
using ORV.Controls;
using ORV.OResultData;
using OptimizeManager;
using Microsoft.Win32;
using BrineLia;
using Point = System.Windows.Point;
using System.Windows.Media.Media3D;
using System.Runtime.CompilerServices;


namespace ORV
{
    class FakeDataOR : OResultDataBase
    {
        #region impl
        public FakeDataOR()
        {
            _funcNames = new string[] { "ololo" };
            _inputNames = new string[] { "inp1" };
            _signalNames =null;
            _sigInpNames = new string[] { "sigInp" };
            _values = new double[2, 1] { { 1 }, { 2 } };
            _inputs = new double[2, 2] { { 1, 2 }, { 3, 4 } };
            this._complete_type = ResultCompleteType.Full;
        }

        public override void Dispose()
        { }

        public override bool IsMCReport
        {
            get { return false; }
        }
        #endregion
    }

    class FakeReport
    {
        public static void ShowFakeWnd()
        {
            Trace.TraceInformation("ShowReport: Fake window.");
            var dm = ORVViewModel.FakeResults();
            // The tab is set to 2 before the window is built and back to 0 after Show, so the
            // switch happens on a window that is already shown.
            dm.SelectedTab = 2;
            try
            {
                var or_wind = new ORVWindow(dm);
                or_wind.ShowActivated = true;
                // The minimum sizes are zeroed first so that the zero Width and Height below are
                // not raised back up by them.
                or_wind.MinHeight = or_wind.MinWidth = 0;
                dm.IsFakeWnd = true;
                or_wind.Width = or_wind.Height = 0;
                or_wind.Top = or_wind.Left = -9999999;
                or_wind.ShowActivated = false;
                or_wind.ShowInTaskbar = false;
                or_wind.Show();
                dm.SelectedTab = ORVViewModel.SpreadSheetTab;
                or_wind.Close();
            }
            catch (Exception ex)
            {
                // Any failure is only traced, and the caller carries on.
                Trace.TraceError(string.Format("{0}\r{1}", ex.Message, ex.StackTrace));
            }
        }
    }
}
