using System;
using System.IO;
using ORV;
using ORV.Controls;
using ORV.Controls.TableHelper;
using Xunit;
using Xunit.Abstractions;
public class ProbeTests
{
    readonly ITestOutputHelper _o; public ProbeTests(ITestOutputHelper o) { _o = o; }
    void T(string n, Action a) { try { a(); _o.WriteLine(n + ": OK"); } catch (Exception e) { _o.WriteLine(n + ": " + e.GetType().Name + " " + e.Message); } }
    [Fact]
    public void Probe()
    {
        var dir = Directory.CreateTempSubdirectory("probe").FullName;
        var ors = Path.Combine(dir, "a.ors");
        File.WriteAllText(ors, "FULL_DATA\nNet Profit\tMax/Drawdown\nLength\tFast\nMA\tMA\n1\t2\t3\t4\n5\t6\t7\t8\n");
        T("MakeDefaultFileName", () => _o.WriteLine(ORVViewModel.MakeDefaultFileName(new Optimization.ContextInfo { Symbol = "A/B:C" })));
        T("FromFile", () => ORVViewModel.FromFile(ors, MainWindowMode.All, null));
        T("TableInfo", () => { var t = new TableInfo(); t.ShowColumns.Add(new ItemSelector { Name = "x" }); t.SyncIndexColumns(); _o.WriteLine(t.ShowColumns[0].GetValueToStringFormat(1.5)); });
        T("FromORSData", () => { bool e; string m; var d = ORV.OResultData.Factory.createORData(ors, out e, out m); var c = TableViewDataContext.FromORSData(d, null); _o.WriteLine(c.View.Count + " " + string.Join(",", c.Headers)); });
    }
}
