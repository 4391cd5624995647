// Licence state of the 3D chart library: Activate asks the library's licence (the stand-in refuses), IsError tells the outcome.
using System;
using System.Diagnostics;
using Arction.Wpf.Charting;

namespace ORV.Controls.Chart3D_LightningChart
{
    public sealed class LicenseLigtningChart
    {
        public static LicenseLigtningChart Instance { get; } = new LicenseLigtningChart();

        private LicenseLigtningChart() { }

        /// <summary>True until an activation succeeds.</summary>
        public bool IsError { get; private set; } = true;

        public void Activate()
        {
            try
            {
                ChartLicense.Activate();
                IsError = false;
            }
            catch (Exception ex)
            {
                IsError = true;
                Trace.TraceError(ex.Message);
            }
        }
    }
}
