// Results files (.ors, .MCReport) opened, saved and checked for hollows through ORV's data layer, as the program does.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using OptimizeManager.interop;
using ORV.OResultData;
using ORV.Properties;
using Xunit;

/// <summary>
/// Each test writes its file with Write, opens it through Open as the program would, and checks
/// what the data layer reads from it.
/// </summary>
public class ResultDataTests : TempFiles
{
    /// <summary>
    /// {0} takes the kind line; after the function, input and signal name lines, each row holds the
    /// two function values and then the three input values, which is how the Input and Value checks
    /// below split them.
    /// </summary>
    const string Ors = "{0}\nNet Profit|Max/Drawdown\nLength|Length|Fast\nMA LE|MA LE|MA SE\n1500.5|-300|10|20|0.1\n-0.25|0|10|30|0.2\n";
    /// <summary>
    /// Every point of the grid Length 10, 20 by Length 1, 2, 2.5 appears once, so a report of these
    /// runs reads as Full.
    /// </summary>
    const string FullRows = "10 1,10 2,10 2.5,20 1,20 2,20 2.5";

    /// <summary>Two optimised inputs, Length 10..20 step 10 and Length 1..2.5 step 1 (2.5 off the steps), of two signals "MA";
    /// a third input is optimisable but not user-editable. Each run "a b" becomes a row: its index, then a and b.</summary>
    static string McReport(string runs, string optimizable = "1") =>
        "[MCReport/Criterion]\nName=Net Profit\nType=eCFT_Greater\n[MCReport/Results]\nCaption_0=Net Profit\nCaption_1=Length (MA)\nCaption_2=Length (MA)\nInputColumns=2\n"
        + string.Concat(runs.Split(',').Select((run, i) => $"Row_{i}={i}|{run.Replace(' ', '|')}\n"))
        + "[MCReport/Signal_0]\nName=MA\n[MCReport/Signal_0/Input_0]\nName=Price\nState=1\nOptimizable=1\nStart=0\nStop=1\nStep=1\nCurrent=0\n"
        + $"[MCReport/Signal_0/Input_1]\nName=Length\nOptimizable={optimizable}\nStart=10\nStop=20\nStep=10\nCurrent=10\n"
        + $"[MCReport/Signal_1]\nName=MA\n[MCReport/Signal_1/Input_0]\nName=Length\nOptimizable={optimizable}\nStart=1\nStop=2.5\nStep=1\nCurrent=1\n";

    /// <summary>Opens as ORVViewModel.FromFile does: an .MCReport through the report container and the results factory, else by file; null on error.</summary>
    static IORData Open(string path, out string error)
    {
        bool isError;
        IORData data;
        if (path.EndsWith(".MCReport"))
        {
            // The report is loaded into the container, and then the container, seen through its
            // results interface, is passed by ref to the factory.
            IOptimizationResultsHelper results = new CClassicReportContainer();
            ((IReportContainer)results).LoadMCReport(path);
            data = Factory.createORData(ref results, true, out isError, out error);
        }
        else
            data = Factory.createORData(path, out isError, out error);
        // Callers get null whenever isError is set, whatever the factory returned.
        return isError ? null : data;
    }

    /// <summary>
    /// Asserts that the error message is empty, so a bad fixture fails here rather than later on a
    /// null.
    /// </summary>
    static IORData Open(string path)
    {
        var data = Open(path, out var error);
        Assert.Equal("", error);
        return data;
    }

    [Theory]
    [InlineData("FULL_DATA", ResultCompleteType.Full)]
    [InlineData("PARTIAL_DATA", ResultCompleteType.Partial)]
    [InlineData("GA_DATA", ResultCompleteType.GA)]
    public void OpenOrs_GivesNamesColumnsRowsAndType(string type, ResultCompleteType expected)
    {
        using var data = Open(Write("a.ors", string.Format(Ors, type)));
        Assert.Equal(new[] { "Net Profit", "Max/Drawdown" }, data.FuncNames);
        Assert.Equal(new[] { "Length", "Length", "Fast" }, data.InputNames);
        // A signal input name is the input followed by its signal in brackets; the second Length
        // (MA LE) takes #1 so the names stay distinct.
        Assert.Equal(new[] { "Length (MA LE)", "Length (MA LE)#1", "Fast (MA SE)" }, data.SignalInputNames);
        Assert.Equal(new double[,] { { 10, 20, 0.1 }, { 10, 30, 0.2 } }, data.Input);
        Assert.Equal(new double[,] { { 1500.5, -300 }, { -0.25, 0 } }, data.Value);
        Assert.Equal(expected, data.DataTypeComplete);
    }

