// The host's part: HostExample.exe "<file>.MCReport" loads the report into the host's report container and shows it through ORV's COM class;
// HostExample.exe "<file>" /control opens the file and shows ORV's embeddable control, ORVUControl, in a plain window.
using System;
using OptimizeManager.interop;

namespace HostExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (Array.IndexOf(args, "/control") > 0)
            {
                var model = ORV.ORVViewModel.FromFile(args[0], ORV.MainWindowMode.All, null);
                if (model == null || model.Data == null) return;
                var window = new System.Windows.Window { Title = model.Title, Content = new ORV.ORVUControl(model) };
                window.Closed += (sender, e) => model.Dispose();
                new System.Windows.Application().Run(window);
                return;
            }
            var results = new CClassicReportContainer();
            results.LoadMCReport(args[0]);
            new ORV.OptimizationReport().ShowReport(results, 0, 1, args[0]);
        }
    }
}
