// The host's part: HostExample.exe "<file>.MCReport" loads the report into the host's report container and shows it through ORV's COM class.
using System;
using OptimizeManager.interop;

namespace HostExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var results = new CClassicReportContainer();
            results.LoadMCReport(args[0]);
            new ORV.OptimizationReport().ShowReport(results, 0, 1, args[0]);
        }
    }
}