    [Fact]
    public void SaveAsCsv_WritesHeaderAndRowsWithDotsAndSemicolonsInAnyCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        // Under this culture the decimal separator is a comma, so a writer using the current
        // culture would give 1500,5; the finally puts the old culture back even if opening or
        // saving throws.
        comma.NumberFormat.NumberDecimalSeparator = ",";
        try
        {
            CultureInfo.CurrentCulture = comma;
            using var data = Open(Write("a.ors", string.Format(Ors, "FULL_DATA")));
            data.SaveAsCSV(Path.Combine(_dir, "a.csv"));
        }
        finally { CultureInfo.CurrentCulture = culture; }
        // Max/Drawdown is written as Max Drawdown, with the slash turned into a space, and the
        // header also names each input together with its signal.
        Assert.Equal(new[] { "Net Profit;Max Drawdown;Length (MA LE);Length (MA LE)#1;Fast (MA SE)", "1500.5;-300;10;20;0.1", "-0.25;0;10;30;0.2" },
            File.ReadAllLines(Path.Combine(_dir, "a.csv")));
    }

    [Theory]
    [InlineData("a.ors")]
    [InlineData("a.MCReport")]
    public void SaveAsOrs_ReopensWithTheSameData(string name)
    {
        // The .ors opens as Partial and the report as Full, so the copy must keep each kind as
        // well as the names and numbers.
        using var data = Open(Write(name, name.EndsWith(".ors") ? string.Format(Ors, "PARTIAL_DATA") : McReport(FullRows)));
        var copy = Path.Combine(_dir, "copy.ors");
        data.SaveAsORS(copy);
        using var reopened = Open(copy);
        Assert.Equal(data.FuncNames, reopened.FuncNames);
        Assert.Equal(data.SignalInputNames, reopened.SignalInputNames);
        Assert.Equal(data.Input, reopened.Input);
        Assert.Equal(data.Value, reopened.Value);
        Assert.Equal(data.DataTypeComplete, reopened.DataTypeComplete);
    }

    [Fact]
    public void OpenMcReport_GivesCriterionStrategyInfoAndInputs()
    {
        using var data = Open(Write("a.MCReport", McReport("10 1,20 2.5")));
        Assert.True(data.IsMCReport);
        Assert.Equal("Net Profit", data.FuncOptimizeName);
        Assert.Equal(ECriterionFunctorType.eCFT_Greater, ((OResultDataBase)data).FuncOptimizeType);
        // Price is marked optimizable yet not listed, so only the two Length inputs appear, each
        // given as signal, name and (start...stop, step).
        Assert.Equal("MA Length (10...20, 10)" + Environment.NewLine + "MA Length (1...2.5, 1)", data.StrategyInfo);
        Assert.Equal(new[] { "Net Profit" }, data.FuncNames);
        Assert.Equal(new[] { "Length (MA)", "Length (MA)#1" }, data.SignalInputNames);
        Assert.Equal(new double[,] { { 10, 1 }, { 20, 2.5 } }, data.Input);
        // Each row's leading run index fills the Net Profit column, so the values are 0 and 1.
        Assert.Equal(new double[,] { { 0 }, { 1 } }, data.Value);
    }

    [Theory]
    [InlineData(FullRows, "1", ResultCompleteType.Full)]
    [InlineData("10 1,10 2,10 2.5,20 1,20 2,20 2", "1", ResultCompleteType.Partial)] // six runs, five grid points
    [InlineData("10 1,10 1.5", "1", ResultCompleteType.GA)] // a run off the grid
    [InlineData(FullRows, "0", ResultCompleteType.GA)] // nothing optimised: no grid
    public void OpenMcReport_TellsHowTheRunsCoverTheGrid(string runs, string optimizable, ResultCompleteType expected)
    {
        using var data = Open(Write("a.MCReport", McReport(runs, optimizable)));
        Assert.Equal(expected, data.DataTypeComplete);
    }

    [Theory]
    [InlineData("b.ors", "FULL_DATA\nF\nX\nS\n1|x\n")]
    [InlineData("b.MCReport", null)] // an optimised input's start is no number
    public void OpenBrokenFile_GivesBrokenReportAndNoData(string name, string text)
    {
        // In the .ors case, the one input value x is not a number.
        Assert.Null(Open(Write(name, text ?? McReport(FullRows).Replace("Start=10", "Start=ten")), out var error));
        Assert.Equal(Resources.BrokenReport, error);
    }

    [Fact]
    public void OpenUnreadableMcReportByName_TellsTheCaller()
    {
        // Opened by path, a report with an unknown criterion type gives null, with isError set and
        // a non-empty message.
        Assert.Null(Factory.createORData(Write("c.MCReport", McReport(FullRows).Replace("eCFT_Greater", "Best")), out var isError, out var error));
        Assert.True(isError);
        Assert.NotEqual("", error);
    }

    [Theory]
    [InlineData("1 2 3 1 2 3", false, false)] // even steps; the wrap back to the first value is no step
    [InlineData("10 20 25 10 20 25", false, false)] // the last step is smaller (stop off the steps)
    [InlineData("0 1 3", true, true)] // a larger step
    [InlineData("0 4 6 7", true, true)] // two different smaller steps
    [InlineData("0 NaN 1 2", false, false)] // NaN counts as 0 after the first row
    [InlineData("1.0000000000001 1.0000000000001 2 3", false, false)] // a repeated value that rounds to 1 is no step
    public void HollowDetection_OnLoadedData(string column, bool calcHollow, bool detectHollow)
    {
        // Each value becomes a row with function value 0, the value as X and 5 as Y, so only the X
        // column can hold a gap.
        using var data = Open(Write("h.ors", "FULL_DATA\nF\nX|Y\nS|S\n" + string.Concat(column.Split(' ').Select(x => $"0|{x}|5\n"))));
        // The detector reads the X column row by row as it was loaded, and each case fixes what
        // both it and the whole-data check must answer; in every case the two answers match.
        var detect = new DetectInputHollow(data.IsNormalizeData, data.IsNormalizeDataToDetectHollow);
        for (int r = 0; r < data.RowCount; r++)
            detect.AddVal(data.Input[r, 0]);
        Assert.Equal(calcHollow, ((OResultDataBase)data).CalcIsDataContainsHollow());
        Assert.Equal(detectHollow, detect.CheckIsDataContainsHollow());
    }

    [Fact]
    public void Normalize_MapsOntoTheActiveSeriesRange()
    {
        ValueSeria seria = new(), active = new();
        foreach (var v in new double[] { 0, 5, 10 }) seria.Add(v);
        active.Add(5); active.Add(25);
        // Seria spans 0..10 and active spans 5..25, so v maps to 5 + v / 10 * 20: 0 gives 5, 5
        // gives 15 and 10 gives 25.
        Assert.Equal(new double[] { 5, 15, 25 }, seria.Normalize(active));
    }
}
