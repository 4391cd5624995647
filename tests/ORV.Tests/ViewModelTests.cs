// The main model's parts that run without WPF: the default file name, the window title and saving in the report's own format.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using OptimizeManager.interop;
using Optimization;
using ORV;
using ORV.OResultData;
using ORV.Properties;
using Xunit;

public class ViewModelTests : TempFiles
{

    /// <summary>A model as FromFile leaves it, made without its constructor, which needs WPF.</summary>
    static ORVViewModel Model(string field, object value)
    {
        // Creates the object without running any constructor, so every field except the one set
        // next keeps its default value.
        var model = (ORVViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ORVViewModel));
        // The private field is looked up by name, so renaming it makes GetField return null and
        // this line throw.
        typeof(ORVViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, value);
        return model;
    }

    [Theory]
    [InlineData("Feed", "A/B:C*", "X<>", "5", "Min|?", "Feed ABC X 5 Min")]
    [InlineData(null, "\"Sym\"\\", null, "5", null, "Sym")] // no resolution without its name
    public void MakeDefaultFileName_JoinsTheContextWithoutCharactersAFileNameCantHold(string feed, string symbol, string exchange, string sizeId, string resolution, string expected)
    {
        // Parts are joined by single spaces with characters such as / : * < > | ? " and \ removed,
        // and null parts are left out.
        var name = ORVViewModel.MakeDefaultFileName(new ContextInfo { DataFeed = feed, Symbol = symbol, Exchange = exchange, ResolutionSizeId = sizeId, ResolutionName = resolution });
        // The name is the product title, the joined context, then an eight-digit and a six-digit
        // timestamp separated by a dash.
        Assert.Matches("^" + Regex.Escape(Resources.Title + " " + expected) + @" \d{8}-\d{6}$", name);
    }

    [Fact]
    public void Title_NamesProductSymbolResolutionAndFeed()
    {
        var model = Model("_cInfo", new ContextInfo { Symbol = "MSFT", ResolutionSizeId = "5", ResolutionName = "Minute", DataFeed = "Feed", Exchange = "X" });
        // Title order is product, title, symbol, size id with resolution name, then feed; the
        // exchange is not included.
        Assert.Equal($"{ProductPathInfo.ProductPathInfo.ProductName} - {Resources.Title} - MSFT - 5 Minute - Feed", model.Title);
    }

    [Theory]
    [InlineData("a.ors", "FULL_DATA\nNet Profit\nLength\nMA\n5\t10\n6\t20\n", "FULL_DATA")]
    [InlineData("a.MCReport", "[MCReport/Criterion]\nName=Net Profit\nType=eCFT_Greater\n[MCReport/Results]\nCaption_0=Net Profit\nCaption_1=Length\nInputColumns=1\nRow_0=5\t10\nRow_1=6\t20\n", "[MCReport")]
    public void SaveAsFormatReport_WritesTheReportsOwnFormatOverAnOldFile(string name, string text, string start)
    {
        using var data = Factory.createORData(Write(name, text), out _, out _);
        // The target already exists with other content, so the save must replace it rather than
        // fail or append.
        var copy = Write("copy", "old");
        Model("_data", data).SaveAsFormatReport(copy);
        Assert.StartsWith(start, File.ReadAllText(copy));
        // The copy is given the source's extension before being reopened as the same kind of
        // report.
        File.Move(copy, copy + Path.GetExtension(name));
        using var reopened = Factory.createORData(copy + Path.GetExtension(name), out _, out _);
        // Reopening the saved file must give back the same values and inputs as the source.
        Assert.Equal(data.Value, reopened.Value);
        Assert.Equal(data.Input, reopened.Input);
    }
}
